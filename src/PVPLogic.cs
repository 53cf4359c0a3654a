/*
 * Holds the client-side PVP state and drives its server round trips. Init loads challenge counts,
 * medals and timestamps from JSON and works out the remaining challenge cooldown, which Update
 * then counts down by frame time. Challenge posts an attack and stores the target. The reply buffs
 * that target, spends a challenge and enters the fight. OnPVPResult removes those buffs and posts
 * the outcome. Its reply updates the rank, grants honor and shows the result popup, then the PVP
 * panel, whose exit leaves the fight. Opponent lists, top ranks and battle logs are fetched into
 * cached lists that the getters return.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

public class PVPLogic
{
    public PlayerInfo m_SelfPlayerInfo;
    /// <summary>
    /// Remaining challenges: reduced when an attack reply succeeds and raised after a paid
    /// purchase.
    /// </summary>
    public int m_ChallengeTimes;
    public ulong m_PVPMedal;
    /// <summary>
    /// Refilled and sorted by rank on each GetChallengesAsnc reply; GetChallenges returns this same
    /// instance.
    /// </summary>
    private List<PlayerInfo> m_TargetPlayerInfoList = new List<PlayerInfo>();
    /// <summary>
    /// Refilled and sorted by rank on each GetRankListAsnc reply.
    /// </summary>
    private List<PlayerInfo> m_TopRankPlayerInfoList = new List<PlayerInfo>();
    private List<ItemInfo> m_PVPBonusItemInfoList = new List<ItemInfo>();
    public List<BattleLogInfo> m_BattleLogInfoList = new List<BattleLogInfo>();

    private System.DateTime m_LastChallengeDateTime = new System.DateTime();
    /// <summary>
    /// Count of extra challenges already bought; it sets the price of the next one.
    /// </summary>
    private int m_AddChallengeNums;
    private System.DateTime m_LastTimedRewardDateTime = new System.DateTime();

    public PVPPanel m_PVPPanel;
    /// <summary>
    /// Seconds until the next challenge is allowed; Challenge refuses while this is positive.
    /// </summary>
    public float m_CurrentChallengeCD;
    /// <summary>
    /// Outcome of the last fight, held between OnPVPResult and the server reply so the reply can
    /// choose the honor amount and the popup.
    /// </summary>
    private bool m_PVPResult;
    /// <summary>
    /// -1 means the server has not reported a level, and AccountCheckLocal skips its check in that
    /// case.
    /// </summary>
    private int m_PlayerLevelFromServer = -1;
    /// <summary>
    /// Set by Challenge; the attack reply handler and OnPVPResult both act on this player.
    /// </summary>
    public PlayerInfo m_CurrentChallengedUser;
    private TimeSpan m_RewardCD = new TimeSpan();

    /// <summary>
    /// Set by AccountCheckLocal when the local hero level is at least five above the level the
    /// server reported.
    /// </summary>
    public bool m_CheatConfirm;

    public void Init(LitJson.JsonData data)
    {
        // A missing challenge count defaults to zero, while the other keys below are read without
        // a presence check.
        if (data.Keys.Contains("chanllenge_num"))
            m_ChallengeTimes = int.Parse(data["chanllenge_num"].ToString());
        else
            m_ChallengeTimes = 0;
        
        m_PVPMedal = ulong.Parse(data["pvp_medal"].ToString());

        m_LastChallengeDateTime = GameTools.Parse2DateTime(data["last_challenge_datetime"].ToString());
        m_LastTimedRewardDateTime = GameTools.Parse2DateTime(data["last_timed_reward_datetime"].ToString());

        m_AddChallengeNums = int.Parse(data["add_chanllenge_num"].ToString());

        m_SelfPlayerInfo = new PlayerInfo();
        m_SelfPlayerInfo.m_BossID = 98;
        m_SelfPlayerInfo.m_Name = SingletonMonoBehaviour<PlayerData>.Instance.m_PlayerName;

        // The cooldown is 300 seconds from the last challenge, clamped at zero. A challenge 120 s
        // ago leaves 180 s; one 400 s ago leaves 0.
        double delta = ServerManager.Instance.now.Subtract(m_LastChallengeDateTime).TotalSeconds;
        m_CurrentChallengeCD = (float)System.Math.Max(0, 300 - delta);

    }

    public PlayerInfo self
    {
        get
        {
            return m_SelfPlayerInfo;
        }
    }

    public bool isPvpOpen
    {
        get
        {
            // PVP opens once the main hero's level reaches the configured PVP level limit.
            return (int)SingletonMonoBehaviour<PlayerData>.Instance.mainHeroInfo.m_Level >= ConfManager.PVP_LIMIT_LEVEL;
        }
    }

    public List<ItemInfo> GetPVPBonus()
    {
        return m_PVPBonusItemInfoList;
    }

    public List<PlayerInfo> GetChallenges()
    {
        return m_TargetPlayerInfoList;
    }

    public delegate void PlayerInfoResponseDeleage(List<PlayerInfo> user);

    /// <summary>
    /// Fetches opponents with GET. A reply updates the player's own rank, records the server-side
    /// level if the reply has one, rebuilds the list sorted by rank number and passes it to the
    /// callback. A null reply leaves the list and the callback untouched.
    /// </summary>
    public void GetChallengesAsnc(PlayerInfoResponseDeleage callback)
    {
        SingletonMonoBehaviour<ServerManager>.Instance.Get("/pvp/getTargetPlayers/", (LitJson.JsonData paras) =>
        {
            if (paras != null)
            {
                // Cleared only after a reply arrives, so callers keep the previous list until
                // then.
                m_TargetPlayerInfoList.Clear();
                LitJson.JsonData rankListOB = paras["data"];

                m_SelfPlayerInfo.m_RankNo = int.Parse(rankListOB["rank_num"].ToString());

                // Stored for AccountCheckLocal; when the key is absent, the previous value is
                // kept.
                if (rankListOB.Keys.Contains("playerlevel"))
                {
                    m_PlayerLevelFromServer = int.Parse(rankListOB["playerlevel"].ToString());
                }

                for (int i = 0; i < rankListOB["rankList"].Count; i++)
                {
                    PlayerInfo playerInfo = PlayerInfo.Parse(rankListOB["rankList"][i]);
                    m_TargetPlayerInfoList.Add(playerInfo);
                }
                // Ascending by rank number, so rank 1 comes first.
                m_TargetPlayerInfoList.Sort((PlayerInfo x, PlayerInfo y) =>
                {
                    if (x.m_RankNo > y.m_RankNo)
                        return 1;
                    else if (x.m_RankNo == y.m_RankNo)
                        return 0;
                    else
		                return -1;
                });
                if (callback != null) {callback(m_TargetPlayerInfoList);}
            }
        });
    }

    public List<PlayerInfo> GetRankList()
    {
        return m_TopRankPlayerInfoList;
    }

    /// <summary>
    /// Same flow as GetChallengesAsnc, but it posts to the top-rank endpoint and captures no level.
    /// </summary>
    public void GetRankListAsnc(PlayerInfoResponseDeleage callback)
    {
        SingletonMonoBehaviour<ServerManager>.Instance.Post("/pvp/getTopRank/", (LitJson.JsonData paras) =>
        {
            if (paras != null)
            {
                m_TopRankPlayerInfoList.Clear();
                LitJson.JsonData rankListOB = paras["data"];

                // A rank_num entry that reads as null sets the player's rank to 1.
                if (rankListOB["rank_num"] == null)
                {
                    m_SelfPlayerInfo.m_RankNo = 1;
                }
                else
                {
                    m_SelfPlayerInfo.m_RankNo = int.Parse(rankListOB["rank_num"].ToString());
                }

                for (int i = 0; i < rankListOB["rankList"].Count; i++)
                {
                    PlayerInfo playerInfo = PlayerInfo.Parse(rankListOB["rankList"][i]);
                    m_TopRankPlayerInfoList.Add(playerInfo);
                }
                m_TopRankPlayerInfoList.Sort((PlayerInfo x, PlayerInfo y) =>
                {
                    if (x.m_RankNo > y.m_RankNo)
                        return 1;
                    else if (x.m_RankNo == y.m_RankNo)
                        return 0;
                    else
		                return -1;
                });
                // Also skips delegates whose Target is null, as with static methods.
                if (callback != null && callback.Target != null) { callback(m_TopRankPlayerInfoList); }
            }
        });
    }

    /// <summary>
    /// Counts the cooldown down only while PVP is open. The value may end slightly below zero,
    /// which Challenge treats as ready.
    /// </summary>
    public void Update()
    {
        if (!isPvpOpen)
        {
            return;
        }

        if (m_CurrentChallengeCD > 0)
        {
            m_CurrentChallengeCD -= Time.deltaTime;
        }
    }

    /// <summary>
    /// Flat price of 10 diamonds. The local balance is checked first, then a confirm dialog is
    /// shown, and only a reply without an error deducts the diamonds and zeroes the cooldown.
    /// </summary>
    public void ClearChallengeCD()
    {
        ulong diamond = 10;

        if (!SingletonMonoBehaviour<PlayerData>.Instance.CheckResourceEnough(GlobalDefine.eResourceType.Diamond, diamond))
        {
            GamePlayUI.Instance.showDialog(false, "你的钻石数量不足。");
            return;
        }
        string desp = SingletonMonoBehaviour<TablesManager>.Instance.GetLanguageCNByKey("buy_challengeCD_dailog");
        desp = string.Format(desp, diamond);
        GamePlayUI.Instance.ShowBuyConfirm(desp, () => {
            ServerManager.Instance.Post("/pvp/clean_challenge_cd/", (LitJson.JsonData paras) =>
            {
                // An empty error string marks success; diamonds are spent locally only after the
                // server accepts.
                if (paras != null && string.IsNullOrEmpty(paras["error"].ToString()))
                {
                    SingletonMonoBehaviour<PlayerData>.Instance.ConsumeResource(GlobalDefine.eResourceType.Diamond, diamond, GlobalDefine.UmengStatistics.UmengOutPvpClearCD);
                    m_CurrentChallengeCD = 0;
                }
            });
        });
    }
    public void AddChallengeTimes()
    {
        // The price grows by 10 for each purchase already made: with two bought, the next costs
        // (2+1)*10 = 30 diamonds.
        ulong diamond = (ulong)(m_AddChallengeNums + 1) * 10;
        if (!SingletonMonoBehaviour<PlayerData>.Instance.CheckResourceEnough(GlobalDefine.eResourceType.Diamond, diamond))
        {
            GamePlayUI.Instance.showDialog(false, "你的钻石数量不足。");
            return;
        }
        string desp = SingletonMonoBehaviour<TablesManager>.Instance.GetLanguageCNByKey("buy_challengeTimes_dailog");
        desp = string.Format(desp, diamond);
        GamePlayUI.Instance.ShowBuyConfirm(desp, () => {
            ServerManager.Instance.Post("/pvp/add_challenge_num/", (LitJson.JsonData paras) =>
            {
                if (paras != null && string.IsNullOrEmpty(paras["error"].ToString()))
                {
                    // Raised on success, so the next purchase costs 10 more.
                    m_AddChallengeNums++;
                    SingletonMonoBehaviour<PlayerData>.Instance.ConsumeResource(GlobalDefine.eResourceType.Diamond, diamond, GlobalDefine.UmengStatistics.UmengOutPvpClearCD);
                    m_ChallengeTimes++;
                }
            });
        });
    }

    /// <summary>
    /// Called when a fight ends. It removes the buffs added when the attack was accepted, records
    /// the outcome and posts it with the target and tap counts. It needs m_CurrentChallengedUser,
    /// which Challenge sets.
    /// </summary>
    public void OnPVPResult(bool succ, int playerID, int tapTimes, int critalTimes)
    {
        m_CurrentChallengedUser.RemoveBuffAll();

        m_PVPResult = succ;
        
        LitJson.JsonData resultData = ServerManager.Hash("result", succ == true ? 1 : 0,
                                                        "target_id", playerID,
                                                        "tap_count", tapTimes,
                                                        "crital_count", critalTimes,
                                                        "lowRank", m_CurrentChallengedUser.m_RankNo < self.m_RankNo ? 0 : 1);

        ServerManager.Instance.Post("/pvp/result/", _OnPVPResultBack, resultData,false);


    }

    /// <summary>
    /// Runs when the result popup closes. It opens the PVP panel and hooks the panel's exit to
    /// leave the fight; ResetPvpAvatar updates this same panel.
    /// </summary>
    private void _OnCloseResultPanel()
    {
        m_PVPPanel = GamePlayUI.Instance.showPopup<PVPPanel>("PVP", m_PVPResult);
        m_PVPPanel.OnExited += _OnExitPVPPanel;
    }

    /// <summary>
    /// Runs the success steps of _OnPVPResultBack without a server reply or a rank update: 100
    /// honor on a win and 50 on a loss, the result popup, a 300-second cooldown and the statistics.
    /// </summary>
    public void OnPVPResultBack()
    {
        int honorValue = m_PVPResult ? 100 : 50;
        SingletonMonoBehaviour<PlayerData>.Instance.AddResource(GlobalDefine.eResourceType.Honor, (ulong)honorValue, GlobalDefine.UmengStatistics.uNull);
        SingletonMonoBehaviour<PlayerData>.Instance.NoticeResUpdate(GlobalDefine.eResourceType.Honor);

        PVPResultPanel rp = GamePlayUI.Instance.showPopup<PVPResultPanel>("PvpResult", m_PVPResult);
        rp.onClose += _OnCloseResultPanel;

        m_CurrentChallengeCD = 300;

        Calculator.DoStatistics(false, GlobalDefine.Statistics.TotalPvpTimes, 1);
        if (m_PVPResult)
        {
            Calculator.DoStatistics(false, GlobalDefine.Statistics.TotalPvpWins, 1);
        }
    }

    /// <summary>
    /// Handles the reply to the result post. On success (empty error) it updates the rank, grants
    /// honor, shows the result popup, restarts the 300-second cooldown and counts one fight, plus
    /// one win if the fight was won. On failure it shows the server error if there is one, then a
    /// dialog whose action returns to login.
    /// </summary>
    private void _OnPVPResultBack(LitJson.JsonData data)
    {
        if (data != null && string.IsNullOrEmpty(data["error"].ToString()))
        {
            m_SelfPlayerInfo.m_RankNo = int.Parse(data["data"]["rank_num"].ToString());
            int honorValue = m_PVPResult ? 100 : 50;
            SingletonMonoBehaviour<PlayerData>.Instance.AddResource(GlobalDefine.eResourceType.Honor, (ulong)honorValue, GlobalDefine.UmengStatistics.uNull);
            SingletonMonoBehaviour<PlayerData>.Instance.NoticeResUpdate(GlobalDefine.eResourceType.Honor);

            var rp = GamePlayUI.Instance.showPopup<PVPResultPanel>("PvpResult", m_PVPResult);
            rp.onClose += _OnCloseResultPanel;

            m_CurrentChallengeCD = 300;

            Calculator.DoStatistics(false, GlobalDefine.Statistics.TotalPvpTimes, 1);
            if(m_PVPResult)
            {
                Calculator.DoStatistics(false, GlobalDefine.Statistics.TotalPvpWins, 1);
            }
        }
        else
        {
            if (data != null)
            {
                GamePlayUI.Instance.showDialog(true, data["error"].ToString());
            }
            else
            {
                ZMDebug.Log("ServerMessage Error!!!!!!!!!!!!");
            }
            // Shown in both failure cases, after the error dialog when one exists.
            GamePlayUI.Instance.showDialog(false, "您的网络有问题，请重新登录！", () =>
            {
                PlayerData.BackLogin();
            }, true);
        }

    }

    private void _OnExitPVPPanel()
    {
        SingletonMonoBehaviour<FightController>.Instance.ExitPVP();
    }

	/// <summary>
	/// Refuses while the cooldown is positive or no challenges remain. Otherwise it posts the
	/// attack and returns true before any reply arrives; the challenge is spent only in the reply
	/// handler.
	/// </summary>
	public bool Challenge (PlayerInfo playerInfo)
    {
        if (m_CurrentChallengeCD > 0)
        {
            ZMDebug.Log("challenge Cd..." + m_CurrentChallengeCD);
            return false;
        }
        if (m_ChallengeTimes <= 0)
        {
            ZMDebug.Log("Challenge Times..." + m_ChallengeTimes);
            return false;
        }

        SingletonMonoBehaviour<ServerManager>.Instance.Post("/pvp/attack/", _BackChallengehandler, ServerManager.Hash("targetid", playerInfo.m_ID), false);

        // The reply handler reads this target, so it must match the attack in flight.
        m_CurrentChallengedUser = playerInfo;

        return true;
    }

    private void _BackChallengehandler(LitJson.JsonData data)
    {
        // A result of "0" means the attack was accepted.
        if (data != null && data["result"].ToString().Equals("0"))
        {
            // These buffs are removed again in OnPVPResult.
            m_CurrentChallengedUser.AddBuffAll();
            // Clamped so the count stays at zero or above.
            m_ChallengeTimes = Mathf.Max(0, m_ChallengeTimes - 1);

            SingletonMonoBehaviour<FightController>.Instance.EnterPVP(m_CurrentChallengedUser);
        }
        else if (data != null)
        {
            // A rejected attack shows the error and returns to login when the dialog's action
            // runs; a null reply does nothing.
            GamePlayUI.Instance.showDialog(true, data["error"].ToString(), () =>
            {
                PlayerData.BackLogin();
            });
        }
    }

    /// <summary>
    /// Clears the battle log at once, then refills it from the reply when result is "0" and calls
    /// cb. Any other reply leaves the list empty and does not call cb.
    /// </summary>
    public void GetPVPReports(EventDelegate.Callback cb)
    {
        m_BattleLogInfoList.Clear();
        SingletonMonoBehaviour<ServerManager>.Instance.Post("/pvp/fight_result_list/", (LitJson.JsonData paras) =>
        {
            if (paras != null && paras["result"].ToString().Equals("0"))
            {
                LitJson.JsonData array = paras["data"];
                for (int i = 0; i < array.Count; ++i )
                {
                    BattleLogInfo battleLogInfo = BattleLogInfo.Parse(array[i]);
                    m_BattleLogInfoList.Add(battleLogInfo);
                }
                if (cb != null)
                {
                    cb();
                }
            }
        });
    }

    /// <summary>
    /// Looks up the rank reward row for rankID and returns the item of the row's first reward, with
    /// that reward's value as the quantity. Returns null when no row matches.
    /// </summary>
    public ItemInfo GetRankAward(int rankID)
    {
        PVPTimerRewardTable pvpTimerRewardTable = SingletonMonoBehaviour<TablesManager>.Instance.GetPVPRankRewardTable((uint)rankID);
        if (pvpTimerRewardTable == null) { return null; }
        ItemInfo itemInfo = SingletonMonoBehaviour<TablesManager>.Instance.GetItemInfoByID((uint)pvpTimerRewardTable.m_RewardInfoArray[0].m_Type);
        itemInfo.m_Number = pvpTimerRewardTable.m_RewardInfoArray[0].m_Value;

        return itemInfo;

    }

    /// <summary>
    /// Coroutine. After an optional delay, it flags a mismatch when the local hero level is five or
    /// more above the server-reported level (for example, local 45 against server 40) and shows a
    /// dialog whose action returns to login. It does nothing if the server never sent a level.
    /// </summary>
    public IEnumerator AccountCheckLocal(float delay = 2)
    {
        // Reset first, so an earlier flag does not stay set during the wait.
        m_CheatConfirm = false;
        if (delay != 0)
        {
            yield return new WaitForSeconds(delay);
        }
        if (m_PlayerLevelFromServer != -1 && (int)SingletonMonoBehaviour<PlayerData>.Instance.mainHeroInfo.m_Level - m_PlayerLevelFromServer >= 5)
        {
            ZMDebug.Log("level diff = " + ((int)SingletonMonoBehaviour<PlayerData>.Instance.mainHeroInfo.m_Level - m_PlayerLevelFromServer));
            m_CheatConfirm = true;
            GamePlayUI.Instance.showDialog(true, "响应时间超时，请重新登录~~\n欢迎你来提供反馈：", () =>
            {
                PlayerData.BackLogin();
            });
        }
        
    }

    /// <summary>
    /// Updates the avatar icon only on an open panel; with no panel or no icon it does nothing.
    /// </summary>
    public void ResetPvpAvatar(int pvpAvatar)
    {
        if (null == m_PVPPanel) { return; }
        if (null != m_PVPPanel.PlayerAvatarIcon)
        {
            m_PVPPanel.PlayerAvatarIcon.spriteName = GetPvpAvatar(pvpAvatar);
        }
    }

    /// <summary>
    /// Maps the three known avatar constants to their sprite names; any other value gets the
    /// default round icon.
    /// </summary>
    public string GetPvpAvatar(int pvpAvatar)
    {
        if (pvpAvatar == PlayerData.PVP_AVATAR_DALUOSI)
        {
            return "pvpicon02";
        }
        else if (pvpAvatar == PlayerData.PVP_AVATAR_WUYAOWANG)
        {
            return "pvpicon01";
        }
        else if (pvpAvatar == PlayerData.PVP_AVATAR_MEIMO)
        {
            return "pvpicon03";
        }
        else
        {
            return "round-icon37";
        }
        
    }
}
