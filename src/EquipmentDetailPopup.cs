/*
 * Shows one equipment item in a popup. Start takes the item from eInfo when a caller set it,
 * otherwise from the base viewer's _data, and fills the name, icon, quality frame, description,
 * buff rows and level stars only if an item was found. A tap on the close button or anywhere on
 * the popup closes it through GamePlayUI, and a coroutine runs a tutorial step after a short
 * delay.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// 装备详情: the item's name, quality frame, level stars, description and five buffs, shown
/// the way the equipment panel shows them. ItemSlotNum is the slot the item was picked from.
/// </summary>
public class EquipmentDetailPopup : SuperPopupViewer {

	public GameObject ButtonClose;

	public UISprite ItemAvatar;
	public UISprite ItemIconFrame;
	public UILabel NameLabel;
	public UILabel DescriptionLabel;
	public List<UILabel> buffLabel;
	public List<UILabel> BuffValueLabel;
	public List<UISprite> LevelSolidStars;
	public List<UISprite> LevelEmptyStars;

	[System.NonSerialized]
	public EquipInfo eInfo;
	[System.NonSerialized]
	public int ItemSlotNum = -1;

	void Start () {
		UIEventListener.Get(ButtonClose).onClick = onClose;
		// The popup root listens too, so a tap anywhere on the popup closes it.
		UIEventListener.Get(gameObject).onClick = onClose;

		if (null == eInfo) {
			eInfo = _data as EquipInfo;
		}
		if (null != eInfo) {
			PlayerData.Instance.m_EquipmentLogic.SetItemNameLabel(NameLabel, eInfo);
			ItemAvatar.spriteName = eInfo.m_SpriteName;
			// The frame sprite name is built by appending the quality number to a fixed prefix.
			ItemIconFrame.spriteName = "title_13_0" + eInfo.m_Quality;
			DescriptionLabel.text = eInfo.m_Description;
			setupBuffInfo();
			setupLevelStars(eInfo.m_Level);
		}

		// 引导: 详情打开后提示关闭
		StartCoroutine(tutorStep());
	}

	IEnumerator tutorStep() {
		// 引导箭头2秒后才消失, 晚一点再检查
		yield return new WaitForSeconds(1.5f);
		yield return StartCoroutine(GamePlayUI.Instance.GetFirstItemStep3());
	}

	void onClose(GameObject button) {
		// The tutorial step is reported before the popup closes.
		GamePlayUI.Instance.GetFirstItem(4);
		GamePlayUI.Instance.ClosePopup(gameObject);
	}

	private void setupBuffInfo() {
		// Rows stop at whichever is shorter, the label list or the item's base buffs.
		for (int i = 0; i < buffLabel.Count && i < eInfo.m_BaseBuffList.Count; i++) {
			buffLabel[i].text = eInfo.m_BaseBuffList[i].m_Description;
			float tempValue = eInfo.m_UpgradedBuffList[i].m_Value;
			GlobalDefine.eBuffType type = eInfo.m_BaseBuffList[i].m_BuffType;
			// 降低冷却、伤害和花费的属性显示为负
			string sign = (type == GlobalDefine.eBuffType.SkillCDRate || type == GlobalDefine.eBuffType.DmgReduceRate || type == GlobalDefine.eBuffType.LevelUpCostDownRate) ? "-" : "+";
			// Values are divided by ten and rounded to two decimals, so 125 shows as "+12.5%".
			// Rows whose index is above the quality show "???": quality 2 reveals rows 0 to 2.
			BuffValueLabel[i].text = (i > eInfo.m_Quality) ? "???" : sign + System.Math.Round(tempValue / 10f, 2) + "%";
		}
	}

	private void setupLevelStars(int itemLevel) {
		// Level 3 turns on solid stars 0–2 and empty stars from 3 on; LevelEmptyStars must have at
		// least as many entries as LevelSolidStars.
		for (int i = 0; i < LevelSolidStars.Count; i++) {
			LevelSolidStars[i].gameObject.SetActive(i < itemLevel);
			LevelEmptyStars[i].gameObject.SetActive(i >= itemLevel);
		}
	}
}
