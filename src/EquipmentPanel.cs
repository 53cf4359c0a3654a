/*
 * Drives the equipment screen: it fills the equipped slots and the backpack from the player's
 * equipment data, tracks which icon is selected, and switches between the gamble, item-info and
 * sliding backpack windows. Taps on icons and buttons call handlers that change the player data
 * and then call Refresh, which rebuilds the icons, stat labels, gamble lock and button states.
 * Selection lives in currentEquip, selectedSlotNum and currentItemInfo, and most handlers read it,
 * so they must stay in step. Gambling uses coroutines that spend currency, drop an item after one
 * second and unlock after two.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/*
 * 装备界面里所有窗口集合
 * */
public class EquipmentPanel : MonoBehaviour {
		/// <summary>
		/// Indices 0 to 5 are the body slots, filled by m_BodyID; indices above 5 are backpack
		/// slots, which is why other methods test selectedSlotNum against 5 and 6.
		/// </summary>
		public List<EquipItem> equipIconList;
		public List<EquipItem> BackPackEquipList;

		public GameObject CurItemWindow;
		public GameObject GambleWindow;
		public GameObject BackPackWindow;
		
		public UISprite selectedEquipIcon;
		public GameObject buttonLook;
		public GameObject buttonReplace;
		public GameObject buttonSalvage;
		public GameObject buttonGamble;
		public GameObject buttonNewItemAvatar;
		public GameObject LockGambleObj;
		public GameObject BackPackBtn;
		public GameObject BackPackSelectedSign;
		public GameObject GamblePE;
		public GameObject ChestSprite;
		public GameObject ReplaceBtnGrayCover;

		public GameObject SalvageBtnGrayCover;
		public GameObject PackFullWarning;
		public GameObject BackPackCloseBtn;

		public GameObject BackPackBuy1stLine;
		public GameObject BackPackBuy2ndLine;

		public UISprite ItemPic;
		public UISprite NewItemSlotFrame;
		public UISprite ItemIconFrame;

		public UILabel equipNameLabel;
		public UILabel GamblePriceLabel;
		public List<UILabel> buffLabel;
		public List<UILabel> BuffValueLabel;
		public List<UISprite> LevelSolidStars;
		public List<UISprite> LevelEmptyStars;

		public UILabel TapDPSLabel;
		public UILabel CompanionDPSLabel;
		public UILabel ReplaceBtnLabel;

		/// <summary>
		/// Time.time of the last gamble; refreshGambleLock keeps the gamble locked for 2 seconds
		/// after it.
		/// </summary>
		float gambleLockTime = 0f;

		[System.NonSerialized]
		public bool ifCurItemInNewItemSlot;
		[System.NonSerialized]
		public EquipItem currentEquip;
		/// <summary>
		/// -1 means nothing selected, 0 to 5 a body slot, above 5 a backpack slot.
		/// </summary>
		int selectedSlotNum;
		public EquipInfo currentItemInfo;
		float time;
		[System.NonSerialized]
		public int CurWindow = 2;
		
		
		#region methods

		void Start () {
				UIEventListener.Get(buttonLook).onClick = onOpenEquipDetail;
				UIEventListener.Get(BackPackBtn).onClick = onBackPack;
				UIEventListener.Get(buttonGamble).onClick = onGamble;

				equipIconList.ForEach(x => UIEventListener.Get(x.gameObject).onClick = go => onSelectIconHandler(go));

				UIEventListener.Get(buttonReplace).onClick = onReplace;
				UIEventListener.Get(buttonSalvage).onClick = onSalvageItemInPool;

				UIEventListener.Get(BackPackCloseBtn).onClick = onBPClose;

				UIEventListener.Get(BackPackBuy1stLine).onClick = onBackPackBuyCapacity;
				UIEventListener.Get(BackPackBuy2ndLine).onClick = onBackPackBuyCapacity;

				// No item is selected at start, so the salvage and replace buttons come up gray
				// after the Refresh below.
				currentItemInfo = null;

				GamePlayUI.Instance.newEquipmentAvailable = false;
				Refresh(false);
		}

