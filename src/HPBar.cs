/*
 * Each frame, shows or hides the bar for the fight's current monster: its name, HP fill and HP
 * text, plus a challenge countdown label and bar for bosses only.
 */
using UnityEngine;

public class HPBar : MonoBehaviour {

	public GameObject hpBarTrans;
	public UISlider hpprogress;
	public UISlider cdTimeProgress;
	public UILabel monsterNameLabel;
	public UILabel remaidHPLabel;
	public UILabel challengeCDTimeLabel;

	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
		MonsterUnitor m = SingletonMonoBehaviour<FightController>.Instance.monster;
		if(m != null)
		{
			if(m.m_IsBoss)
			{
				// The same challengeCD value drives both the formatted label and the bar fill.
				int leftTime = SingletonMonoBehaviour<FightController>.Instance.challengeCD;
				challengeCDTimeLabel.gameObject.SetActive(true);
				cdTimeProgress.gameObject.SetActive(true);
				challengeCDTimeLabel.text = GameTools.FormatSecTime(leftTime);
				// Fraction of challenge time left: a CD of 30 with leftTime 15 gives 15 / 30 = 0.5.
				cdTimeProgress.value = (float)(leftTime)/(float)(m.m_MonsterInfo.m_ChallengeCD);
			}else{
				cdTimeProgress.gameObject.SetActive(false);
				challengeCDTimeLabel.gameObject.SetActive(false);
			}

			hpBarTrans.SetActive(true);
			if(m!=null) monsterNameLabel.text = m.monsterName;
			// HP is redrawn only when the monster sets m_IsRefrshHP and its HP is above zero.
			// Clearing the flag makes this a one-shot refresh, so at zero HP the last drawn values
			// stay.
			if(m != null && m.m_IsRefrshHP && m.m_CurrentHP > 0)
			{
				float progress = GameTools.DivNum(m.m_CurrentHP,m.m_MonsterInfo.maxHP);
				hpprogress.value = progress;
				remaidHPLabel.text = GameTools.FormatNum(m.m_CurrentHP) + " HP";
				m.m_IsRefrshHP = false;
			}
		}else
		{
			hpBarTrans.SetActive(false);
		}
	}
}
