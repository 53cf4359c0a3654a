using UnityEngine;
using System;

/// <summary>
/// 装备格子: SlotNum 0-5 are the worn body slots, 6 and up the backpack (index SlotNum - 6).
/// Shows its item's icon and quality frame; an empty slot shows nothing.
/// </summary>
public class EquipItem : MonoBehaviour {

	public UISprite iconSprite;
	public UISprite frameSprite;
	public GameObject selectedSprite;
	public int SlotNum;

	// 逻辑上的选中, 由EquipmentPanel维护
	[NonSerialized]
	public bool IfSelected;

	private EquipInfo _data;

	public EquipInfo data {
		set {
			_data = value;
			if (_data != null) {
				iconSprite.spriteName = _data.m_SpriteName;
				// 品质框, 如品质3为"title_13_03"
				frameSprite.spriteName = "title_13_0" + _data.m_Quality;
			} else {
				iconSprite.spriteName = string.Empty;
				frameSprite.spriteName = string.Empty;
			}
		}
		get {
			return _data;
		}
	}

	public bool selected {
		set { selectedSprite.SetActive(value); }
		get { return selectedSprite.activeSelf; }
	}
}