		void OnEnable () {
				GamePlayUI.Instance.UpdateDps(0, -1);
		}

		/// <summary>
		/// Packs the backpack toward the front, keeping order, then redraws; for example [A, null,
		/// B] with capacity 3 becomes [A, B, null]. Only indices below m_BackPackCapacity are
		/// written, so the bag list must hold at least that many entries.
		/// </summary>
		public void reFreshEquips () {
				List<EquipInfo> NewBagList = new List<EquipInfo>();
				List<EquipInfo> OldBagList = PlayerData.Instance.m_EquipmentLogic.GetBagEquipmentList(); 
				for (int i = 0 ; i < OldBagList.Count ; i ++) {
						if (null != OldBagList[i]) {
								NewBagList.Add(OldBagList[i]);
						}
				}

				for (int i = 0 ; i < PlayerData.Instance.m_BackPackCapacity; i ++) {
						if (i < NewBagList.Count) {
								PlayerData.Instance.m_EquipmentLogic.m_BagEquipmentList[i] = NewBagList[i];
						} else {
								PlayerData.Instance.m_EquipmentLogic.m_BagEquipmentList[i] = null;
						}
				}
				
				Refresh(false);
		}

		/// <summary>
		/// Rebuilds the whole panel from PlayerData; dropItem is true only when a new item has just
		/// arrived.
		/// </summary>
		public void Refresh (bool dropItem = false) {
				GamePlayUI.Instance.PackFullWarningCheck();

				// Clears every icon first so a slot whose item was removed does not keep showing
				// it.
				equipIconList.ForEach(x=> {
						x.data = null;
				});
				
				if (PlayerData.Instance.m_EquipmentLogic.GetOwnEquips() != null) {
						List<EquipInfo> OwnEquipList = PlayerData.Instance.m_EquipmentLogic.GetOwnEquips();
						foreach(EquipInfo e in OwnEquipList) {
								if (null != e) {
										equipIconList[e.m_BodyID].data = e;
								}
						}
				}
				
				List<EquipInfo> BackPackList = PlayerData.Instance.m_EquipmentLogic.GetBagEquipmentList();
				for (int i = 0 ; i < PlayerData.Instance.m_BackPackCapacity; i ++) {
						BackPackEquipList[i].data = BackPackList[i];
				}

				// Re-runs the selection handler without registering a tap. Because the handler
				// toggles, a selected icon is unselected here unless the detail popup is open.
				if (null != currentEquip) {
						onSelectIconHandler(currentEquip.gameObject, false);
				}

				refreshButtons(currentItemInfo);

				// Stored buff values are in tenths of a percent, so they are divided by 10 and
				// rounded to 2 places; for example AtkPP 150 plus EpicSkillHitRate 25 shows
				// "+17.5%" on the tap label.
				float weaponAtkPP = getTotalBuffAddedValue((int)GlobalDefine.eBuffType.AtkPP);
				float companionAtkPP = getTotalBuffAddedValue((int)GlobalDefine.eBuffType.CompanionAtkPP);
				float companionExtraAtkPP = getTotalBuffAddedValue((int)GlobalDefine.eBuffType.CompanionExtraAtkPP);
				float epicHitRate = getTotalBuffAddedValue((int)GlobalDefine.eBuffType.EpicSkillHitRate);

				TapDPSLabel.text = "+" + System.Math.Round((weaponAtkPP + epicHitRate) / 10f, 2) + "%";
				CompanionDPSLabel.text = "+" + System.Math.Round((weaponAtkPP + companionExtraAtkPP + companionAtkPP) / 10f, 2) + "%";

				GamblePriceLabel.text = SingletonMonoBehaviour<TablesManager>.Instance.GetTableByID<LevelTable>(SingletonMonoBehaviour<PlayerData>.Instance.currentLevelID).m_DrawEquipCost.ToString();

				refreshGambleLock();
				refreshReplaceBtnText();

				// The new-equipment flag is only set when an item dropped while the panel is
				// hidden (epScript inactive or the bottom UI at y -1000 or lower); otherwise it is
				// cleared.
				if (!dropItem || (GamePlayUI.Instance.epScript.gameObject.activeSelf && GamePlayUI.Instance.bottomUITrans.transform.localPosition.y > -1000)) {
						GamePlayUI.Instance.newEquipmentAvailable = false;
				} else if (dropItem) {
						GamePlayUI.Instance.newEquipmentAvailable = true;
				}
		}

