/*
 * Confirmation popup for raising a skill level. Confirm calls AddSkillLevel on the assigned
 * FactionWarPopup and destroys the popup. Cancel plays the tap sound and destroys it. The checkbox
 * callback toggles the player's "don't show this popup" flag.
 */
using UnityEngine;

public class BuySkillConfirm : MonoBehaviour {
	
	public GameObject m_ButtonCancel;		//取消
	public GameObject m_ButtonConfirm;		//确认
	/// <summary>
	/// onConfirm calls this with no null check, so it must be assigned before Confirm can be
	/// pressed.
	/// </summary>
	public FactionWarPopup fwpScript;		//脚本传递

	[System.NonSerialized]public int dmgMultipleTimes;	//宣战伤害倍数
	[System.NonSerialized]public int dmgMaxMultipleTimes;//满级该技能的宠物的宣战伤害倍数
	[System.NonSerialized]public int serverSkillLevel;	 //记录开战技能等级，用于出错时服务器状态和本地状态同步
	[System.NonSerialized]public UILabel m_skillMulTimes;//服务器发回label
	[System.NonSerialized]public UILabel m_SkillCostDiamonds;//服务器发回label
	[System.NonSerialized]public UILabel m_SkillLevel;	 //服务器发回label

	// Use this for initialization
	void Start () 
	{
		UIEventListener.Get(m_ButtonCancel).onClick = onCancel;
		UIEventListener.Get(m_ButtonConfirm).onClick = onConfirm;
	}

	void onConfirm(GameObject btn)
	{
		fwpScript.AddSkillLevel();
		Object.Destroy(gameObject);
	}

	void onCancel(GameObject btn)
	{
		SingletonMonoBehaviour<ConfManager>.Instance.PlayTapButtonSound(0);
		Object.Destroy(gameObject);
	}

	//选中CheckBox回调
	public void onCheckBoxClick()
	{
		SingletonMonoBehaviour<ConfManager>.Instance.PlayTapButtonSound(0);
		// Each click flips the flag, so two clicks bring back the earlier value.
		SingletonMonoBehaviour<PlayerData>.Instance.mDontShowBuySkillPopup = !SingletonMonoBehaviour<PlayerData>.Instance.mDontShowBuySkillPopup;
		Debug.Log("PlayerData.Instance.dontShowBuySkillPopup = " + SingletonMonoBehaviour<PlayerData>.Instance.mDontShowBuySkillPopup);
	}
}
