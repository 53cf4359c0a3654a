/*
 * Hero list panel. Refresh asks ConfManager for the unit IDs under the selected filter tab, binds
 * one SoldierItem per ID, hides any surplus rows and sets two lock sprites from the relive count.
 * Start subscribes to PlayerData events: rearranges, relives and resource changes lead to Refresh,
 * while level-ups and sleep only push team DPS to the UI. Start also records the scroll position
 * so that a filter change can reset it.
 */
using UnityEngine;
using System;

public class SoldierPanel : MonoBehaviour {
    public UIScrollView scrollViewer = null;
	UnitInfo[] allUnitInfo;
	public Transform bottomTrans;
    public Transform bottomUITrans;

	public BoxCollider dragTrans;

 
    public UISprite lockSprite2;
    public UISprite lockSprite3;
	/// <summary>
	/// Relive counts at which lockSprite2 and lockSprite3 hide. With ReLiveNum1 = 3, lockSprite2
	/// shows until reliveCount reaches 3.
	/// </summary>
	public int ReLiveNum1;
	public int ReLiveNum2;

	public SoldierItem[] soldierList = null;
    public UIToggle[] typeList;

	int reliveCount = 0;
	/// <summary>
	/// Makes the unlockable-hero hint reach GamePlayUI from the first Refresh only.
	/// </summary>
	bool newHintShowed = false;

	Vector3 scrollPosition; 
	Vector2 scrollOffset; 
	// Used this for storing intial scroll postion of hero listing.
	private int filterTypeID = 0;
	void Start () {
		// Falls back to child SoldierItems when none are assigned.
		if(soldierList == null || soldierList.Length <= 0){
			soldierList = GetComponentsInChildren<SoldierItem>();
		}
		Refresh(false);
        
		
		EventDelegate.Add<int>(PlayerData.Instance.OnReArrageHero, this.onReArrageHeroHandler);

		EventDelegate.Add<GlobalDefine.eResourceType> (PlayerData.Instance.OnResourceUpdate,
		                                     this.onCoinsUpHandler);
		
		EventDelegate.Add(PlayerData.Instance.OnReLive, this.onReliveHandler);
		EventDelegate.Add(PlayerData.Instance.OnUnitLevelUp, this.onUnitLevelUpHandler);
		EventDelegate.Add<int>(PlayerData.Instance.OnSleepInBattle, this.onEnterSleepMode);

		// A second subscription to OnResourceUpdate. Gold reaches onCoinsUpHandler, while this
		// handler updates the diamond label and refreshes on every resource type.
		EventDelegate.Add<GlobalDefine.eResourceType> (PlayerData.Instance.OnResourceUpdate,
		                                               this.onDiamondChangeHandler);
        // Each tab toggle calls typeChangehandler when it changes.
        Array.ForEach(typeList, x => x.onChange.Add(new EventDelegate(typeChangehandler)));
        scrollPosition = scrollViewer.transform.localPosition;
		scrollOffset = scrollViewer.panel.clipOffset;

        
        

	}
    void typeChangehandler()
    {
        // The filter is the index of the first toggle that is on, or -1 if none is.
        filterTypeID = Array.FindIndex(typeList, x => x.value == true);

        // Passes true so each row keeps its ×10 button hidden during the switch.
        Refresh(true);

		//Listing the heroes to the scroll view.

		scrollViewer.transform.localPosition = scrollPosition;
        //Panel Position.

		scrollViewer.panel.clipOffset = scrollOffset;
        //Scrolling view pannel.
		if(filterTypeID == 0 && !PlayerData.Instance.m_TutorFinishedArray[2])
		GamePlayUI.Instance.CompanionFirstUnlock(2);
		//Enable Hero Guide tutorial.

    }

    void onEnterSleepMode(int typeid)
    {
        onUnitLevelUpHandler();
    }
  
    void onUnitLevelUpHandler()
    {
        if (gameObject != null && gameObject.activeSelf)
            GamePlayUI.Instance.UpdateDps(PlayerData.Instance.teamDPS, 1);       
    }
	void OnEnable()
	{
		Refresh();
	}
	
	void onReliveHandler()
	{
		Refresh();
	}
	void onReArrageHeroHandler(int typeID)
	{
		Refresh();
	}

	public void onCoinsUpHandler(GlobalDefine.eResourceType resType)
	{
        if (resType == GlobalDefine.eResourceType.Gold)
        {
            Refresh();
        }
	}
	private void onDiamondChangeHandler(GlobalDefine.eResourceType resType)
	{
        if (resType == GlobalDefine.eResourceType.Diamond)
        {
            GamePlayUI.Instance.DiamondCountLabel.text =
                "" + PlayerData.Instance.m_Gems;
        }
		Refresh();  
	}

	/// <summary>
	/// Runs on enable, relive, rearrange, gold or diamond changes and tab switches, and after each
	/// level-up callback.
	/// </summary>
	public void Refresh(bool isswitch = false)
	{
		this.reliveCount = PlayerData.Instance.reliveCount;
        if (reliveCount < this.ReLiveNum1)
        {
            lockSprite2.gameObject.SetActive(true);
        }
        else
		{
            lockSprite2.gameObject.SetActive(false);
		}
		if (reliveCount < this.ReLiveNum2)
		{
            lockSprite3.gameObject.SetActive(true);
		}
		else
		{
            lockSprite3.gameObject.SetActive(false);
		}

        // Row order follows ConfManager's ID order. IDs beyond the number of rows are not shown.
        int [] sortlist = SingletonMonoBehaviour<ConfManager>.Instance.GetAllUnitIDArray(this.filterTypeID);
            bool hasUnlockable = false;

            for (int index = 0; index < this.soldierList.Length; index++)

            {
                if (index < sortlist.Length)
                {
                    
                    this.soldierList[index].gameObject.SetActive(true);
                    
                    UnitInfo info = PlayerData.Instance.GetUnitInfoByID(sortlist[index]);
                  
                    this.soldierList[index].setData(info,isswitch);
                    int status = PlayerData.Instance.CheckUnitorStatus(info.m_TypeID);

                    // Status 1 means this hero can be unlocked now.
                    if (status == GlobalDefine.INT_ONE)
                    {
                        hasUnlockable = true;
                    }
                }
                else
                {
                    this.soldierList[index].gameObject.SetActive(false);
                }

            }
            // Later refreshes leave herosCanUp as it was.
            if (!newHintShowed)
            {
                GamePlayUI.Instance.herosCanUp = hasUnlockable;
                newHintShowed = true;
            }

		
        // Team DPS is pushed after every refresh.
        GamePlayUI.Instance.UpdateDps(PlayerData.Instance.teamDPS, 1);
	}
	

}
