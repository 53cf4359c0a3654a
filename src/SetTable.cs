/*
 * Serializable equipment set row: part count, two skill IDs, six equipment IDs, six typed effects,
 * and green, blue, violet and golden rates.
 */
using UnityEngine;

[System.Serializable]
public class SetTable : BaseTable
{
    [System.Serializable]
    public struct EffInfo
    {
        public int m_Type;
        public int m_Value;
    }
    public int m_PartCount = 0;
    public int m_Skill1;
    public int m_Skill2;
    public int[] m_EquipIDArray = new int[6];
    public SetTable.EffInfo[] m_EffInfoArray = new SetTable.EffInfo[6];
    public int m_GreenRate = 0;
    /// <summary>
    /// The blue rate is a float while the other three rates are integers.
    /// </summary>
    public float m_BlueRate = 0f;
    public int m_VioletRate = 0;
    public int m_GoldenRate = 0;
}
