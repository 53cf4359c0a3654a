/*
 * Tracks the player's unlocked skills and drives their buffs, cooldowns and timed effects. Init
 * builds the unlocked list from server JSON and computes each cooldown end time, then applies
 * passive property buffs and queues skills that are still cooling into the active list. UseSkill
 * and the level-up requests post to the server. Update, driven by Time.deltaTime, counts down each
 * active skill's duration and cooldown and runs per-effect state kept in the skill's calculation
 * dictionary. OnTapScene feeds taps into the Weakness aim target and the Powering stack, and
 * SkillLevelUp with id 0 also levels the main hero.
 */
using System;
using System.Collections.Generic;
using LitJson;
using UnityEngine;
using CodeStage.AntiCheat.ObscuredTypes;

public class SkillLogic
{
    /// <summary>
    /// Skills the player holds, each carrying its current level and cooldown end time;
    /// ClearUnlockSkills keeps only the revive skill.
    /// </summary>
    private List<SkillInfo> m_UnlockSkillList = new List<SkillInfo>();

    /// <summary>
    /// Skills that are running their duration or cooldown; Update walks this list and drops an
    /// entry once its cooldown has run out.
    /// </summary>
    private List<SkillInfo> m_ApplySkillList = new List<SkillInfo>();
    /// <summary>
    /// Scratch list reused by Update to collect finished skills, so they are removed only after the
    /// loop over m_ApplySkillList ends.
    /// </summary>
    private List<SkillInfo> m_DeleteSkillInfoList = new List<SkillInfo>();

    /// <summary>
    /// Set while a main-hero level-up is in progress; SkillLevelUp refuses another one until
    /// _ClientUpgradePlayer clears it.
    /// </summary>
    private bool m_IsUpgrading;
    private bool m_ServerUpgrading;
    private float m_UpgradeTapTime;

    private ulong m_TotalLvUpCost;

    /// <summary>
    /// Diamond cost and skill of the pending clear-cooldown request, held until _OnBackClearCD
    /// runs; a second ClearSkillCD call before the reply replaces both values.
    /// </summary>
    private int m_CostDiamondForCD;

    private SkillInfo m_CurrentSkillInfo;

    /// <summary>
    /// Expects a JSON array whose entries carry skillID, skillLevel and last_use_time; an entry
    /// with id 0, a level of 0 or below, or no table row is skipped.
    /// </summary>
    public void Init(JsonData data)
    {
        this.m_UnlockSkillList.Clear();
        // Hooking the events here means later sleep and re-arrange notices reapply buffs against
        // the list built below.
        EventDelegate.Add(PlayerData.Instance.OnSleepInBattle, OnSleepinBattleHandler);
        EventDelegate.Add(PlayerData.Instance.OnReArrageHero, OnBattleStatusHandler);

        foreach (JsonData itemJson in data)
        {
            int id = int.Parse(itemJson["skillID"].ToString());
            int level = int.Parse(itemJson["skillLevel"].ToString());
            string lastTimeStr = itemJson["last_use_time"].ToString();

            if (id == 0 || level <= 0)
                continue;
            // The revive skill is looked up with -1 cast to uint, which is uint.MaxValue, the same
            // level GetSkillInfoByID uses for skills that are not unlocked; all other skills use
            // their saved level.
            SkillInfo skillInfo = TablesManager.Instance.GetHeroSkillInfoBySkillIDAndSkillLevel((uint)id, (uint)((id == ConfManager.RELIVE_ID) ? -1 : level));

            if (null == skillInfo)
                continue;

            // Cooldown end = last use + skill duration + cooldown shortened by the CD buff rate.
            // Example: last use 12:00:00, duration 10 s, coldDown 60 s and rate 0.2 give 12:00:10
            // plus 48 s, so 12:00:58.
            TimeSpan duration = GameTools.second2Timespan(skillInfo.duration);
            float cdRate = getCDRate();
            float cd = (1 - cdRate) * skillInfo.coldDown;
            TimeSpan cdSpan = GameTools.second2Timespan(cd);

            skillInfo.m_CDCompleteTime = GameTools.Parse2DateTime(lastTimeStr).Add(duration);
            skillInfo.m_CDCompleteTime = skillInfo.m_CDCompleteTime.Add(cdSpan);
            // The table row's level is replaced by the saved level; for the revive skill, which
            // was fetched at uint.MaxValue, this is where its real level is set.
            skillInfo.m_Level = level;
            this.m_UnlockSkillList.Add(skillInfo);
        }
        // With no hero type id, every UpProp buff skill adds its buff without any check on a
        // hero's stand or spirit.
        this._ApplySkillBuffs(this.m_UnlockSkillList);

        // Must run after the list is filled; a skill whose end time is still ahead goes straight
        // into the cooling state.
        this._ApplySkillCD();
    }

