/*
 * Serializable hero definition with attack interval and damage, sleep timing, an array of skill
 * IDs, hit-point values, hero type, and upgrade, unlock and awake costs.
 */
using UnityEngine;

[System.Serializable]
public class HeroTable : BaseTable
{
    public string m_Name = null;
    public int m_AtkInterval = 0;
    public int m_DPS = 0;
    public float m_PropModify = 0.0f;
    public int m_NoSleepTime = 0;
    public int m_SleepTime = 0;
    /// <summary>
    /// Null by default, unlike the fixed arrays in other rows, so a row may carry no skill list.
    /// </summary>
    public int[] m_SkillArray = null;
    public string m_Description = null;
    public int m_HP = 0;
    public int m_SubHP = 0;
    public int m_AddHP = 0;
    public uint m_HeroType = 0;
    public int m_UpgradeCostModify = 0;
    public int m_CostType = 0;
    public int m_CostValue = 0;
    public int m_AwakeCost = 0;
}
