/*
 * Serializable achievement row with a variable name, icon, name and description, plus five reward
 * slots that each hold a type and an unsigned value.
 */
using UnityEngine;

[System.Serializable]
public class AchievementTable : BaseTable
{
    public string m_Variablename = null;
    public string m_Icon = null;
    public string m_Name = null;
    public string m_Description = null;
    [System.Serializable]
    public struct RewardInfo
    {
        public int m_Type;
        public ulong m_Value;
    }
    /// <summary>
    /// The array is allocated here, so a new row starts with five default reward slots.
    /// </summary>
    public AchievementTable.RewardInfo[] m_RewardInfoArray = new AchievementTable.RewardInfo[5];
}
