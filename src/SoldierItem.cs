/*
 * One row of the hero list. setData copies a UnitInfo into labels, skill icons, the spirit bar and
 * the level-up, wake-up and add-HP buttons, and it picks the button state from
 * PlayerData.CheckUnitorStatus. Update keeps the spirit display and button visibility in step as
 * spirit changes, and it hides the ×10 button when its timer runs out. A level-up tap spends
 * through PlayerData.HeroLevelUp, whose callback refreshes the owning SoldierPanel, and quick
 * repeated taps reveal the ×10 button. Tapping the row opens HeroDetailPopup and copies the skill
 * unlock flags into it.
 */
using UnityEngine;
using System;

public class SoldierItem : MonoBehaviour {
	public UILabel nameLabel = null;
	public UILabel levelLabel = null;
	public UILabel dpsLabel = null;
	public UILabel buttonLabel = null;
	public UILabel upNextLvCostLabel = null;
	public UILabel nextDpsLabel = null;
	
	public GameObject warning = null;
	public GameObject SleepTrans;
	public UnitStatus StatusSigns = null;
	public UISprite iconSp = null;
	public SmallSkillIcon[] skillList = null;

	public UISlider spirtProgress;
    public UILabel spirtLabel;
    public Transform AvatarTrans;
    public UISprite restypeSp;


	/// <summary>
	/// Spirit value last drawn. Update compares the live value against it to decide when to redraw.
	/// </summary>
	int nowSpirtValue = 0;
	[NonSerialized]
	public UnitInfo unInfo = null;

    public LevelUpButton  levelUpBtn1= null;
    public LevelUpButton  levelUpBtn10 = null;
    public WakeUpButton wakeUpButton = null;
	public AddHPButton mAddHPButton = null;
	bool companionlocked = false;
	/// <summary>
	/// Taps less than clickInterval (20) seconds apart are counted in clickTimes; a count above 2
	/// reveals the ×10 button.
	/// </summary>
	float lastClickTime = 0f;
	float clickInterval = 20f;
	int clickTimes = 1;
	/// <summary>
	/// Seconds left before Update hides the ×10 button. It is set to 5 when the button is revealed
	/// and to 0 when a tap is refused.
	/// </summary>
	float showLevelBtnTime;
	/// <summary>
	/// Per-skill unlock flags, filled by refreshskills and copied into the detail popup.
	/// </summary>
	bool[] skillUnlock = new bool[7];

    /// <summary>
    /// Both level-up buttons share one handler, which tells them apart by the GameObject it
    /// receives. The ×10 button starts hidden.
    /// </summary>
    void Start () {
		StatusSigns.m_WarningGO = GamePlayUI.Instance.CompanionFullWarning;

        UIEventListener.Get(levelUpBtn1.gameObject).onClick  = levelUpHandler;
        UIEventListener.Get(levelUpBtn10.gameObject).onClick = levelUpHandler;
        StatusSigns.onStaus = onStatusHandler;
        UIEventListener.Get(this.gameObject).onClick = onShowHeroDetail;
        levelUpBtn1.gameObject.SetActive(true);
        levelUpBtn10.gameObject.SetActive(false);
	}

	/// <summary>
	/// Status 1, or a hero that need not recover fully, shows the sleep overlay only at zero
	/// spirit. Any other status on a hero with m_NeedRecoveFull keeps the overlay on. An awake hero
	/// also reports guide steps 5 and 7.
	/// </summary>
	void onStatusHandler(int nowSta){
        GamePlayUI.Instance.RegisterLastTap();
		if(nowSta == 1 || !unInfo.m_NeedRecoveFull){
            if(unInfo != null && unInfo.m_SpirtValue <= 0)
            {
                SleepTrans.SetActive(true);
            }else{
                SleepTrans.SetActive(false);
                GamePlayUI.Instance.CompanionFirstUnlock(5);
                GamePlayUI.Instance.CompanionFirstUnlock(7);
            }
		}else{
            SleepTrans.SetActive(true);
		}
	}