		/// <summary>
		/// Tap handler for slot icons. A tap on an unselected slot that holds an item selects it, a
		/// tap on an empty slot clears the selection, and a second tap on the selected icon
		/// unselects it unless the detail popup is open.
		/// </summary>
		void onSelectIconHandler (GameObject button, bool ifRegisterTap = true) {
				if (ifRegisterTap) {
						GamePlayUI.Instance.RegisterLastTap(false);
				}
				// Taps are ignored while the gamble effect plays, but the tap is still registered
				// above.
				if (GamblePE.activeSelf) {
						return;
				}
				ConfManager.Instance.PlayTapButtonSound(0);
				EquipItem equip = button.GetComponent<EquipItem>();
				// If the object has no EquipItem, the earlier currentEquip stays in use.
				if (null != equip) {
						currentEquip = equip;
						selectedSlotNum = currentEquip.SlotNum;
				}

				bool ifShowInfo = true;
				
				if (!currentEquip.IfSelected) {
						if (null != currentEquip.data){
								unselectAllItems();
								currentEquip.selected = true;
								currentEquip.IfSelected = true; 
								currentItemInfo = currentEquip.data;
								selectedSlotNum = currentEquip.SlotNum;
								GamePlayUI.Instance.GetFirstItem(0);
								GamePlayUI.Instance.GetFirstItem(5);
						} else {
								unselectAllItems();
								currentItemInfo = null;
						}
				} else {
						if (null == GameObject.Find("EquipmentDetailPopup(Clone)")) {
								currentEquip.IfSelected = false;
								currentEquip.selected = false;
								currentItemInfo = null;
								currentEquip = null;
								selectedSlotNum = -1;
						}
				}

				if (ifShowInfo){
						showSimpleInfo(currentItemInfo);
				}
				refreshButtons(currentItemInfo);
				refreshReplaceBtnText();
		}

		/// <summary>
		/// Passes the selected icon's item and slot to SwitchItemsFromPool, then redraws so both
		/// the body slots and the backpack show the result.
		/// </summary>
		void onReplace (GameObject button) {
				GamePlayUI.Instance.RegisterLastTap(false);
				ConfManager.Instance.PlayTapButtonSound(0);
				PlayerData.Instance.m_EquipmentLogic.SwitchItemsFromPool(currentEquip.data, selectedSlotNum);
				Refresh(false);
		}

		void onSalvageItemInPool (GameObject button) {
				GamePlayUI.Instance.RegisterLastTap(false);
				ConfManager.Instance.PlayTapButtonSound(0);

				// Brings the chest back and stops the gamble effect before the salvage popup opens
				// over the panel.
				ChestSprite.SetActive(true);
				GamblePE.SetActive(false);
				GamePlayUI.Instance.showPopup("EquipmentSalvagePopup", currentItemInfo);
		}

