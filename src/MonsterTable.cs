/*
 * Serializable monster row holding a name and an integer type code.
 */
using UnityEngine;


[System.Serializable]
public class MonsterTable : BaseTable
{
    public string m_Name = null;
    public int m_Type = 0;
}