	/// <summary>
	/// Redraws the row from the stored unInfo; sta is not read.
	/// </summary>
	public void UpdateStatus(int sta){
		setData(unInfo, false);
	}

	/// <summary>
	/// isSwitch is true when the list is being switched by filter; then the ×10 button stays hidden.
	/// </summary>
	public void setData(UnitInfo ifo, bool isSwitch = false){
		// Null data leaves the row as it was.
		if(ifo == null){
			return;
		}
		StatusSigns.m_UnitInfo = ifo;
		wakeUpButton.unInfo = ifo;
		if(null != mAddHPButton){
			mAddHPButton.unInfo = ifo;
			mAddHPButton.gameObject.SetActive(true);
		}
		unInfo = ifo;
		nowSpirtValue = unInfo.m_SpirtValue;
		refreshSpirtValue();
		nameLabel.text = unInfo.m_Name;
		iconSp.spriteName = "hero"+unInfo.m_TypeID.ToString();
		dpsLabel.text = "DPS:" + GameTools.FormatNum((ulong)unInfo.dpsShow);
		// The shown level is clamped to 0–2999, the cap this class checks in several places.
		levelLabel.text = string.Format("Lv.[0EF000]{0}[-]",Mathf.Clamp(unInfo.m_Level, 0, 2999));
		// A hero at level 0 or below shows the resource sprite PlayerData gives for its unlock
		// cost; any other hero pays in coin.
		restypeSp.spriteName = (int)unInfo.m_Level <= 0 ?PlayerData.Instance.GetLevelUpCostSpriteName(unInfo) : "coin";
		// Cost of a single level. The last-but-one flag is true only for the HOSTER_ID unit.
		ulong upNextlevelCost = PlayerData.Instance.GetUnitorLevelUpCost(unInfo.m_TypeID, unInfo.m_Level, unInfo.m_TypeID == PlayerData.HOSTER_ID, 1);
		restypeSp.gameObject.SetActive(true);
		// The DPS preview is the gain at the next level, passed through CalculateDoubleDPS for
		// this type.
		var dpsIncreament = PlayerData.Instance.GetUnitorAtkIncreament(unInfo.m_Level + 1, unInfo.m_TypeID == PlayerData.HOSTER_ID);
		dpsIncreament = (ulong)Calculator.CalculateDoubleDPS(dpsIncreament, unInfo.m_TypeID); 
		if( unInfo.m_Level >=2999 ){
			nextDpsLabel.text = "--";
			buttonLabel.text = "满  级";
			upNextLvCostLabel.text = "∞";
		}else{
			nextDpsLabel.text = "+" + GameTools.FormatNum(dpsIncreament);
		}
		
		
		refreshskills();
        // The branches treat the codes as follows: 0 disables level-up, 1 allows unlocking, 2
        // allows levelling, and -1 shows unlock but disabled and asleep.
        int status = PlayerData.Instance.CheckUnitorStatus(unInfo.m_TypeID);
        if (status == 0)  //下一级，战斗中
        {
            levelUpBtn10.gameObject.SetActive(false);
            
            levelUpBtn1.isEnabled = false;
			buttonLabel.text = "升  级";
            bool isinbattle = PlayerData.Instance.IsHeroInBattle(unInfo.m_TypeID);
            // StatusSigns.status is 1 in battle, 2 when idle and 0 when locked; onStatusHandler
            // reads it below.
            StatusSigns.status = isinbattle ? 1 : 2;
			if(unInfo.m_Level >= 2999){
				upNextLvCostLabel.text = "∞";
				buttonLabel.text = "满  级";
				nextDpsLabel.text = "--";
			}else{
				upNextLvCostLabel.text = GameTools.FormatNum(upNextlevelCost);
			}
        }
        else if (status == 1)  //等级不够 未解锁
        {
            levelUpBtn1.isEnabled = true;
			buttonLabel.text = "解  锁";
            StatusSigns.status = 0;
            levelUpBtn10.gameObject.SetActive(false);
			upNextLvCostLabel.text = GameTools.FormatNum(upNextlevelCost);
			if(null != mAddHPButton){
				mAddHPButton.gameObject.SetActive(false);
			}
        }
        else if (status == 2)  //还能再升级
        {
            buttonLabel.text = "升  级";

            bool isinbattle = PlayerData.Instance.IsHeroInBattle(unInfo.m_TypeID);
            StatusSigns.status = isinbattle ? 1 : 2;
            

            levelUpBtn1.isEnabled = true;
            // During a filter switch the ×10 button is hidden rather than re-enabled.
            if (isSwitch)
            {
                levelUpBtn10.gameObject.SetActive(false);
            }
            else
            {
                bool cancost = PlayerData.Instance.CheckCanLevelUpMore(unInfo.m_TypeID, 10);
                levelUpBtn10.isEnabled = cancost;
            }
			if(unInfo.m_Level >= 2999){
				upNextLvCostLabel.text = "∞";
				buttonLabel.text = "满  级";
				nextDpsLabel.text = "--";
			}else{
				upNextLvCostLabel.text = GameTools.FormatNum(upNextlevelCost);
			}
        }
		else if(status == -1){
			levelUpBtn1.isEnabled = false;
			buttonLabel.text = "解  锁";
			StatusSigns.status = 0;
			SleepTrans.SetActive(true);
			levelUpBtn10.gameObject.SetActive(false);
			upNextLvCostLabel.text = GameTools.FormatNum(upNextlevelCost);
			if(null != mAddHPButton){
				mAddHPButton.gameObject.SetActive(false);
			}
		}
        // Applies the sleep overlay for the status just chosen.
        onStatusHandler(StatusSigns.status);
        // A hero that must recover fully and is below max spirit gets the wake-up button instead
        // of level-up.
        if (unInfo.m_SpirtValue < unInfo.m_HP && unInfo.m_NeedRecoveFull)
        {
            levelUpBtn1.gameObject.SetActive(false);
            wakeUpButton.gameObject.SetActive(true);
        }else{
            wakeUpButton.gameObject.SetActive(false);
            levelUpBtn1.gameObject.SetActive(true);
            // For unlocked heroes, loadingStatus marks the buttons whose 1 or 10 levels the player
            // cannot afford.
            if(unInfo.m_Level > 0){
                bool  cancost = PlayerData.Instance.CheckCanLevelUpMore(unInfo.m_TypeID, 1);
                levelUpBtn1.loadingStatus = !cancost;
                bool cancost10 = PlayerData.Instance.CheckCanLevelUpMore(unInfo.m_TypeID, 10);
                levelUpBtn10.loadingStatus = !cancost10;
            }
        }

		// A zero cost while purchase bonus 1 is uncollected overrides every branch above: the row
		// shows the first-purchase unlock text and cannot be tapped.
		if( 0 == upNextlevelCost && ! PlayerData.Instance.m_PurchaseBonusCollectedList[1])
		{
			restypeSp.gameObject.SetActive(false);
			buttonLabel.text = "首充解锁";
			upNextLvCostLabel.text = string.Empty;
			levelUpBtn1.isEnabled = false;
			if( null != mAddHPButton )
			{
				mAddHPButton.gameObject.SetActive(false);
			}
			return;
		}
    }