		/// <summary>
		/// Gambles only when GetFirstBackPackEmptySlot returns a slot above 5 (a backpack slot; -1
		/// means full) and the player has at least the level's draw cost.
		/// </summary>
		void onGamble (GameObject button) {
				GamePlayUI.Instance.RegisterLastTap(false);
				
				ulong gamblePrice = SingletonMonoBehaviour<TablesManager>.Instance.GetTableByID<LevelTable>(SingletonMonoBehaviour<PlayerData>.Instance.currentLevelID).m_DrawEquipCost;
				
				int firstEmptySlotNum = PlayerData.Instance.m_EquipmentLogic.GetFirstBackPackEmptySlot();
				
				if (firstEmptySlotNum > 5 && PlayerData.Instance.revialValue >= gamblePrice) {
						ConfManager.Instance.PlayTapButtonSound(0);

						PlayerData.Instance.revialValue -= gamblePrice;
						GamePlayUI.Instance.revialCountLabel.text = "" + PlayerData.Instance.revialValue;

						// Turning the effect off and then on restarts it even if it was still
						// active.
						GamblePE.SetActive(false);
						GamblePE.SetActive(true);
						AudioManager.Instance.PlayAudio(GlobalDefine.AudioType.OpenBox);
						ChestSprite.SetActive(false);

						// These run side by side: the item drops after 1 second and the effect
						// closes after 2, so the drop happens while the lock is still on.
						StartCoroutine(dropItem());
						StartCoroutine(closeGamblePE(GamblePE));
				}
		}

		IEnumerator dropItem () {
				yield return new WaitForSeconds(1f);
				int dropLevel = (int)PlayerData.Instance.currentLevelID;
				PlayerData.Instance.m_EquipmentLogic.DropEquip (true, dropLevel, -1, 1, 0); 
		}
		
		/// <summary>
		/// Locks the gamble button and stamps gambleLockTime, then after 2 seconds shows the chest,
		/// redraws the panel and hides the effect.
		/// </summary>
		IEnumerator closeGamblePE (GameObject gamblePE) {
				LockGambleObj.SetActive(true);
				gambleLockTime = Time.time;
				yield return new WaitForSeconds(2f);
				ChestSprite.SetActive(true);
				Refresh(false);
				gamblePE.SetActive(false);
		}

		void onOpenEquipDetail (GameObject button) {
				ConfManager.Instance.PlayTapButtonSound(0);
		
				GameObject popup = GamePlayUI.Instance.showPopup("EquipmentDetailPopup", currentItemInfo);
				popup.GetComponent<EquipmentDetailPopup>().eInfo = currentItemInfo;
				popup.GetComponent<EquipmentDetailPopup>().ItemSlotNum = selectedSlotNum;
				
				GamePlayUI.Instance.GetFirstItem(1);
				GamePlayUI.Instance.RegisterLastTap(false);
		}
	
		/// <summary>
		/// A null item shows the gamble window (type 0); otherwise the info window for that item
		/// (type 1).
		/// </summary>
		public void showSimpleInfo (EquipInfo curEquipInfo) {
				if (null == curEquipInfo) {
						WindowsControl(0);
				} else {
						WindowsControl(1, curEquipInfo);
				}
		}

		/// <summary>
		/// Fills five buff rows, so both label lists and both buff lists need at least five
		/// entries. Cooldown, damage-reduction and level-up-cost buffs show a minus sign, the rest
		/// a plus; values are tenths of a percent.
		/// </summary>
		private void setupBuffInfo (EquipInfo eInfo) {
			for (int i = 0 ; i < 5 ; i ++) {
					buffLabel[i].text = eInfo.m_BaseBuffList[i].m_Description;
					float tempValue = eInfo.m_UpgradedBuffList[i].m_Value;
					if (eInfo.m_BaseBuffList[i].m_BuffType == GlobalDefine.eBuffType.SkillCDRate
					    || eInfo.m_BaseBuffList[i].m_BuffType == GlobalDefine.eBuffType.DmgReduceRate
					    || eInfo.m_BaseBuffList[i].m_BuffType == GlobalDefine.eBuffType.LevelUpCostDownRate) {
							BuffValueLabel[i].text = "-" + System.Math.Round(tempValue / 10f, 2) + "%";
					} else {
							BuffValueLabel[i].text = "+" + System.Math.Round(tempValue / 10f, 2) + "%";
					}
					// Rows above the item's quality stay hidden; with quality 2, rows 3 and 4 show
					// "???".
					if (i > eInfo.m_Quality) {
						BuffValueLabel[i].text = "???";
					}
			}
		}

