/*
 * Salvage popup for one equipment item. Start reads the item from _data, works out the revial
 * rewards and the diamond cost, and grays the full-salvage button when gems are short. Full
 * salvage spends diamonds and partial salvage is free. Either one asks the server to sell the
 * item, credits revial through EquipmentPanel, and removes the item from the bag or the equipped
 * list via resetWeaponPanel. Tutorial steps 6 and 7 are reported through GamePlayUI.GetFirstItem.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class SalvageItemPopup : SuperPopupViewer {
	
	public GameObject ButtonQuit;
	public GameObject ButtonSalvage;
	public GameObject ButtonSalvagePartial;
	public GameObject CloseTip;
	public GameObject ButtonGrayCover;
	
	public UISprite ItemAvatar;
	public UILabel NameLabel;
	public UILabel Level;
	public UILabel LeftDescription;
	public UILabel RightDescription;
	public UILabel DiamondCost; 		// 花费钻石
	public UILabel DiamondCount;		// 总共拥有的钻石量
	
	public List<UISprite> LevelSolidStars;
	public List<UISprite> LevelEmptyStars;
	
	/// <summary>
	/// These hold the partial and full revial rewards; they are set only by SalvageDescription.
	/// </summary>
	private ulong partialRevial;
	private ulong fullRevial;
	
	/// <summary>
	/// Holds the full-salvage diamond cost; it stays 0 when _data is not an EquipInfo.
	/// </summary>
	private int diamondCost;
	private EquipInfo eInfo;
	private EquipmentLogic logic;
	private EquipmentPanel epScript;
	
	private bool ifItemFromBackPack; // 这件装备是否来自背包
	
	// Use this for initialization
	void Start () {
		
		UIEventListener.Get(ButtonQuit).onClick = onCancel;
		UIEventListener.Get(ButtonSalvage).onClick = onFullSalvage;
		UIEventListener.Get(ButtonSalvagePartial).onClick = onPartialSalvage;
		UIEventListener.Get(gameObject).onClick = onCancel;
		
		eInfo = _data as EquipInfo; // equip 未被修改过(验证过)。
		logic = PlayerData.Instance.m_EquipmentLogic;
		epScript = GamePlayUI.Instance.epScript;
		
		DiamondCount.text = string.Empty + PlayerData.Instance.m_Gems;							// 显示钻石
		// Slots 0–5 count as equipped and higher slot numbers as backpack; this decides which
		// branch resetWeaponPanel takes.
		ifItemFromBackPack = epScript.currentEquip.SlotNum > 5;		// 判断是否来自背包
		
		
		if (null != eInfo) 
		{
			ItemAvatar.spriteName = eInfo.m_SpriteName;
			// The diamond cost is derived from the full (type 1) revial amount.
			int num = logic.GetItemSalvagingRevial(eInfo, 1);
			diamondCost = logic.GetItemSalvagingDiamondCost(num);
			
			// 分解

			LeftDescription.text = SalvageDescription(0);
			RightDescription.text = SalvageDescription(1);
			
		
			// 设置花费钻石部分文字
			DiamondCost.text = "完全分解需消耗" + diamondCost + "钻石。";
			logic.SetItemNameLabel(NameLabel, eInfo);
			setupLevelStars(eInfo.m_Level);
		}
		
		
		
		// The gray cover blocks full salvage when gems are below the cost; with a cost of 0 it
		// stays hidden.
		if(PlayerData.Instance.m_Gems < (ulong)diamondCost)
		{
			ButtonGrayCover.SetActive(true);	
		}
		else
		{
			ButtonGrayCover.SetActive(false);
					
		}
		
		// 销毁提示
		Destroy(CloseTip, 3f);
		
		// 当装备弹出时告诉玩法进行下一步
		GamePlayUI.Instance.GetFirstItem(6);
	}
	
	/// <summary>
	/// On cancel.
	/// </summary>
	/// <param name='button'>
	/// Button.
	/// </param>
	void onCancel(GameObject button)
	{
		// 引导添加 		在不想分解装备点击关闭是发消息
		GamePlayUI.Instance.GetFirstItem(7);
		GamePlayUI.Instance.ClosePopup(gameObject);	
	}
	
	/// <summary>
	/// On the full salvage.
	/// </summary>
	/// <param name='button'>
	/// Button.
	/// </param>
	void onFullSalvage(GameObject button)
	{
		ConfManager.Instance.PlayTapButtonSound();
		
		// This local shadows the field and reads the panel's current selection, not the _data
		// item.
		EquipInfo eInfo = epScript.currentItemInfo;
		
		// With nothing selected the popup just closes, still reporting tutorial step 7.
		if(eInfo == null)
		{
			GamePlayUI.Instance.GetFirstItem(7);
			GamePlayUI.Instance.ClosePopup(gameObject);	
			return;
		}
		
        // 服务器 


        int useGem = 1;
		// Diamonds are spent locally before the server request, and useGem then carries that same
		// cost to the server.
		PlayerData.Instance.ConsumeResource(GlobalDefine.eResourceType.Diamond, (ulong)diamondCost, GlobalDefine.UmengStatistics.UmengOutItemSalvage);
		useGem = diamondCost;

		ZMDebug.Log("PlayerData.Instance.m_Gems = " + PlayerData.Instance.m_Gems);
        logic.RequestServerSellItem(eInfo, useGem);
		
		
		epScript.ResetRevial(fullRevial);
		// Sets this item's entry in m_ItemServerIDArray to -1.
		logic.m_ItemServerIDArray[eInfo.m_ServerID] = -1;
		
		GamePlayUI.Instance.ClosePopup(gameObject);
		// resetWeaponPanel reads epScript.currentItemInfo and then clears it, so anything that
		// needs the item must run before this line.
		resetWeaponPanel();
		
		// 分解后效果
		GameTools.PlayUIvfx(ConfManager.Instance.m_EffectSalvageItemGO, epScript.SalvagePEOrigin, 5f);
		AudioManager.Instance.PlayAudio(GlobalDefine.AudioType.CollectRelic);
		
		// 引导添加 										分解装备发送事件给引导管理
		GamePlayUI.Instance.GetFirstItem(7);
	}
	
	/// <summary>
	/// On the partial salvage.
	/// </summary>
	/// <param name='button'>
	/// Button.
	/// </param>
	void onPartialSalvage(GameObject button)
	{
		ConfManager.Instance.PlayTapButtonSound();
		
		EquipInfo eInfo = epScript.currentItemInfo;
		
		if(eInfo == null)
		{
			GamePlayUI.Instance.GetFirstItem(7);
			GamePlayUI.Instance.ClosePopup(gameObject);	
			return;
		}
		
		// Partial salvage uses no gems.
		int useGem = 0;
		logic.RequestServerSellItem(eInfo, useGem);

		
		epScript.ResetRevial(partialRevial);
		logic.m_ItemServerIDArray[eInfo.m_ServerID] = -1;
		
		GamePlayUI.Instance.ClosePopup(gameObject);
		resetWeaponPanel();
		
		// 分解后效果
		GameTools.PlayUIvfx(ConfManager.Instance.m_EffectSalvageItemGO, epScript.SalvagePEOrigin, 5f);
		AudioManager.Instance.PlayAudio(GlobalDefine.AudioType.CollectRelic);
		
		// 引导添加 										分解装备发送事件给引导管理
		GamePlayUI.Instance.GetFirstItem(7);
	}
	
	/// <summary>
	/// Resets the weapon panel.
	/// </summary>
    private void resetWeaponPanel()
    {
		if(ifItemFromBackPack == true)
		{
			// Backpack slots start at 6, so slot 8 maps to bag index 2.
			logic.GetBagEquipmentList()[epScript.currentEquip.SlotNum - 6] = null;			// 从背包取东西
		}
		else
		{
			// Set buffs are cleared, the item's own buff and entry are removed, and set buffs are
			// then reapplied, so set bonuses no longer count the salvaged item.
			logic.ResetSetBuffs(false);											// 清除套装属性
			logic.ItemRemoveBuff(epScript.currentItemInfo);						// 清除装备属性
			logic.m_EquipmentList.Remove(epScript.currentItemInfo);				// 将这件装备从装备列表中移除
			logic.ResetSetBuffs(true);											// 重新设置套装属性
		}
			
		// Clears the panel's selection and slot data before the refresh.
		epScript.currentItemInfo = null;
		epScript.currentEquip.data = null;
		epScript.GamblePriceLabel.text = TablesManager.Instance.GetTableByID<LevelTable>(PlayerData.Instance.currentLevelID).m_DrawEquipCost.ToString();	// 重置抽装备价格
        epScript.Refresh(false);
    }
	
	/// <summary>
	/// Salvages the description.
	/// </summary>
	/// <returns>
	/// The description.
	/// </returns>
	/// <param name='type'>
	/// Type.
	/// </param>
	private string SalvageDescription(int type)
    {
        string ret = null;
        ulong rial = (ulong)logic.GetItemSalvagingRevial(eInfo, type);
        // Both texts are the same; type only decides whether the amount is stored as the partial
        // or the full reward.
        if (type == 0)
        {
            partialRevial = rial;
            ret = "分解" + eInfo.m_Name + "可获得\n" + rial + "重生币。";
        }
        else
        {
            fullRevial = rial;
            ret = "分解" + eInfo.m_Name + "可获得\n" + rial + "重生币。";
        }
        return ret;
    }
	
	/// <summary>
	/// Setups the level stars.
	/// </summary>
	/// <param name='itemLevel'>
	/// Item level.
	/// </param>
	private void setupLevelStars(int itemLevel)
	{
		// Ten stars are always drawn, and both lists need ten entries. Level 3 gives three solid
		// stars followed by seven empty ones.
		for(int i = 0; i < 10; i++)
		{
			if(i < itemLevel)
			{
				LevelSolidStars[i].gameObject.SetActive(true);
				LevelEmptyStars[i].gameObject.SetActive(false);			
			}
			else
			{
				LevelSolidStars[i].gameObject.SetActive(false);
				LevelEmptyStars[i].gameObject.SetActive(true);					
			}
		}
	}
}
