/*
 * Drives a foldable top-left menu: a toggle button slides five menu buttons between two local
 * positions with a TweenPosition, and timed coroutines show or hide the buttons, their pictures
 * and the background once the slide is under way. While open, it folds itself after AutoFoldCD
 * seconds. Every few hundred frames it refreshes the PvP gray cover and the badge signs from
 * PlayerData and server time. Start must run first: it wires every click, opens the menu and
 * stores this object in ConfManager so the PvP handler can hide it.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class MenuController : MonoBehaviour {

	public GameObject FoldButton;
	public GameObject pvpBtn;
	public GameObject pvpBtnGrayCover;
	public GameObject FreeLotterySign;
	public GameObject NewEventSign;
	public GameObject NewAchieveSign;
	public GameObject NewStuffSign;

	public TweenPosition BtnTPscript;
	public List<GameObject> MenuButtons;
	public List<UISprite> BtnPics;
	public UISprite MenuBG;

	public float FoldTime;
	public float UnfoldTime;

	public float LastUnfoldTime;
	public float AutoFoldCD;

	private float _waitTime;

	/// <summary>
	/// True while the menu is open, with the buttons at unfoldPos and visible; CheckNewStuff and
	/// autoFolding only act in that state.
	/// </summary>
	public bool FoldStatus;

	private Vector3 foldPos = new Vector3(0.0f, 93.7f, 0.0f);
	private Vector3 unfoldPos = new Vector3(0.0f, -525.0f, 0.0f);


	// Use this for initialization
	void Start () {
		UIEventListener.Get(FoldButton).onClick  = onFoldingMenu;

		// MenuButtons and BtnPics must hold at least five entries, and the index order fixes which
		// popup each button opens in onMenuBtnClicked.
		UIEventListener.Get(MenuButtons[0]).onClick = onMenuBtnClicked;
		UIEventListener.Get(MenuButtons[1]).onClick = onMenuBtnClicked;
		UIEventListener.Get(MenuButtons[2]).onClick = onMenuBtnClicked;
		UIEventListener.Get(MenuButtons[3]).onClick = onMenuBtnClicked;
		UIEventListener.Get(MenuButtons[4]).onClick = onMenuBtnClicked;
		UIEventListener.Get(pvpBtn).onClick = onPvPClicked;

		// The menu starts open, so the background, labels and pictures are enabled to match;
		// setting LastUnfoldTime at the end starts the auto-fold countdown.
		FoldStatus = true;
		MenuBG.enabled = FoldStatus;
		for(int i = 0; i < 5; i++)
		{
			MenuButtons[i].GetComponent<UILabel>().enabled = FoldStatus;
			BtnPics[i].enabled = FoldStatus;
		}

		ConfManager.Instance.m_TopLeftMenuGO = gameObject;

		checkPvpAllowance();
		CheckNewEvent();
		CheckNewStuff();
		LastUnfoldTime = Time.time;
	}
	
	/// <summary>
	/// This counts frames, not seconds. The first refresh runs on frame 282 (281 decrements plus
	/// the frame that sees 0), then every 212 frames after each reset to 211.
	/// </summary>
	private int checkInterval = 281;
	// Update is called once per frame
	void Update () {
		if (checkInterval > 0) {
			checkInterval--;
		} else{
			checkInterval = 211;
			checkPvpAllowance();
			CheckNewStuff();
		}
		autoFolding();
	}

	private void checkPvpAllowance() {
		bool display = !PlayerData.Instance.m_PVPLogic.isPvpOpen;
		pvpBtnGrayCover.SetActive(display);
	}

	public void CheckNewStuff(){
		// Badges are only refreshed while the menu is open.
		if(FoldStatus == false)
			return;
		double timeToNextFreeDraw = PlayerData.Instance.m_NextFreeDrawDatetime.Subtract(  ServerManager.Instance.now).TotalSeconds;  
		if( timeToNextFreeDraw <=0 ){
			FreeLotterySign.SetActive(true);
			NewStuffSign.SetActive(true);
		}else{
			FreeLotterySign.SetActive(false);
		}

		// NewStuffSign is the summary badge. Any sub-badge can turn it on, here or in
		// CheckNewEvent, and it is cleared only when all three sub-badges are off.
		if( !NewEventSign.activeSelf && !FreeLotterySign.activeSelf && !NewAchieveSign.activeSelf ){
			NewStuffSign.SetActive(false);
		}
	}

	/// <summary>
	/// Finds the first unclaimed login-gift day (status 0) and lights the badge only if that day
	/// has been reached by m_LoginDays. If all seven are claimed, firstUnclaimedDay stays 0 and day 0 is claimed,
	/// so the badge stays off. Assumes m_LoginGiftStatuList holds at least seven entries.
	/// </summary>
	public void CheckNewEvent(){
		int firstUnclaimedDay = 0;
		int i = 0;
		for(int a = 0;a < 7; a += 1){
			if(PlayerData.Instance.m_LoginGiftStatuList[a] == 0){
				firstUnclaimedDay = a;
				break;
			}else{
				firstUnclaimedDay = 0;
			}
		}
		for (int a=0; a<7; a+=1){
			i = a;
			// Only day firstUnclaimedDay can light the badge. Example: statuses 1,1,0 and
			// m_LoginDays 3 give firstUnclaimedDay 2; at i 2, 3-1<2 is false and the status is 0,
			// so it lights. With m_LoginDays 2 it stays off.
			if ((PlayerData.Instance.m_LoginDays-1 < i) || (PlayerData.Instance.m_LoginGiftStatuList[i] == 1) || (firstUnclaimedDay != i)) 
			{
				NewEventSign.SetActive(false);
			} 
			else 
			{
				NewEventSign.SetActive(true);
				NewStuffSign.SetActive(true);
				break;

			}
		}
	}

	private void onMenuBtnClicked(GameObject button){
		ConfManager.Instance.PlayTapButtonSound(0);
		if (button == MenuButtons[0]) {
			GamePlayUI.Instance.showPopup("SettingsPopup");
		}
		else if (button == MenuButtons[1]) {
			GamePlayUI.Instance.showPopup("7riqiandao");
		}	
		else if (button == MenuButtons[2]) {
			GamePlayUI.Instance.showPopup("choujiang");
		}	
		else if (button == MenuButtons[3]) {
			GamePlayUI.Instance.showPopup<PVPPanel>("PVP_Rank", 2);
			// Opening the rank panel also hides this whole menu object.
			gameObject.SetActive(false);
		}
		else if (button == MenuButtons[4]) {
			GamePlayUI.Instance.showPopup<PVPPanel>("Achievements Popup");
		}
	}

	void onPvPClicked(GameObject button) {
		if (PlayerData.Instance.mainHeroInfo.m_Level >= ConfManager.PVP_LIMIT_LEVEL) {
			GamePlayUI.Instance.showPopup<PVPPanel>("PVP");     
			// m_TopLeftMenuGO is this object, set in Start, so the menu hides behind the PvP
			// panel.
			ConfManager.Instance.m_TopLeftMenuGO.SetActive(false);
			GamePlayUI.Instance.SceneLootList.SetActive(false);
			GamePlayUI.Instance.PvPFirstUnlock();
		}
	}

	void onFoldingMenu(GameObject btn = null){
		checkPvpAllowance();
		FoldStatus = !FoldStatus;
		if(FoldStatus){
			// _waitTime must be set before the coroutines start: setBtn and hideMenuBG read it on
			// their first step, which StartCoroutine runs at once.
			_waitTime = UnfoldTime;
			BtnTPscript.ResetToBeginning();
			BtnTPscript.from = foldPos;
			BtnTPscript.to = unfoldPos;
			BtnTPscript.Play(true);
			StartCoroutine(hideMenuBG(FoldStatus));
			LastUnfoldTime = Time.time;
			CheckNewStuff();
		}
		else{
			_waitTime = FoldTime;
			BtnTPscript.ResetToBeginning();
			BtnTPscript.from = unfoldPos;
			BtnTPscript.to = foldPos;
			BtnTPscript.Play(true);
			StartCoroutine(hideMenuBG(FoldStatus));
		}
		for(int i = 0; i < 5; i++)
		{
			// Each coroutine gets its own copy of the index, so all five buttons toggle together
			// after _waitTime.
			StartCoroutine(setBtn(FoldStatus, i));
		}
		CheckNewEvent();

	}

	IEnumerator setBtn(bool factor, int i){
		yield return new WaitForSeconds(_waitTime);
		MenuButtons[i].SetActive(factor);
		BtnPics[i].gameObject.SetActive(factor);
	}

	IEnumerator hideMenuBG(bool factor){
		// Opening enables the background after a third of the wait; closing disables it a third of
		// the wait before the tween ends. Example: duration 0.6 and FoldTime 0.3 hide it at 0.5 s.
		float time = BtnTPscript.duration - _waitTime / 3f;
		if(factor)
			time = _waitTime / 3f;
		yield return new WaitForSeconds(time);
		MenuBG.enabled = factor;
	}

	void autoFolding(){
		// After folding, FoldStatus is false, so this fires once per opening. It is held off while
		// GamePlayUI's FirstPVP object exists and is active.
		if( (Time.time - LastUnfoldTime) >= AutoFoldCD && FoldStatus){
			if( GamePlayUI.Instance.FirstPVP != null ){
				if( GamePlayUI.Instance.FirstPVP.activeSelf == false )
					onFoldingMenu();
			}else{
				onFoldingMenu();
			}
		}
	}


}