		/// <summary>
		/// Shows a solid star for each level up to itemLevel and empty stars for the rest, out of
		/// ten.
		/// </summary>
		private void setupLevelStars (int itemLevel) {
				for (int i = 0 ; i < 10 ; i ++) {
						if (i < itemLevel) {
								LevelSolidStars[i].gameObject.SetActive(true);
								LevelEmptyStars[i].gameObject.SetActive(false);
						} else {
								LevelSolidStars[i].gameObject.SetActive(false);
								LevelEmptyStars[i].gameObject.SetActive(true);
						}
				}
		}

		/// <summary>
		/// Logs the server reply when its "result" field is anything other than "0".
		/// </summary>
		private void validateEquip (LitJson.JsonData backData) {
				if (null != backData && backData["result"].ToString() != "0") {
						ZMDebug.Log("result = " + backData["result"]);
				}
		}

		void refreshGambleLock () {
			bool ifNoMoney = checkGambleCost();
				int firstEmptySlotNum = PlayerData.Instance.m_EquipmentLogic.GetFirstBackPackEmptySlot();

				float timeInterval = Time.time - gambleLockTime;
				// Locked when the backpack is full, the player cannot pay, or less than 2 seconds
				// have passed since the last gamble.
				if (firstEmptySlotNum == -1 || ifNoMoney || timeInterval <= 2f) {
						LockGambleObj.SetActive(true);
				} else {
						LockGambleObj.SetActive(false);
				}
		}

		/// <summary>
		/// Returns true when the player cannot pay, that is when the price is above the current
		/// revialValue.
		/// </summary>
		bool checkGambleCost () {
				ulong gamblePrice = SingletonMonoBehaviour<TablesManager>.Instance.GetTableByID<LevelTable>(SingletonMonoBehaviour<PlayerData>.Instance.currentLevelID).m_DrawEquipCost;
				return gamblePrice > PlayerData.Instance.revialValue;
		}

		/// <summary>
		/// Adds up one buff type over all equipped items and the three set-bonus arrays. For each
		/// item only the upgraded buffs from index 0 to m_Quality are counted, the same rows
		/// setupBuffInfo shows.
		/// </summary>
		float getTotalBuffAddedValue (int type) {
				float totalAdded = 0;
				List<EquipInfo> OwnEquipList = PlayerData.Instance.m_EquipmentLogic.GetOwnEquips();

				foreach(EquipInfo e in OwnEquipList) {
						if (null != e) {
								for (int i = 0, iMax = e.m_Quality ; i <= iMax ; i ++) {
										if ((int)e.m_UpgradedBuffList[i].m_BuffType == type) {
												totalAdded += e.m_UpgradedBuffList[i].m_Value;
										}
								}
						}
				}

				// Each set-bonus entry packs type * 100000 + value; for example 1200350 is type 12
				// with value 350.
				for (int i = 0 ; i < 6 ; i ++) {
						int curType = PlayerData.Instance.m_EquipmentLogic.m_Set0BuffTypeValueArray[i] / 100000;
						if (curType == type) {
								totalAdded += PlayerData.Instance.m_EquipmentLogic.m_Set0BuffTypeValueArray[i] % 100000;
						}

						curType = PlayerData.Instance.m_EquipmentLogic.m_Set1BuffTypeValueArray[i] / 100000;
						if (curType == type) {
								totalAdded += PlayerData.Instance.m_EquipmentLogic.m_Set1BuffTypeValueArray[i] % 100000;
						}

						curType = PlayerData.Instance.m_EquipmentLogic.m_Set2BuffTypeValueArray[i] / 100000;
						if (curType == type) {
								totalAdded += PlayerData.Instance.m_EquipmentLogic.m_Set2BuffTypeValueArray[i] % 100000;
						}
				}

				return totalAdded;
		}

