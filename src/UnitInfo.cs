/*
 * Serializable unit or hero record whose derived values come from Calculator. dps scales the
 * level-based damage by a camp-boss bonus, attackPower turns it into damage per attack, and
 * dpsShow applies the partner speed buff for display. Clone copies every value through GameTools.
 */
using System;
using UnityEngine;

[System.Serializable]
public class UnitInfo {

	//基本属性
	public int m_TypeID;
	public string m_Name;
	public string m_Description;
	public float m_AtkInterval;
	public float m_FireTime;
	public int m_BulletID;
	public int m_InitAttack;

    public GlobalDefine.eResourceType m_CostType;
    public int m_CostValue;
    //升级属性
    public CodeStage.AntiCheat.ObscuredTypes.ObscuredInt m_Level;
    public float m_PropModify;
	
	public int m_HP;
	
	public int m_SpirtValue;
	
	public int m_AddHP;
	public int m_SubHP;
	
	public bool m_NeedRecoveFull;
	public int m_HeroType;

	public float m_UpgradeCostModify;

    public int m_AwakeCost;

    public int[] m_SkillArray;

    public int m_StandID = -1;//机械kid 站位
    public float m_NoSleepTime = 5f;
    public float m_SleepTime = 40f;

    public int m_UnlockOrderID = 1;

    /// <summary>
    /// dps times attack interval, truncated; e.g. dps 40 with interval 1.5 gives 60.
    /// </summary>
    public ulong attackPower
    {
        get
        {
            return (ulong)(this.dps * this.m_AtkInterval);
        }
    }

    public double dps
    {
        get
        {
            float buff = 0f;
            // Only in CampBoss mode is buff table 25 read, with its base value divided by 100; 10
            // gives 0.1 per camp-boss buff level, so level 3 yields a multiplier of 1.3. In other
            // modes the multiplier is 1.
            if(SingletonMonoBehaviour<PlayerData>.Instance.vsMode == GlobalDefine.VSMode.CampBoss)
            {
                ItemBuffTable buffTable = SingletonMonoBehaviour<TablesManager>.Instance.GetTableByID<ItemBuffTable>(25);
                if(buffTable!=null)
                {
                    buff = buffTable.m_BuffBaseValue /100.0f;
                }
            }

            float baseValue = 1 + SingletonMonoBehaviour<PlayerData>.Instance.mCampBossBuffLevel * buff;

            double adps;
            // The unit whose type is HOSTER_ID uses tap attack instead of unit DPS.
            if (this.m_TypeID == PlayerData.HOSTER_ID)
            {
                adps = Calculator.CalculateRealTapAtk((int)m_Level, false) * baseValue;
            }
            else
            {
                adps = Calculator.CalculateUnitorRealDPS((int)m_Level, this.m_TypeID) * baseValue;
            }

            return adps;
        }
    }

    public double dpsShow
    {
        get
        {
			// The speed buff value is converted by GameMathf.Permillage and added to 1; Mathf.Max
			// keeps the multiplier at least 1, so a negative buff never lowers the shown value.
			float buff=  Mathf.Max(1f, 1f + GameMathf.Permillage( SingletonMonoBehaviour<PlayerData>.Instance.m_BuffLogic.GetBuffValue(GlobalDefine.eBuffType.PartnerSpeedRate, -1)));
			return dps*buff;
        }
    }

    public UnitInfo Clone()
	{
		UnitInfo ui=new UnitInfo();
		GameTools.CopyObjectValue(this, ui);
		return ui;
	}
}
