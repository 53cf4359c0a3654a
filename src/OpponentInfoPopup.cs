/*
 * Fills an opponent's info popup from the PlayerInfo passed in as _data: name, rank, six equipment
 * slots and the PvP avatar picked by boss ID. Clicking the close button or the popup itself
 * destroys it.
 */
using UnityEngine;
using System.Collections.Generic;

public class OpponentInfoPopup : SuperPopupViewer {
	
	public GameObject CloseBtn;
	
	public UILabel OpponentName;
	public UILabel OpponentRank;
	public List<UILabel> ItemNames;
	public List<UISprite> ItemIcons;
	public List<UISprite> ItemFrames;
	public UISprite AvatarIcon;
	
	private PlayerInfo data;
	
	// Use this for initialization
	void Start () {
	
		UIEventListener.Get(CloseBtn).onClick = onClose;
		UIEventListener.Get(gameObject).onClick = onClose;
		
		// If _data is not a PlayerInfo, data becomes null and the lines below throw.
		data = _data as PlayerInfo;
		
		OpponentName.text = data.m_Name;
		OpponentRank.text = "玩家排名：" + data.m_RankNo;
		
		// Exactly six slots are shown. m_ItemIDList, m_ItemQualityList and the three UI lists each
		// need at least six entries, and an ID of -1 marks an empty slot.
		for(int i = 0; i < 6; i++)
		{
			if(data.m_ItemIDList[i] != -1)
			{
				var name = TablesManager.Instance.GetTableByID<EquipmentsTable>((uint)data.m_ItemIDList[i]).m_Name;
				var nameColor = PlayerData.Instance.m_EquipmentLogic.Color10To16(PlayerData.Instance.m_EquipmentLogic.GetNameColor(data.m_ItemQualityList[i]));
				// The name is wrapped in a color tag built from the item quality.
				ItemNames[i].text = "[" + nameColor + "]" + name + "[-]";
				// The frame sprite name comes from the quality, e.g. quality 3 → "title_13_03".
				ItemFrames[i].spriteName = "title_13_0" + data.m_ItemQualityList[i];
				ItemIcons[i].spriteName = string.Empty + data.m_ItemIDList[i];
			}
			else
			{
				ItemNames[i].text = "空";
				ItemFrames[i].spriteName = string.Empty;
				ItemIcons[i].spriteName = string.Empty;
			}
		}
		
		
		AvatarIcon.spriteName = PlayerData.Instance.m_PVPLogic.GetPvpAvatar(data.m_BossID);
	}
	
	void onClose(GameObject btn)
	{
		Destroy(gameObject);
	}
}