		/// <summary>
		/// Clears selection on the six body slots and every backpack slot up to the current
		/// capacity.
		/// </summary>
		void unselectAllItems () {
				for (int i = 0 ; i < 6 + PlayerData.Instance.m_BackPackCapacity ; i ++) {
						equipIconList[i].selected = false;
						equipIconList[i].IfSelected = false;
				}
		}

		/// <summary>
		/// Frame counter rather than a timer: checkWeaponUI runs once every 382 frames, counting
		/// down from 381 to 0 and then firing on the next frame.
		/// </summary>
		int checkInterval = 381;
		void Update () {
				if (checkInterval > 0) {
						checkInterval --;
				} else {
						checkInterval = 381;
						checkWeaponUI();
				}
		}
		
		void checkWeaponUI () {
				refreshGambleLock();
				
				// If no window is showing, the gamble window is shown again so the panel is never
				// left empty.
				if (!CurItemWindow.activeSelf && !GambleWindow.activeSelf && !BackPackWindow.activeSelf) {
						GambleWindow.SetActive(true);
				}
		}

		/// <summary>
		/// Sets the replace button's text and gray cover from the selection: a body slot gets "卸
		/// 下", grayed when the backpack has no empty slot; a backpack item whose body part is
		/// already equipped gets "替 换"; otherwise "使 用".
		/// </summary>
		void refreshReplaceBtnText () {
				int firstEmptyBackPackSlotNum = PlayerData.Instance.m_EquipmentLogic.GetFirstBackPackEmptySlot();
				int bodyIDofSelectedSlot = -1;
				if (selectedSlotNum > 5 && equipIconList[selectedSlotNum].data != null) {
						bodyIDofSelectedSlot = equipIconList[selectedSlotNum].data.m_BodyID;
				}
				if (currentItemInfo == null) {
						ReplaceBtnGrayCover.SetActive(true);
				} else if (currentItemInfo != null && selectedSlotNum < 6 && selectedSlotNum > -1) {
						ReplaceBtnGrayCover.SetActive(false);
						ReplaceBtnLabel.text = "卸 下";
						if (firstEmptyBackPackSlotNum == -1) {
							ReplaceBtnGrayCover.SetActive(true);
						}
				} else if (selectedSlotNum > 5 && currentItemInfo != null && currentItemInfo != equipIconList[selectedSlotNum].data) {
						ReplaceBtnLabel.text = "替 换";
						if (bodyIDofSelectedSlot == currentItemInfo.m_BodyID) {
								ReplaceBtnGrayCover.SetActive(false);
						} else {
								ReplaceBtnGrayCover.SetActive(true);
						}
				} else if (selectedSlotNum > 5 && currentItemInfo != null && currentItemInfo == equipIconList[selectedSlotNum].data) {
						ReplaceBtnGrayCover.SetActive(false);
						ReplaceBtnLabel.text = "使 用";
						for (int i = 0 ; i < PlayerData.Instance.m_EquipmentLogic.m_EquipmentList.Count ; i ++)
						{
							if (PlayerData.Instance.m_EquipmentLogic.m_EquipmentList[i].m_BodyID == bodyIDofSelectedSlot) {
								ReplaceBtnLabel.text = "替 换";
							}
						}
				}
		}

		/// <summary>
		/// Adds the revial amount after a 1.5 second delay and then updates the counter label.
		/// </summary>
		public void ResetRevial (ulong revialPlus) {
				StartCoroutine(resetrevial(revialPlus));
		}
		
