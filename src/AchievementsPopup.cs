/*
 * Shows an achievement list in which each plate displays one statistic's progress toward its next
 * level and lets the player claim a diamond reward from the server. On Start the popup finds its
 * plates under Grid, gives plate i the statistic named in table row i, and calls Init. Init reads
 * the table, the current count and the reached level, fills the labels and stars, and then lets
 * setBtns decide whether the reward button shows. A claim posts to the server, and a "0" result
 * adds diamonds, records progress and reruns Init. Closing refreshes the menu's new-achievement
 * marks and destroys the popup.
 */
using UnityEngine;
using LitJson;
using _ISys.XMLTable;
using _ISys.GameSystem;
using System;

public class AchievementPlate : MonoBehaviour
{
	public int							Type;
	public GameObject					RewardBtn;
	public GameObject					WholeBtn;
	public GameObject[]					SolidStars;
	public UILabel						DiamondNum;
	public UISprite						Icon;
	public UILabel						Name;
	public UILabel						CurNumberLabel;
	public ulong						CurNumber;
	public ulong						RewardDiamondNum;
	/// <summary>
	/// Level sent with the next claim. A value of 0 means nothing can be claimed and makes
	/// onCollectReward return at once.
	/// </summary>
	private int							readyToCollectLevel;
	public ulong[]						lvNums						=	new ulong[GlobalDefine.AchievementNum];
	
	private void Start () {
		UIEventListener.Get (RewardBtn).onClick = onCollectReward;
	}
	
	public void Init()
	{
		AchievementTable			table						=	SingletonMonoBehaviour<TablesManager>.Instance.GetTableByID<AchievementTable>((uint)Type);
		
		Icon.spriteName												=	table.m_Icon;
		Name.text													=	table.m_Name;
		
		CurNumber													=	Calculator.DoStatistics(true, (GlobalDefine.Statistics)Type, 0);
		
		// Hidden here so that, when Init reruns after a claim, the button stays visible only if
		// setBtns finds another level ready.
		RewardBtn.SetActive(false);
		Calculator.CheckCurrentAchievementProgress(lvNums, CurNumber, Type);
		
		int reachedLevel											=	Calculator.GetAchievementProgress((GlobalDefine.Statistics)Type);
		
		for(int i = 0; i < reachedLevel; i ++)
			SolidStars[i].SetActive(true);
		
		// The clamp keeps the index within 0..4 for lvNums and the reward array. With all five
		// levels reached, reachedLevel 5 still shows the level-4 target and reward.
		int aimLevel 												=	Mathf.Clamp(reachedLevel, 0, 4);
		
		CurNumberLabel.text										=	CurNumber + "/" + lvNums[aimLevel];
		// If either side is above 100000, both sides are switched to GameTools.FormatNum.
		if(CurNumber > 100000 || lvNums[aimLevel] > 100000)
			CurNumberLabel.text										=	GameTools.FormatNum(CurNumber)
			+ "/"
			+ GameTools.FormatNum(lvNums[aimLevel]);
		
		RewardDiamondNum											=	(ulong)table.m_RewardInfoArray[aimLevel].m_Type;
		DiamondNum.text												=	""+RewardDiamondNum;
		
		setBtns(reachedLevel);
	}
	
	private void onCollectReward(GameObject btn)
	{
		if(readyToCollectLevel == 0)
			return;
		
		int currentReachedLevel										=	Calculator.GetAchievementProgress((GlobalDefine.Statistics)Type);
		
		// If the stored level is ahead of the server-side progress (ready 3, current 1), the claim
		// is made for the level right after current, here 2.
		if(currentReachedLevel < readyToCollectLevel)
			readyToCollectLevel										=	currentReachedLevel + 1;
		
		JsonData initData 												= 	ServerManager.Hash (
			"achievement_tag", Enum.GetName(typeof(GlobalDefine.Statistics),(GlobalDefine.Statistics)Type),
			"level", readyToCollectLevel
			);
		
		SingletonMonoBehaviour<ServerManager>.Instance.Post("/achievement/reward/", validateEvent, initData, true);
	}
	
