/*
 * Keeps the player's skill levels and derives upgrade cost, unlock status and buffs from them.
 * Init writes saved levels onto the ConfManager ability records. AbilityLevelUp and
 * CheckAbilityStatus look in m_UnlockAbilityList first and fall back to ConfManager, and both
 * price a level as m_GrowValue times the current level. Each upgrade changes local state first and
 * then posts the new level to /upgrade/skill/.
 */
using System.Collections.Generic;
using LitJson;

public class AbilityLogic
{
	/// <summary>
	/// Holds the abilities that AbilityLevelUp has touched; whether an id is in this list decides
	/// which branch CheckAbilityStatus takes.
	/// </summary>
	private List<AbilityInfo> m_UnlockAbilityList = new List<AbilityInfo>();

	public void Init(JsonData skillData)
	{

		m_UnlockAbilityList.Clear();
		for (int i = 0; i < skillData.Count; i++)
		{
			int skillId=int.Parse(skillData[i]["skillID"].ToString());
			int level=int.Parse(skillData[i]["skillLevel"].ToString());
			// Entries with skillID 0 are skipped. Levels are written onto the records ConfManager
			// returns, and nothing is added to m_UnlockAbilityList, so the list is empty after
			// Init.
			if(skillId!=0)
			{
				AbilityInfo info=SingletonMonoBehaviour<ConfManager>.Instance.GetAbilityInfoByID (skillId);
				info.m_Level=level;
			}
		}
	}
	/// <summary>
	/// Returns null when the id is in neither list.
	/// </summary>
	private AbilityInfo _GetAbilityInfoByID(int abilityID)
	{
		AbilityInfo abilityInfo = m_UnlockAbilityList.Find((AbilityInfo x) => { return x.m_AbilityID == abilityID; });
		if (abilityInfo == null)
		{
			abilityInfo = SingletonMonoBehaviour<ConfManager>.Instance.m_AblitiyInfoList.Find((AbilityInfo x) => { return x.m_AbilityID == abilityID; });
		}

		return abilityInfo;
	}

	public bool AbilityLevelUp(int abilityID)
	{
		JsonData paras=null;
		if (abilityID == 0)//升级主角等级
		{
			// Id 0 raises the hero's level with no coin check and always reports success.
			SingletonMonoBehaviour<PlayerData>.Instance.HeroLevelUp(PlayerData.HOSTER_ID);
			int heroLevel=(int)SingletonMonoBehaviour<PlayerData>.Instance.GetUnitInfoByID (PlayerData.HOSTER_ID).m_Level;
			paras = ServerManager.Hash(
				"skill_id",0,
				"to_level",heroLevel);
			SingletonMonoBehaviour<ServerManager>.Instance.Post ("/upgrade/skill/", null, paras,true);	
			return true;
		}

		AbilityInfo abilityInfo = m_UnlockAbilityList.Find((AbilityInfo x) => { return x.m_AbilityID == abilityID; });
		if (abilityInfo == null)
		{ 
			abilityInfo = _GetAbilityInfoByID(abilityID);
			// A first upgrade adds the record to the unlocked list, so later lookups and
			// CheckAbilityStatus treat it as unlocked.
			m_UnlockAbilityList.Add(abilityInfo);
		}

		if (abilityID == ConfManager.RELIVE_ID) //复活
		{
            // The revive skill costs no coins. OnReliveNotice runs only if the server answers with
            // result "0".
            abilityInfo.m_Level++;
            paras = ServerManager.Hash(
                "skill_id",abilityID,
                "to_level",abilityInfo.m_Level);
            SingletonMonoBehaviour<ServerManager>.Instance.Post ("/upgrade/skill/", (response)=>{
                if(response!=null && response["result"].ToString().Equals("0"))
                {
                    SingletonMonoBehaviour<PlayerData>.Instance.OnReliveNotice();
                }
            }, paras, true);   
			return true;
		}
		// The cost uses the level before the increment: m_GrowValue 5 at level 2 costs 10 coins.
		ulong upCost = _GetAbilityUpCost(abilityInfo);

		if (upCost > SingletonMonoBehaviour<PlayerData>.Instance.ownCoins)
		{
			return false;
		}
		
		abilityInfo.m_Level++;
		// Example: m_InitEffectValue 10, m_GrowValue 5 and new level 3 give 10 + 2*5 = 20.
		abilityInfo.m_EffectValue = (ulong)abilityInfo.m_InitEffectValue + (ulong)(abilityInfo.m_Level - 1) * (ulong)abilityInfo.m_GrowValue;
		SingletonMonoBehaviour<PlayerData>.Instance.AbilityUpdateNotice(abilityInfo.m_AbilityID);
		SingletonMonoBehaviour<PlayerData>.Instance.ConsumeResource(GlobalDefine.eResourceType.Gold, upCost, GlobalDefine.UmengStatistics.uNull);

		paras = ServerManager.Hash(
			"skill_id", abilityID,
			"to_level", abilityInfo.m_Level);
		// This post has no callback, so a failed request leaves the level and gold as already
		// changed.
		SingletonMonoBehaviour<ServerManager>.Instance.Post ("/upgrade/skill/", null, paras,true);		

		return true;
	}

	/// <summary>
	/// Returns 2 or 0 for an unlocked ability that can or can't be afforded, 1 for a locked one
	/// that the hero level and coins allow, and -1 otherwise.
	/// </summary>
	public int CheckAbilityStatus(int abilityID)
	{
		if (m_UnlockAbilityList.Exists((x) => { return x.m_AbilityID == abilityID; }))//若升级列表中存在则不判断
		{
			AbilityInfo info = _GetAbilityInfoByID(abilityID);
			ulong upCost = _GetAbilityUpCost(info);
			if (upCost <= SingletonMonoBehaviour<PlayerData>.Instance.ownCoins)
			{
				return 2;//能升级
			}
			return 0;//不能升级
		}

		AbilityInfo abilityInfo = SingletonMonoBehaviour<ConfManager>.Instance.GetAbilityInfoByID(abilityID);
		ulong cost = _GetAbilityUpCost(abilityInfo);
		int heroLv = (int)SingletonMonoBehaviour<PlayerData>.Instance.mainHeroInfo.m_Level;
		if (heroLv >= abilityInfo.m_UnlockLevel && cost <= SingletonMonoBehaviour<PlayerData>.Instance.ownCoins)
		{
			return 1;//可解锁且可升级
		}
		return -1;//不能解锁不能升级
	}

	public void ApplySkillBuffs(AbilityInfo abilityInfo)
	{
		BuffInfo buffInfo = abilityInfo.m_BuffInfo.Clone();
		// The buff value is m_GrowValue times level, with no m_InitEffectValue term.
		buffInfo.m_Value = abilityInfo.m_GrowValue * abilityInfo.m_Level;
		SingletonMonoBehaviour<PlayerData>.Instance.m_BuffLogic.AddBuff(buffInfo);
	}

	private ulong _GetAbilityUpCost(AbilityInfo abilityInfo)
	{
		return (ulong)(abilityInfo.m_GrowValue * abilityInfo.m_Level);
	}
}