	/// <summary>
	/// Binds each skill icon to m_SkillArray by index; slots past the array get null data and a
	/// false flag. A skill counts as unlocked when the hero's level is at least its unlock level,
	/// so a level 50 hero unlocks a skill that needs 50.
	/// </summary>
	void refreshskills(){
		for (int i = 0; i < skillList.Length; i++) {
			if(unInfo.m_SkillArray != null && i < unInfo.m_SkillArray.Length){
				SkillInfo skillData = PlayerData.Instance.m_SkillLogic.GetSkillInfoByID(unInfo.m_SkillArray[i]);
				skillList[i].gameObject.SetActive(true);
				skillList[i].uInfolevel = unInfo.m_Level;
				skillList[i].data = skillData;
				skillUnlock[i] = unInfo.m_Level >= skillData.m_UnlockLevel;
			}else{
				skillList[i].data = null;
				skillUnlock[i] = false;
			}
		}
	}

	/// <summary>
	/// The ×10 timer counts down every frame, even for locked heroes.
	/// </summary>
	void Update () {
        showLevelBtnTime -= Time.deltaTime;
        if (showLevelBtnTime <= 0 && levelUpBtn10.gameObject.activeSelf)
        {
            levelUpBtn10.gameObject.SetActive(false);
        }
        // Locked or unbound rows show m_HP divided by m_SubHP as a time, or stay blank when
        // unbound.
        if(unInfo == null || unInfo.m_Level <= 0){
			spirtLabel.text = "";
			if(unInfo != null){
				spirtLabel.text =  GameTools.Format2TimeStr(unInfo.m_HP /  unInfo.m_SubHP);
			}
			
			return ;
		}
		// refreshSpirtValue stores the new value, so this block runs once per spirit change.
		if(nowSpirtValue != unInfo.m_SpirtValue){
            refreshSpirtValue();
            if (unInfo.m_SpirtValue < unInfo.m_HP && unInfo.m_NeedRecoveFull)
            {
                levelUpBtn1.gameObject.SetActive(false);
                wakeUpButton.gameObject.SetActive(true);
            }else{
                wakeUpButton.gameObject.SetActive(false);
                levelUpBtn1.gameObject.SetActive(true);
                bool  cancost = PlayerData.Instance.CheckCanLevelUpMore(unInfo.m_TypeID, 1);
                levelUpBtn1.loadingStatus = !cancost;
                bool cancost10 = PlayerData.Instance.CheckCanLevelUpMore(unInfo.m_TypeID, 10);
                levelUpBtn10.loadingStatus = !cancost10;
            }
		}
	}

