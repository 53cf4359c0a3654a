/*
 * Drains and restores each unlocked hero's spirit value over time and keeps the server in step.
 * Init, the re-arrange event and the unlock event each rebuild one SpirtLogicUnit per unlocked
 * hero. Update measures elapsed wall-clock time and lets each unit drain spirit in battle (the
 * main hero always counts as in battle) or regain it while resting. Update's own batch post of all
 * spirit values happens at most once per 90 seconds, and the sleep event fires for each hero whose
 * spirit reached 0. WakeUp refills a sleeping hero once the server accepts.
 */
using System;
using System.Collections.Generic;
using LitJson;
using UnityEngine;

/// <summary>
/// 精神值恢复逻辑
/// </summary>
public class SpirtLogic
{
    private int m_SyncCount;
    private float m_SyncTime;

    private List<SpirtLogicUnit> m_SpirtLogicUnitList = new List<SpirtLogicUnit>();

    private int[] m_UnitIDArray = new int[0];

    /// <summary>
    /// Stays MinValue until Init runs; while it does, Update falls back to Time.deltaTime.
    /// </summary>
    private DateTime m_LastDateTime = DateTime.MinValue;

    public void Init()
    {
        EventDelegate.Add(PlayerData.Instance.OnReArrageHero, HandleOnReArrangeUnlock);
        EventDelegate.Add(PlayerData.Instance.OnHeroUnlock, HandleOnReArrangeUnlock);
        m_UnitIDArray = PlayerData.Instance.GetUnlockHeroIDList(true);
        m_SpirtLogicUnitList.Clear();
        Array.ForEach(m_UnitIDArray, (x) =>
        {
            m_SpirtLogicUnitList.Add(SpirtLogicUnit.Create(PlayerData.Instance.GetUnitInfoByID(x)));
        });

        // Starting the wall clock here makes the first Update measure the time since Init.
        m_LastDateTime = DateTime.Now;
    }

    //重拍英雄后，重新获取英雄id
    private void HandleOnReArrangeUnlock(int typeID)
    {
        // Units are rebuilt from scratch, so each unit's partial-second m_TimeLoad is lost on
        // every re-arrange or unlock.
        m_SpirtLogicUnitList.Clear();
        m_UnitIDArray = PlayerData.Instance.GetUnlockHeroIDList(true);
        Array.ForEach(m_UnitIDArray, (x) =>
        {
            m_SpirtLogicUnitList.Add(SpirtLogicUnit.Create(PlayerData.Instance.GetUnitInfoByID(x)));
        });
    }

    public void Update()
    {
        int count = 0;
        List<int> sleepTypeIDs = new List<int>();

        float updateTimeLen = Time.deltaTime;
        //若有场景中断的情况，则此次updateTimeLen异常，故加此判断
        if (!DateTime.MinValue.Equals(m_LastDateTime))
        {
            DateTime nowDateTime = DateTime.Now;
            TimeSpan tempTimeSpan = nowDateTime.Subtract(m_LastDateTime);
            m_LastDateTime = nowDateTime;
            // Example: 30 s with no frames gives updateTimeLen 30, which a unit in battle turns
            // into 30 ticks of m_SubHP at once.
            updateTimeLen = (float)tempTimeSpan.TotalSeconds;
        }

        this.m_SpirtLogicUnitList.ForEach((x) =>
        {
            x.Update(updateTimeLen, ref count, ref sleepTypeIDs);
        });

        // Keeps the largest per-frame change count since the last post, so changes made while the
        // 90 s timer runs still trigger a post when it expires.
        this.m_SyncCount = Mathf.Max(this.m_SyncCount, count);
        if (0 < this.m_SyncCount && 0 >= this.m_SyncTime)
        {
            this.m_SyncCount = 0;
            this.m_SyncTime = 90f;
            this._SyncSpirtHP();
        }
        else
        {
            this.m_SyncTime -= updateTimeLen;
        }

        if (0 < sleepTypeIDs.Count && EventDelegate.IsValid(PlayerData.Instance.OnSleepInBattle))
        {
            for (int i = 0; i < sleepTypeIDs.Count; i++)
            {
                EventDelegate.Execute(PlayerData.Instance.OnSleepInBattle, sleepTypeIDs[i]);
            }
        }
    }

    public void SyncChararctorEnergy()
    {
        _SyncSpirtHP();
    }

    private void _SyncSpirtHP()
    {
        // Fixed 21-slot arrays: partners use slot typeID - 1 and the main hero uses slot 20.
        // Heroes whose slot would be 21 or more are left out, and unfilled slots stay 0; for
        // example, typeID 3 writes slot 2.
        int[] partnersHP = new int[21];
        int[] sleeps = new int[21];
        for (int i = 0; i < this.m_SpirtLogicUnitList.Count; i++)
        {
            SpirtLogicUnit spirtLogicUnit = this.m_SpirtLogicUnitList[i];
            int toIndex = spirtLogicUnit.m_UnitInfo.m_TypeID - 1;
            if (spirtLogicUnit.m_UnitInfo.m_TypeID == PlayerData.HOSTER_ID)
            {
                partnersHP[20] = spirtLogicUnit.m_UnitInfo.m_SpirtValue;
                sleeps[20] = (spirtLogicUnit.m_UnitInfo.m_NeedRecoveFull ? 1 : 0);
            }
            else if (toIndex < partnersHP.Length)
            {
                partnersHP[toIndex] = spirtLogicUnit.m_UnitInfo.m_SpirtValue;
                sleeps[toIndex] = (spirtLogicUnit.m_UnitInfo.m_NeedRecoveFull ? 1 : 0);
            }
        }

        JsonData syncPost = ServerManager.Hash("partners_hp", partnersHP, "sleeps", sleeps);
        ServerManager.Instance.Post("/synchronization/partnershp/", this._OnSyncHPCallback, syncPost);
    }