		IEnumerator resetrevial (ulong revialPlus) {
				yield return new WaitForSeconds(1.5f);
				PlayerData.Instance.AddResource(GlobalDefine.eResourceType.Revial, revialPlus, GlobalDefine.UmengStatistics.uNull);
				GamePlayUI.Instance.revialCountLabel.text = "" + PlayerData.Instance.revialValue;
		}
		/// <summary>
		/// Not used by any code here.
		/// </summary>
		public Transform SalvagePEOrigin;

		void onBackPack (GameObject btn) {
				WindowsControl(2);
		}

		/// <summary>
		/// Tracks whether the backpack is slid in; type 2 in WindowsControl flips it.
		/// </summary>
		public bool BackPackOpen = false;
		public TweenPosition BackPackWindowTPositionScript;
		public TweenScale BackPackWindowTScaleScript;
		/// <summary>
		/// Shows a window by type: 0 gamble, 1 item info, 2 backpack toggle. Every call registers a
		/// tap and plays the tap sound, including calls made from inside the panel.
		/// </summary>
		public void WindowsControl(int type, EquipInfo curEquipInfo = null) {
				GamePlayUI.Instance.RegisterLastTap(false);
				ConfManager.Instance.PlayTapButtonSound(0);
				//normalWindow
				if (type == 0 && CurWindow != 0) {
						unselectAllItems();
						GambleWindow.SetActive(true);
						CurItemWindow.SetActive(false);
						
						SalvageBtnGrayCover.SetActive(true);
						currentItemInfo = null;
						
						GamblePriceLabel.text = SingletonMonoBehaviour<TablesManager>.Instance.GetTableByID<LevelTable>(SingletonMonoBehaviour<PlayerData>.Instance.currentLevelID).m_DrawEquipCost.ToString();
						BackPackSelectedSign.SetActive(false);
						CurWindow = type;
				} else if (type == 1) {//InfoWindow
						GambleWindow.SetActive(false);
						CurItemWindow.SetActive(true);
					
						if (null != curEquipInfo) {
								SalvageBtnGrayCover.SetActive(false);
						}
						
						PlayerData.Instance.m_EquipmentLogic.SetItemNameLabel(equipNameLabel, curEquipInfo);
						
						ItemPic.spriteName = curEquipInfo.m_SpriteName;
						ItemIconFrame.spriteName = "title_13_0" + curEquipInfo.m_Quality;
						
						setupBuffInfo(curEquipInfo);
						setupLevelStars(curEquipInfo.m_Level);
					
						BackPackSelectedSign.SetActive(false);
						CurWindow = type;
				} else if (type == 2) {//BackPackWindow
						// Type 2 does not change CurWindow; it only slides and scales the backpack
						// in or out.
						if (BackPackOpen == false) {//close->open
								BackPackSelectedSign.SetActive(true);
								BackPackWindowTPositionScript.enabled = true;
								BackPackWindowTPositionScript.ResetToBeginning();
								// from and to are set after ResetToBeginning, so the tween runs
								// from the values just given.
								BackPackWindowTPositionScript.from = new Vector3(0, -220, 0);
								BackPackWindowTPositionScript.to = new Vector3(0, 800, 0);
								BackPackWindowTPositionScript.Play(true);
								
								BackPackWindowTScaleScript.enabled = true;
								BackPackWindowTScaleScript.ResetToBeginning();
								BackPackWindowTScaleScript.from = new Vector3(0.1f, 0.1f, 0.1f);
								BackPackWindowTScaleScript.to = new Vector3(1f, 1f, 0);
								BackPackWindowTScaleScript.Play(true);
							
								SalvageBtnGrayCover.SetActive(true);
								currentItemInfo = null;

								BackPackOpen = !BackPackOpen;
						} else {//open->close
								BackPackSelectedSign.SetActive(false);
								BackPackWindowTPositionScript.enabled = true;
								BackPackWindowTPositionScript.ResetToBeginning();
								BackPackWindowTPositionScript.to = new Vector3(0, -334, 0);
								BackPackWindowTPositionScript.from = new Vector3(0, 800, 0);
								BackPackWindowTPositionScript.Play(true);
								
								BackPackWindowTScaleScript.enabled = true;
								BackPackWindowTScaleScript.ResetToBeginning();
								BackPackWindowTScaleScript.to = new Vector3(0.1f, 0.1f, 0.1f);
								BackPackWindowTScaleScript.from = new Vector3(1f, 1f, 0f);
								BackPackWindowTScaleScript.Play(true);

								BackPackOpen = !BackPackOpen;
								// Closing also returns to the gamble window, then the window is
								// parked offscreen once the 0.2 second tween ends.
								WindowsControl(0);
								StartCoroutine(hideBackPack(0.2f));
						}
				} else {
						ZMDebug.Log(">>>>>>>>>>>>Wrong window NumBer!!!type:curWindow = " + type + ":" + CurWindow);
				}
		}