	/// <summary>
	/// Draws the bar and timer. In battle, zero spirit blanks the timer and shows the sleep
	/// overlay. Out of battle the timer counts the refill, using m_AddHP.
	/// </summary>
	void refreshSpirtValue(){
		nowSpirtValue = unInfo.m_SpirtValue;
		spirtProgress.gameObject.SetActive(true);
		var value = unInfo.m_SpirtValue*1.0f / unInfo.m_HP ;
		spirtProgress.value = value;
		if(PlayerData.Instance.IsHeroInBattle(unInfo.m_TypeID))
		{
			float timesecond = unInfo.m_SpirtValue;
			if(timesecond <= 0)
			{
				spirtLabel.text = "";
				SleepTrans.SetActive(true);
			}else{
				SleepTrans.SetActive(false);
				spirtLabel.text =  GameTools.Format2TimeStr((int)(timesecond / unInfo.m_SubHP));
			} 
		}else{
			float timesecond = unInfo.m_HP - unInfo.m_SpirtValue;
			if(timesecond <= 0)
				spirtLabel.text = "";
			else
				spirtLabel.text =  GameTools.Format2TimeStr((int)(timesecond / unInfo.m_AddHP)) ;
		}	
	}

	/// <summary>
	/// Marks both level-up buttons as loading until the HeroLevelUp callback works out
	/// affordability again.
	/// </summary>
	void disablebutton(GameObject button){
		levelUpBtn1.loadingStatus = true;
		levelUpBtn10.loadingStatus = true;
	}