    /// <summary>
    /// Reapplies only the passive buffs tied to this hero type, adding or removing each one
    /// according to the hero's current stand and spirit.
    /// </summary>
    private void OnSleepinBattleHandler(int typeID)
    {
        this._ApplySkillBuffs(this.m_UnlockSkillList, typeID);
    }

    private void OnBattleStatusHandler(int typeID)
    {
        this._ApplySkillBuffs(this.m_UnlockSkillList, typeID);
    }

    /// <summary>
    /// 对于开始时候有CD的技能进行处理
    /// </summary>
    private void _ApplySkillCD()
    {
        for (int i = 0; i < this.m_UnlockSkillList.Count; i++)
        {
            SkillInfo skillInfo = this.m_UnlockSkillList[i];
            // Compares against ServerManager's clock rather than the device clock.
            DateTime curTime = ServerManager.Instance.now;
            if (0 < skillInfo.m_CDCompleteTime.CompareTo(curTime)) // m_CDCompleteTime > curTime
            {
                skillInfo.m_Duration = -1;
                // Example: end 12:00:58 and server time 12:00:30 give 28 s of cooldown; m_Duration
                // -1 makes Update treat the skill as cooling rather than active.
                skillInfo.m_CurrentTimeCD = (float)skillInfo.m_CDCompleteTime.Subtract(curTime).TotalSeconds;
                this.m_ApplySkillList.Add(skillInfo);
            }
        }
    }

    public void ClearUnlockSkills()
    {
        // The revive skill is found before Clear and added back afterwards, so it survives the
        // reset.
        SkillInfo reliveSkillInfo = this.m_UnlockSkillList.Find(x => x.m_ID == ConfManager.RELIVE_ID);
        this.m_UnlockSkillList.Clear();
        if (null != reliveSkillInfo)
        {
            this.m_UnlockSkillList.Add(reliveSkillInfo);
        }
    }

    /// <summary>
    /// Returns the list's own object when the skill is unlocked, so callers change shared state;
    /// otherwise a fresh table row at level uint.MaxValue with m_Level forced to 0, or null when no
    /// row exists.
    /// </summary>
    public SkillInfo GetSkillInfoByID(int id)
    {
        SkillInfo skillInfo = this.m_UnlockSkillList.Find(x => x.m_ID == id);
        if (null == skillInfo)
        {
            skillInfo = TablesManager.Instance.GetHeroSkillInfoBySkillIDAndSkillLevel((uint)id, uint.MaxValue);
            if (null != skillInfo)
            {
                skillInfo.m_Level = 0;
            }
        }
        return skillInfo;
    }

    // 解锁可用技能
    public void UnlockSkills(UnitInfo unitInfo)
    {
        List<SkillInfo> skillInfoList = new List<SkillInfo>();
        for (int i = 0; i < unitInfo.m_SkillArray.Length; i++)
        {
            SkillInfo skillInfo = this.GetSkillInfoByID(unitInfo.m_SkillArray[i]);
            if (skillInfo.m_UnlockLevel <= (int)unitInfo.m_Level)
            {
                // A skill already held comes back from GetSkillInfoByID as the list's own object,
                // so this check filters it out.
                if (!this.m_UnlockSkillList.Contains(skillInfo))
                {
                    skillInfoList.Add(skillInfo);
                    this.m_UnlockSkillList.Add(skillInfo);
                }
            }
        }

        if (0 < skillInfoList.Count)
        {
            // 应用技能影响Buff
            this._ApplySkillBuffs(skillInfoList, unitInfo.m_TypeID);
        }
    }