    private void _OnSyncHPCallback(JsonData data)
    {
        Debug.Log("syncSpirtHP Succ");
    }

    /// <summary>
    /// Does nothing for null. On server result 0 it refills spirit to m_HP, clears the sleep flag,
    /// spends m_AwakeCost awake spells, refreshes the potion label and posts the new spirit values.
    /// </summary>
    public void WakeUp(UnitInfo unitInfo)
    {
        if (null == unitInfo)
        {
            return;
        }

        JsonData post = ServerManager.Hash("partner_id", unitInfo.m_TypeID);
        ServerManager.Instance.Post("/partner/awake/", delegate(JsonData paras)
        {
            if (null != paras)
            {
                if (paras["result"].ToString().Equals("0"))
                {
                    Debug.Log(paras["result"].ToString());
                    unitInfo.m_SpirtValue = unitInfo.m_HP;
                    unitInfo.m_NeedRecoveFull = false;
                    // The wake is handed on as the sleep is, so the hero's own skill buffs apply again
                    // before the resource update refreshes the rows.
                    EventDelegate.Execute(PlayerData.Instance.OnSleepInBattle, unitInfo.m_TypeID);
                    PlayerData.Instance.ConsumeResource(GlobalDefine.eResourceType.AwakeSpell, (ulong)unitInfo.m_AwakeCost, GlobalDefine.UmengStatistics.uNull);
                    GamePlayUI.Instance.PotionCountLabel.text = PlayerData.Instance.GetResourceNum(GlobalDefine.eResourceType.AwakeSpell).ToString();
                    PlayerData.Instance.m_SpirtLogic._SyncSpirtHP();
                }
            }

        }, post);
    }

}

/// <summary>
/// 精神值更新单位
/// </summary>
public class SpirtLogicUnit
{
    public float m_TimeLoad;
    public UnitInfo m_UnitInfo;
    public bool m_IsSync;

    /// <summary>
    /// In battle, spirit above 0 drops by m_SubHP per whole accumulated second and the fraction is
    /// kept: m_TimeLoad 2.4 with m_SubHP 5 removes 10 and leaves 0.4. Reaching 0 marks the hero for
    /// full recovery and reports it as asleep. Out of battle, spirit rises by m_AddHP up to m_HP
    /// whenever m_TimeLoad reaches 1, and any excess time is dropped. Each change adds 1 to
    /// syncCnt.
    /// </summary>
    public void Update(float deltaTime, ref int syncCnt, ref List<int> sleepTypeIDs)
    {
        int syncSpirtCnt = syncCnt;
        this.m_IsSync = false;
        UnitInfo unitInfo = this.m_UnitInfo;
        int heroTypeID = unitInfo.m_TypeID;
        bool isInBattle = PlayerData.Instance.IsHeroInBattle(heroTypeID);
        //主角不会回复
        if (heroTypeID == PlayerData.HOSTER_ID)
        {
            isInBattle = true;
        }

        if (isInBattle)
        {
            if (0 < unitInfo.m_SpirtValue)
            {
                this.m_TimeLoad += deltaTime;
                if (1f <= this.m_TimeLoad)
                {
                    int times = (int)this.m_TimeLoad;
                    this.m_TimeLoad = this.m_TimeLoad % 1f;
                    unitInfo.m_SpirtValue -= unitInfo.m_SubHP * times;
                    unitInfo.m_SpirtValue = Mathf.Max(0, unitInfo.m_SpirtValue);
                    this.m_IsSync = true;
                    syncSpirtCnt++;
                    if (0 == unitInfo.m_SpirtValue)
                    {
                        unitInfo.m_NeedRecoveFull = true;
                        sleepTypeIDs.Add(unitInfo.m_TypeID);
                    }
                }
            }
        }
        else
        {
            if (unitInfo.m_SpirtValue < unitInfo.m_HP)
            {
                this.m_TimeLoad += deltaTime;
                if (1 <= this.m_TimeLoad)
                {
                    this.m_TimeLoad = 0;
                    unitInfo.m_SpirtValue += unitInfo.m_AddHP;
                    unitInfo.m_SpirtValue = Mathf.Min(unitInfo.m_HP, unitInfo.m_SpirtValue);
                    this.m_IsSync = true;
                    syncSpirtCnt++;
                    if (unitInfo.m_SpirtValue == unitInfo.m_HP)
                    {
                        unitInfo.m_NeedRecoveFull = false;
                    }
                }
            }
        }

        syncCnt = syncSpirtCnt;
    }

    public static SpirtLogicUnit Create(UnitInfo unitInfo)
    {
        SpirtLogicUnit spirtLogicUnit = new SpirtLogicUnit();
        spirtLogicUnit.m_TimeLoad = 0;
        spirtLogicUnit.m_UnitInfo = unitInfo;
        return spirtLogicUnit;
    }

}
