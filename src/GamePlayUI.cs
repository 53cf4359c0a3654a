/*
 * Runs the in-game HUD: Start wires NGUI click handlers and subscribes to PlayerData events, then
 * Update polls input and refreshes coins, DPS, tap rate, boss buttons, fades and queued work every
 * frame. Popups are created from Resources under popupContainer, while confirm and message dialogs
 * are moved into DailogContainer and tracked so the same one is not stacked. A tutorial of seven
 * steps (indexes 0–6 of m_TutorFinishedArray) advances by toggling marker GameObjects and checking
 * their activeSelf, with curTutorNo naming the step on screen and each finished step posted to the
 * server. Three level icons are rotated with iTween as the level rises, and broadcast and chat
 * messages wait in queues until their display is free. Most state is read from the PlayerData,
 * ConfManager and FightController singletons, so Start must run after they exist.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using LitJson;
using UnityEngine;

public class GamePlayUI : MonoBehaviour {
	/// <summary>
	/// Cached by the Instance getter, which fills it through FindObjectOfType the first time it is
	/// read while null.
	/// </summary>
	private static GamePlayUI _Instance;
	public GameObject bottomUITrans;
	[NonSerialized]
	public TweenPosition bottomUITP;
	/// <summary>
	/// Index i of menuButtons selects menuPanels[i]; onClickMenuTabBtn finds the index with
	/// Array.IndexOf, so both arrays must have the same order and length.
	/// </summary>
	public GameObject[] menuButtons;
	public GameObject[] menuPanels;
	public UILabel[] menuLabels;
	/// <summary>
	/// Slot i shows skill i of the main hero's m_SkillArray; UpdateAbilities hides slots with no
	/// skill or a level-0 skill.
	/// </summary>
	public SkillIcon[] skillIcons;
	public GameObject closeBtn;
	public GameObject SkillPanel;

	public GameObject settingBtn;
	public GameObject achievebBtn;
	public GameObject mailBtn;
	public GameObject RankingBtn;
	public GameObject eventBtn;

	public GameObject RevialLabel;
	public GameObject CoinLabel;

	public GameObject TapDPSSprite;
	public GameObject TeamDPSSprite;
	public GameObject TapDPSicon;
	public GameObject TeamDPSicon;
	public GameObject DiamondSprite;

	public GameObject ZiplinEventViewer;
	public GameObject ZEAddDiamond;
	public GameObject ZEAddGold;
	public GameObject ZEAddRevial;

	/// <summary>
	/// Three-slot strip for previous, current and next level. onMoveComplete rotates the array
	/// elements, so index 0..2 always means left..right position, not a fixed sprite.
	/// </summary>
	public UISprite[] levelIcons;
	public GameObject LevelIconBackGround;
	public UISprite[] SceneLootIcon;

	public GameObject fightBossButton;
	public GameObject giveUpBossButton;
	public GameObject SettingButton;

	public GameObject CollectCashBtn;
	public GameObject NewItemCheckNode;
	public GameObject SceneLootList;

	public GameObject NoEnoughGemWarning;
	public UILabel coinsLabel;
	public UILabel allDpsLabel;
	public UILabel teamDpsLabel;
	public UILabel allCoinsLabel;
	public UILabel revialCountLabel;
	public UILabel DiamondCountLabel;
	public UILabel OfflineCashLabel;
	public UILabel ZiplinEventAddDiamondLabel;
	public UILabel ZiplinEventAddGoldLabel;
	public UILabel ZiplinEventAddRevialdLabel;
	public UILabel PotionCountLabel;
	public UILabel currentDPSLabel;
	public UILabel tapAtkDpsLabel;
	public UILabel heroDPSLabel;
	public UILabel sceneNameLabel;
	public Transform screenMaskTrans;
	public Transform beginChallenge;
	public Transform challengeFail;
	public Transform dpslabelTrans;
	public Transform coinTrans;
	public Transform waveTrans;
	public Transform popupContainer;
	public Transform DailogContainer;
	/// <summary>
	/// Elements 0, 1 and 2 back the abilityCanUp, herosCanUp and newEquipmentAvailable properties,
	/// so the list needs at least three entries before Start sets them.
	/// </summary>
	public List<GameObject> newHintList;

	public GameObject TutorClsBtn;
	public GameObject FirstTouchTutor;
	public GameObject First6Gold1;
	public GameObject First6Gold2;
	public GameObject First60Gold1;
	public GameObject First60Gold2;
	public GameObject First60Gold3;
	public GameObject First60Gold4;
	public GameObject First60Gold5;
	public GameObject First60Gold6;
	public GameObject First60Gold7;
	public GameObject First60Gold8;
	public GameObject First800Gold1;
	public GameObject First800Gold2;
	public GameObject First800Gold3;
	public GameObject First800Gold4;
	public GameObject FirstItem1;
	public GameObject FirstItem2;
	public GameObject FirstItem3;
	public GameObject FirstItem4;
	public GameObject FirstItem5;
	public GameObject FirstItem6;
	public GameObject FirstItem7;
	public GameObject FirstItem8;
	public GameObject FirstPVP;
	public GameObject FirstPrestige1;
	public GameObject FirstPrestige2;
	public GameObject FirstPrestige3;
	public GameObject DraggingArea1;
	public GameObject DraggingArea2;
	public Transform PlayerSkillScrollView;
	public Transform CompanionScrollView;

	/// <summary>
	/// -1 while no tutorial step is shown; otherwise 0..6, the index into m_TutorFinishedArray that
	/// onCloseTutor marks and reports.
	/// </summary>
	private int curTutorNo = -1;
	public UIAtlas Atlas1;
	public UIAtlas Atlas2;
	[NonSerialized]
	public ulong showCoins;
	[NonSerialized]
	public Vector3 coinsPosition;
	/// <summary>
	/// Lerp factor for refreshcoins; it grows each step and is reset to 0.5 once the shown coins
	/// equal the real total.
	/// </summary>
	private float tprogress = 0.5f;
	/// <summary>
	/// Countdown for UpdateShowCoin. It is checked before being decremented and reset to 6 on
	/// firing, so after the first cycle CoinsUpNotice is forced on every seventh call even when the
	/// display has not reached the total.
	/// </summary>
	private int upcnt = 6;
	/// <summary>
	/// Snapshot of the strip in its starting order; UpdateLevelIcon puts it back as levelIcons when
	/// the level returns to 1.
	/// </summary>
	private UISprite[] initLevelIcons;
	private Vector3[] initLevelIconsPoses;
	/// <summary>
	/// -1 means no fade is running; otherwise the Time.time of the last fade step in
	/// ziplinEventViewerFadeOut.
	/// </summary>
	public float ZEVFadingOutTime = -1f;
	private UIWidget ZEVWidget;
	public EquipmentPanel epScript;
	public FactionWarPanel m_FactionWarPanelScript;
	/// <summary>
	/// -999 means no pending item switch; any other value is the time of the last switch, which
	/// switchItemCheck waits one second after.
	/// </summary>
	public float switchCountDown = -999f;
	/// <summary>
	/// Time of the last menu interaction, read by FoldBottomUI; -1 turns auto-folding off until the
	/// next RegisterLastTap().
	/// </summary>
	public float LastestTapTime = 0;
	/// <summary>
	/// Frame countdowns: delayedChecks runs its work when checkInterval hits 0, updateCheatChecks
	/// when cheatCheckInterval does.
	/// </summary>
	private int checkInterval = 0;
	private int cheatCheckInterval = 0;
	public DateTime m_GetRewardCD = DateTime.Now;
	/// <summary>
	/// Transforms whose tip tween is playing; showTweenTips ignores a second request for the same
	/// one until its tween ends.
	/// </summary>
	private List<Transform> tweeningTrans = new List<Transform>();
	private int FirstTouchCount = 0;
	public GameObject CompanionFullWarning;
	public BroadcastController broadcastController;
	public BroadcastChat broadcastChat;
	/// <summary>
	/// Five chat lanes; Start adds them to BroadcastsChatList in this order, so lane i pairs with
	/// broadcastChat.ChatLabel[i] and IfBroadcasting[i].
	/// </summary>
	private Queue<string> BroadcastsChat0 = new Queue<string>();
	private Queue<string> BroadcastsChat1 = new Queue<string>();
	private Queue<string> BroadcastsChat2 = new Queue<string>();
	private Queue<string> BroadcastsChat3 = new Queue<string>();
	private Queue<string> BroadcastsChat4 = new Queue<string>();
	public List<Queue<string>> BroadcastsChatList = new List<Queue<string>>();
	/// <summary>
	/// Per menu button: true once tweenOnFinish has faded it in and until it fades it back out.
	/// </summary>
	private bool[] firstIn;
	public GameObject mMailButtonGO;
	public MailManager mMailManager;
	public Transform mExchangeRoot;
	public Transform mLoadingRoot;
	public GameObject mChat;
	public GameObject mAutoAttackGO;
	public Transform mAutoAttackRoot;
	public bool mUseAutoAttack = false;
	public UILabel mLabelAutoAttack;

	/// <summary>
	/// Number of ShowLoading calls not yet matched by HideLoading; the loading root hides only when
	/// it is back to 0.
	/// </summary>
	private int mReferenceCount = 0;
	public Transform mChatRoot;
	private string nowlevelinfoName;
	private int currentPanelIndex = -1;
	public iOS_IAP m_iOS_IAP;
	private ulong _soldierDps;
	[NonSerialized]
	public int coinCount;
	[NonSerialized]
	public bool FirstItemStep4Ready;

	/// <summary>
	/// Starts at -60 so the first BroadcastCheckServer call is already 60 seconds past it and asks
	/// the server at once.
	/// </summary>
	private float lastBroadcastCheckTime = -60f;
	/// <summary>
	/// Broadcasts and BroadcastPlaytimes are filled and emptied in pairs and must stay the same
	/// length.
	/// </summary>
	public Queue<string> Broadcasts = new Queue<string>();
	public Queue<int> BroadcastPlaytimes = new Queue<int>();
	public float lastClickPVPMedalTime {
		get;
		set;
	}

	void Start () {
		// Lane order here sets lane indexes for AddChatMessage and PlayChatMessageList.
		BroadcastsChatList.Add(BroadcastsChat0);
		BroadcastsChatList.Add(BroadcastsChat1);
		BroadcastsChatList.Add(BroadcastsChat2);
		BroadcastsChatList.Add(BroadcastsChat3);
		BroadcastsChatList.Add(BroadcastsChat4);
		lastClickPVPMedalTime = -600f;
		screenMaskTrans.gameObject.SetActive(false);
		beginChallenge.gameObject.SetActive(false);
		challengeFail.gameObject.SetActive(false);

		// The tween stays disabled until a fold or unfold needs it, so the panel does not move at
		// scene start.
		bottomUITP = bottomUITrans.GetComponent<TweenPosition>();
		bottomUITP.enabled = false;
		UIEventListener.Get(closeBtn).onClick = onCloseHandler;
		UIEventListener.Get(CollectCashBtn).onClick  = onCollectCash;
		UIEventListener.Get(fightBossButton).onClick = onBeatBossHandler;
		UIEventListener.Get(giveUpBossButton).onClick = onLeaveBossHandler;
		UIEventListener.Get(TutorClsBtn).onClick = onCloseTutor;
		UIEventListener.Get(CompanionFullWarning).onClick = onCloseWarning;

		Array.ForEach<SkillIcon>(skillIcons, (SkillIcon x) => {
			UIEventListener.Get(x.gameObject).onClick = ClickSkillIconHandler;
		});
		Array.ForEach<GameObject>(menuButtons, (GameObject x) => { 
			UIEventListener.Get(x).onClick = onClickMenuTabBtn;
		});
		// Every menu button must carry a TweenAlpha; tweenOnFinish drives it later.
		for (int i = 0; i < menuButtons.Length; i++)
		{
			TweenAlpha tta = menuButtons[i].GetComponent<TweenAlpha>();
			tta.enabled = false;
			firstIn = new bool[menuButtons.Length];
			firstIn[i] = false;
		}
		// Opening tab 0 here also runs OpenBottomUI and RegisterLastTap, so auto-folding starts
		// counting from scene start.
		onClickMenuTabBtn(menuButtons[0]);
		fightBossButton.SetActive(false);
		giveUpBossButton.SetActive(false);

		// Kept in this object's local space so coin effects can fly to the coin label.
		coinsPosition = this.transform.InverseTransformPoint(coinTrans.position);
		coinsLabel.text = GameTools.FormatNum(SingletonMonoBehaviour<PlayerData>.Instance.ownCoins);
		allCoinsLabel.text = GameTools.FormatNum(SingletonMonoBehaviour<PlayerData>.Instance.ownCoins);
		DiamondCountLabel.text = string.Empty + SingletonMonoBehaviour<PlayerData>.Instance.m_Gems;

		// These setters only toggle newHintList objects, clearing every hint at start.
		herosCanUp = false;
		abilityCanUp = false;
		newEquipmentAvailable = false;
		// The lambda drops the event argument and calls UpdateAbilities with its default, so
		// unlocking any ability rebuilds every skill slot.
		EventDelegate.Add(SingletonMonoBehaviour<PlayerData>.Instance.OnAbilityUnlock, () => UpdateAbilities());
		EventDelegate.Add(SingletonMonoBehaviour<PlayerData>.Instance.OnReLive, onReliveHandler);
		EventDelegate.Add(SingletonMonoBehaviour<PlayerData>.Instance.OnVsModeChanged, HandlerOnVsMode);
		UpdateAbilities();
		// Starting the shown value equal to the real total keeps refreshcoins from animating at
		// scene start.
		showCoins = SingletonMonoBehaviour<PlayerData>.Instance.ownCoins;
		SkillPanel.SetActive(true);
		// Taken before any rotation, so the snapshot holds the strip in scene order with its scene
		// positions.
		initLevelIcons = new UISprite[] { levelIcons[0], levelIcons[1], levelIcons[2] };
		initLevelIconsPoses = new Vector3[]{ levelIcons[0].transform.localPosition, levelIcons[1].transform.localPosition, levelIcons[2].transform.localPosition };

		// The collect button stays only when there is offline cash to take.
		if (SingletonMonoBehaviour<PlayerData>.Instance.m_OfflineCash > 0)
		{
			OfflineCashLabel.text = string.Empty + GameTools.FormatNum(SingletonMonoBehaviour<PlayerData>.Instance.m_OfflineCash);
		} else {
			CollectCashBtn.SetActive(false);
		}

		ZiplinEventViewer.SetActive(false);
		ZEVWidget = ZiplinEventViewer.GetComponent<UIWidget>();
		// When every tutorial step is already passed, the whole tutorial container (the parent of
		// FirstTouchTutor) is destroyed; noTutorActived then finds FirstTouchTutor null and
		// returns true.
		if (SingletonMonoBehaviour<PlayerData>.Instance.IsAllPassed()) {
			GameObject dirGO = Instance.FirstTouchTutor.transform.parent.gameObject;
			if (null != dirGO) {
				Destroy(dirGO);
			}
		}

		showSceneLootList();
		// Passing true makes the first fetched batch play as soon as it arrives.
		BroadcastCheckServer(true);
		UIEventListener.Get(mMailButtonGO).onClick = OnOpenMail;
		mMailButtonGO.SetActive(false);
		// Runs for the life of this component, asking for mail every 180 seconds.
		StartCoroutine(RequestNewMail(180.0f));
		if (null != mLoadingRoot) {
			mLoadingRoot.gameObject.SetActive(false);
		}

		mChat.gameObject.SetActive(false);
		UIEventListener.Get(mChat).onClick = onChatShow;
		if(null != mChatRoot){
			mChatRoot.gameObject.SetActive(false);
		}
		
		UIEventListener.Get(mAutoAttackGO).onClick = _OnAutoAttack;
		
		// Only these pay types subscribe to the logout event.
		if(VerInfo.Instance.m_payType == VerInfo.payType.dangle
		   || VerInfo.Instance.m_payType == VerInfo.payType.cc
		   || VerInfo.Instance.m_payType == VerInfo.payType.huawei)
		{
			SDK360Listener.onLogOut += HandleonLogOut;
		}
	}
	
	/// <summary>
	/// On a "true" result the handler removes itself from the static event before loading the
	/// Welcome scene, so it is not called again on this destroyed instance.
	/// </summary>
	void HandleonLogOut (string result) {

		if("true".Equals(result))
		{
			SDK360Listener.onLogOut -= HandleonLogOut;
			Application.LoadLevel("Welcome");
		}
	}
	
	/// <summary>
	/// PVP and CampBoss hide the campaign HUD and leave only the give-up button; any other mode
	/// restores it. Tab label 3 is tinted red after the others are reset to white.
	/// </summary>
	void HandlerOnVsMode() {
		GlobalDefine.VSMode vsmode = SingletonMonoBehaviour<PlayerData>.Instance.vsMode;
		if(vsmode == GlobalDefine.VSMode.PVP || vsmode == GlobalDefine.VSMode.CampBoss) {
			CloseBottomUI();
			coinTrans.gameObject.SetActive(false);
			Array.ForEach<UILabel>(menuLabels, (UILabel x) => { x.color = new Color(0.5f, 0.5f, 0.5f);});
			Array.ForEach<UISprite>(levelIcons, (UISprite x) => { x.gameObject.SetActive(false);});
			LevelIconBackGround.SetActive(false);
			Array.ForEach<GameObject>(menuButtons, (GameObject x) => { x.SetActive(false);});
			fightBossButton.gameObject.SetActive(false);
			giveUpBossButton.gameObject.SetActive(true);
			waveTrans.gameObject.SetActive(false);
			coinsLabel.gameObject.SetActive(false);
			return;
		}
		
		OpenBottomUI();
		coinTrans.gameObject.SetActive(true);
		Array.ForEach<UILabel>(menuLabels, (UILabel x) => { x.color = new Color(1f,1f,1f);});
		menuLabels[3].color = new Color(1f, 0.1f, 0.1f);
		Array.ForEach<UISprite>(levelIcons, (UISprite x) => { x.gameObject.SetActive(true);});
		LevelIconBackGround.SetActive(true);
		Array.ForEach<GameObject>(menuButtons, (GameObject x) => { x.SetActive(true);});
		// The wave display shows only while no boss can be challenged, matching
		// refreshChallengeBossStatus.
		waveTrans.gameObject.SetActive(!SingletonMonoBehaviour<PlayerData>.Instance.canChallengeBoss);
		coinsLabel.gameObject.SetActive(true);
	}
	
	/// <summary>
	/// After a relive the skill slots are rebuilt and the offline-cash button is hidden.
	/// </summary>
	void onReliveHandler () {
		UpdateAbilities();
		CollectCashBtn.SetActive(false);
	}
	
	/// <summary>
	/// Copies the hero's skill ids, then walks every icon slot: slot i shows when a skill i exists
	/// and its level is above 0. With 3 skills and 5 slots, slots 3 and 4 are always hidden.
	/// </summary>
	public void UpdateAbilities(int abilityid = -1){
		List<int> sk = new List<int>(SingletonMonoBehaviour<PlayerData>.Instance.mainHeroInfo.m_SkillArray);
		for(int i = 0; i < skillIcons.Length; i++){
			if (i < sk.Count) {
				int skillid = sk[i];
				SkillInfo info = SingletonMonoBehaviour<PlayerData>.Instance.m_SkillLogic.GetSkillInfoByID(skillid);
				if (info.m_Level > 0) {
					skillIcons[i].gameObject.SetActive(true);
					skillIcons[i].info = info;
				} else {
					skillIcons[i].gameObject.SetActive(false);
				}
			} else {
				skillIcons[i].gameObject.SetActive(false);
			}
		}
	}
	
	/// <summary>
	/// A skill on cooldown and not running offers a paid cooldown clear through ShowBuyConfirm.
	/// Apart from that, a usable skill is used at once, counted in statistics, and passed to step 3
	/// of the skill tutorial.
	/// </summary>
	void ClickSkillIconHandler(GameObject button) {
		SkillIcon icon = button.GetComponent<SkillIcon>();
		if (icon.info.m_CurrentTimeCD > 0 && icon.info.m_Duration <= 0) {
			string inf = SingletonMonoBehaviour<TablesManager>.Instance.GetLanguageCNByKey("char_confirm_CD");
			int cdCost = Calculator.CalculateClearSkillCDCost(icon.info.m_CurrentTimeCD);
			inf = string.Format(inf, cdCost);
			Instance.ShowBuyConfirm(inf, () => {SingletonMonoBehaviour<PlayerData>.Instance.m_SkillLogic.ClearSkillCD(icon.info, cdCost);});
		}
		if (!icon.info.canUse) {
			return;
		}
		SingletonMonoBehaviour<PlayerData>.Instance.m_SkillLogic.UseSkill(icon.info);
		Calculator.DoStatistics(false, GlobalDefine.Statistics.TotalSkillUsed);
		Instance.SkillFirstUnlock(3);
	}

	/// <summary>
	/// Each flag is stored only as the active state of its newHintList object, so reading it
	/// returns what is on screen.
	/// </summary>
	public bool abilityCanUp{
		set { newHintList[0].gameObject.SetActive(value); }
		get { return newHintList[0].gameObject.activeSelf; }
	}
	
	public bool herosCanUp{
		set { newHintList[1].gameObject.SetActive(value); }
		get { return newHintList[1].gameObject.activeSelf; }
	}
	
	public bool newEquipmentAvailable{
		set { newHintList[2].gameObject.SetActive(value); }
		get { return newHintList[2].gameObject.activeSelf; }
	}

	/// <summary>
	/// Type 0 writes the tap label and type 1 the team label; any other type changes nothing.
	/// </summary>
	public void UpdateDps(ulong value, int type) {
		if (type == 0) {
			allDpsLabel.text = "点击：" + GameTools.FormatNum(value);
		} else if (type == 1) {
			teamDpsLabel.text = "每秒：" + GameTools.FormatNum(value);
		}
	}

	/// <summary>
	/// Resets every icon to white at normal scale, then enlarges only the chosen one to 1.2 and
	/// makes it fully opaque.
	/// </summary>
	void SelectNow(int idx)
	{
		foreach (UISprite sp in levelIcons)
		{
			sp.color = Color.white;
			sp.transform.localScale = Vector3.one;
		}
		levelIcons[idx].color = Color.white;
		levelIcons[idx].transform.localScale = Vector3.one * 1.2f;
		levelIcons[idx].alpha = 1f;
	}
	
	public static GamePlayUI Instance{
		get
		{
			if (_Instance == null)
			{
				_Instance = FindObjectOfType(typeof(GamePlayUI)) as GamePlayUI;
			}
			return _Instance;
		}
	}

	/// <summary>
	/// iTween calls this when the left icon has jumped to the right slot. It relabels that icon
	/// with the next level, then rotates the array left: [A,B,C] becomes [B,C,A], so indexes again
	/// follow screen order.
	/// </summary>
	void onMoveComplete(object l)
	{
		LevelInfo li = l as LevelInfo;
		levelIcons[0].spriteName = li.m_IconName;
		levelIcons[0].GetComponentInChildren<UILabel>().text = li.m_ID.ToString();
		levelIcons[0].transform.localScale = Vector3.one;

		UISprite temp = levelIcons[0];
		levelIcons[0] = levelIcons[1];
		levelIcons[1] = levelIcons[2];
		levelIcons[2] = temp;
	}
	
	/// <summary>
	/// False until a level above 1 has been drawn once; after that each UpdateLevelIcon call
	/// animates instead of setting the icons directly.
	/// </summary>
	private bool isFirst = false;
	/// <summary>
	/// For levels above 1 the strip shows previous, current and next. The first time it sets them
	/// directly; later calls slide the strip left one place and let onMoveComplete relabel the
	/// right slot. Levels 0 and 1 restore the starting strip.
	/// </summary>
	public void UpdateLevelIcon(){
		LevelInfo li = null;
		uint levelid = SingletonMonoBehaviour<PlayerData>.Instance.currentLevelID;
		uint prelevid = levelid;
		uint nexlevid = levelid;
		if (levelid > 1) {
			prelevid -= 1;
			nexlevid += 1;
			li = SingletonMonoBehaviour<ConfManager>.Instance.GetLevelInfoByID(levelid);
			LevelInfo preLevInfo = SingletonMonoBehaviour<ConfManager>.Instance.GetLevelInfoByID(prelevid);
			LevelInfo nexLevInfo = SingletonMonoBehaviour<ConfManager>.Instance.GetLevelInfoByID(nexlevid);
			if (!isFirst) {
				levelIcons[0].spriteName = preLevInfo.m_IconName;
				levelIcons[0].GetComponentInChildren<UILabel>().text = prelevid.ToString();

				levelIcons[1].spriteName = li.m_IconName;
				levelIcons[1].GetComponentInChildren<UILabel>().text = levelid.ToString();

				levelIcons[2].spriteName = nexLevInfo.m_IconName;
				levelIcons[2].GetComponentInChildren<UILabel>().text = nexlevid.ToString();
				SelectNow(1);
			} else {
				// Slot 2's position is kept before the moves start, because slot 0's icon is sent
				// there once it has shrunk.
				Vector3 initpos2 = levelIcons[2].transform.localPosition;
				iTween.ScaleTo(levelIcons[2].gameObject, iTween.Hash("scale", Vector3.one * 1.2f, "time", 0.6f));
				iTween.MoveTo(levelIcons[2].gameObject, iTween.Hash("position", levelIcons[1].transform.localPosition, "time", 0.6f, "islocal", true));

				iTween.ScaleTo(levelIcons[1].gameObject, iTween.Hash("scale", Vector3.one, "time", 0.6f));
				iTween.MoveTo(levelIcons[1].gameObject, iTween.Hash("position", levelIcons[0].transform.localPosition, "time", 0.6f, "islocal", true));

				iTween.ScaleTo(levelIcons[0].gameObject, iTween.Hash("scale", Vector3.zero, "time", 0.3f));
				// The 0.3 s delay matches the shrink time, so the left icon jumps to the right
				// only after it is invisible, then onMoveComplete runs with the next level's info.
				iTween.MoveTo(levelIcons[0].gameObject, iTween.Hash("position", initpos2, "time", 0.1f, "delay", 0.3f, "islocal", true,
				                                                    "oncomplete", "onMoveComplete", "oncompletetarget", this.gameObject, "oncompleteparams", nexLevInfo));
			}
			isFirst = true;
		} else {
			isFirst = false;
			// The strip goes back to the snapshot array and a fresh copy becomes the snapshot, so
			// later rotations in onMoveComplete change levelIcons without touching the snapshot.
			levelIcons = initLevelIcons;
			initLevelIcons = new UISprite[] { levelIcons[0],levelIcons[1], levelIcons[2]};
			initLevelIcons[0].transform.localPosition = initLevelIconsPoses[0];
			initLevelIcons[1].transform.localPosition = initLevelIconsPoses[1];
			initLevelIcons[2].transform.localPosition = initLevelIconsPoses[2];
			// Here the slots hold current, +1 and +2: for level 1 the labels read 1, 2, 3 with
			// slot 0 selected.
			prelevid += 1;
			nexlevid += 2;
			li = SingletonMonoBehaviour<ConfManager>.Instance.GetLevelInfoByID(levelid);
			LevelInfo preLevInfo = SingletonMonoBehaviour<ConfManager>.Instance.GetLevelInfoByID(prelevid);
			LevelInfo nexLevInfo = SingletonMonoBehaviour<ConfManager>.Instance.GetLevelInfoByID(nexlevid);

			levelIcons[0].spriteName = li.m_IconName;
			levelIcons[0].GetComponentInChildren<UILabel>().text = levelid.ToString();
			
			levelIcons[1].spriteName = preLevInfo.m_IconName;
			levelIcons[1].GetComponentInChildren<UILabel>().text = prelevid.ToString();
			
			levelIcons[2].spriteName = nexLevInfo.m_IconName;
			levelIcons[2].GetComponentInChildren<UILabel>().text = nexlevid.ToString();
			SelectNow(0);
		}
		// The map name is also kept so SetNowlevelCampName can restore it after a camp boss.
		sceneNameLabel.text = li.m_MapName;
		nowlevelinfoName = li.m_MapName;

		showSceneLootList();
	}

	/// <summary>
	/// A camp boss shows a fixed scene name; otherwise the name stored by the last UpdateLevelIcon
	/// returns.
	/// </summary>
	public void SetNowlevelCampName(bool isCampBoss)
	{
		if (isCampBoss)
		{
			sceneNameLabel.text = "黎明森林";
			return;
		}
			sceneNameLabel.text = nowlevelinfoName;
	}
	
	/// <summary>
	/// Escape first closes any popups; only when none were open does it reach the exit step, which
	/// is SDK exit for two pay types and the exit confirm dialog for the rest.
	/// </summary>
	void onClickEscape() {
		if(!closeAllPopup()) {
			if(VerInfo.Instance.m_payType == VerInfo.payType.支付360
			   || VerInfo.Instance.m_payType == VerInfo.payType.dangle) {
				SDK360Binding.Exit();
			} else {
				Instance.ShowExitConfirm();
			}
		}
	}

	/// <summary>
	/// Instantiates the prefab under popupContainer with unit scale and zero local position, then
	/// passes data to its SuperPopupViewer when it has one.
	/// </summary>
	public GameObject showPopup(GameObject prefab, object data = null) {
		GameObject go = Instantiate(prefab) as GameObject;
		go.transform.parent = popupContainer;
		go.transform.localScale = Vector3.one;
		go.transform.localPosition = Vector3.zero;
		SuperPopupViewer viewer = go.GetComponent<SuperPopupViewer>();
		if (viewer != null) {
			viewer.initData(data);
		}
		return go;
	}

	/// <summary>
	/// Loads the prefab from Resources under Prefabs/UI/ by panel name.
	/// </summary>
	public GameObject showPopup(string panel, object data = null) {
		string path = "Prefabs/UI/" + panel;
		GameObject prefab = Resources.Load<GameObject>(path);
		return showPopup(prefab, data);
	}

	/// <summary>
	/// Returns the requested component of the new popup, or null when the popup lacks it.
	/// </summary>
	public T showPopup<T>(string panel, object data = null) where T : Component {
		GameObject go = showPopup(panel, data);
		return go.GetComponent<T>();
	}

	/// <summary>
	/// Builds the popup the same way as showPopup but returns nothing and destroys it after
	/// timeDelayed seconds.
	/// </summary>
	public void showPopupWithTimeDelay(string panel, float timeDelayed, object data = null) {
		string path = "Prefabs/UI/" + panel;
		GameObject prefab = Resources.Load<GameObject>(path);
		GameObject go = Instantiate(prefab) as GameObject;
		go.transform.parent = popupContainer;
		go.transform.localScale = Vector3.one;
		go.transform.localPosition = Vector3.zero;
		SuperPopupViewer viewer = go.GetComponent<SuperPopupViewer>();
		if (viewer != null) {
			viewer.initData(data);
		}

		Destroy(go, timeDelayed);
	}

	/// <summary>
	/// Clearing buyConf lets ShowBuyConfirm open a new dialog; DestroyImmediate removes the child
	/// at once, so childCount drops in the same frame.
	/// </summary>
	public void ClosePopup(GameObject panel) {
		if (buyConf != null && buyConf.gameObject == panel) buyConf = null;
		DestroyImmediate(panel);
	}

	/// <summary>
	/// Children are first copied into a list because destroying them changes the container's
	/// indexes. Closing a PVP popup turns the top-left menu back on. Returns whether any popup
	/// existed; dialogs moved to DailogContainer are not touched.
	/// </summary>
	public bool closeAllPopup() {
		List<Transform> todel = new List<Transform>();
		bool hasPopup = popupContainer.childCount > 0;
		for(int i = popupContainer.childCount - 1; i >= 0; i--) {
			Transform child = popupContainer.GetChild(i);
			todel.Add(child);
		}
		
		while (todel.Count > 0) {
			Transform child = todel[0];
			todel.RemoveAt(0);
			if (child.name == "PVP(Clone)") {		
				SingletonMonoBehaviour<ConfManager>.Instance.m_TopLeftMenuGO.SetActive(true);
			}
			ClosePopup(child.gameObject);
		}
		return hasPopup;
	}
	
	/// <summary>
	/// At most one buy confirm is open; while it exists further requests return early and their
	/// callbacks are dropped.
	/// </summary>
	BuyConfirmDialog buyConf;
	public void ShowBuyConfirm(string inf, EventDelegate.Callback cb) {
		// inf is looked up as a language key first and used as the text itself when the lookup
		// returns null.
		string txt = SingletonMonoBehaviour<TablesManager>.Instance.GetLanguageCNByKey(inf);
		txt = txt == null ? inf : txt;
		if(buyConf != null) {
			return;
		}
		buyConf = this.showPopup<BuyConfirmDialog>("BuyConfirmPanel", txt);
		buyConf.transform.parent = DailogContainer;
		buyConf.onConfirm = cb;
	}

	public void ShowExitConfirm() {
		ExitConfirmDialog exitConf = this.showPopup<ExitConfirmDialog>("ExitConfirmPanel");
		exitConf.transform.parent = DailogContainer;
	}
	
	private Dictionary<string, DialogPanel> dgpanelDict = new Dictionary<string, DialogPanel>();
	/// <summary>
	/// Skips "connect_id_error", maps null or empty text to "nullstr", and opens at most one dialog
	/// per text. The entry stays in dgpanelDict until closeDialog removes it, so the same text
	/// cannot open a second dialog before then.
	/// </summary>
	public void showDialog(bool ifReport = false, string info = null, EventDelegate.Callback cb = null, bool autoRelogin = false, float autoClose = 0f) {
		if (info == "connect_id_error") {
			return;
		}
		info = string.IsNullOrEmpty(info) ? "nullstr" : info;
		if (!dgpanelDict.ContainsKey(info)) {//只弹一个，关闭后可以再弹
			if (ifReport) {
				DialogPanel panel = this.showPopup<DialogPanel>("CommonDialog_Report2Us", info);
				panel.autoBack = autoRelogin;
				panel.OnClose = cb;
				panel.transform.parent = DailogContainer;
				dgpanelDict[info] = panel;
			} else {
				DialogPanel panel = this.showPopup<DialogPanel>("CommonDialog", info);
				panel.autoBack = autoRelogin;
				panel.OnClose = cb;
				panel.transform.parent = DailogContainer;
				dgpanelDict[info] = panel;
			}
		}
	}

	/// <summary>
	/// Closes and forgets the dialog opened for this exact text; unknown text does nothing.
	/// </summary>
	public void closeDialog(string ifo) {
		if (dgpanelDict.ContainsKey(ifo)) {
			ClosePopup(dgpanelDict[ifo].gameObject);
			dgpanelDict.Remove(ifo);
		}
	}
	
	/// <summary>
	/// Seconds left before refreshcoins may take its next step.
	/// </summary>
	private float showDuration = 0f;
	/// <summary>
	/// Runs the per-frame refreshes in a fixed order; the throttled checks count frames, not
	/// seconds, so their rate follows the frame rate.
	/// </summary>
	void Update () {
		if(Application.platform == RuntimePlatform.Android || Application.platform == RuntimePlatform.WindowsEditor) { // 捕获Esc消息
			if (Input.GetKeyDown(KeyCode.Escape)) {
				onClickEscape();
			}
		}
		upTapCountShow();
		UpdateNowDps();
		refreshcoins();
		refreshChallengeBossStatus();
		ziplinEventViewerFadeOut();
		switchItemCheck();
		delayedChecks();
		updateCheatChecks();
		BroadcastCheckServer();
		PlayChatMessageList();
	}

	/// <summary>
	/// On Android each pause or resume repeats the IsNosafe check; the dialog's close callback
	/// quits the game. showDialog's per-text key stops repeats from stacking.
	/// </summary>
	private void OnApplicationPause(bool pauseStatus) {
		if(Application.platform == RuntimePlatform.Android && SDK360Binding.IsNosafe()) {
			Instance.showDialog(true, "系统检测到有非法第三方软件运行,\n请关闭该软件后再进入游戏。", () => {
				PlayerData.QuitGame();
			});
		}
	}

	/// <summary>
	/// With the counter reset to 5120 and counted down once a frame, the check runs on the first
	/// frame and then on every 5121st frame.
	/// </summary>
	void updateCheatChecks() {
		if (0 < cheatCheckInterval) {
			cheatCheckInterval--;
			return;
		}
		cheatCheckInterval = 5120;
		if(Application.platform == RuntimePlatform.Android && SDK360Binding.IsNosafe()) {
			Instance.showDialog(true, "系统检测到有非法第三方软件运行,\n请关闭该软件后再进入游戏。", () => {
				PlayerData.QuitGame();
			});
		}
	}

	[NonSerialized]
	public bool isRefreshCoin = true;
	void refreshcoins(){
		// Eases the displayed coins toward the real total by lerping with a factor that grows by
		// deltaTime on every step. For example, showing 100 with 200 owned at factor 0.5 gives
		// 150. Steps are spaced at least 0.01 s apart by showDuration.
		if (isRefreshCoin && showCoins != SingletonMonoBehaviour<PlayerData>.Instance.ownCoins && showDuration <= 0) {
			// When coins were spent the display snaps down at once instead of easing.
			if (SingletonMonoBehaviour<PlayerData>.Instance.ownCoins < showCoins) {
				showCoins = SingletonMonoBehaviour<PlayerData>.Instance.ownCoins;
			} else {
				showCoins = (ulong)GameMathf.Lerp(showCoins, SingletonMonoBehaviour<PlayerData>.Instance.ownCoins, tprogress);
			}
			coinsLabel.text = GameTools.FormatNum(showCoins);
			allCoinsLabel.text = GameTools.FormatNum(showCoins);
			showDuration = 0.01f;
			tprogress += Time.deltaTime;
			
			if (showCoins == SingletonMonoBehaviour<PlayerData>.Instance.ownCoins) {
				SingletonMonoBehaviour<PlayerData>.Instance.CoinsUpNotice();
			}
		} else if (showCoins == SingletonMonoBehaviour<PlayerData>.Instance.ownCoins) {
			tprogress = 0.5f;
			isRefreshCoin = false;
		}
		showDuration -= Time.deltaTime;
	}
		
	/// <summary>
	/// Only campaign mode is handled. With no monster the boss fight is treated as over; otherwise
	/// fight shows while a boss can be challenged and none is being fought, give-up while one is
	/// being fought.
	/// </summary>
	void refreshChallengeBossStatus() {
		if (GlobalDefine.VSMode.Campaign != SingletonMonoBehaviour<PlayerData>.Instance.vsMode) {
			return;
		}
		if (null == SingletonMonoBehaviour<FightController>.Instance.monster) {
			isFightingBoss = false;
			return;
		}
		fightBossButton.SetActive(SingletonMonoBehaviour<PlayerData>.Instance.canChallengeBoss && !isFightingBoss);
		giveUpBossButton.SetActive(SingletonMonoBehaviour<PlayerData>.Instance.canChallengeBoss && isFightingBoss);
		waveTrans.gameObject.SetActive(!SingletonMonoBehaviour<PlayerData>.Instance.canChallengeBoss);
	}
	
	/// <summary>
	/// Adds to the shown coins but never past the real total: showing 90 with 100 owned, adding 20
	/// shows 100 and sends the notice.
	/// </summary>
	public void UpdateShowCoin(ulong add){
		ulong showadd = showCoins + add;
		showCoins = Math.Min(showadd, SingletonMonoBehaviour<PlayerData>.Instance.ownCoins);
		coinsLabel.text = GameTools.FormatNum(showCoins);
		allCoinsLabel.text = GameTools.FormatNum(showCoins);
		if (showCoins == SingletonMonoBehaviour<PlayerData>.Instance.ownCoins || upcnt < 0) {
			upcnt = 6;
			SingletonMonoBehaviour<PlayerData>.Instance.CoinsUpNotice();
		}
		upcnt--;
	}
	
	private bool isFightingBoss = false;
	/// <summary>
	/// Starts the boss fight and marks it as running for refreshChallengeBossStatus.
	/// </summary>
	public void onBeatBossHandler(GameObject button){
		SingletonMonoBehaviour<FightController>.Instance.ChallengeBoss();
		isFightingBoss = true;
	}
	
	/// <summary>
	/// Give-up ends whatever is running: camp boss as a loss, PVP as a failure, otherwise the boss
	/// challenge is abandoned.
	/// </summary>
	public void onLeaveBossHandler(GameObject button){
		GlobalDefine.VSMode gm =  SingletonMonoBehaviour<PlayerData>.Instance.vsMode;
		if (gm == GlobalDefine.VSMode.CampBoss) {
			SingletonMonoBehaviour<FightController>.Instance.EndCampBoss(false);
		} else if (gm == GlobalDefine.VSMode.PVP) {
			SingletonMonoBehaviour<FightController>.Instance.OnPVPFail();
		} else {
			SingletonMonoBehaviour<FightController>.Instance.AbandonChallenge();
		}
		isFightingBoss = false;
	}

	private void onSettingHandler(GameObject button){
		SingletonMonoBehaviour<ConfManager>.Instance.PlayTapButtonSound(0);
		this.showPopup("SettingPanel");
	}
	
	private void onShareHandler(GameObject button){
		SingletonMonoBehaviour<ConfManager>.Instance.PlayTapButtonSound(0);
	}
	
	private void onAchieveHandler(GameObject button){
		SingletonMonoBehaviour<ConfManager>.Instance.PlayTapButtonSound(0);
	}
	
	private void onGiftHandler(GameObject button){
		SingletonMonoBehaviour<ConfManager>.Instance.PlayTapButtonSound(0);
		this.showPopup("choujiang");
	}
	
	/// <summary>
	/// Ignored while the gamble effect is showing. Closing the panel refreshes the DPS and tap
	/// labels and is step 2 of the skill tutorial.
	/// </summary>
	private void onCloseHandler(GameObject button){
		if (epScript.GamblePE.activeSelf) { return; }
		SingletonMonoBehaviour<ConfManager>.Instance.PlayTapButtonSound(0);
		CloseBottomUI();
		UpdateNowDps();
		upTapCountShow();
		Instance.SkillFirstUnlock(2);
	}
	
	/// <summary>
	/// Shows the screen mask with infotxt and plays its tweens; cb runs when the longest tween
	/// ends.
	/// </summary>
	public void faceScreen(string infotxt = "下一关！", EventDelegate.Callback cb = null) {
		screenMaskTrans.gameObject.SetActive(true);
		screenMaskTrans.GetComponentInChildren<UILabel>().text = infotxt;
		showTweenTips(screenMaskTrans, cb);
	}

	/// <summary>
	/// Plays every UITweener on trans and its children from the start and hooks the finish of the
	/// longest one to hide trans, free it for the next request and run cb. With no tweeners trans
	/// is hidden at once and cb is not called.
	/// </summary>
	public void showTweenTips(Transform trans, EventDelegate.Callback cb = null) {
		if(tweeningTrans.Contains(trans)) {
			return;
		}
		tweeningTrans.Add(trans);//防止重复播放的bug
		trans.gameObject.SetActive(true);
		UITweener[] tweeners = trans.GetComponentsInChildren<UITweener>();
		if (tweeners.Length <= 0 && trans.GetComponent<UITweener>()) {
			tweeners = new UITweener[] { trans.GetComponent<UITweener>() };
		}
		UITweener last = null;
		if (tweeners.Length > 0) {
			last = tweeners [0];
		}
		foreach (UITweener t in tweeners) {
			t.ResetToBeginning();
			t.PlayForward();
			if (t.duration > last.duration) {
				last = t;
			}
		}
		if (last != null) {
			last.SetOnFinished(() => { 
				trans.gameObject.SetActive(false);
				tweeningTrans.Remove(trans); 
				if(cb != null) {
					cb();
				}
			});
		} else {
			trans.gameObject.SetActive(false);
			tweeningTrans.Remove(trans);
		}
	}

	/// <summary>
	/// Fades the clicked button in over 0.2 s, then walks the other buttons and fades out, one
	/// after another, each that was faded in earlier and is now fully opaque. currentPanelIndex is
	/// read during the waits, so a newer click changes which button is skipped.
	/// </summary>
	public IEnumerator tweenOnFinish(GameObject button){
		int idx = Array.IndexOf(menuButtons, button);
		TweenAlpha alpha_i = button.GetComponent<TweenAlpha>();
		alpha_i.enabled = true;
		alpha_i.ResetToBeginning();
		alpha_i.from = 0.01f;
		alpha_i.to = 1f; 
		alpha_i.duration = 0.2f;
		alpha_i.Play(true);
		yield return new WaitForSeconds(0.2f);
		firstIn [idx] = true;
		for(int i = 0; i < menuButtons.Length; i++){
			if(currentPanelIndex == i){
				;
			}else if(firstIn[i]){
				UISprite sp = menuButtons[i].GetComponent<UISprite>();
				if(sp.alpha >= 1f){
					TweenAlpha alpha_o = menuButtons[i].GetComponent<TweenAlpha>();
					alpha_o.enabled = true;
					alpha_o.ResetToBeginning();
					alpha_o.from = 1f;
					alpha_o.to = 0.01f;
					alpha_o.duration = 0.2f;
					alpha_o.Play(true);
					yield return new WaitForSeconds(0.2f);
					firstIn[i] = false;
				}
			}
		}
	}
	/// <summary>
	/// Blocked while the gamble effect shows. Opens the bottom panel, shows only the clicked tab's
	/// panel, switches the header icons and counters for that tab, and moves the tutorial on when
	/// its marker for this tab is showing.
	/// </summary>
	private void onClickMenuTabBtn(GameObject button)
	{
		if (epScript.GamblePE.activeSelf) { return; }
		RegisterLastTap();
		SingletonMonoBehaviour<ConfManager>.Instance.PlayTapButtonSound(0);
		OpenBottomUI();
		int idx = Array.IndexOf(menuButtons, button);
		Array.ForEach<GameObject>(menuPanels, (GameObject x) => { x.SetActive(false); });
		menuPanels[idx].SetActive(true);
		currentPanelIndex = idx;
		StartCoroutine(tweenOnFinish(button));
		// Tab 2 shows the revial counter instead of coins, clears the new-equipment hint and
		// starts the item tutorial check 0.5 s later.
		if (idx == 2) {
			epScript.HideBackPack();
			epScript.BackPackOpen = false;
			epScript.BackPackSelectedSign.SetActive(false);
			TapDPSSprite.SetActive(true);
			TeamDPSSprite.SetActive(true);
			TapDPSicon.SetActive(false);
			TeamDPSicon.SetActive(false);
			RevialLabel.SetActive(true);
			CoinLabel.SetActive(false);
			DiamondSprite.SetActive(false);
			revialCountLabel.text = string.Empty + SingletonMonoBehaviour<PlayerData>.Instance.revialValue;

			Instance.newEquipmentAvailable = false;
			StartCoroutine(GetFirstItemStep2());
		} else {
			if (idx == 0) {
				TapDPSSprite.SetActive(false);
				TeamDPSSprite.SetActive(false);
				TapDPSicon.SetActive(true);
				TeamDPSicon.SetActive(false);
				RevialLabel.SetActive(false);
				CoinLabel.SetActive(true);
				DiamondSprite.SetActive(true);
				DiamondCountLabel.text = string.Empty + SingletonMonoBehaviour<PlayerData>.Instance.m_Gems;
				// At most one tutorial advance runs per click, tried in this order: coin step 1,
				// prestige step, then skill step with the scroll list moved back to its start.
				if (!SingletonMonoBehaviour<PlayerData>.Instance.m_AllPassed && First6Gold1.activeSelf)
				{
					First6Gold2.SetActive(true);
					First6Gold1.SetActive(false);
				} else if (!SingletonMonoBehaviour<PlayerData>.Instance.m_AllPassed && FirstPrestige1.activeSelf)
				{
					PrestigeFirstUnlock(0);
				} else if (!SingletonMonoBehaviour<PlayerData>.Instance.m_AllPassed && First800Gold1.activeSelf)
				{
					PlayerSkillScrollView.localPosition = new Vector3(0,0,0);
					PlayerSkillScrollView.GetComponent<UIPanel>().clipOffset = new Vector2(0, 0);
					First800Gold2.SetActive(true);
					First800Gold1.SetActive(false);
				}
			} else if(idx == 1) {
				TapDPSSprite.SetActive(false);
				TeamDPSSprite.SetActive(false);
				TeamDPSicon.SetActive(true);
				TapDPSicon.SetActive(false);
				RevialLabel.SetActive(false);
				CoinLabel.SetActive(true);
				DiamondSprite.SetActive(true);
				DiamondCountLabel.text = string.Empty + SingletonMonoBehaviour<PlayerData>.Instance.m_Gems;
				if (!SingletonMonoBehaviour<PlayerData>.Instance.m_AllPassed && First60Gold1.activeSelf)
				{
					First60Gold2.SetActive(true);
					First60Gold1.SetActive(false);
					// The companion list is moved to a fixed offset before the next companion
					// tutorial marker is shown.
					CompanionScrollView.localPosition = new Vector3(0,-22,0);
					CompanionScrollView.GetComponent<UIPanel>().clipOffset = new Vector2(0, -165);
				}
			} else if (idx == 3) {
				TapDPSicon.SetActive(true);
				TapDPSSprite.SetActive(false);
				TeamDPSSprite.SetActive(false);
				TeamDPSicon.SetActive(false);
				RevialLabel.SetActive(false);
				CoinLabel.SetActive(true);
				DiamondSprite.SetActive(true);
				DiamondCountLabel.text = string.Empty + SingletonMonoBehaviour<PlayerData>.Instance.m_Gems;
				// Tab 3 and later tabs also refresh the AwakeSpell count.
				Instance.PotionCountLabel.text = string.Empty + SingletonMonoBehaviour<PlayerData>.Instance.GetResourceNum(GlobalDefine.eResourceType.AwakeSpell);
			} else {
				TapDPSSprite.SetActive(false);
				TeamDPSSprite.SetActive(false);
				TapDPSicon.SetActive(false);
				TeamDPSicon.SetActive(false);
				RevialLabel.SetActive(false);
				CoinLabel.SetActive(true);
				DiamondSprite.SetActive(true);
				DiamondCountLabel.text = string.Empty + SingletonMonoBehaviour<PlayerData>.Instance.m_Gems;
				Instance.PotionCountLabel.text = string.Empty + SingletonMonoBehaviour<PlayerData>.Instance.GetResourceNum(GlobalDefine.eResourceType.AwakeSpell);
			}
		}
	}
	
	/// <summary>
	/// Spawns the effect at a world position and destroys it after one second.
	/// </summary>
	public void showBrokenBg(Vector3 v){
		string path = "Prefabs/UI/brokenBg";
		GameObject prefab = Resources.Load<GameObject>(path);
		GameObject go = Instantiate(prefab) as GameObject;
		go.transform.position = v;
		Destroy(go, 1f);
	}
	
	/// <summary>
	/// A gap of more than 2 s since the last tap starts a new tap run from zero. Each tap then
	/// feeds step 0 of the tutorial and the tap statistics.
	/// </summary>
	public void onTap() {
		if (Time.time - lastTapTime > 2f)
		{
			tapCount = 0;
			passTapCount = 0;
			tapStart = Time.time;
		}
		tapCount++;
		lastTapTime = Time.time;
		tutorialCheck(1);
		tapTutorCheck();
		Calculator.DoStatistics(false, GlobalDefine.Statistics.TotalTapTimes);
	}
	
	private float lastTapTime;
	private float showTime;
	private int tapCount;
	private int passTapCount;
	private float tapStart;
	public int showTapCount;
	/// <summary>
	/// Once a second the taps of the last window are found by difference, e.g. tapCount 25 and
	/// passTapCount 18 give 7; between windows the label is rewritten every 0.3 s.
	/// </summary>
	private void upTapCountShow() {
		if (Time.time - tapStart > 1f) {
			showTapCount = tapCount - passTapCount;
			passTapCount = tapCount;
			tapStart = Time.time;
		} else if(((showTime -= Time.deltaTime) < 0)) {
			currentDPSLabel.text = showTapCount.ToString();
			showTime = 0.3f;
		}
	}
	
	/// <summary>
	/// Leaves early while no fight controller or main hero exists; the tap label is written only
	/// for a tap attack above 0, so a 0 keeps the old text.
	/// </summary>
	private void UpdateNowDps() {
		ulong teamDps = SingletonMonoBehaviour<PlayerData>.Instance.teamDPS;
		if (SingletonMonoBehaviour<FightController>.Instance == null || SingletonMonoBehaviour<FightController>.Instance.mainHero == null) {
			return;
		}
		ulong atkDps = SingletonMonoBehaviour<FightController>.Instance.mainHero.tabAttack;
		if(atkDps > 0) {
			tapAtkDpsLabel.text = GameTools.FormatNum(atkDps);
		}
		heroDPSLabel.text = GameTools.FormatNum(teamDps);
	}
	
	/// <summary>
	/// The whole offline cash is added at once; the ten flying coins each get a tenth by integer
	/// division, so 95 gives each coin 9 while 95 was added.
	/// </summary>
	private void onCollectCash(GameObject btn) {
		SingletonMonoBehaviour<PlayerData>.Instance.AddCoins(SingletonMonoBehaviour<PlayerData>.Instance.m_OfflineCash);
		ulong number = SingletonMonoBehaviour<PlayerData>.Instance.m_OfflineCash / 10;
		for(int i = 0; i < 10; i++) {
			StartCoroutine(createOfflineCashCoin(number, btn.transform.position, btn.transform.parent, i));
		}
		btn.SetActive(false);
	}
	
	/// <summary>
	/// Coin i waits 0.1 × i seconds, so ten coins appear over 0.9 s.
	/// </summary>
	IEnumerator createOfflineCashCoin(ulong num, Vector3 pos, Transform parent, int i) {
		float timedelay = 0.1f * i;
		
		yield return new WaitForSeconds(timedelay);
		GameObject effobj = SingletonMonoBehaviour<ConfManager>.Instance.m_OfflineCashCoinGO;
		GameObject go = Instantiate(effobj) as GameObject;
		go.transform.parent = parent;
		go.transform.localScale = Vector3.one;
		go.transform.localPosition = pos;
		OfflineCashFly itm = go.GetComponent<OfflineCashFly>();
		itm.number = num;
	}
	
	/// <summary>
	/// Types 1, 3 and 5 show a gold line, 2, 4 and 6 a diamond line, other types only the empty
	/// viewer. After timedelay the fade starts, and 2.5 s later the viewer is hidden.
	/// </summary>
	public IEnumerator ZiplinEventControl(int eventType, ulong number, float timedelay) {
		ZiplinEventViewer.SetActive(true);
		ZEAddGold.SetActive(false);
		ZEAddDiamond.SetActive(false);
		ZEAddRevial.SetActive(false);
		ZEVWidget.alpha = 1f;
		if (eventType == 1 || eventType == 3 || eventType == 5) {
			ZEAddGold.SetActive(true);
			ZiplinEventAddGoldLabel.text = "+" + GameTools.FormatNum(number) + " 金币";
		} else if (eventType == 2 || eventType == 4 || eventType == 6) {
			ZEAddDiamond.SetActive(true);
			ZiplinEventAddDiamondLabel.text = "+" + number + " 钻石";
		}
		yield return new WaitForSeconds(timedelay);
		ZEVFadingOutTime = Time.time;
		yield return new WaitForSeconds(2.5f);
		ZiplinEventViewer.SetActive(false);
	}

	/// <summary>
	/// Lowers alpha by 0.05 at most once per 0.05 s, so a fade from 1 takes at least 20 steps,
	/// about one second; at 0 or below it returns to the idle -1.
	/// </summary>
	private void ziplinEventViewerFadeOut() {
		if (ZEVFadingOutTime == -1) { return; }
		if (Time.time - ZEVFadingOutTime >= 0.05) {
			ZEVWidget.alpha -= 0.05f;
			ZEVFadingOutTime = ZEVWidget.alpha <= 0 ? -1 : Time.time; 
		}
	}
	
	/// <summary>
	/// One second after the last switch, an odd switch count sends the pending item and slot to the
	/// server, while an even count sends nothing; the count is reset either way.
	/// </summary>
	private void switchItemCheck() {
		if (switchCountDown == -999f || Time.time - switchCountDown < 1f) {
			return;
		} else if (Time.time - switchCountDown >= 1f) {
			switchCountDown = -999f;
			if (SingletonMonoBehaviour<PlayerData>.Instance.m_EquipmentLogic.m_SwitchedTimes > 0 && SingletonMonoBehaviour<PlayerData>.Instance.m_EquipmentLogic.m_SwitchedTimes % 2 == 1) {
				SingletonMonoBehaviour<PlayerData>.Instance.m_EquipmentLogic.RequestServerSwitchItem(SingletonMonoBehaviour<PlayerData>.Instance.m_EquipmentLogic.m_ServerSwitchingItem, SingletonMonoBehaviour<PlayerData>.Instance.m_EquipmentLogic.m_ToWhichSlot);
			}
			SingletonMonoBehaviour<PlayerData>.Instance.m_EquipmentLogic.m_SwitchedTimes = 0;
		}
	}

	/// <summary>
	/// Runs its checks on the first frame and then every 113th frame, since the counter restarts at
	/// 112.
	/// </summary>
	private void delayedChecks() {
		if (0 < checkInterval) {
			checkInterval--;
			return;
		}
		checkInterval = 112;
		PackFullWarningCheck();
		tutorialCheck();
		FoldBottomUI();
		SetNewAchievementSign((int)GlobalDefine.Statistics.TotalCoinsEarned);
		SetNewAchievementSign((int)GlobalDefine.Statistics.HPReliveLowWave);
	}

	//判断如果背包中没有空余格子，则显示背包已满提示。
	public void PackFullWarningCheck() {
		// -1 from GetFirstBackPackEmptySlot means no free slot.
		int firstEmptySlot = SingletonMonoBehaviour<PlayerData>.Instance.m_EquipmentLogic.GetFirstBackPackEmptySlot();
		if(firstEmptySlot == -1) {
			epScript.PackFullWarning.SetActive(true);
		} else {
			epScript.PackFullWarning.SetActive(false);
		}

		// Capacities up to 6 show both buy lines, 9 only the second, 12 none; any other capacity
		// leaves them as they were.
		if (SingletonMonoBehaviour<PlayerData>.Instance.m_BackPackCapacity <= 6) {
			epScript.BackPackBuy1stLine.SetActive(true);
			epScript.BackPackBuy2ndLine.SetActive(true);
		} else if (SingletonMonoBehaviour<PlayerData>.Instance.m_BackPackCapacity == 9) {
			epScript.BackPackBuy1stLine.SetActive(false);
			epScript.BackPackBuy2ndLine.SetActive(true);
		} else if (SingletonMonoBehaviour<PlayerData>.Instance.m_BackPackCapacity == 12) {
			epScript.BackPackBuy1stLine.SetActive(false);
			epScript.BackPackBuy2ndLine.SetActive(false);
		}
	}

	/// <summary>
	/// Writes every resource counter straight from PlayerData, skipping the coin easing.
	/// </summary>
	public void RefreshResourcesDisplay() {
		//1刷新金币
		coinsLabel.text = GameTools.FormatNum(SingletonMonoBehaviour<PlayerData>.Instance.ownCoins);
		allCoinsLabel.text = GameTools.FormatNum(SingletonMonoBehaviour<PlayerData>.Instance.ownCoins);
		//2刷新钻石
		DiamondCountLabel.text = SingletonMonoBehaviour<PlayerData>.Instance.GetResourceNum(GlobalDefine.eResourceType.Diamond).ToString();

		revialCountLabel.text = SingletonMonoBehaviour<PlayerData>.Instance.revialValue.ToString();
		PotionCountLabel.text = SingletonMonoBehaviour<PlayerData>.Instance.GetResourceNum(GlobalDefine.eResourceType.AwakeSpell).ToString();
	}

	/// <summary>
	/// Hides the first active child of the tutorial container other than the pressed button, hides
	/// the button, and for steps 0..6 marks the step done and reports it: curTutorNo 2 reports
	/// "Tutor3Finished".
	/// </summary>
	void onCloseTutor(GameObject btn) {
		Transform dirObj = Instance.FirstTouchTutor.transform.parent;
		GameObject dirSprite = null;
		foreach (Transform child in dirObj) {
			if (child.gameObject.activeSelf && child.gameObject != btn) {
				dirSprite = child.gameObject;
				dirSprite.SetActive(false);
				break;
			} 
		}
		btn.SetActive(false);
		if (-1 < curTutorNo && 7 > curTutorNo) {
			SingletonMonoBehaviour<PlayerData>.Instance.m_TutorFinishedArray[curTutorNo] = true;
			reportTutorFinished("Tutor" + (curTutorNo + 1) + "Finished");
		}
		curTutorNo = -1;
	}
	
	/// <summary>
	/// Tries the steps in order and takes the first whose not-finished flag and level, coin or item
	/// test pass; that step then shows only when the hero has not prestiged (or the retest flag is
	/// set) and no other marker or reward popup is active. Step 0 only reacts to taps (tutorType
	/// 1).
	/// </summary>
	void tutorialCheck(int tutorType = 0) {
		if (SingletonMonoBehaviour<PlayerData>.Instance.m_AllPassed) {
			return;
		}
		if(!SingletonMonoBehaviour<PlayerData>.Instance.m_TutorFinishedArray[0] 
		   && tutorType == 1 && (int)SingletonMonoBehaviour<PlayerData>.Instance.mainHeroInfo.m_Level <= 1) {
			//第一步，第一次进入游戏
			if (ifNotPrestiged() || SingletonMonoBehaviour<ConfManager>.Instance.retestTutorial) {
				if (noTutorActived()) {
					reportTutorFinished("Tutor1Finished");
					FirstTouchTutor.SetActive(true);
					closeAllPopup();
					curTutorNo = 0;
				}
			}
		} else if (!SingletonMonoBehaviour<PlayerData>.Instance.m_TutorFinishedArray[1] 
		           && (int)SingletonMonoBehaviour<PlayerData>.Instance.mainHeroInfo.m_Level <= 3) {
			//第二步
			if (ifNotPrestiged() || SingletonMonoBehaviour<ConfManager>.Instance.retestTutorial) {
				if (noTutorActived()) {
					// Steps 0 and 1 report themselves as finished when first shown, before the
					// player completes them.
					if (SingletonMonoBehaviour<PlayerData>.Instance.ownCoins >= 6) {
						reportTutorFinished("Tutor2Finished");
						First6Gold1.SetActive(true);
						DraggingArea1.SetActive(false);
						closeAllPopup();
						curTutorNo = 1;
					}
				}
			} 
		} else if (!SingletonMonoBehaviour<PlayerData>.Instance.m_TutorFinishedArray[2]
		           && (int)SingletonMonoBehaviour<PlayerData>.Instance.mainHeroInfo.m_Level <= 20) {
			//第三步
			if (ifNotPrestiged() || SingletonMonoBehaviour<ConfManager>.Instance.retestTutorial) {
				if (noTutorActived()) {
					if (SingletonMonoBehaviour<PlayerData>.Instance.ownCoins >= 60 && DraggingArea2.activeSelf) {
						First60Gold1.SetActive(true);
						DraggingArea2.SetActive(false);
						closeAllPopup();
						curTutorNo = 2;
					}
				}
			} 
		} else if (!SingletonMonoBehaviour<PlayerData>.Instance.m_TutorFinishedArray[3]
		           && (int)SingletonMonoBehaviour<PlayerData>.Instance.mainHeroInfo.m_Level >= 20) {
			//第四步
			if (ifNotPrestiged() || SingletonMonoBehaviour<ConfManager>.Instance.retestTutorial) {
				if (noTutorActived()) {
					SkillInfo skillInfo = SingletonMonoBehaviour<PlayerData>.Instance.m_SkillLogic.GetSkillInfoByID(1);
					// Step 3 waits until the player can pay for the next level of skill 1.
					ulong upcost = SingletonMonoBehaviour<PlayerData>.Instance.m_SkillLogic.GetUpLeveCost(1, skillInfo.m_Level + 1);
					if (SingletonMonoBehaviour<PlayerData>.Instance.ownCoins >= upcost) {
						First800Gold1.SetActive(true);
						DraggingArea1.SetActive(false);
						closeAllPopup();
						curTutorNo = 3;
					}
				}
			}
		} else if (!SingletonMonoBehaviour<PlayerData>.Instance.m_TutorFinishedArray[4]
		           && SingletonMonoBehaviour<PlayerData>.Instance.currentLevelID >= 5 
		           && SingletonMonoBehaviour<PlayerData>.Instance.m_EquipmentLogic.m_EquipmentList.Count == 1) {
			//第五步
			if (ifNotPrestiged() || SingletonMonoBehaviour<ConfManager>.Instance.retestTutorial) {
				if (noTutorActived()) {
					FirstItem1.SetActive(true);
					closeAllPopup();
					curTutorNo = 4;
				}
			}
		} else if (!SingletonMonoBehaviour<PlayerData>.Instance.m_TutorFinishedArray[5]
		          && (int)SingletonMonoBehaviour<PlayerData>.Instance.mainHeroInfo.m_Level >= ConfManager.PVP_LIMIT_LEVEL) {
			//第六步
			if (ifNotPrestiged() || SingletonMonoBehaviour<ConfManager>.Instance.retestTutorial) {
				if (noTutorActived()) {
					FirstPVP.SetActive(true);
					Vector3 initpos = SingletonMonoBehaviour<ConfManager>.Instance.m_TopLeftMenuGO.GetComponent<MenuController>().pvpBtn.transform.position;
					FirstPVP.transform.position = initpos;
					StartCoroutine(secureTutorPos(initpos));
					closeAllPopup();
					curTutorNo = 5;
				}
			}
		} else if (!SingletonMonoBehaviour<PlayerData>.Instance.m_TutorFinishedArray[6] 
		           && (int)SingletonMonoBehaviour<PlayerData>.Instance.mainHeroInfo.m_Level >= ConfManager.RELIVE_LEVEL_MAX) {
			//第七步
			if (ifNotPrestiged() || SingletonMonoBehaviour<ConfManager>.Instance.retestTutorial) {
				if (noTutorActived()) {
					FirstPrestige1.SetActive(true);
					DraggingArea1.SetActive(false);
					closeAllPopup();
					curTutorNo = 6;
				}
			}
		}

		// Also shows the close button again while an earlier step is still current.
		if (curTutorNo > -1) {
			TutorClsBtn.SetActive(true);
		}
	}

	/// <summary>
	/// Sets the PVP marker position again after 2.5 s, to the button position taken when the step
	/// began.
	/// </summary>
	IEnumerator secureTutorPos(Vector3 pos) {
		yield return new WaitForSeconds(2.5f);
		FirstPVP.transform.position = pos;
	}

	/// <summary>
	/// While the first-touch marker shows, the sixth tap ends step 0 locally and hides the close
	/// button.
	/// </summary>
	void tapTutorCheck() {
		if (SingletonMonoBehaviour<PlayerData>.Instance.m_AllPassed || SingletonMonoBehaviour<PlayerData>.Instance.m_TutorFinishedArray[0]) {
			return;
		}
        if(FirstTouchTutor.activeSelf){
			FirstTouchCount++;
			if (FirstTouchCount > 5) {
				FirstTouchTutor.SetActive(false);
				SingletonMonoBehaviour<PlayerData>.Instance.m_TutorFinishedArray[0] = true;
				curTutorNo = -1;
				TutorClsBtn.SetActive(false);
			}
		}
	}
	
	/// <summary>
	/// A hero level-up while the coin marker shows ends step 1 and gives back the drag area.
	/// </summary>
	public void HeroFirstLvUp() {
		if (SingletonMonoBehaviour<PlayerData>.Instance.m_AllPassed) {
			return;
		}
		if (First6Gold2.activeSelf) {
			First6Gold2.SetActive(false);
			DraggingArea1.SetActive(true);
			SingletonMonoBehaviour<PlayerData>.Instance.m_TutorFinishedArray[1] = true;
			reportTutorFinished("Tutor2Finished");
			curTutorNo = -1;
			TutorClsBtn.SetActive(false);
		}
	}
	
	/// <summary>
	/// Each call moves the companion markers on only when the marker for that step is showing; step
	/// 5 swaps in marker 8 two seconds later, and step 7 ends the step after 2.5 s.
	/// </summary>
	public void CompanionFirstUnlock(int step) {
		if (SingletonMonoBehaviour<PlayerData>.Instance.m_AllPassed || SingletonMonoBehaviour<PlayerData>.Instance.m_TutorFinishedArray[2]) {
			return;
		}
		if (step == 1 && First60Gold2.activeSelf) {
			First60Gold2.SetActive(false);
			First60Gold3.SetActive(true);
		} else if (step == 2 && First60Gold3.activeSelf) {
			First60Gold3.SetActive(false);
			First60Gold4.SetActive(true);
		} else if (step == 3 && First60Gold4.activeSelf) {
			First60Gold4.SetActive(false);
			First60Gold5.SetActive(true);
		} else if (step == 4 && First60Gold5.activeSelf) {
			First60Gold5.SetActive(false);
			First60Gold6.SetActive(true);
		}else if (step == 5 && First60Gold6.activeSelf) {
			First60Gold6.SetActive(false);
			First60Gold7.SetActive(true);
			StartCoroutine(CompanionTutorStep6());
		} else if (step == 7 && First60Gold8.activeSelf) {
			StartCoroutine(First60GoldLastStep());
		}
	}

	IEnumerator First60GoldLastStep() {
		yield return new WaitForSeconds(2.5f);
		First60Gold8.SetActive(false);
		DraggingArea2.SetActive(true);
		SingletonMonoBehaviour<PlayerData>.Instance.m_TutorFinishedArray[2] = true;
		reportTutorFinished("Tutor3Finished");
		curTutorNo = -1;
		TutorClsBtn.SetActive(false);
	}

	IEnumerator CompanionTutorStep6() {
		yield return new WaitForSeconds(2f);
		First60Gold7.SetActive(false);
		First60Gold8.SetActive(true);
		TutorClsBtn.SetActive(true);
	}
	
	/// <summary>
	/// Step 1 puts the next marker on the close button, step 2 comes from onCloseHandler and step 3
	/// from using a skill, which ends the step.
	/// </summary>
	public void SkillFirstUnlock(int step) {
		if (SingletonMonoBehaviour<PlayerData>.Instance.m_AllPassed || SingletonMonoBehaviour<PlayerData>.Instance.m_TutorFinishedArray[3]) {
			return;
		}
		if (step == 1 && First800Gold2.activeSelf) {
			First800Gold2.SetActive(false);
			First800Gold3.SetActive(true);
			Vector3 initpos = closeBtn.transform.position;
			First800Gold3.transform.position = initpos;
			DraggingArea1.SetActive(true);
		} else if (step == 2 && First800Gold3.activeSelf) {
			First800Gold3.SetActive(false);
			First800Gold4.SetActive(true);
		} else if (step == 3 && First800Gold4.activeSelf) {
			First800Gold4.SetActive(false);
			SingletonMonoBehaviour<PlayerData>.Instance.m_TutorFinishedArray[3] = true;
			reportTutorFinished("Tutor4Finished");
			curTutorNo = -1;
			TutorClsBtn.SetActive(false);
		}
	}
	
	/// <summary>
	/// Moves the item markers on one step per matching call. Step 1 destroys marker 4 after 2 s and
	/// raises FirstItemStep4Ready, which step 4 needs.
	/// </summary>
	public void GetFirstItem(int step) {
		if (SingletonMonoBehaviour<PlayerData>.Instance.m_AllPassed) {
			return;
		}
		if(step == 0 && FirstItem2.activeSelf) {
			SingletonMonoBehaviour<PlayerData>.Instance.m_TutorFinishedArray[4] = true;
			FirstItem2.SetActive(false);
			FirstItem3.SetActive(true);
		} else if (step == 1 && FirstItem3.activeSelf) {
			FirstItem3.SetActive(false);
			FirstItem4.SetActive(true);
			UnityEngine.Object.Destroy(FirstItem4, 2f);
			Instance.FirstItemStep4Ready = true;
		} else if (step == 4 && FirstItemStep4Ready) {
			FirstItem5.SetActive(false);
			FirstItemStep4Ready = false;
			TutorClsBtn.SetActive(false);
			StartCoroutine(GetFirstItemStep4());
		} else if (step == 5 && FirstItem6.activeSelf) {
			FirstItem6.SetActive(false);
			FirstItem7.SetActive(true);
		} else if (step == 6 && FirstItem7.activeSelf) {
			FirstItem7.SetActive(false);
			FirstItem8.SetActive(true);
		} else if (step == 7 && FirstItem8.activeSelf) {
			FirstItem8.SetActive(false);
			SingletonMonoBehaviour<PlayerData>.Instance.m_TutorFinishedArray[4] = true;
			reportTutorFinished("Tutor5Finished");
			curTutorNo = -1;
			TutorClsBtn.SetActive(false);
		}
	}
	
	/// <summary>
	/// 0.5 s after the equipment tab opens, the marker moves to the icon of the body slot of the
	/// first equipment.
	/// </summary>
	IEnumerator GetFirstItemStep2() {
		yield return new WaitForSeconds(0.5f);
		if (!SingletonMonoBehaviour<PlayerData>.Instance.m_AllPassed && FirstItem1.activeSelf) {
			FirstItem1.SetActive(false);
			FirstItem2.SetActive(true);

			int bodyid = SingletonMonoBehaviour<PlayerData>.Instance.m_EquipmentLogic.m_EquipmentList[0].m_BodyID;
			Vector3 pos = epScript.equipIconList[bodyid].transform.position;
			FirstItem2.transform.position = pos;
		}
	}
		
	/// <summary>
	/// Continues the item tutorial only while the equipment detail popup is open and the tutorial
	/// waits for its closing (step 1 passed, step 4 not yet).
	/// </summary>
	public IEnumerator GetFirstItemStep3() {
		yield return new WaitForSeconds(1f);
		GameObject detail = GameObject.Find("EquipmentDetailPopup(Clone)");
		// FirstItem4 compares equal to null only after the Destroy scheduled by GetFirstItem step
		// 1 has run, 2 s later.
		if (detail != null && FirstItemStep4Ready && FirstItem4 == null) {
			FirstItem5.SetActive(true);
			TutorClsBtn.SetActive(true);
		}
	}
	
	/// <summary>
	/// Opens the bottom panel, then after 0.6 s places marker 6 on the first equipment's body slot
	/// icon.
	/// </summary>
	IEnumerator GetFirstItemStep4() {
		
		OpenBottomUI();
		yield return new WaitForSeconds(0.6f);
		
		if (!SingletonMonoBehaviour<PlayerData>.Instance.m_AllPassed) {
			FirstItem6.SetActive(true);
			int bodyid = SingletonMonoBehaviour<PlayerData>.Instance.m_EquipmentLogic.m_EquipmentList[0].m_BodyID;
			Vector3 pos = epScript.equipIconList[bodyid].transform.position;
			
			FirstItem6.transform.position = pos;
			TutorClsBtn.SetActive(true);
		} 
	}
	
	/// <summary>
	/// Ends step 5 as soon as PVP is first used.
	/// </summary>
	public void PvPFirstUnlock() {
		if (SingletonMonoBehaviour<PlayerData>.Instance.m_AllPassed || SingletonMonoBehaviour<PlayerData>.Instance.m_TutorFinishedArray[5]) {
			return;
		}
		FirstPVP.SetActive(false);
		SingletonMonoBehaviour<PlayerData>.Instance.m_TutorFinishedArray[5] = true;
		reportTutorFinished("Tutor6Finished");
		curTutorNo = -1;
		TutorClsBtn.SetActive(false);
	}
	
	/// <summary>
	/// Step 0 scrolls the skill list to a fixed offset before showing the next marker; step 2 ends
	/// the step.
	/// </summary>
	public void PrestigeFirstUnlock(int step) {
		if (SingletonMonoBehaviour<PlayerData>.Instance.m_AllPassed || SingletonMonoBehaviour<PlayerData>.Instance.m_TutorFinishedArray[6]) {
			return;
		}
		if (step == 0 && FirstPrestige1.activeSelf) {
			PlayerSkillScrollView.localPosition = new Vector3(0,1652,0);
			PlayerSkillScrollView.GetComponent<UIPanel>().clipOffset = new Vector2(0, -1654);
			FirstPrestige2.SetActive(true);
			FirstPrestige1.SetActive(false);
		} else if (step == 1 && FirstPrestige2.activeSelf) {
			FirstPrestige3.SetActive(true);
			FirstPrestige2.SetActive(false);
		} else if (step == 2 && FirstPrestige3.activeSelf) {
			FirstPrestige3.SetActive(false);
			SingletonMonoBehaviour<PlayerData>.Instance.m_TutorFinishedArray[6] = true;
			reportTutorFinished("Tutor7Finished");
			curTutorNo = -1;
			TutorClsBtn.SetActive(false);
		}
	}

	/// <summary>
	/// True only when every child of the tutorial container, other than excludeThis, is inactive
	/// and no reward popup named "choujiang(Clone)" exists; a destroyed container counts as nothing
	/// active.
	/// </summary>
	private bool noTutorActived(Transform excludeThis = null) {
		bool ret = true;
		if (Instance.FirstTouchTutor == null) {
			return ret;
		}
		Transform dirObj = Instance.FirstTouchTutor.transform.parent;
		foreach (Transform child in dirObj) {
			if (excludeThis != child) {
				ret = !child.gameObject.activeSelf;
				if (!ret) { break; }
			}
		}
		GameObject getRewardTipsObj = GameObject.Find("choujiang(Clone)");
		if (getRewardTipsObj != null) {
			ret = false;
		}
		return ret;
	}

	/// <summary>
	/// The hero counts as not prestiged while the relive skill is still at level 0.
	/// </summary>
	private bool ifNotPrestiged() {
		return SingletonMonoBehaviour<PlayerData>.Instance.m_SkillLogic.GetSkillInfoByID(ConfManager.RELIVE_ID).m_Level == 0;
	}

	/// <summary>
	/// Shown only on every fifth level from 5. All 7 icons are marked "-1", drops allowed at this
	/// level fill icons from the left, and icons still marked are hidden: at level 10 with drops
	/// from levels 3, 8 and 12, two icons show.
	/// </summary>
	private void showSceneLootList() {
		uint levelindex = SingletonMonoBehaviour<PlayerData>.Instance.currentLevelID;
		if (levelindex < 5 || levelindex % 5 != 0)  {
			SceneLootList.SetActive(false);
			return;
		}
		SceneLootList.SetActive(true);
		int sceneId = (int)SingletonMonoBehaviour<ConfManager>.Instance.Level2SceneID(levelindex);
		int scenelootId = SingletonMonoBehaviour<TablesManager>.Instance.GetTableByID<SceneLootableItemsTable>((uint)sceneId).m_LootID;
		for (int i = 0; i < 7; i++) {
			SceneLootIcon[i].spriteName = "-1";
		}

		int showct = 0;
		ItemDropTable itemTable = SingletonMonoBehaviour<TablesManager>.Instance.GetTableByID<ItemDropTable>((uint)scenelootId);
		for (int i = 0; i < GlobalDefine.ItemDropNum; i++) {
			if (itemTable.m_EquipInfoArray[i].m_LevelID <= (long)levelindex) {
				int equipId = itemTable.m_EquipInfoArray[i].m_ID;
				SceneLootIcon[showct].gameObject.SetActive(true);
				SceneLootIcon[showct].spriteName = equipId.ToString();
				showct++;
			} 
		}
		for (int i = 0; i < 7; i++) {
			if (SceneLootIcon[i].spriteName == "-1") {
				SceneLootIcon[i].gameObject.SetActive(false);
			}
		}
	}

	/// <summary>
	/// Posts the step name; validateTutor only logs a result that is not "0".
	/// </summary>
	private void reportTutorFinished(string step) {
		JsonData jsonObj = ServerManager.Hash(
			"step", step
			);
		ZMDebug.Log(jsonObj.ToJson());
		SingletonMonoBehaviour<ServerManager>.Instance.Post("/tutorial/finished/", validateTutor, jsonObj);
	}
	
	private void validateTutor(JsonData backData) {//新手教程发回来，处理如一切正常就不调用的情况
		if (backData == null) {
			return;
		}
		if ("0" != backData["result"].ToString()) {
			ZMDebug.Log("result = " + backData["result"]);
		}
	}

	/// <summary>
	/// true turns auto-folding off by storing -1; otherwise the current time restarts the 15 s idle
	/// count.
	/// </summary>
	public void RegisterLastTap(bool stopTracking = false) {
		if (!stopTracking) {
			LastestTapTime = Time.time;
		} else {
			LastestTapTime = -1;
		}
	}
	
	/// <summary>
	/// Slides the panel down by 1000 units, hides the backpack, shows the skill buttons and stops
	/// idle tracking.
	/// </summary>
	private void CloseBottomUI() {
		bottomUITP.enabled = true;
		bottomUITP.ResetToBeginning();
		bottomUITP.from = new Vector3(0f, -394.4f, -225f);
		bottomUITP.to = new Vector3(0f, -1394.4f, -225f);
		bottomUITP.Play(true);
		epScript.HideBackPack();
		epScript.BackPackOpen = false;
		epScript.BackPackSelectedSign.SetActive(false);
		hideSkillButtons("unhide");
		RegisterLastTap(true);
	}
	
	/// <summary>
	/// Slides up only when the panel is folded (below -1000), hiding the skill buttons; the tap
	/// time is refreshed either way.
	/// </summary>
	private void OpenBottomUI() {
		if(bottomUITrans.transform.localPosition.y < -1000){
			bottomUITP.enabled = true;
			bottomUITP.ResetToBeginning();
			bottomUITP.from = new Vector3(0f, -1394.4f, -225f);
			bottomUITP.to = new Vector3(0f, -394.4f, -225f);
			bottomUITP.Play(true);
			hideSkillButtons("hide");
		}
		RegisterLastTap();
	}
	
	/// <summary>
	/// Any argument other than "hide" shows the skill panel.
	/// </summary>
	private void hideSkillButtons(string str) {
		if ("hide" == str) {
			SkillPanel.SetActive(false);
		} else {
			SkillPanel.SetActive(true);
		}
	}
	
	/// <summary>
	/// Folds the open bottom panel after 15 s without a menu tap, but only while no tutorial marker
	/// or reward popup is active.
	/// </summary>
	private void FoldBottomUI() {
		if (LastestTapTime != -1) {
			if (Time.time -  LastestTapTime >= 15.0f && noTutorActived()) {
				if (bottomUITrans.transform.localPosition.y > -1000) {
					if (First800Gold3 != null && !noTutorActived(First800Gold3.transform)) {
						return;
					}
					CloseBottomUI();
				} 
			}
		}
	}
	
	void onCloseWarning(GameObject btn) {
		btn.SetActive(false);
	}

	/// <summary>
	/// Empties every chat lane.
	/// </summary>
	public void CleanChatMessage() {
		for (int i = 0; i < BroadcastsChatList.Count; i++) {
			if (BroadcastsChatList[i].Count > 0) {
				BroadcastsChatList[i].Clear();
			}
		}
	}

	/// <summary>
	/// Puts the message in a random lane 0..4, since the int Range upper bound is excluded.
	/// </summary>
	public void AddChatMessage(string chatMessage, int chatTime = 1) {
		ZMDebug.Log("qrt AddChatMessage=" + chatMessage);
		int num = UnityEngine.Random.Range(0, 5);
		ZMDebug.Log("qrt num=" + num);
		BroadcastsChatList[num].Enqueue(chatMessage);
	}

	/// <summary>
	/// Each lane that has messages and is not playing starts its next one and is marked as playing.
	/// More than 9 waiting sets the end flag, and lane i passes 200 + i × 50, e.g. 300 for lane 2.
	/// </summary>
	public void PlayChatMessageList() {
		for (int i = 0; i < BroadcastsChatList.Count; i++) {
			if (BroadcastsChatList[i].Count > 0 && !broadcastChat.IfBroadcasting[i]) {
				bool endflag = false;
				if (BroadcastsChatList[i].Count > 9) {
					endflag = true;
				}
				broadcastChat.Play(broadcastChat.ChatLabel[i],BroadcastsChatList[i].Dequeue(), 1, 200 + i*50, i, endflag);
				broadcastChat.IfBroadcasting[i] = true;
			}
		}
	}

	/// <summary>
	/// Set when a broadcast starts and cleared by PlayBroadcast once the queue is empty.
	/// </summary>
	public bool IfBroadcasting = false;
	/// <summary>
	/// Asks the server at most once every 60 seconds. The first check runs at once because
	/// lastBroadcastCheckTime starts at -60. When the queue still holds messages, it plays the next
	/// one instead of fetching.
	/// </summary>
	void BroadcastCheckServer(bool ifPlayNow = false) {
		if (Time.time - lastBroadcastCheckTime >= 60f) {
			if (Broadcasts.Count == 0) {
				SingletonMonoBehaviour<ServerManager>.Instance.Get("/notice/get/",
					(JsonData paras) => {
						// A null reply hides the broadcast bar instead of queuing.
						if(paras != null) {
							JsonData ja = paras["data"];
							for(int ki = 0; ki < ja.Count; ki++) {
								if(ja[ki].Keys.Contains("content")) {
									// Each content is queued together with its play count.
									// Broadcasts and BroadcastPlaytimes must stay the same length,
									// because PlayBroadcast dequeues one of each as a pair.
									Broadcasts.Enqueue(ja[ki]["content"].ToString());
									BroadcastPlaytimes.Enqueue(int.Parse(ja[ki]["count"].ToString()));
								}
							}
							if(ifPlayNow) {
								PlayBroadcast();
							}
						} else {
							ZMDebug.LogWarning("Got no broadcast message!!!");
							broadcastController.BroadcastMainBody.SetActive(false);
						}
					});
				// The time is stored when the request is sent, so a slow reply does not start a
				// second request within 60 s.
				lastBroadcastCheckTime = Time.time;
			} else {
				// This time is not updated here, so while messages wait this runs every frame;
				// PlayBroadcast does nothing while one is playing.
				PlayBroadcast();
			}
		}
	}

	/// <summary>
	/// Plays the next content with its play count while none is playing; an empty queue clears the
	/// flag and asks BroadcastCheckServer, which fetches only once its 60 s have passed.
	/// </summary>
	public void PlayBroadcast() {
		if (Broadcasts.Count > 0) {
			if (IfBroadcasting == false){
				broadcastController.Play(Broadcasts.Dequeue(), BroadcastPlaytimes.Dequeue());
				IfBroadcasting = true;
			}
		} else {
			IfBroadcasting = false;
			BroadcastCheckServer();
			ZMDebug.Log("No unplayed broadcast message left! Getting Messages from server.");
		}
	}

	/// <summary>
	/// Builds the message only for type 0; any other type returns null.
	/// </summary>
	private string chooseSentence(int type = 0, string name = null, int num = 0) {
		string sentence = null;
		if (type == 0) {
			sentence = "恭喜" + name + "购买了【贵宾月卡】，将获得累计" + num + "钻石的返利！";
		}
		return sentence;
	}

	/// <summary>
	/// Hides the mail button, opens the mail popup and hands it to the mail manager when it has a
	/// MailPopup.
	/// </summary>
	private void OnOpenMail(GameObject btn) {
		btn.SetActive(false);
		SingletonMonoBehaviour<ConfManager>.Instance.PlayTapButtonSound(0);
		GameObject go = this.showPopup("MailPopup");
		MailPopup mp = go.GetComponent<MailPopup>();
		if (null != mp) {
			mMailManager.mMailPopup = mp;
		}
	}

	/// <summary>
	/// Posts a mail request, waits waitTimer seconds and repeats for as long as the coroutine runs.
	/// </summary>
	IEnumerator RequestNewMail(float waitTimer) {
		while (true) {
			SingletonMonoBehaviour<ServerManager>.Instance.Post("/mail/get/", OnResponseNewMail);

			yield return new WaitForSeconds(waitTimer);
		}
	}

	/// <summary>
	/// Replies without data are ignored and a non-zero result is logged. A non-empty array updates
	/// the list and shows the mail button; an empty one hides it only when the manager holds no
	/// mail.
	/// </summary>
	public void OnResponseNewMail(JsonData mailData) {
		if (mailData == null || !mailData.Keys.Contains("data")) {
			return;
		}
		
		JsonData mails = mailData["data"];
		if (0 != (int)mailData["result"]) {
			ZMDebug.Log("onResponseNewMail ERROR! " + mailData["error"]);
			return;
		}
		if (mails.IsArray && 0 < mails.Count && null != mMailManager) {
			mMailManager.UpdateMailList(mails);
			mMailButtonGO.SetActive(true);
		} else if (null != mMailManager && mMailManager.mMailList.Count == 0) {
			mMailButtonGO.SetActive(false);
		}
	}

	/// <summary>
	/// Adds the exchange window under mExchangeRoot and builds its icons from data; nothing happens
	/// without the root.
	/// </summary>
	public void OnShowExchangeInfoWindow(string prefabName, JsonData data) {
		if (null == mExchangeRoot) {
			return;
		}
		GameObject go = NGUITools.AddChild(mExchangeRoot.gameObject, Resources.Load(prefabName) as GameObject);
		ExchangeSuccessInfo esi = go.GetComponent<ExchangeSuccessInfo>();
		if (null != esi) {
			esi.CreateIcons(data);
		}
	}

	/// <summary>
	/// Shows the new-achievement signs when more achievements are reached than recorded and not all
	/// are done; returns true then. It never hides the signs.
	/// </summary>
	public bool SetNewAchievementSign(int type) {
		bool ret = false;
		int currProgress = Calculator.GetAchievementProgress((GlobalDefine.Statistics)type);
		int accordNum = Calculator.CheckCurrentAchievementProgress(null, 9999, type);
		if (currProgress < GlobalDefine.AchievementNum) {
			if (accordNum > currProgress) {
				SingletonMonoBehaviour<ConfManager>.Instance.m_TopLeftMenuGO.GetComponent<MenuController>().NewAchieveSign.SetActive(true);
				SingletonMonoBehaviour<ConfManager>.Instance.m_TopLeftMenuGO.GetComponent<MenuController>().NewStuffSign.SetActive(true);
				ret = true;
			}
		}
		return ret;
	}

	/// <summary>
	/// Calls nest: each ShowLoading needs a HideLoading before the overlay goes away.
	/// </summary>
	public void ShowLoading() { 
		if (null != mLoadingRoot) {
			mReferenceCount++;
			mLoadingRoot.gameObject.SetActive(true);
		}
	}

	public void HideLoading() {
		if (null != mLoadingRoot) {
			mReferenceCount--;
			// Extra hides leave the count at 0 rather than below it.
			if (mReferenceCount <= 0) {
				mLoadingRoot.gameObject.SetActive(false);
				mReferenceCount = 0;
			}
		}
	}

	/// <summary>
	/// Sets the label for the given mode, syncs the toggle and flag, and does not reset the fight
	/// counters as _OnAutoAttack does.
	/// </summary>
	public void ResetAutoAttack(bool isAuto) {
		if (isAuto) {
			mLabelAutoAttack.text = "手动\n攻击";
		} else {
			mLabelAutoAttack.text = "自动\n攻击";
		}
		if (null != mAutoAttackGO) {
			mAutoAttackGO.GetComponent<UIToggle>().value = isAuto;
		}
		mUseAutoAttack = isAuto;
	}
	/// <summary>
	/// A sleeping main hero forces the toggle off; the fight's broken and tap counters restart with
	/// each change.
	/// </summary>
	void _OnAutoAttack(GameObject go) {
		if(SingletonMonoBehaviour<FightController>.Instance.mainHero.IsSleep())
		{
			go.GetComponent<UIToggle>().value = false;
		}
		
		mUseAutoAttack = go.GetComponent<UIToggle>().value;
		SingletonMonoBehaviour<FightController>.Instance.m_BrokenCount = 0;
		SingletonMonoBehaviour<FightController>.Instance.m_TapCount = 0;
		if (mUseAutoAttack) {
			mLabelAutoAttack.text = "手动\n攻击";
		} else {
			mLabelAutoAttack.text = "自动\n攻击";
		}
	}
		
	/// <summary>
	/// Shows the chat root; closeChatShow hides it only when it is active.
	/// </summary>
	public void onChatShow(GameObject button){
		mChatRoot.gameObject.SetActive(true);
	}
	public void closeChatShow(){
		if(mChatRoot.gameObject.activeSelf){
			mChatRoot.gameObject.SetActive(false);
		}
	}
}