    /// <summary>
    /// 应用技能的Buff
    /// </summary>
    /// <param name="skillInfoList"></param>
    private void _ApplySkillBuffs(List<SkillInfo> skillInfoList, int heroTypeID = -1)
    {
        for (int i = 0; i < skillInfoList.Count; i++)
        {
            SkillInfo skillInfo = skillInfoList[i];
            if (skillInfo.m_EffectType0 == GlobalDefine.eSkillEffectType.UpProp && skillInfo.m_Type == (int)GlobalDefine.eSkillType.Buff)
            {
                if( heroTypeID != -1 )
                {
                    UnitInfo unitInfo = PlayerData.Instance.GetUnitInfoByID(heroTypeID);
                    if (Array.IndexOf(unitInfo.m_SkillArray,skillInfo.m_ID) < 0)
                        continue;

                    //这段代码的意图是，如果设置为有效时，但又没有相应buff时，则加上；否则，去掉buff
                    if (0 <= unitInfo.m_StandID && 0 < unitInfo.m_SpirtValue)
                    {
                        if (null != skillInfo.m_CachedBuff)
                        {
                            PlayerData.Instance.m_BuffLogic.AddBuff(skillInfo.m_CachedBuff);
                        } else {
                            // The first time, the buff is created from effectValue0 and buffValue0
                            // and kept in m_CachedBuff, so later toggles add and remove that same
                            // instance.
                            skillInfo.m_CachedBuff = PlayerData.Instance.m_BuffLogic.AddBuff(skillInfo.effectValue0, skillInfo.buffValue0, heroTypeID);
                        }
                    } else {
                        if (null != skillInfo.m_CachedBuff)
                        {
                            PlayerData.Instance.m_BuffLogic.RemoveBuff(skillInfo.m_CachedBuff);
                        }
                    }

                }
                else
                {
                    // Each call on this path creates a new buff and replaces the cached one.
                    skillInfo.m_CachedBuff = PlayerData.Instance.m_BuffLogic.AddBuff(skillInfo.effectValue0, skillInfo.buffValue0, heroTypeID);
                }

            }
        }

    }

    /// <summary>
    /// Returns 2 when an unlocked skill's next level is affordable and 0 when it is not; returns 1
    /// when a locked skill's level-1 row is within the main hero's level and the coins, and -1
    /// otherwise. Example: unlocked at level 3 with a level-4 cost of 500 and 600 coins gives 2.
    /// </summary>
    public int CheckSkillStatus(int id)
    {
        SkillInfo skillInfo = null;
        if (this.m_UnlockSkillList.Exists(x => x.m_ID == id))
        {
            skillInfo = this.GetSkillInfoByID(id);
            //获取当前技能升级金币
            ulong upCost = this.GetUpLeveCost(id, skillInfo.m_Level + 1);
            if( upCost <= PlayerData.Instance.ownCoins)
            {
                return 2;
            }else {
                return 0;
            }
        }
        else
        {
            skillInfo = TablesManager.Instance.GetHeroSkillInfoBySkillIDAndSkillLevel((uint)id, 1);
            if ((PlayerData.Instance.mainHeroInfo.m_Level >= skillInfo.m_UnlockLevel) && (skillInfo.m_UpCost <= PlayerData.Instance.ownCoins))
            {
                return 1;
            }
            else
            {
                return -1;
            }
        }
    }

    /// <summary>
    /// 获取技能升级
    /// <ul>
    /// id = 0表示外功，其它是技能id
    /// </ul>
    /// </summary>
    /// <param name="level"></param>
    /// <returns></returns>
    public ulong GetUpLeveCost(int id, int level)
    {
        return TablesManager.Instance.GetHeroSkillInfoBySkillIDAndSkillLevel((uint)id, (uint)level).m_UpCost;
    }
    
