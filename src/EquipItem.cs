using UnityEngine;
using System;

/// <summary>
/// 装备格子: SlotNum 0-5 are the worn body slots, 6 and up the backpack (index SlotNum - 6).
/// Shows its item's icon, quality frame and level stars; an empty slot shows nothing.
/// </summary>
public class EquipItem : MonoBehaviour {

	public UISprite iconSprite;
	public UISprite frameSprite;
	public GameObject selectedSprite;
	public UISprite[] levelStars;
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
			for (int i = 0; i < levelStars.Length; i++) {
				levelStars[i].gameObject.SetActive(_data != null && i < _data.m_Level);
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
