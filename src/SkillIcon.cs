using UnityEngine;
using System;

/// <summary>
/// 战斗界面的技能按钮: GamePlayUI sets info and handles the tap (use, or the paid cooldown reset).
/// Shows the skill's icon, a mark while it runs, and its cooldown.
/// </summary>
public class SkillIcon : MonoBehaviour {

	public UISprite IconSprite;
	public GameObject activeSign;
	public UISlider cdProgress;
	public UILabel cdLabel;

	[NonSerialized]
	public SkillInfo info;

	void Update () {
		if (info == null) {
			return;
		}
		IconSprite.spriteName = info.m_Icon;
		bool running = info.m_Duration > 0;
		bool cooling = !running && info.m_CurrentTimeCD > 0;
		activeSign.SetActive(running);
		cdProgress.gameObject.SetActive(cooling);
		if (cooling) {
			cdProgress.value = info.m_CurrentTimeCD / Mathf.Max(1, info.coldDown);
			cdLabel.text = GameTools.Format2TimeStr(Mathf.CeilToInt(info.m_CurrentTimeCD));
		} else {
			cdLabel.text = string.Empty;
		}
	}
}