    /// <summary>
    /// Effect gained going from level to level + 1, at least 1. Example: 120 at level 4 and 150 at
    /// level 5 give 30; a missing next row counts as 0, so 0 - 120 is raised to 1.
    /// </summary>
    public int GetEffInCreasement(int id, int level) {
        SkillInfo a = SingletonMonoBehaviour<TablesManager>.Instance.GetHeroSkillInfoBySkillIDAndSkillLevel((uint)id, (uint)level);
        SkillInfo b = SingletonMonoBehaviour<TablesManager>.Instance.GetHeroSkillInfoBySkillIDAndSkillLevel((uint)id, (uint)(level + 1));
        return Mathf.Max(1, this._GetSkillEffVal(b) - this._GetSkillEffVal(a));
    }
    
    /// <summary>
    /// For UpProp skills effectValue0 names the buff, as in Update, so the strength is buffValue0;
    /// other skills use effectValue0, and null counts as 0.
    /// </summary>
    private int _GetSkillEffVal(SkillInfo skillInfo) {
        if (skillInfo == null) {
            return 0;
        }
        if (skillInfo.m_EffectType0 == GlobalDefine.eSkillEffectType.UpProp) {
            return skillInfo.buffValue0;
        }
        return skillInfo.effectValue0;
    }
    
    /// <summary>
    /// 技能升级
    /// <ul>
    /// id = 0表示外功，其它是技能id
    /// </ul>
    /// </summary>
    public bool SkillLevelUp(int id, int lvNum = 1, GameObject btn = null, EventDelegate.Callback<UnitInfo> cb = null) {
        JsonData postJson = null;

        // 外功升级
        if (id == 0)
        {
            UnitInfo heroInfo = PlayerData.Instance.mainHeroInfo;
            int lastLv = (int)PlayerData.Instance.mainHeroInfo.m_Level;
            // Example: level 2995 with lvNum 5 targets 3000 and is refused, while lvNum 4 reaches
            // exactly 2999 and is allowed.
            if (2999 <= lastLv || 2999 < lastLv + lvNum)
                return false;
            // 计算升级所需金币
            ulong cost = PlayerData.Instance.GetUnitorLevelUpCost(heroInfo.m_TypeID, (int)heroInfo.m_Level, (heroInfo.m_TypeID == PlayerData.HOSTER_ID), lvNum);
            if (!PlayerData.Instance.CheckResourceEnough(GlobalDefine.eResourceType.Gold, cost))
            {
                return false;
            }

            //判断是否有角色正在升级，客户端防作弊
            if (m_IsUpgrading)
            {
                return false;
            }
            else
            {
                m_IsUpgrading = true;
                m_UpgradeTapTime = Time.time;
                Debug.Log("upgrade tapped, time = " + m_UpgradeTapTime);

                PlayerData.Instance.m_LastUpgradePlayerTime = Time.time;
                PlayerData.Instance.m_ServerUpgradingPlayer = true;
                // The same lvNum and cost go to PlayerData's server-upgrade call and to
                // _ClientUpgradePlayer below.
                PlayerData.Instance.DelayedServerUpgradePlayer(PlayerData.Instance.mainHeroInfo.m_TypeID, PlayerData.Instance.mainHeroInfo, lvNum, cost);

                ///------客户端升级，保证客户端和服务端一致
                this._ClientUpgradePlayer(PlayerData.Instance.mainHeroInfo, lvNum, cost);

                //打点：新手角色升级
                Umeng.GA.SetUserLevel((int)PlayerData.Instance.mainHeroInfo.m_Level);

                return true;
            }
        }

        // 判断是否为解锁的技能
        // 寻找到的技能信息即为当前最高技能级别
        SkillInfo skillInfo = this.m_UnlockSkillList.Find(x => x.m_ID == id);
        if (null == skillInfo)
        {
            // A skill that is not yet held is fetched at level 0 and added, so upgrading is also
            // how it gets unlocked; the next row read below is then level 1.
            skillInfo = this.GetSkillInfoByID(id);
            this.m_UnlockSkillList.Add(skillInfo);
        }

        // The revive skill skips the cost check and the row copy: only its level counter rises,
        // the new level is posted and the revive notice fires.
        if (id == ConfManager.RELIVE_ID)
        {
            skillInfo.m_Level ++;
            postJson = ServerManager.Hash("skill_id", id, "to_level", skillInfo.m_Level);
            ServerManager.Instance.Post("/upgrade/skill/", null, postJson, true);

            PlayerData.Instance.OnReliveNotice();
            return true;
        }

        // Example: a skill at level 3 reads its level-4 row. If that cost exceeds the coins, false
        // is returned and a skill added above stays in the list at level 0.
        SkillInfo nextSkillInfo = TablesManager.Instance.GetHeroSkillInfoBySkillIDAndSkillLevel((uint)id, (uint)(skillInfo.m_Level + 1));
        ulong curCost = nextSkillInfo.m_UpCost;
        if (curCost > PlayerData.Instance.ownCoins)
        {
            return false;
        }

        // The held object takes the next row's values in place, so the list keeps the same
        // instance and the posted to_level is the new level.
        skillInfo.CopyFrom(nextSkillInfo);
        // 通知技能改变，应用Buff
        PlayerData.Instance.AbilityUpdateNotice(skillInfo.m_ID);

        PlayerData.Instance.ConsumeResource(GlobalDefine.eResourceType.Gold, curCost, GlobalDefine.UmengStatistics.uNull);

        postJson = ServerManager.Hash("skill_id", id, "to_level", skillInfo.m_Level);
        ServerManager.Instance.Post("/upgrade/skill/", null, postJson, true);

        return true;
    }

