/*
 * Serializable drop row with a no-equipment value and seven equipment entries, each holding an ID,
 * a power value and a level ID.
 */
using UnityEngine;

[System.Serializable]
public class ItemDropTable : BaseTable
{
    [System.Serializable]
    public struct EquipInfo
    {
        public int m_ID;
        public int m_Pow;
        public int m_LevelID;
    }
    public int m_NoEquipPow = 0;
    public ItemDropTable.EquipInfo[] m_EquipInfoArray = new ItemDropTable.EquipInfo[7];

}