    void levelUpHandler(GameObject button)
    {
        GamePlayUI.Instance.RegisterLastTap();
        // A status of 0 or below refuses the tap, hides the ×10 button and zeroes its timer.
        int status = PlayerData.Instance.CheckUnitorStatus(unInfo.m_TypeID);
        if (status <= 0)
        {
            levelUpBtn10.gameObject.SetActive(false);
            this.showLevelBtnTime = 0;
            return;
        }
        int value = 1;

        if (button == levelUpBtn10.gameObject)
        {
            value = 10;
        }
        int oldLevel = unInfo.m_Level;
		// HeroLevelUp writes unInfo through out. The callback stores the info it receives,
		// recomputes affordability and refreshes the owning SoldierPanel.
		bool success = PlayerData.Instance.HeroLevelUp(unInfo.m_TypeID, out unInfo, value, delegate(UnitInfo uinfo)
        {
            unInfo = uinfo;
            bool cancostlevelUp1 = PlayerData.Instance.CheckCanLevelUpMore(unInfo.m_TypeID, 1);
            levelUpBtn1.loadingStatus = !cancostlevelUp1;
            bool cancostlevelUp10 = PlayerData.Instance.CheckCanLevelUpMore(unInfo.m_TypeID, 10);
            levelUpBtn10.loadingStatus = !cancostlevelUp10;
           NGUITools.FindInParents<SoldierPanel>(gameObject).Refresh(false);
            
        });
		// Unlocking also sends the hero into battle when heroInBattleCount is below the number of
		// formations.
		if(status == GlobalDefine.INT_ONE){
            bool enableaddbat = PlayerData.Instance.heroInBattleCount < SingletonMonoBehaviour<FightController>.Instance.formations.Length;
            if(enableaddbat){
				PlayerData.Instance.SetHeroInBattle(unInfo.m_TypeID,true);
                AudioManager.Instance.PlayAudio(GlobalDefine.AudioType.MagicLaunch);
            }
			
		}else{
			// After a tap that comes 20 s or more after the last, the count resets to 1. Two more
			// quick taps raise it to 2 and then 3, which shows the ×10 button for 5 seconds.
			if(Time.time  - lastClickTime < clickInterval){
				clickTimes++;
                if (clickTimes > 2)
                {
                    if (!levelUpBtn10.gameObject.activeSelf)
                    {
                        levelUpBtn10.gameObject.SetActive(true);
                    }
                    levelUpBtn10.isEnabled = PlayerData.Instance.CheckCanLevelUpMore(unInfo.m_TypeID, 10);
					// From level 2990 a ten-level step would pass the 2999 cap, so no cost is
					// shown.
					if (unInfo.m_Level >= 2990)
					{
                        levelUpBtn10.costlabel.text = "∞";
					}
					else
					{
                        levelUpBtn10.costlabel.text = GameTools.FormatNum(PlayerData.Instance.GetUnitorLevelUpCost(unInfo.m_TypeID, unInfo.m_Level, unInfo.m_TypeID == PlayerData.HOSTER_ID, 10));
					}
                    this.showLevelBtnTime = 5f;
                }
				
			}else{
                levelUpBtn10.gameObject.SetActive(false);
				clickTimes = 1;
			}
			lastClickTime = Time.time;
		}
		// Only heroes already above level 0 get the loading lock; an unlock tap leaves the buttons
		// unchanged.
		if(oldLevel > 0){
			disablebutton(button);
		}
        if (success)
        {
            // A successful level-up plays the upgrade effect on the avatar for 3 seconds, then the
            // upgrade sound.
            GameTools.PlayUIvfx(ConfManager.Instance.m_EffectCompanionUpgradeGO, this.AvatarTrans, 3f, new Vector3(0f, 0f, 0f));
            
            AudioManager.Instance.PlayAudio(GlobalDefine.AudioType.Upgrade);
        }
        GamePlayUI.Instance.CompanionFirstUnlock(1);

    }

    /// <summary>
    /// The flags are copied right after showPopup, before the popup's Start reads them.
    /// </summary>
    void onShowHeroDetail(GameObject button)
    {
        GamePlayUI.Instance.RegisterLastTap();
        ConfManager.Instance.PlayTapButtonSound(0);
        GameObject uiDetailPopup = GamePlayUI.Instance.showPopup("HeroDetailPopup", unInfo);
        HeroDetailPopup popupHandler = uiDetailPopup.GetComponent<HeroDetailPopup>();
        for (int s = 0; s < 7; s++)
        {
            popupHandler.SkillUnlock[s] = skillUnlock[s];
        }
        GamePlayUI.Instance.CompanionFirstUnlock(3);
    }

}
