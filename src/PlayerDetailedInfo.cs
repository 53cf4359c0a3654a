/*
 * Fills a player stats panel once in Start from PlayerData, Calculator and FightController, and
 * destroys the panel when the panel itself or its close button is clicked.
 */
using UnityEngine;

public class PlayerDetailedInfo : MonoBehaviour {
	public UILabel PlayerName;	// player name
	public UILabel PlayerRank;	// rank
	public UILabel PlayerGuild;	// "level"
	public UILabel PlayerPrestageTimes;	// reborn
	public UILabel PlayerHP;	// boss HP
	
	public UILabel PlayerDPS;	// DPS
	public UILabel TeamDPS; // Team DPS
	
	public UILabel DmgImmunity;	// % dmg reduce
	public UILabel CriticalRate;	//% criticle rate
	public UILabel CriticalDmg;	// % critical dmg
	public UILabel DodgeRate;	// % avoid

	public UILabel GoldAmount;	// total gold
	public UILabel RevialAmount; // revial
	public UILabel DiamondAmount;	// diamonds
	
	public UILabel HonorAmount;	// Honor amount
	

	public GameObject CloseBtn;
	// Use this for initialization
	void Start () {
		UIEventListener.Get(gameObject).onClick = onClose;
		UIEventListener.Get(CloseBtn).onClick = onClose;

		PlayerName.text = PlayerData.Instance.m_PlayerName;
		// The level shows at least 1 and the rebirth count at least 0, inside colour tags.
		PlayerGuild.text = "Lv.[00FF30]" + Mathf.Max(1, (int)PlayerData.Instance.mainHeroInfo.m_Level) +"[-]";
		PlayerPrestageTimes.text = "重生[00FF30]" + Mathf.Max(0, PlayerData.Instance.m_SkillLogic.GetSkillInfoByID(ConfManager.RELIVE_ID).m_Level) + "[-]次";
		
		ulong enemyHP = Calculator.CalculatePVPBossHP((uint)(int)PlayerData.Instance.mainHeroInfo.m_Level,true);
		PlayerHP.text = "" + GameTools.FormatNum(enemyHP); 
		PlayerDPS.text = "" +  GameTools.FormatNum(FightController.Instance.mainHero.tabAttack);
		TeamDPS.text  = "" + GameTools.FormatNum(PlayerData.Instance.teamDPS);

		// The one-decimal rounding is followed by an int truncation and a clamp to 0..50. Example:
		// ReduceRate 523 gives 52.3, then 52, then 50, shown as 50%.
		double hurt = System.Math.Round(Calculator.ReduceRate(true) / 10.0,1);
		hurt = Mathf.Clamp((int)hurt, 0, 50);
		DmgImmunity.text = "" + hurt  +"%"; 
		CriticalDmg.text = "" + System.Math.Round(Calculator.CritalRate() ,1) + "倍"; 
		// CritalValue is divided by 10 to give a percent, so 155 shows 15.5%; the line above shows
		// CritalRate as a multiplier.
		CriticalRate.text = "" + System.Math.Round(Calculator.CritalValue() / 10.0,1) + "%";
		double avoid = System.Math.Round(Calculator.AvoidRate(true)/ 10.0,1);
		// Same truncation and clamp as the damage reduction: AvoidRate 87 gives 8.7, then 8%.
		avoid = Mathf.Clamp((int)avoid, 0, 50);
		DodgeRate.text = "" + avoid + "%";

		GoldAmount.text = "" + GameTools.FormatNum(PlayerData.Instance.ownCoins);
		RevialAmount.text = "" + GameTools.FormatNum(PlayerData.Instance.revialValue); 
		
		// Gems and honor are shown raw, without FormatNum.
		DiamondAmount.text = "" + PlayerData.Instance.m_Gems;
		
		HonorAmount.text = "" + PlayerData.Instance.m_PVPLogic.m_PVPMedal;

	}
	
	// Update is called once per frame
	void Update () {
	}

	void onClose(GameObject btn) {
		Destroy(gameObject);
	}
}
