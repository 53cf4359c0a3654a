/*
 * Popup that shows one hero's name, level, combat power, avatar, description and seven skill rows,
 * all read from the UnitInfo handed over as popup data. It then keeps a spirit bar and a timer
 * label current each frame. Each skill row is shown bright or dimmed according to the SkillUnlock
 * flags, so whoever opens the popup must fill those flags before Start runs. Tapping the popup
 * itself or its close button destroys it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;


public class HeroDetailPopup: SuperPopupViewer
{
	//英雄名字
	public UILabel Name;
	//英雄等级
	public UILabel Level;
	//英雄描述
	public UILabel Description;

	public GameObject CloseBtn;
	//技能图标
	public List<UISprite> SkillLogos;
	//技能解锁等级
	public List<UILabel> SkillUnlockLevel;
	//技能名字
	public List<UILabel> SkillNames;
	//技能的描述
	public List<UILabel> SkillDescs;
    [NonSerialized]
    public UnitInfo UInfo;
	//英雄战斗力
	public UILabel DPS;
	//英雄头像
	public UISprite Avatar;
	public GameObject LabelTip;
    public UISlider spirtProgress;
	public UILabel spirtLabel;
	
	
	int nowSpirtValue = 0;
	/// <summary>
	/// One flag per skill row. Start reads them, so they must be written between creating the popup
	/// and its first frame.
	/// </summary>
	public bool[] SkillUnlock = new bool[7];
	string str;
	private void Start()
	{
		 
		UIEventListener.Get(this.gameObject).onClick =  Close;
		UIEventListener.Get(CloseBtn).onClick =  Close;
		//刷新数据
		UInfo = this._data as UnitInfo;
		Name.text = UInfo.m_Name;
		Level.text = UInfo.m_Level + "";
		DPS.text = GameTools.FormatNum((ulong)UInfo.dpsShow);
		Avatar.spriteName =  "hero" + UInfo.m_TypeID;
		Description.text = UInfo.m_Description;
		for (int i = 0; i < 7; i++)
		{
			//解锁的话标示正常
			SkillInfo skillData = PlayerData.Instance.m_SkillLogic.GetSkillInfoByID(UInfo.m_SkillArray[i]);

			SkillLogos[i].spriteName = skillData.m_Icon;
			SkillNames[i].text = skillData.m_Name;
			SkillDescs[i].text = skillData.m_Description;
			if (SkillUnlock[i])
			{
				SkillLogos[i].color = Color.white;
				SkillNames[i].color = Color.white;
				SkillDescs[i].color = Color.white;
				SkillUnlockLevel[i].gameObject.SetActive(false);
			}
			else
			{
				// A locked skill is tinted half grey and shows the level that unlocks it, for
				// example "Lv.50".
				SkillLogos[i].color = new Color(0.5f, 0.5f, 0.5f);
				SkillNames[i].color = new Color(0.5f, 0.5f, 0.5f);
				SkillDescs[i].color = new Color(0.5f, 0.5f, 0.5f);
				SkillUnlockLevel[i].gameObject.SetActive(true);
				SkillUnlockLevel[i].text = "Lv." + skillData.m_UnlockLevel;
			}
		}

		// The tip label removes itself three seconds after the popup opens.
		Destroy(LabelTip, 3.0F);
	}

	private void Update()
	{
		if (UInfo == null || UInfo.m_Level <= 0)
			return;
		// Recomputes only when the spirit value differs from nowSpirtValue, which this class
		// leaves at 0.
		if(nowSpirtValue != UInfo.m_SpirtValue){
            // The bar fraction is spirit over HP, so 30 of 120 gives 0.25.
            var  value = UInfo.m_SpirtValue * 1.0f / UInfo.m_HP;
            spirtProgress.value = value;
			if (PlayerData.Instance.IsHeroInBattle(UInfo.m_TypeID))
			{
				// In battle the timer is spirit divided by m_SubHP. Out of battle it is the
				// missing spirit divided by m_AddHP, and it is blank once spirit is full.
				float timesecond = UInfo.m_SpirtValue;
				str =  GameTools.Format2TimeStr((int)(timesecond / UInfo.m_SubHP));
				
			}else{
				float timesecond = UInfo.m_HP - UInfo.m_SpirtValue;
				if(timesecond <= 0)
					str = "";
				else
					str =  GameTools.Format2TimeStr((int)(timesecond / UInfo.m_AddHP)) + " ";
			}	
			str += "("+UInfo.m_SpirtValue +"/"+UInfo.m_HP +")";
			spirtLabel.text = str;
		}
		
        
	}

    void Close(GameObject button)
    {
        // Reports guide step 4 before the popup is removed.
        GamePlayUI.Instance.CompanionFirstUnlock(4);
        Destroy(this.gameObject);
    }
}
