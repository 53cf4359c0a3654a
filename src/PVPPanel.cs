/*
 * Drives the PVP arena popup. On Start it registers itself with the player's PVP logic, routes
 * every button to one click dispatcher, and opens the tab chosen by the popup's _data: 1 opens
 * rewards, 2 opens ranking, and anything else opens challenges. Each tab switch goes through
 * RefreshData, which fills the challenge, bonus or ranking rows from the PVP logic's cached lists
 * or from asynchronous requests, and dataUpDict records which lists have already arrived. Update
 * runs every frame to swap the cooldown and challenge-times widgets, tick the reward countdown and
 * push challenge availability into the rows. OnDisable drops the resource subscription and
 * restores the surrounding HUD.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

public class PVPPanel : SuperPopupViewer
{
    /// <summary>
    /// Invoked from OnDisable, so it fires every time the panel is disabled, not only when the
    /// close button is pressed.
    /// </summary>
    public EventDelegate.Callback OnExited ;
    /// <summary>
    /// Keyed by list index; true means that list has been received at least once, so RefreshData
    /// can render the cached copy instead of waiting for a request. onChallengesResponse sets key 0
    /// and onRankingListResponse sets key 1.
    /// </summary>
    public Dictionary<int, bool> dataUpDict = new Dictionary<int, bool>();
    public GameObject challengesBtn;
    public GameObject rewardBtn;
    public GameObject heroRankBtn;
    public GameObject closeBtn;
    public GameObject lookReportBtn;
    public GameObject challengeTimeTrans;
    public GameObject challengeCDTrans;
	public GameObject mPrivacyPolicyBtn;
    public UILabel myrankLabel;
    public UILabel challengeTimeslabel;
    public UILabel challengeCDlabel;
    public UILabel bonusTimeslabel;
    public UILabel hosterLevellabel;
    public UISprite nowRankRewardIcon;
    public UISprite PlayerAvatarIcon;
    public UILabel nowRankRewardlabel;
    public Transform tabPanel0;
    public Transform tabPanel1;
    public Transform tabPanel2;
    /// <summary>
    /// These three row arrays are filled in Start from the matching tab panel when the inspector
    /// leaves them empty.
    /// </summary>
    public UsrItem[] challengeItems;
    public UsrItem[] rankingItems;
    public PvpBonuItem[] bonusItems;
    public BattleReportPanel battleReportUI;
    public UILabel diamondlabel;
    public UILabel pvpMedalLabel;

    public GameObject m_GetPVPMedalGO;
    public GameObject m_PVPMedalEffectGO;
    public UILabel m_LabelFlyMedal = null;

    /// <summary>
    /// Sprite of the active tab button; a tab switch greys the previous sprite and whitens the new
    /// one.
    /// </summary>
    UISprite currentSelectedTab;

    /// <summary>
    /// Last availability pushed into the challenge rows, so Update only touches the rows when the
    /// value flips.
    /// </summary>
    bool canChallengeBtns = true;

    void Start()
    {
        // Lets the PVP logic reach this panel.
        SingletonMonoBehaviour<PlayerData>.Instance.m_PVPLogic.m_PVPPanel = gameObject.GetComponent<PVPPanel>();
        // Every child anchor is pointed at the UI camera current at start-up.
        var anchors = GetComponentsInChildren<UIAnchor>();
        if (anchors != null && anchors.Length > 0)
        {
            Array.ForEach(anchors, x =>
            {
                x.uiCamera = UICamera.currentCamera;
            });
        }

        if (challengeItems == null || challengeItems.Length == 0)
        {
            challengeItems = tabPanel0.GetComponentsInChildren<UsrItem>();
        }
        if (bonusItems == null || bonusItems.Length == 0)
            bonusItems = tabPanel1.GetComponentsInChildren<PvpBonuItem>();
        if (rankingItems == null || rankingItems.Length == 0)
            rankingItems = tabPanel2.GetComponentsInChildren<UsrItem>();
        // All buttons share one handler that picks its branch by comparing the clicked object with
        // each field.
        UIEventListener.Get(challengesBtn).onClick = onButtonClickHandler;
        UIEventListener.Get(rewardBtn).onClick = onButtonClickHandler;
        UIEventListener.Get(heroRankBtn).onClick = onButtonClickHandler;
        UIEventListener.Get(closeBtn).onClick = onButtonClickHandler;
        UIEventListener.Get(lookReportBtn).onClick = onButtonClickHandler;
        UIEventListener.Get(challengeTimeTrans).onClick = onButtonClickHandler;
        UIEventListener.Get(challengeCDTrans).onClick = onButtonClickHandler;
		// The privacy and medal buttons are optional and are wired only when assigned.
		if (mPrivacyPolicyBtn != null)
		{
			UIEventListener.Get(mPrivacyPolicyBtn).onClick = onPrivacyPolicy;
		}
        if (null != m_GetPVPMedalGO)
        {
            UIEventListener.Get(m_GetPVPMedalGO).onClick = onButtonClickHandler;
        }

        // An empty dictionary forces the first visit to each tab to request fresh data.
        dataUpDict.Clear();
        // Rows may challenge only when the cooldown is zero or below and at least one attempt
        // remains: cooldown 0 with 3 attempts gives true, and a cooldown of 12 gives false.
        canChallengeBtns = SingletonMonoBehaviour<PlayerData>.Instance.m_PVPLogic.m_CurrentChallengeCD <= 0 &&
            SingletonMonoBehaviour<PlayerData>.Instance.m_PVPLogic.m_ChallengeTimes > 0;
        Array.ForEach(challengeItems, x => x.challengeAbled = canChallengeBtns);
        hosterLevellabel.text = SingletonMonoBehaviour<PlayerData>.Instance.m_PlayerName;
        // All tabs start grey; the dispatcher call below whitens the selected one.
        var inactiveClr = Color.grey;
        challengesBtn.GetComponent<UISprite>().color = inactiveClr;
        rewardBtn.GetComponent<UISprite>().color = inactiveClr;
        heroRankBtn.GetComponent<UISprite>().color = inactiveClr;

        // The matching removal is in OnDisable; the three direct calls seed the labels before any
        // update arrives.
        EventDelegate.Add(SingletonMonoBehaviour<PlayerData>.Instance.OnResourceUpdate, onResourceUpHandler);
        onResourceUpHandler(GlobalDefine.eResourceType.Diamond);
        onResourceUpHandler(GlobalDefine.eResourceType.Honor);
        onResourceUpHandler(GlobalDefine.eResourceType.Revial);


        // A null _data counts as "0" and a non-numeric value falls back to challenges. Opening on
        // ranking also disables the challenge and reward tab colliders, so the user stays on that
        // tab.
        int type = 0;
        if (int.TryParse(_data == null ? "0" : _data.ToString(), out type))
        {
            if (type == 1)
            {
                onButtonClickHandler(rewardBtn);
            }
            else if (type == 2)
            {
                onButtonClickHandler(heroRankBtn);
                challengesBtn.GetComponent<Collider>().enabled = false;
                rewardBtn.GetComponent<Collider>().enabled = false;
            }
            else
            {
                onButtonClickHandler(challengesBtn);
            }
        }
        else
        {
            onButtonClickHandler(challengesBtn);
        }
        SingletonMonoBehaviour<PlayerData>.Instance.m_PVPLogic.ResetPvpAvatar(SingletonMonoBehaviour<PlayerData>.Instance.m_PVPAvatar);

        // The flying medal label stays hidden until a reward response shows it.
        if (null != m_LabelFlyMedal)
        {
            m_LabelFlyMedal.gameObject.SetActive(false);
        }
    }

    void OnDisable()
    {
        EventDelegate.Remove(SingletonMonoBehaviour<PlayerData>.Instance.OnResourceUpdate, onResourceUpHandler);
        if (OnExited != null)
            OnExited.Invoke();
        SingletonMonoBehaviour<ConfManager>.Instance.m_TopLeftMenuGO.SetActive(true);
        var levelID = SingletonMonoBehaviour<PlayerData>.Instance.currentLevelID;
        // The loot list returns only for levels above 35 that are multiples of 5: 40 shows it,
        // while 35 and 36 do not.
        if (levelID > 35 && levelID % 5 == 0)
            GamePlayUI.Instance.SceneLootList.SetActive(true);
    }

    /// <summary>
    /// Refreshes only the label for the given resource type; any other type is ignored.
    /// </summary>
    void onResourceUpHandler(GlobalDefine.eResourceType resType)
    {
        if (resType == GlobalDefine.eResourceType.Diamond)
        {
            diamondlabel.text = SingletonMonoBehaviour<PlayerData>.Instance.m_Gems.ToString();
        }
        else if (resType == GlobalDefine.eResourceType.Honor)
        {
            pvpMedalLabel.text = SingletonMonoBehaviour<PlayerData>.Instance.m_PVPLogic.m_PVPMedal.ToString();
        }
        else if (resType == GlobalDefine.eResourceType.Revial)
        {
            GamePlayUI.Instance.revialCountLabel.text = string.Empty + SingletonMonoBehaviour<PlayerData>.Instance.revialValue;
        }
    }

    /// <summary>
    /// The first matching branch wins and unknown objects are ignored. Each tab branch shows
    /// exactly one of the three panels and then refreshes that list.
    /// </summary>
    void onButtonClickHandler(GameObject button)
    {
        if (challengesBtn == button)
        {
            // The old tab is greyed only when it differs from the clicked one, so clicking the
            // active tab again keeps it white and still refreshes.
            if (currentSelectedTab != null && currentSelectedTab.gameObject != button)
            {
                currentSelectedTab.color = Color.grey;
            }
            tabPanel0.gameObject.SetActive(true);
            tabPanel1.gameObject.SetActive(false);
            tabPanel2.gameObject.SetActive(false);
            currentSelectedTab = button.GetComponent<UISprite>();
            currentSelectedTab.color = Color.white;
            RefreshData(0);
        }
        else if (rewardBtn == button)
        {
            if (currentSelectedTab != null && currentSelectedTab.gameObject != button)
            {
                currentSelectedTab.color = Color.grey;
            }
            tabPanel0.gameObject.SetActive(false);
            tabPanel1.gameObject.SetActive(true);
            tabPanel2.gameObject.SetActive(false);
            currentSelectedTab = button.GetComponent<UISprite>();
            currentSelectedTab.color = Color.white;
            RefreshData(1);
        }
        else if (heroRankBtn == button)
        {
            if (currentSelectedTab != null && currentSelectedTab.gameObject != button)
            {
                currentSelectedTab.color = Color.grey;
            }
            tabPanel0.gameObject.SetActive(false);
            tabPanel1.gameObject.SetActive(false);
            tabPanel2.gameObject.SetActive(true);
            currentSelectedTab = button.GetComponent<UISprite>();
            currentSelectedTab.color = Color.white;
            RefreshData(2);
        }
        else if (closeBtn == button)
        {
            GamePlayUI.Instance.ClosePopup(gameObject);
        }
        else if (lookReportBtn == button)
        {
            battleReportUI.Show();
        }
        else if (challengeCDTrans == button)
        {
            SingletonMonoBehaviour<PlayerData>.Instance.m_PVPLogic.ClearChallengeCD();
        }
        else if (challengeTimeTrans == button)
        {
            SingletonMonoBehaviour<PlayerData>.Instance.m_PVPLogic.AddChallengeTimes();
        }
        else if (m_GetPVPMedalGO == button)
        {
            _OnRequestPVPMedal();
        }
    }

    /// <summary>
    /// Locks the medal button before posting: a server-time deadline ten minutes ahead drives the
    /// countdown label, and a Time.time stamp drives the re-enable check in Update. The request is
    /// posted even when the button field is null.
    /// </summary>
    void _OnRequestPVPMedal()
    {
        if (null != m_GetPVPMedalGO)
        {
            // Lock button
            DateTime now = SingletonMonoBehaviour<ServerManager>.Instance.now;
            GamePlayUI.Instance.m_GetRewardCD = now.AddMinutes(10);
            GamePlayUI.Instance.lastClickPVPMedalTime = Time.time;
            m_GetPVPMedalGO.GetComponent<UIButton>().isEnabled = false;
        }

        SingletonMonoBehaviour<ServerManager>.Instance.Post(
            "/pvp/accept_time_reward/",
            _OnResponsePVPMedal,
            null,
            true);
    }

    /// <summary>
    /// Acts only on result "0". A null or failed response leaves the button locked until Update's
    /// 600-second check passes. The label flies 200 units up from the effect's position over one
    /// second and is hidden by _OnFlyFinished.
    /// </summary>
    void _OnResponsePVPMedal(LitJson.JsonData data)
    {
        if (data != null)
        {
			if(data["result"].ToString().Equals("0"))
			{
                ulong count = ulong.Parse(data["data"]["count"].ToString());
                m_LabelFlyMedal.transform.localPosition = m_PVPMedalEffectGO.transform.localPosition;
                m_LabelFlyMedal.gameObject.SetActive(true);
                m_LabelFlyMedal.text = "+" + count.ToString();
                TweenPosition tp = TweenPosition.Begin(
                                m_LabelFlyMedal.gameObject,
                                1f,
                                new Vector3(m_PVPMedalEffectGO.transform.localPosition.x, m_PVPMedalEffectGO.transform.localPosition.y + 200f, m_PVPMedalEffectGO.transform.localPosition.z)
                                );

                tp.SetOnFinished(_OnFlyFinished);
                
				// A zero count still shows "+0" but grants nothing; a positive count is added as
				// Honor, which also refreshes pvpMedalLabel through onResourceUpHandler.
				if(count > 0)
				{
					SingletonMonoBehaviour<PlayerData>.Instance.AddResource(GlobalDefine.eResourceType.Honor, count, GlobalDefine.UmengStatistics.uNull);
                    SingletonMonoBehaviour<PlayerData>.Instance.NoticeResUpdate(GlobalDefine.eResourceType.Honor);
                    GameTools.AddRewardFlyLabel(count);
                    // Spawns five effect copies 0.1 seconds apart.
                    StartCoroutine(_CreatePVPMedalEffect(5, 0.1f));
				}
			}
        }
    }

    void _OnFlyFinished()
    {
        m_LabelFlyMedal.gameObject.SetActive(false);
    }

    /// <summary>
    /// Spawns num copies of the effect prefab under the medal label, each set to move from a fixed
    /// start to the label's origin. It then waits 600 seconds and re-enables the medal button.
    /// </summary>
    IEnumerator _CreatePVPMedalEffect(int num, float delayTimer)
    {
        int count = 0;
        while (count < num)
        {
            GameObject go = NGUITools.AddChild(pvpMedalLabel.gameObject, m_PVPMedalEffectGO);
            MedalEffectItem medalEffectItem = go.GetComponent<MedalEffectItem>();
            if (null != medalEffectItem)
            {
                medalEffectItem.startPos = new Vector3(-97f, -416f, 0f);
                medalEffectItem.targetPos = Vector3.zero;
            }

            yield return new WaitForSeconds(delayTimer);
            count++;
        }

        yield return new WaitForSeconds(600f);
        if (null != m_GetPVPMedalGO)
        {
            m_GetPVPMedalGO.GetComponent<UIButton>().isEnabled = true;
        } 
    }

    /// <summary>
    /// For list 0 the cached challenges are always rendered at once, and on the first visit an
    /// asynchronous request also re-renders them through the same callback. List 1 is synchronous.
    /// List 2 renders the cache only when flagged, otherwise it waits for the request. Rows beyond
    /// a list's length receive null and hide themselves.
    /// </summary>
    private void RefreshData(int type)
    {
        if (type == 0)
        {
            if (dataUpDict.ContainsKey(type) && dataUpDict[type])
            {
                onChallengesResponse(SingletonMonoBehaviour<PlayerData>.Instance.m_PVPLogic.GetChallenges());
            }
            else
            {
                onChallengesResponse(SingletonMonoBehaviour<PlayerData>.Instance.m_PVPLogic.GetChallenges());
                SingletonMonoBehaviour<PlayerData>.Instance.m_PVPLogic.GetChallengesAsnc(onChallengesResponse);
            }
        }
        else if (type == 1)
        {
            var items = SingletonMonoBehaviour<PlayerData>.Instance.m_PVPLogic.GetPVPBonus();
            for (int i = 0; i < bonusItems.Length; i++)
            {
                bonusItems[i].data = i < items.Count ? items[i] : null;
            }
        }
        else if (type == 2)
        {
            if (dataUpDict.ContainsKey(type) && dataUpDict[type])
            {
                onRankingListResponse(SingletonMonoBehaviour<PlayerData>.Instance.m_PVPLogic.GetRankList());
            }
            else
                SingletonMonoBehaviour<PlayerData>.Instance.m_PVPLogic.GetRankListAsnc(onRankingListResponse);
        }
    }

    /// <summary>
    /// Comparing this to null uses Unity's overloaded equality to catch a destroyed panel, because
    /// an asynchronous reply can arrive after the popup has closed.
    /// </summary>
    void onChallengesResponse(List<PlayerInfo> players)
    {
        if (null == this)
        {
            return;
        }

        if (this.gameObject == null || !gameObject.activeSelf)
        {
            return;
        }
        myrankLabel.text = SingletonMonoBehaviour<PlayerData>.Instance.m_PVPLogic.self.m_RankNo.ToString();
        challengeTimeslabel.text = SingletonMonoBehaviour<PlayerData>.Instance.m_PVPLogic.m_ChallengeTimes.ToString();

        var nowReward = SingletonMonoBehaviour<PlayerData>.Instance.m_PVPLogic.GetRankAward(SingletonMonoBehaviour<PlayerData>.Instance.m_PVPLogic.self.m_RankNo);
        if(nowReward != null)
        {
            nowRankRewardIcon.spriteName = nowReward.m_SpriteName;
            // The hourly rate shown is twice the table number, so an m_Number of 15 displays 30.
            nowRankRewardlabel.text = nowReward.m_Number * 2 + "/小时";
        }
        for (int i = 0; i < challengeItems.Length; i++)
        {
            challengeItems[i].data = i < players.Count ? players[i] : null;
            bool canChallenge = true;
            // Only the first three rows can lose their button. A rank above 10 hides all three,
            // rank 10 also hides all three, and rank 9 hides rows 0 and 1 but keeps row 2. Ranks 1
            // to 8 keep every row.
            if (i < 3)
            {
                if (SingletonMonoBehaviour<PlayerData>.Instance.m_PVPLogic.self.m_RankNo > 10 && i < 3)
                    canChallenge = false;
                else if (SingletonMonoBehaviour<PlayerData>.Instance.m_PVPLogic.self.m_RankNo == 10 && i <= 2)
                    canChallenge = false;
                else if (SingletonMonoBehaviour<PlayerData>.Instance.m_PVPLogic.self.m_RankNo == 9 && i <= 1)
                    canChallenge = false;
            }
            challengeItems[i].canChallenge = canChallenge;
        }
        dataUpDict[0] = true;
    }

    void onRankingListResponse(List<PlayerInfo> players)
    {
        // Unlike onChallengesResponse, only the active state is checked here.
        if (!gameObject.activeSelf)
        {
            return;
        }

        for (int i = 0; i < rankingItems.Length; i++)
        {
            rankingItems[i].data = i < players.Count ? players[i] : null;
        }
        dataUpDict[1] = true;
    }

    void Update()
    {
        if (null != m_GetPVPMedalGO)
        {
            // Re-evaluated every frame, so the button is enabled once 600 seconds of Time.time
            // have passed since the last claim, whatever other code set.
            m_GetPVPMedalGO.GetComponent<UIButton>().isEnabled = Time.time - GamePlayUI.Instance.lastClickPVPMedalTime >= 600;
        }
        bool can = false;
        // Shows the remaining time while the server clock has not passed the deadline and blanks
        // the label after it. The deadline lives on GamePlayUI, so it survives reopening the
        // panel.
        bonusTimeslabel.text = GamePlayUI.Instance.m_GetRewardCD.CompareTo(SingletonMonoBehaviour<ServerManager>.Instance.now) >= 0 ? GameTools.Format2TimeStr(GamePlayUI.Instance.m_GetRewardCD.Subtract(SingletonMonoBehaviour<ServerManager>.Instance.now)) : string.Empty;
        // While a cooldown runs, the cooldown widget replaces the attempts widget, with the
        // seconds truncated to an integer.
        if (SingletonMonoBehaviour<PlayerData>.Instance.m_PVPLogic.m_CurrentChallengeCD > 0)
        {
            challengeTimeTrans.SetActive(false);
            challengeCDTrans.SetActive(true);
            challengeCDlabel.text = GameTools.Format2TimeStr((int)SingletonMonoBehaviour<PlayerData>.Instance.m_PVPLogic.m_CurrentChallengeCD);
            can = false;
        }
        else
        {
            challengeCDTrans.SetActive(false);
            challengeTimeTrans.SetActive(true);
            challengeTimeslabel.text = SingletonMonoBehaviour<PlayerData>.Instance.m_PVPLogic.m_ChallengeTimes.ToString();
            can = SingletonMonoBehaviour<PlayerData>.Instance.m_PVPLogic.m_ChallengeTimes > 0;
        }
        if (canChallengeBtns != can)
        {
            Array.ForEach(challengeItems, x => x.challengeAbled = can);
            canChallengeBtns = can;
        }
    }

	void onPrivacyPolicy(GameObject btn)
	{
		Application.OpenURL("http://www.game-studio.example/privacy-policy.html");
	}
}