    /// <summary>
    /// Reads this skill's SkillDurationRate buff and the global CD rate through
    /// GameMathf.Permillage, lets ResetSkill apply them, adds the skill to the active list and then
    /// posts the use.
    /// </summary>
    public void UseSkill(SkillInfo skillInfo)
    {
        int buffValue = PlayerData.Instance.m_BuffLogic.GetBuffValue(GlobalDefine.eBuffType.SkillDurationRate, skillInfo.m_ID);
        float skillDurationRate = GameMathf.Permillage(buffValue);
        //Buff影响CD
        float cdRate = this.getCDRate();
        skillInfo.ResetSkill(cdRate, skillDurationRate);
        this.m_ApplySkillList.Add(skillInfo);
        ServerManager.Instance.Post("/use/skill/", _UseSkillCallBack, ServerManager.Hash("skillid", skillInfo.m_ID));
    }


    // 获取当前BUFF计算出来的CD效果
    private float getCDRate() {
        int skillCDRateVal = PlayerData.Instance.m_BuffLogic.GetBuffValue(GlobalDefine.eBuffType.SkillCDRate);
        float skillCDRate = GameMathf.Permillage(skillCDRateVal);
        skillCDRate = Mathf.Clamp(skillCDRate, 0, 0.5f);
        return skillCDRate;
    }

    /// <summary>
    /// Checks diamonds locally and then posts; the diamonds are spent and the cooldown is zeroed
    /// only in _OnBackClearCD when the server replies with result 0.
    /// </summary>
    public void ClearSkillCD(SkillInfo skillInfo, int costDiamond)
    {
        if (PlayerData.Instance.CheckResourceEnough(GlobalDefine.eResourceType.Diamond, (ulong)costDiamond))
        {
            this.m_CurrentSkillInfo = skillInfo;
            this.m_CostDiamondForCD = costDiamond;
            JsonData postClearSkillJson = ServerManager.Hash("skill_id", skillInfo.m_ID, "costValue", this.m_CostDiamondForCD);
            ServerManager.Instance.Post("/clean/skillCD/", this._OnBackClearCD, postClearSkillJson);
        }
        else
        {
            GamePlayUI.Instance.showDialog(false, "你的钻石数量不足。", null, false, 0);
        }
    }

