/*
 * Serializable event row with an integer power, a description and an integer value.
 */
using UnityEngine;


[System.Serializable]
public class EventsTable : BaseTable
{
    public int m_Power = 0;
    public string m_Description = null;
    public int m_Value = 0;
}
