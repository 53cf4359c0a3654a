/*
 * Serializable configuration entry keyed by a type string, holding an unsigned value and a
 * description.
 */
using UnityEngine;

[System.Serializable]
public class GlobaConfTable : BaseTable
{
    public string m_Type = null;
    public ulong m_Value = 0;
    public string m_Description = null;
}