    private void _OnBackClearCD(JsonData data)
    {
        if (null != data)
        {
            if (data["result"].ToString().Equals("0"))
            {
                PlayerData.Instance.ConsumeResource(GlobalDefine.eResourceType.Diamond, (ulong)this.m_CostDiamondForCD, GlobalDefine.UmengStatistics.UmengOutClearSkillCD);
                // When the skill is cooling, a zero cooldown makes the next Update reset it and
                // remove it from the active list.
                this.m_CurrentSkillInfo.m_CurrentTimeCD = 0;
            }
        }
    }

    private void _UseSkillCallBack(JsonData data)
    {
    }

    /// <summary>
    /// Each active skill has two phases. While m_Duration is 0 or more its effect runs. When
    /// m_Duration drops below 0, the stored buff and aim target are cleaned up, and m_CurrentTimeCD
    /// then counts down. At zero, m_Duration is reset to 0 and the skill leaves the list.
    /// </summary>
    public void Update()
    {
        m_DeleteSkillInfoList.Clear();
        for (int i = 0; i < m_ApplySkillList.Count; i++)
        {
            SkillInfo skillInfo = m_ApplySkillList[i];

            float deltaTime = Time.deltaTime;

            Dictionary<string, object> dataDic = skillInfo.m_CaculateDataDictionary;

            // 技能持续时间
            if (0 <= skillInfo.m_Duration)
            {
                // -1表示重复使用的技能
                if (0 < skillInfo.duration)
                {
                    // Only a skill with a positive table duration ticks down; any other skill
                    // stays active until its effect code sets m_Duration to -1, as ThunderChop
                    // does.
                    skillInfo.m_Duration -= deltaTime;
                }

                if (0 > skillInfo.m_Duration)
                {
                    // 移除Buff
                    if (dataDic.ContainsKey("buff"))
                    {
                        PlayerData.Instance.m_BuffLogic.RemoveBuff(dataDic["buff"] as BuffInfo);
                    }

                    // 去除区域触摸
                    if (dataDic.ContainsKey("trans"))
                    {
                        GameObject.Destroy((dataDic["trans"] as Transform).gameObject);
                    }
                    // Clearing the dictionary lets each effect rebuild its state from scratch when
                    // the skill next runs.
                    dataDic.Clear();

                    continue;
                }
            }
            else
            {
                // 冷却时间
                if (0 < skillInfo.m_CurrentTimeCD)
                {
                    skillInfo.m_CurrentTimeCD -= deltaTime;
                }
                else
                {
                    // Resetting m_Duration to 0 readies the skill for its next use, and the skill
                    // is queued for removal after the loop.
                    skillInfo.m_Duration = 0;
                    this.m_DeleteSkillInfoList.Add(skillInfo);
                }
                continue;
            }

            switch (skillInfo.m_EffectType0)
            {
                // The buff is built once per activation from the table row named by effectValue0,
                // with buffValue0 as its amount, and it is removed by the cleanup above.
                case GlobalDefine.eSkillEffectType.UpProp:
                    {
                        if (dataDic.ContainsKey("buff") == false)
                        {
                            BuffInfo buffInfo = TablesManager.Instance.GetBuffInfoByID((uint)skillInfo.effectValue0);
                            buffInfo.m_Value = skillInfo.buffValue0;
                            dataDic["buff"] = buffInfo;
                            PlayerData.Instance.m_BuffLogic.AddBuff(buffInfo);
                        }
                    }
                    break;

                // Stage 0 starts the hero shader and the VFX. Stage 1 waits until the shader
                // passes halfway, then hits the current monster, if any, for the level's tap
                // attack times effectValue0 (200 and 3 give 600). It then ends the effect.
                case GlobalDefine.eSkillEffectType.ThunderChop:
                    if (dataDic.ContainsKey("stage") == false)
                    {
                        dataDic["stage"] = 0;
                    }
                    int stage = (int)dataDic["stage"];
                    MainHero mainHero = FightController.Instance.mainHero;
                    if (0 == stage)
                    {
                        mainHero.PlayShader((int)eShaderAnim.eXmage, 1);
                        GameTools.PlayVfx(skillInfo.m_VFX, mainHero.transform.position);
                        dataDic["stage"] = 1;
                    }
                    else if (1 == stage && mainHero.shaderAnimProgress > 0.5f)
                    {
                        //加判断，防止场景中没有怪物
                        if (null != FightController.Instance.monster)
                        {
                            MonsterUnitor monsterUnitor = FightController.Instance.monster;
                            ulong damage = (ulong)Calculator.CalculateRealTapAtk((int)PlayerData.Instance.mainHeroInfo.m_Level, true);
                            damage *= (ulong)skillInfo.effectValue0;
                            monsterUnitor.BeAttack(damage, true, 0);
                            string stateFlyLabelKey = (0f >= damage) ?
                                "闪避" : null;

                            GameTools.AddFlyLabel(damage, 4, 1, stateFlyLabelKey);
                            iTween.ShakePosition(FightController.Instance.mockCam.gameObject, Vector3.one * 0.3f, 0.5f);
                        }

                        dataDic["stage"] = -1;
                        // m_Duration -1 sends the skill straight into the cooling branch on the
                        // next Update.
                        skillInfo.m_Duration = -1;
                    }
                    break;

                // Stage 0 shows the aim target at a random spot for duration seconds, and stage 1
                // hides it for buffValue0 seconds, then the cycle repeats. With duration 3 and
                // buffValue0 2, the target is visible for 3 s and hidden for 2 s. The TapAtkRate
                // buff is only stored here; OnTapScene adds or removes it.
                case GlobalDefine.eSkillEffectType.Weakness:
                    {
                        if (dataDic.ContainsKey("trans") == false)
                        {
                            dataDic["trans"] = this._CreateAimtrans();
                        }

                        if (dataDic.ContainsKey("time") == false)
                        {
                            dataDic["time"] = 0f;
                        }

                        if (dataDic.ContainsKey("stage") == false)
                        {
                            dataDic["stage"] = 0;
                        }

                        if (dataDic.ContainsKey("buff") == false)
                        {
                            BuffInfo buffInfo = new BuffInfo();
                            buffInfo.m_BuffType = GlobalDefine.eBuffType.TapAtkRate;
                            buffInfo.m_Value = skillInfo.effectValue0;
                            buffInfo.m_CalculateType = GlobalDefine.eBuffCalculateType.Add;
                            dataDic["buff"] = buffInfo;
                        }

                        Transform skillAimTrans = dataDic["trans"] as Transform;
                        int aimStage = (int)dataDic["stage"];
                        float time = (float)dataDic["time"];
                        float newTime = time + deltaTime;
                        if (0 == aimStage)
                        {

                            // 瞄准时初始化第一次
                            if (0 >= time)
                            {
                                Vector2[] rangeArray = ConfManager.Instance.m_Skill2RangeArray;
                                // x and y are each drawn between the first and second corners of
                                // m_Skill2RangeArray.
                                Vector3 pos = new Vector3(UnityEngine.Random.Range(rangeArray[0].x, rangeArray[1].x), UnityEngine.Random.Range(rangeArray[0].y, rangeArray[1].y), 0);
                                if (null != skillAimTrans)
                                {
                                    skillAimTrans.gameObject.SetActive(true);
                                    skillAimTrans.localPosition = pos;
                                }
                            }
                            else if (time >= skillInfo.duration)
                            {
                                // newTime, not time, is written back, so the reset to 0 makes the
                                // next frame take the first-frame branch of the new stage.
                                newTime = 0;
                                aimStage = 1;
                            }
                        }
                        else if (1 == aimStage)
                        {
                            if (0 >= time)
                            {
                                if (null != skillAimTrans)
                                {
                                    skillAimTrans.gameObject.SetActive(false);
                                }
                            }
                            else if (time >= skillInfo.buffValue0)
                            {
                                newTime = 0;
                                aimStage = 0;
                            }
                        }

                        dataDic["time"] = newTime;
                        dataDic["stage"] = aimStage;
                    }
                    break;

                // Looks up the buff row whose id equals the HeroDPSRate type value and starts it
                // at 0; each tap in OnTapScene then raises it.
                case GlobalDefine.eSkillEffectType.Powering:
                    if (dataDic.ContainsKey("buff") == false)
                    {
                        BuffInfo buffInfo = TablesManager.Instance.GetBuffInfoByID((uint)GlobalDefine.eBuffType.HeroDPSRate);
                        buffInfo.m_Value = 0;
                        dataDic["buff"] = buffInfo;
                    }
                    break;
            }
        }

        // Removal is deferred to here because removing during the index loop would shift later
        // entries and skip one.
        while (0 < m_DeleteSkillInfoList.Count)
        {
            m_ApplySkillList.Remove(m_DeleteSkillInfoList[0]);
            m_DeleteSkillInfoList.RemoveAt(0);
        }
    }

