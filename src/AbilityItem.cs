/*
 * Drives one row of the skill tab. Start wires the button and subscribes to gold changes, ability
 * unlocks and rebirth, and each of these, like every re-show, calls Refresh, which picks the hero,
 * rebirth or skill layout by abilityID. A tap re-checks canLevelUp against the current player
 * data; rebirth goes through a confirm dialog and onReliveConfirm, while the hero and skills level
 * up at once through SkillLogic.SkillLevelUp. Every outcome, including a refused tap, ends in
 * Refresh, so the row always matches PlayerData.
 */
using UnityEngine;

/// <summary>
/// One row of the skill tab: abilityID 0 is the main hero (tap damage), any other id is one of
/// its skills, and ConfManager.RELIVE_ID is the rebirth. Shows the level, cost and effect, and
/// levels up through SkillLogic.SkillLevelUp.
/// </summary>
public class AbilityItem : MonoBehaviour {
	public int abilityID = 0;		// 0-主角 其它-技能ID

	public UILabel nameLabel = null;
	public UILabel levelLabel = null;
	public UILabel effectLabel = null;
	public UILabel nextEffectLabel = null;
	public UILabel buttonLabel = null;
	public UILabel upNextLvCostLabel = null;
	public UISprite iconSp = null;
	public LevelUpButton levelUpBtn = null;
	public Transform AvatarTrans;

	void Start () {
		// Assigning onClick replaces any earlier handler on the button rather than adding one.
		UIEventListener.Get(levelUpBtn.gameObject).onClick = levelUpHandler;
		// Only gold changes matter here; other resource types are ignored by onResourceHandler.
		EventDelegate.Add<GlobalDefine.eResourceType>(PlayerData.Instance.OnResourceUpdate, onResourceHandler);
		EventDelegate.Add(PlayerData.Instance.OnAbilityUnlock, Refresh);
		EventDelegate.Add(PlayerData.Instance.OnReLive, Refresh);
		Refresh();
	}

	/// <summary>
	/// Refreshes every time the row is shown again; on the first enable this runs before Start.
	/// </summary>
	void OnEnable () {
		Refresh();
	}

	void onResourceHandler(GlobalDefine.eResourceType resType) {
		if (resType == GlobalDefine.eResourceType.Gold) {
			Refresh();
		}
	}

	public void Refresh() {
		if (abilityID == 0) {
			refreshHero();
		} else if (abilityID == ConfManager.RELIVE_ID) {
			refreshRelive();
		} else {
			refreshSkill();
		}
	}

	void refreshHero() {
		UnitInfo hero = PlayerData.Instance.mainHeroInfo;
		int level = hero.m_Level;
		nameLabel.text = hero.m_Name;
		iconSp.spriteName = "hero" + hero.m_TypeID;
		// The [0EF000]…[-] pair is NGUI colour markup; the shown level is clamped, so a level
		// beyond the cap still reads 2999.
		levelLabel.text = string.Format("Lv.[0EF000]{0}[-]", Mathf.Clamp(level, 0, 2999));
		ulong tapAtk = (ulong)Calculator.CalculateRealTapAtk(level);
		effectLabel.text = "点击：" + GameTools.FormatNum(tapAtk);
		// The tap attack is pushed to the gameplay UI on every hero refresh.
		GamePlayUI.Instance.UpdateDps(tapAtk, 0);
		buttonLabel.text = "升  级";
		// 主角最高2999级
		if (level >= 2999) {
			buttonLabel.text = "满  级";
			upNextLvCostLabel.text = "∞";
			nextEffectLabel.text = "--";
			levelUpBtn.isEnabled = false;
			return;
		}
		nextEffectLabel.text = "+" + GameTools.FormatNum(PlayerData.Instance.GetUnitorAtkIncreament(level + 1, true));
		upNextLvCostLabel.text = GameTools.FormatNum(PlayerData.Instance.GetUnitorLevelUpCost(PlayerData.HOSTER_ID, level, true, 1));
		levelUpBtn.isEnabled = true;
		// The button stays enabled even when one more level can't be had; loadingStatus marks that
		// case instead.
		levelUpBtn.loadingStatus = !PlayerData.Instance.CheckCanLevelUpMore(PlayerData.HOSTER_ID, 1);
	}