	private void validateEvent(JsonData backData)
	{
		if (null == backData)
			return;
		
		string result												=	backData["result"].ToString();
		
		if (result == "0") {
			SingletonMonoBehaviour<PlayerData>.Instance.AddResource(GlobalDefine.eResourceType.Diamond,RewardDiamondNum, GlobalDefine.UmengStatistics.UmengInAchievement);
			Calculator.SetAchievementProgress((GlobalDefine.Statistics)Type, 1);
			
			// Rerunning Init replaces the claimed level's target, reward and button state with
			// those of the next level.
			Init();
			return;
		}
		
		// Any other code is only logged, and the plate is left unchanged.
		if (null != backData && result != "0") {
			if(result 												== 	"1011") {
				ZMDebug.Log(	"result = " 
				            + backData["result"]
				            + ": Tag not exist");
			} else if(result 										== 	"1012") {
				ZMDebug.Log(	"result = " 
				            + backData["result"]
				            + ": Reward already collected");
			} else if(result 										== 	"1013") {
				ZMDebug.Log(	"result = " 
				            + backData["result"]
				            + ": Achievement not completed");
			}
		}
	}
	
	/// <summary>
	/// -1 means the caller passed no level, so it is read again from Calculator.
	/// </summary>
	private void setBtns(int reachedLv = -1)
	{
		if(reachedLv == -1)
			reachedLv													=	Calculator.GetAchievementProgress((GlobalDefine.Statistics)Type);
		
		int canGet													=	Calculator.CheckCurrentAchievementProgress(lvNums, CurNumber, Type);
		
		if(reachedLv < GlobalDefine.AchievementNum)
		{
			// The button shows only when the count reaches a level above the one already reached,
			// and readyToCollectLevel becomes that level. For example, reached 1 and canGet 3
			// sends level 3.
			if(canGet > reachedLv)
			{
				RewardBtn.SetActive(true);
				readyToCollectLevel									=	canGet;
			}
		} else
		if(reachedLv >= GlobalDefine.AchievementNum)
		{
			// Once every level is reached, the whole plate button is hidden and claims are
			// disabled.
			WholeBtn.SetActive(false);
			readyToCollectLevel										=	0;
		}
	}
	
}

public class AchievementsPopup : MonoBehaviour {
	public GameObject				ClsBtn;
	public AchievementPlate[]		APScripts;
	public GameObject				Grid;
	
	private void Start () {
		// Replaces the inspector-assigned array with the plates found under Grid, in hierarchy
		// order. That order decides which table row each plate gets.
		APScripts													=	Grid.GetComponentsInChildren<AchievementPlate>();
		// registering the event
		UIEventListener.Get(ClsBtn).onClick							=	onCloseHandler;
		UIEventListener.Get(gameObject).onClick						=	onCloseHandler;
		string 						toStatistics;
		for(int i = 0; i < APScripts.Length; i ++)
		{
			toStatistics 											= 	SingletonMonoBehaviour<TablesManager>.Instance.GetTableByID<AchievementTable>((uint)i).m_Variablename;
			// Enum.Parse throws if the table name matches no Statistics member. Type must be set
			// before Init, which reads the table and the statistics through it.
			GlobalDefine.Statistics	statistic 						= 	(GlobalDefine.Statistics)Enum.Parse(typeof(GlobalDefine.Statistics),toStatistics);
			APScripts[i].Type 										=	(int)statistic;
			APScripts[i].Init ();
		}
		
		SingletonMonoBehaviour<PlayerData>.Instance.SynchronizeStatistics(true);
	}
	
	private void onCloseHandler(GameObject btn)
	{
		bool new_achieve											=	false;
		// Stops at the first index for which SetNewAchievementSign returns true, so later indices
		// are not called. new_achieve ends up true if any checked index returned true.
		for(int i = 0; i < APScripts.Length; i ++)
		{
			new_achieve												=	GamePlayUI.Instance.SetNewAchievementSign(i);
			if(new_achieve)
				break;
		}
		SingletonMonoBehaviour<ConfManager>.Instance.m_TopLeftMenuGO.GetComponent<MenuController>().NewAchieveSign.SetActive(new_achieve);
		SingletonMonoBehaviour<ConfManager>.Instance.m_TopLeftMenuGO.GetComponent<MenuController>().NewStuffSign.SetActive(new_achieve);
		SingletonMonoBehaviour<ConfManager>.Instance.m_TopLeftMenuGO.GetComponent<MenuController>().CheckNewStuff();
		Destroy(this.gameObject);
	}
}