    /// <summary>
    /// 创建瞄准图
    /// </summary>
    /// <returns></returns>
    private Transform _CreateAimtrans()
    {
        Transform skillAimTrans = ConfManager.Instance.Clone<Transform>(ConfManager.Instance.m_HitRangePrefabGO, GamePlayUI.Instance.transform);
        if (null != skillAimTrans)
        {
            skillAimTrans.GetComponent<UIWidget>().depth = -10;
            skillAimTrans.gameObject.SetActive(false);
        }
        return skillAimTrans;
    }

    /// <summary>
    /// A tap adds the Weakness buff when it falls inside the visible aim target's collider bounds
    /// and removes it otherwise. Independently, each tap while Powering is active raises that buff
    /// by effectValue0 and adds it again; with effectValue0 5, three taps give 15.
    /// </summary>
    public void OnTapScene(Vector3 pos)
    {
        SkillInfo skillInfo = this.m_ApplySkillList.Find(x => x.m_EffectType0 == GlobalDefine.eSkillEffectType.Weakness);
        if (null != skillInfo)
        {
            if (skillInfo.m_CaculateDataDictionary.ContainsKey("trans") && null != skillInfo.m_CaculateDataDictionary["trans"])
            {
                Transform trans = skillInfo.m_CaculateDataDictionary["trans"] as Transform;
                if (null != trans)
                {
                    if (trans.gameObject.activeSelf && trans.GetComponent<Collider>().bounds.Contains(pos))
                    {
                        PlayerData.Instance.m_BuffLogic.AddBuff(skillInfo.m_CaculateDataDictionary["buff"] as BuffInfo);
                    }
                    else
                    {
                        PlayerData.Instance.m_BuffLogic.RemoveBuff(skillInfo.m_CaculateDataDictionary["buff"] as BuffInfo);
                    }
                }
            }
        }

        skillInfo = this.m_ApplySkillList.Find(x => x.m_EffectType0 == GlobalDefine.eSkillEffectType.Powering);
        if (null != skillInfo)
        {
            if (skillInfo.m_CaculateDataDictionary.ContainsKey("buff"))
            {
                BuffInfo buffInfo = skillInfo.m_CaculateDataDictionary["buff"] as BuffInfo;
                buffInfo.m_Value += skillInfo.effectValue0;

                skillInfo.m_CaculateDataDictionary["buff"] = buffInfo;

                PlayerData.Instance.m_BuffLogic.AddBuff(buffInfo);
            }
        }
    }

    //更新本地玩家升级信息，客户端升级
    private void _ClientUpgradePlayer(UnitInfo unitInfo, int lvNum, ulong lvupCost)
    {
        unitInfo.m_Level = ((int)unitInfo.m_Level + lvNum);
        PlayerData.Instance.ConsumeResource(GlobalDefine.eResourceType.Gold, lvupCost, GlobalDefine.UmengStatistics.uNull);
        this.m_IsUpgrading = false;

    }

}