	void refreshSkill() {
		SkillInfo skill = PlayerData.Instance.m_SkillLogic.GetSkillInfoByID(abilityID);
		nameLabel.text = skill.m_Name;
		iconSp.spriteName = skill.m_Icon;
		effectLabel.text = skill.m_Description;
		// An unlocked skill shows its current level in colour; a locked one (level 0) shows in
		// plain text the level it unlocks at.
		levelLabel.text = skill.m_Level > 0 ? string.Format("Lv.[0EF000]{0}[-]", skill.m_Level) : string.Format("Lv {0}", skill.m_UnlockLevel);
		// The table has no row for the next level once the skill is maxed, and that null is what
		// selects the max layout.
		SkillInfo next = TablesManager.Instance.GetHeroSkillInfoBySkillIDAndSkillLevel((uint)abilityID, (uint)(skill.m_Level + 1));
		if (next == null) {
			buttonLabel.text = "满  级";
			upNextLvCostLabel.text = "∞";
			nextEffectLabel.text = "--";
			levelUpBtn.isEnabled = false;
			return;
		}
		nextEffectLabel.text = "+" + PlayerData.Instance.m_SkillLogic.GetEffInCreasement(abilityID, skill.m_Level);
		upNextLvCostLabel.text = GameTools.FormatNum(next.m_UpCost);
		buttonLabel.text = skill.m_Level > 0 ? "升  级" : "解  锁";
		// 2-可升级 1-可解锁 0-金币不足 -1-等级不够
		int status = PlayerData.Instance.m_SkillLogic.CheckSkillStatus(abilityID);
		// Only status -1 disables the button; with status 0 (not enough gold) the button stays
		// enabled with loadingStatus set, so a tap reaches levelUpHandler, where canLevelUp
		// refuses it.
		levelUpBtn.isEnabled = status != -1;
		levelUpBtn.loadingStatus = status == 0;
	}

	void refreshRelive() {
		SkillInfo skill = PlayerData.Instance.m_SkillLogic.GetSkillInfoByID(abilityID);
		nameLabel.text = skill.m_Name;
		iconSp.spriteName = skill.m_Icon;
		effectLabel.text = skill.m_Description;
		// The rebirth row shows the hero level rebirth requires, and the gold it pays from the
		// current level's table row.
		levelLabel.text = string.Format("Lv {0}", ConfManager.RELIVE_LEVEL_MAX);
		nextEffectLabel.text = "+" + GameTools.FormatNum(reliveGold());
		upNextLvCostLabel.text = string.Empty;
		buttonLabel.text = "重  生";
		levelUpBtn.isEnabled = (int)PlayerData.Instance.mainHeroInfo.m_Level >= ConfManager.RELIVE_LEVEL_MAX;
	}

	ulong reliveGold() {
		return TablesManager.Instance.GetTableByID<LevelTable>(PlayerData.Instance.currentLevelID).m_ReliveGold;
	}

	/// <summary>
	/// Repeats the refresh rules at tap time, since gold or levels may have changed since the row
	/// was last drawn.
	/// </summary>
	bool canLevelUp() {
		if (abilityID == 0) {
			return PlayerData.Instance.CheckCanLevelUpMore(PlayerData.HOSTER_ID, 1);
		}
		if (abilityID == ConfManager.RELIVE_ID) {
			return (int)PlayerData.Instance.mainHeroInfo.m_Level >= ConfManager.RELIVE_LEVEL_MAX;
		}
		SkillInfo skill = PlayerData.Instance.m_SkillLogic.GetSkillInfoByID(abilityID);
		if (null == TablesManager.Instance.GetHeroSkillInfoBySkillIDAndSkillLevel((uint)abilityID, (uint)(skill.m_Level + 1))) {
			return false;
		}
		// SkillLevelUp itself does not check the unlock level
		return PlayerData.Instance.m_SkillLogic.CheckSkillStatus(abilityID) >= 1;
	}

	void levelUpHandler(GameObject button) {
		GamePlayUI.Instance.RegisterLastTap();
		if (!canLevelUp()) {
			Refresh();
			return;
		}
		ConfManager.Instance.PlayTapButtonSound(0);
		if (abilityID == ConfManager.RELIVE_ID) {
			GamePlayUI.Instance.PrestigeFirstUnlock(1);
			string info = string.Format("重生后关卡、金币和伙伴将重置，\n并获得{0}重生币。确定重生吗？", GameTools.FormatNum(reliveGold()));
			GamePlayUI.Instance.ShowBuyConfirm(info, onReliveConfirm);
			return;
		}
		// Read before leveling up, because afterwards the level is above 0 and a first unlock
		// could no longer be told apart.
		bool unlock = abilityID != 0 && PlayerData.Instance.m_SkillLogic.GetSkillInfoByID(abilityID).m_Level <= 0;
		// The hero (id 0) also levels through SkillLogic; a false result only redraws the row,
		// with no effect or sound.
		if (!PlayerData.Instance.m_SkillLogic.SkillLevelUp(abilityID, 1, button)) {
			Refresh();
			return;
		}
		GameTools.PlayUIvfx(ConfManager.Instance.m_EffectCompanionUpgradeGO, AvatarTrans, 3f, Vector3.zero);
		AudioManager.Instance.PlayAudio(GlobalDefine.AudioType.Upgrade);
		if (abilityID == 0) {
			GamePlayUI.Instance.HeroFirstLvUp();
		} else if (unlock) {
			GamePlayUI.Instance.SkillFirstUnlock(1);
		}
		Refresh();
	}

	void onReliveConfirm() {
		// The dialog may stay open while the hero's level changes, so the rebirth condition is
		// checked again on confirm.
		if (!canLevelUp()) {
			return;
		}
		PlayerData.Instance.m_SkillLogic.SkillLevelUp(abilityID);
		GameTools.PlayUIvfx(ConfManager.Instance.m_EffectPlayerPrestageGO, GamePlayUI.Instance.transform, 3f);
		GamePlayUI.Instance.PrestigeFirstUnlock(2);
		Refresh();
	}
}