		/// <summary>
		/// Disables both tweens so they stop moving the window, then moves it far offscreen to hide
		/// it while it stays active.
		/// </summary>
		public IEnumerator hideBackPack (float time = 0f) {
				yield return new WaitForSeconds(time);
				BackPackWindowTPositionScript.enabled = false;
				BackPackWindowTScaleScript.enabled = false;
				BackPackWindow.transform.localPosition = new Vector3 (-10000, -10000, 0);
		}

		/// <summary>
		/// Same as hideBackPack but without a delay.
		/// </summary>
		public void HideBackPack () {
				BackPackWindowTPositionScript.enabled = false;
				BackPackWindowTScaleScript.enabled = false;
				BackPackWindow.transform.localPosition = new Vector3 (-10000, -10000, 0);
		}

		/*refresh the salvage button in the equip panel*/
		void refreshButtons (EquipInfo e) {
				if (null == e) {
						SalvageBtnGrayCover.SetActive(true);
				} else {
						SalvageBtnGrayCover.SetActive(false);
				}
		}

		void onBPClose (GameObject btn) {
				WindowsControl(2);
		}

		/// <summary>
		/// Each buy line opens the purchase popup only if the player holds enough diamonds (50 for
		/// the first line, 300 for the second) and passes that price along; otherwise a
		/// not-enough-gems effect plays under the "UIPopups" object.
		/// </summary>
		void onBackPackBuyCapacity (GameObject btn) {
				ConfManager.Instance.PlayTapButtonSound(0);
				if (btn == BackPackBuy1stLine) {
						if (PlayerData.Instance.GetResourceNum(GlobalDefine.eResourceType.Diamond) >= 50) {
								BuyBackPackCapacity bbbc = GamePlayUI.Instance.showPopup("BuyBackPackCapacityPopup", null).GetComponent<BuyBackPackCapacity>();
								bbbc.Type = 0;
								bbbc.Price = 50;
						} else {
								GameObject PopupRoot = GameObject.Find("UIPopups");
								GameTools.PlayUIvfx(GamePlayUI.Instance.NoEnoughGemWarning, PopupRoot.transform, 1.5f, new Vector3(0, 0, 0));
						}
				} else if (btn == BackPackBuy2ndLine) {
						if (PlayerData.Instance.GetResourceNum(GlobalDefine.eResourceType.Diamond) >= 300) {
								BuyBackPackCapacity bbbc = GamePlayUI.Instance.showPopup("BuyBackPackCapacityPopup", null).GetComponent<BuyBackPackCapacity>();
								bbbc.Type = 0;
								bbbc.Price = 300;
						} else {
								GameObject PopupRoot = GameObject.Find("UIPopups");
								GameTools.PlayUIvfx(GamePlayUI.Instance.NoEnoughGemWarning, PopupRoot.transform, 1.5f, new Vector3(0, 0, 0));
						}
				}
		}
		#endregion
}
