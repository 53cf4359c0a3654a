/*
 * Skill record whose tunable numbers sit behind setters that ignore writes unless the skill is
 * idle, with no cooldown or active time left. ResetSkill starts a new cooldown and active period,
 * totalDuration caches the computed active time, and CopyFrom copies table values into an
 * instance. Because ResetSkill normally leaves time on the clock, values should be copied before a
 * reset, not during use.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class SkillInfo
{
    public int m_ID;
    public string m_Name;
    public string m_Description;
    public string m_DescriptionDetail;
    public string m_VFX;
    public int m_Level;
    public System.DateTime m_CDCompleteTime;
	public int m_UnlockLevel;
	public string m_Icon;
    public ulong m_UpCost;
	public int m_Type;
	public int m_TriggleRate;

	private int m_TapCnt;
	
	private int m_ColdDown;
	private int m_nDuration;
	
	private int m_ApplyTimes;
	private int m_ApplyTarget;
	private int m_ApplyTargetNum;
	
	private int m_EffectValue0;
	
	private int m_BuffValue0;

	public GlobalDefine.eSkillEffectType m_EffectType0;

    public BuffInfo m_CachedBuff;

    //计算中间值缓存
    public Dictionary<string, object> m_CaculateDataDictionary = new Dictionary<string, object>();

    /// <summary>
    /// Remaining active time and remaining cooldown; canUse needs both at or below zero.
    /// </summary>
    public float m_Duration;
    public float m_CurrentTimeCD;

    public int m_SpawnNewID;

    /// <summary>
    /// -1 marks the total duration as not yet computed.
    /// </summary>
    private int m_TotalDuration = -1;

    /// <summary>
    /// Also gates every setter below, so a write during cooldown or active time is silently
    /// dropped, including those made by CopyFrom.
    /// </summary>
    public bool canUse
	{
		get{return m_CurrentTimeCD<=0 && m_Duration <= 0;}
	}

	public int tapCnt
	{
		get{return m_TapCnt;}
		set{if(canUse) m_TapCnt=value;}
	}
	
	public int coldDown
	{
		get{return m_ColdDown;}
		set{if(canUse) m_ColdDown=value;}
	}
	
	public int duration
	{
		get{return m_nDuration;}
		set{if(canUse) m_nDuration=value;}
	}
	
	public int applyTimes
	{
		get{return m_ApplyTimes;}
		set{if(canUse) m_ApplyTimes=value;}
	}
	
	
	public int applyTarget
	{
		get{return m_ApplyTarget;}
		set{if(canUse) m_ApplyTarget=value;}
	}
	
	
	public int applyTargetNum
	{
		get{return m_ApplyTargetNum;}
		set{if(canUse) m_ApplyTargetNum=value;}
	}
	
	public int effectValue0
	{
		get{return m_EffectValue0;}
		set{if(canUse) m_EffectValue0=value;}
	}
	
	public int buffValue0
	{
		get{return m_BuffValue0;}
		set{if(canUse) m_BuffValue0=value;}
	}

	/// <summary>
	/// Computed at rate 1 on first read and then cached; only ResetSkill replaces the cache, so
	/// later changes to duration, applyTimes or buffValue0 do not change it.
	/// </summary>
	public int totalDuration
	{
		get{
			
			if(m_TotalDuration==-1)
			{
				m_TotalDuration = _CalculateTotalDuration();
			}

			return m_TotalDuration;
			
		}
	}

    /// <summary>
    /// The default cdRate 1 leaves no cooldown; coldDown 30 with cdRate 0.2 gives (int)(30*0.8)=24.
    /// Active time is recomputed at rate 1 plus durationRate and stored as the cache, so base 10
    /// with durationRate 0.5 gives 15.
    /// </summary>
    public void ResetSkill(float cdRate = 1f, float durationRate = 0f)
    {
        m_CurrentTimeCD = (int)(coldDown * (1f-cdRate));
        m_TotalDuration = _CalculateTotalDuration(1f + durationRate);
        m_Duration = totalDuration;
        m_CaculateDataDictionary.Clear();
    }

    /// <summary>
    /// Weakness effects add buffValue0 to each application, and applyTimes below 1 counts as 1;
    /// e.g. duration 5, buffValue0 3 and applyTimes 2 give 16 for Weakness and 10 otherwise, then
    /// the total is scaled by rate and truncated.
    /// </summary>
    private int _CalculateTotalDuration(float rate = 1f)
    {
        int total_duration = 0;
        if (m_EffectType0 == GlobalDefine.eSkillEffectType.Weakness)
        {
            total_duration = (this.duration + this.buffValue0) * Mathf.Max(1, this.applyTimes);
        }
        else
        {
            total_duration = this.duration * Mathf.Max(1, this.applyTimes);
        }

		return (int)(total_duration*rate);
    }

    /// <summary>
    /// With allCopy, every value is copied through GameTools.CopyObjectValue. Otherwise only the
    /// listed table fields are copied, leaving m_ID, timers, cached buff, calculation cache and
    /// total-duration cache untouched, and property-backed fields change only while this instance
    /// is idle.
    /// </summary>
    public void CopyFrom(SkillInfo skillInfo, bool allCopy = false)
    {
        if (allCopy)
        {
            GameTools.CopyObjectValue(skillInfo, this);
            return;
        }

        m_Name = skillInfo.m_Name;
        m_Description = skillInfo.m_Description;
        m_DescriptionDetail = skillInfo.m_DescriptionDetail;
        m_VFX = skillInfo.m_VFX;
        m_Level = skillInfo.m_Level;
        m_UnlockLevel = skillInfo.m_UnlockLevel;
        m_Icon = skillInfo.m_Icon;
        m_UpCost = skillInfo.m_UpCost;
        m_Type = skillInfo.m_Type;
        tapCnt = skillInfo.tapCnt;
        coldDown = skillInfo.coldDown;
        m_TriggleRate = skillInfo.m_TriggleRate;
        duration = skillInfo.duration;
        applyTimes = skillInfo.applyTimes;
        applyTarget = skillInfo.applyTarget;
        applyTargetNum = skillInfo.applyTargetNum;
        m_EffectType0 = skillInfo.m_EffectType0;
        effectValue0 = skillInfo.effectValue0;
        buffValue0 = skillInfo.buffValue0;
        m_SpawnNewID = skillInfo.m_SpawnNewID;
    }
}
