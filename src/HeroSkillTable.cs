/*
 * Serializable skill definition for one skill level: display text, visual effect and icon, unlock
 * level and upgrade cost, timing and trigger values, targeting, one effect and buff value pair,
 * and a spawn ID.
 */
using UnityEngine;

[System.Serializable]
public class HeroSkillTable : BaseTable
{
	public int m_SkillID = 0;
	public string m_Name = null;
	public string m_Description = null;
    public string m_VFX;
	public int m_SkillLevel = 0;
	public int m_UnlockLevel = 0;
	public string m_Icon = null;
	public ulong m_UpCost = 0;
	public int m_Type = 0;
	public int m_TapCnt = 0;
	public int m_CD = 0;
	public int m_Duration = 0;
	public int m_TriggleRate = 0;
	public int m_ApplyTimes = 0;
	public int m_ApplyTarget = 0;
	public int m_ApplyTargetNum = 0;
	public int m_EffectType0 = 0;
    public int m_EffectValue0 = 0;
    public int m_BuffValue0 = 0;
	public int m_SpawnNewID = 0;
	public string m_Description1 = null;
}
