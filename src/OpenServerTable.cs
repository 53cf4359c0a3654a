/*
 * Serializable reward row with a type and a condition, plus three item entries that each give an
 * item type, name and quantity.
 */
using UnityEngine;

[System.Serializable]
public class OpenServerTable : BaseTable
{
    [System.Serializable]
    public struct ItemInfo
    {
        public int m_Type;
        public string m_Name;
        public ulong m_Num;
    }
    public int m_Type = 0;
    public int m_Condition = 0;
    public OpenServerTable.ItemInfo[] m_ItemInfoArray = new OpenServerTable.ItemInfo[3];
}
