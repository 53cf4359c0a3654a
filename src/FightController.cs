/*
 * Runs the battle scene, with at most one enemy at a time in monster. Start places the fighting
 * companions in formation slots and starts the first monster a frame later. Update polls the
 * monster's HP, counts down the boss timer, fires auto taps and spawns the airship chest.
 * PlayerData.vsMode (Campaign, PVP or camp boss) decides what a kill or timeout does. Campaign
 * monsters are spawned by Invoke("_NextMonster") after a delay, and _ClearMonster cancels any
 * pending spawn, so every mode switch goes through it.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// 战斗控制: 当前怪物, 主角, 阵位, 挑战boss, 阵营boss与PVP
/// Sits on the battle area's collider: a press there is a tap on the monster.
/// </summary>
public class FightController : SingletonMonoBehaviour<FightController>
{
	[System.NonSerialized]
	public MonsterUnitor monster;
	public MainHero mainHero;
	public Transform containerTF;
	public Transform effectContainerTF;
	public Transform[] formations;
	public GameObject m_HitEffectGO;
	public Camera mockCam;

	// 飞艇宝箱出现的间隔与每日次数
	public float m_ZiplinInterval = 60f;
	public int m_ZiplinDailyMax = 10;

	[System.NonSerialized]
	public int challengeCD;
	[System.NonSerialized]
	public int m_BrokenCount;
	[System.NonSerialized]
	public int m_TapCount;

	/// <summary>
	/// Used only for the wave label.
	/// </summary>
	private const int WAVE_COUNT = 10;
	private const int CAMP_BOSS_TIME = 30;
	private const float NEXT_MONSTER_DELAY = 0.8f;
	/// <summary>
	/// Auto attack taps at most once per interval and at most once per frame.
	/// </summary>
	private const float AUTO_ATTACK_INTERVAL = 0.2f;

	private List<Unitor> m_UnitList = new List<Unitor>();
	private float m_ChallengeTime;
	private float m_AutoAttackTime;
	private float m_ZiplinTime;
	/// <summary>
	/// Non-null while a chest is on screen; once the chest is destroyed it compares equal to null
	/// and the interval timer runs again.
	/// </summary>
	private GameObject m_ZiplinGO;
	private PlayerInfo m_PVPOpponent;
	private string m_CampBossSign;
	private int m_CampBossID;
	/// <summary>
	/// Boss HP at the start of this fight; the damage reported is this minus what is left.
	/// </summary>
	private ulong m_CampBossHP;

	void Start()
	{
		mainHero.m_UnitInfo = PlayerData.Instance.mainHeroInfo;

		EventDelegate.Add<int>(PlayerData.Instance.OnReArrageHero, _OnReArrageHero);
		EventDelegate.Add(PlayerData.Instance.OnReLive, _OnReLive);

		int[] heroes = PlayerData.Instance.GetFightingHeroes();
		for (int i = 0; i < heroes.Length; i++)
		{
			_AddUnit(heroes[i]);
		}

		// GamePlayUI prepares its level icons in its own Start, so the battle begins a frame later.
		StartCoroutine(_BeginBattle());
	}

	IEnumerator _BeginBattle()
	{
		// Skips one frame before the first level refresh and monster spawn.
		yield return null;
		_RefreshLevel();
		_NextMonster();
	}

	void Update()
	{
		if (null == monster)
		{
			return;
		}

		// Death is found by polling HP, and it is checked before the timer, so a kill on the last
		// frame counts as a win.
		if (0 >= monster.m_CurrentHP)
		{
			_OnMonsterDead();
			return;
		}

		// 挑战倒计时
		if (monster.m_IsBoss)
		{
			m_ChallengeTime -= Time.deltaTime;
			// Ceiling gives the shown seconds: 12.3 left shows 13, and the value never drops below
			// 0.
			challengeCD = Mathf.Max(0, Mathf.CeilToInt(m_ChallengeTime));
			if (0 >= m_ChallengeTime)
			{
				_OnChallengeTimeOut();
				return;
			}
		}

		if (GamePlayUI.Instance.mUseAutoAttack)
		{
			m_AutoAttackTime += Time.deltaTime;
			if (m_AutoAttackTime >= AUTO_ATTACK_INTERVAL)
			{
				// Resetting to zero instead of subtracting drops whatever time is left over.
				m_AutoAttackTime = 0f;
				_Tap();
			}
		}

		_UpdateZiplin();
	}

	/// <summary>
	/// NGUI sends the press on the battle area's collider; the press, not the release, attacks.
	/// </summary>
	void OnPress(bool pressed)
	{
		if (pressed)
		{
			_Tap();
		}
	}

	private void _Tap()
	{
		if (null == mainHero || mainHero.IsSleep())
		{
			return;
		}

		m_TapCount++;
		GamePlayUI.Instance.onTap();

		// The tap position comes from the mouse through the UI camera, or the origin when no UI
		// camera is current; z is flattened to 0.
		Vector3 pos = (null != UICamera.currentCamera) ? UICamera.currentCamera.ScreenToWorldPoint(Input.mousePosition) : Vector3.zero;
		pos.z = 0;
		PlayerData.Instance.m_SkillLogic.OnTapScene(pos);

		// 暴击时屏幕破碎
		int critalTimes = Calculator.m_CritalTimes;
		mainHero.Attack();
		if (Calculator.m_CritalTimes > critalTimes)
		{
			m_BrokenCount++;
			GamePlayUI.Instance.showBrokenBg(pos);
		}
	}

	#region - 关卡 -
	private void _NextMonster()
	{
		// Returns unless the mode is Campaign and the slot is empty, so several pending Invokes
		// can never stack monsters.
		if (GlobalDefine.VSMode.Campaign != PlayerData.Instance.vsMode || null != monster)
		{
			return;
		}

		LevelInfo levelInfo = PlayerData.Instance.GetCurrentLevelInfo();
		// The wave index wraps over the level's monster list: wave 12 with 10 entries spawns entry
		// 2, always from a Clone.
		int wave = (int)PlayerData.Instance.currentWaveIndex % levelInfo.m_MonsterInfoArray.Length;
		monster = MonsterUnitor.Create(levelInfo.m_MonsterInfoArray[wave].Clone());
	}

	/// <summary>
	/// PVP opponents and camp bosses are spawned as bosses too, so they share the countdown and
	/// timeout handling.
	/// </summary>
	private void _SpawnBoss(MonsterInfo info, int challengeTime)
	{
		monster = MonsterUnitor.Create(info);
		monster.m_IsBoss = true;
		challengeCD = challengeTime;
		m_ChallengeTime = challengeTime;
	}

	// 移除当前怪物, 不给奖励
	private void _ClearMonster()
	{
		// Cancelling first keeps a pending campaign spawn from landing after the clear.
		CancelInvoke("_NextMonster");
		if (null != monster)
		{
			Destroy(monster.gameObject);
		}
		monster = null;
	}

	private void _RefreshLevel()
	{
		GamePlayUI.Instance.UpdateLevelIcon();
		_RefreshWave();
	}

	private void _RefreshWave()
	{
		UILabel waveLabel = GamePlayUI.Instance.waveTrans.GetComponent<UILabel>();
		if (null != waveLabel)
		{
			// Index 9 shows "10/10"; larger indexes are capped at the same text.
			waveLabel.text = Mathf.Min((int)PlayerData.Instance.currentWaveIndex + 1, WAVE_COUNT) + "/" + WAVE_COUNT;
		}
	}

	private void _OnMonsterDead()
	{
		MonsterUnitor dead = monster;
		// Cleared before anything else, so Update won't handle this death again and later
		// _NextMonster calls find the slot empty.
		monster = null;
		bool isBoss = dead.m_IsBoss;
		dead.Destroy(isBoss);

		GlobalDefine.VSMode mode = PlayerData.Instance.vsMode;
		if (GlobalDefine.VSMode.PVP == mode)
		{
			PlayerData.Instance.m_PVPLogic.OnPVPResult(true, m_PVPOpponent.m_ID, m_TapCount, m_BrokenCount);
			return;
		}
		if (GlobalDefine.VSMode.CampBoss == mode)
		{
			EndCampBoss(true);
			return;
		}

		ulong coins = dead.m_MonsterInfo.dropCoin;
		PlayerData.Instance.AddCoins(coins);
		// A boss drops its coins as 10 pieces, a normal monster as 5.
		_DropCoins(coins, isBoss ? 10 : 5, dead.transform.position);

		if (isBoss)
		{
			Calculator.DoStatistics(false, GlobalDefine.Statistics.TotalBossKills, 1);
			PlayerData.Instance.SaveProgress(true);
			Calculator.DoStatistics(false, GlobalDefine.Statistics.TotalGameHighestLevel, PlayerData.Instance.currentLevelID);
			GamePlayUI.Instance.faceScreen();
			_RefreshLevel();
		}
		else
		{
			Calculator.DoStatistics(false, GlobalDefine.Statistics.TotalMonsterKills, 1);
			PlayerData.Instance.SaveProgress();
			_RefreshWave();
		}
		Invoke("_NextMonster", NEXT_MONSTER_DELAY);

		// 每5关的大boss掉落装备 (掉落用上一关的场景)
		uint passedLevel = PlayerData.Instance.currentLevelID - 1;
		if (isBoss && 0 == passedLevel % 5)
		{
			int itemID = Calculator.CalculateLuck(Calculator.calEquipDropItemID(PlayerData.Instance.currentLevelID, false));
			if (-1 != itemID)
			{
				PlayerData.Instance.m_EquipmentLogic.DropEquip(false, (int)passedLevel, itemID);
			}
		}
	}

	/// <summary>
	/// The coins are already added; each dropped coin shows its share as it flies into the counter.
	/// </summary>
	private void _DropCoins(ulong coins, int count, Vector3 worldPos)
	{
		Vector3 pos = Vector3.zero;
		if (null != mockCam && null != UICamera.currentCamera)
		{
			// The dead monster's world position goes through mockCam to screen space, back through
			// the UI camera, then into the effect container's local space; it stays at zero if
			// either camera is missing.
			pos = effectContainerTF.InverseTransformPoint(UICamera.currentCamera.ScreenToWorldPoint(mockCam.WorldToScreenPoint(worldPos)));
		}
		// Pieces are at most one per coin and at least one; the last takes the remainder. 23 coins
		// over 5 pieces gives four of 4 and one of 7; 3 coins give 3 pieces of 1; 0 coins give a
		// single piece of 0.
		count = (int)System.Math.Max(1, System.Math.Min((ulong)count, coins));
		ulong each = coins / (ulong)count;
		for (int i = 0; i < count; i++)
		{
			CoinDropItem.Create(i == count - 1 ? coins - each * (ulong)(count - 1) : each, pos);
		}
		GamePlayUI.Instance.coinCount += count;
	}

	private void _OnChallengeTimeOut()
	{
		GlobalDefine.VSMode mode = PlayerData.Instance.vsMode;
		if (GlobalDefine.VSMode.PVP == mode)
		{
			OnPVPFail();
		}
		else if (GlobalDefine.VSMode.CampBoss == mode)
		{
			EndCampBoss(false);
		}
		else
		{
			AbandonChallenge();
			GamePlayUI.Instance.showTweenTips(GamePlayUI.Instance.challengeFail);
		}
	}

	public void ChallengeBoss()
	{
		if (GlobalDefine.VSMode.Campaign != PlayerData.Instance.vsMode || !PlayerData.Instance.canChallengeBoss || (null != monster && monster.m_IsBoss))
		{
			return;
		}
		_ClearMonster();
		PlayerData.Instance.challengedBoss = true;
		MonsterInfo bossInfo = PlayerData.Instance.GetCurrentLevelInfo().m_MonsterInfoBoss.Clone();
		_SpawnBoss(bossInfo, Calculator.calRealChallengeCD(bossInfo.m_ChallengeCD));
		GamePlayUI.Instance.showTweenTips(GamePlayUI.Instance.beginChallenge);
	}

	public void AbandonChallenge()
	{
		// Ignored while a normal monster is alive; acts only on a boss or an empty slot.
		if (null != monster && !monster.m_IsBoss)
		{
			return;
		}
		_ClearMonster();
		PlayerData.Instance.challengedBoss = false;
		Invoke("_NextMonster", NEXT_MONSTER_DELAY);
	}
	#endregion

	#region - PVP -
	public void EnterPVP(PlayerInfo opponent)
	{
		// The arena panel closes for the fight (an arena reopened after a result exits its fight first).
		GamePlayUI.Instance.closeAllPopup();
		_ClearMonster();
		m_PVPOpponent = opponent;
		m_TapCount = 0;
		m_BrokenCount = 0;
		PlayerData.Instance.SetVsMode(GlobalDefine.VSMode.PVP);
		_SpawnBoss(PlayerData.Instance.CreatePVPMonster(opponent), PlayerData.PVP_CHALLENGE_TIME);
	}

	public void OnPVPFail()
	{
		// The guard makes sure a result is reported only once, even if this is called again after
		// the fight ended.
		if (GlobalDefine.VSMode.PVP != PlayerData.Instance.vsMode || null == monster)
		{
			return;
		}
		_ClearMonster();
		PlayerData.Instance.m_PVPLogic.OnPVPResult(false, m_PVPOpponent.m_ID, m_TapCount, m_BrokenCount);
	}

	public void ExitPVP()
	{
		_ClearMonster();
		PlayerData.Instance.SetVsMode(GlobalDefine.VSMode.Campaign);
		Invoke("_NextMonster", NEXT_MONSTER_DELAY);
	}
	#endregion

	#region - 阵营boss -
	public void BeginCampBoss(string sign, int bossId, int bossAvatarId, string bossName, ulong maxHP, ulong currentHP, string bgName)
	{
		_ClearMonster();
		m_CampBossSign = sign;
		m_CampBossID = bossId;
		m_CampBossHP = currentHP;
		PlayerData.Instance.SetVsMode(GlobalDefine.VSMode.CampBoss);
		GamePlayUI.Instance.SetNowlevelCampName(true);
		_SpawnBoss(PlayerData.Instance.CreateCampBoss(bossAvatarId, bossName, maxHP, currentHP), CAMP_BOSS_TIME);
	}

	public void EndCampBoss(bool win)
	{
		if (GlobalDefine.VSMode.CampBoss != PlayerData.Instance.vsMode)
		{
			return;
		}
		// The damage dealt in this fight; on a win the dead boss is already taken off.
		ulong damage = m_CampBossHP - (null == monster ? 0 : monster.m_CurrentHP);
		ServerManager.Instance.Post("/campsboss/result/", null, ServerManager.Hash("boss_id", m_CampBossID, "sign", m_CampBossSign, "hp", damage), true);
		_ClearMonster();
		PlayerData.Instance.SetVsMode(GlobalDefine.VSMode.Campaign);
		GamePlayUI.Instance.SetNowlevelCampName(false);
		GamePlayUI.Instance.showPopup("CampBossResultPopup", win);
		Invoke("_NextMonster", NEXT_MONSTER_DELAY);
	}
	#endregion

	#region - 伙伴 -
	private void _OnReArrageHero(int typeID)
	{
		// The null check skips list entries whose objects have already been destroyed.
		Unitor unit = m_UnitList.Find(x => null != x && x.m_UnitInfo.m_TypeID == typeID);
		if (PlayerData.Instance.IsHeroInBattle(typeID))
		{
			if (null == unit)
			{
				_AddUnit(typeID);
			}
		}
		else if (null != unit)
		{
			m_UnitList.Remove(unit);
			GameTools.PlayVfx(ConfManager.Instance.m_EffectCompanionLeaveSceneGO, unit.transform.position);
			Destroy(unit.gameObject);
		}
	}

	// 伙伴站到第一个空的阵位上
	private void _AddUnit(int typeID)
	{
		Unitor prefab = ConfManager.Instance.m_HeroList.Find(x => null != x && x.m_UnitInfo.m_TypeID == typeID);
		if (PlayerData.HOSTER_ID == typeID || null == prefab)
		{
			return;
		}
		// Destroyed entries are purged first so their slots count as free.
		m_UnitList.RemoveAll(x => null == x);
		for (int i = 0; i < formations.Length; i++)
		{
			// The first formation index no unit stands on is used; with every slot taken the hero
			// is not placed.
			if (!m_UnitList.Exists(x => x.m_StandIDX == i))
			{
				Unitor unit = ConfManager.Instance.Clone<Unitor>(prefab.gameObject, formations[i]);
				unit.transform.localPosition = Vector3.zero;
				unit.m_StandIDX = i;
				// 等级与体力来自玩家数据, 子弹与发射时间来自伙伴预制
				unit.m_UnitInfo = PlayerData.Instance.GetUnitInfoByID(typeID);
				unit.m_UnitInfo.m_BulletID = prefab.m_UnitInfo.m_BulletID;
				unit.m_UnitInfo.m_FireTime = prefab.m_UnitInfo.m_FireTime;
				m_UnitList.Add(unit);
				return;
			}
		}
	}

	// 重生: 伙伴全部下阵, 从第1关重新开始
	private void _OnReLive()
	{
		// Every companion leaves; outside Campaign the current PVP or camp-boss fight is left
		// running.
		m_UnitList.ForEach(x => { if (null != x) Destroy(x.gameObject); });
		m_UnitList.Clear();
		if (GlobalDefine.VSMode.Campaign == PlayerData.Instance.vsMode)
		{
			_ClearMonster();
			_RefreshLevel();
			Invoke("_NextMonster", NEXT_MONSTER_DELAY);
		}
	}
	#endregion

	// 飞艇宝箱: 战役中定时飞过, 点击掉落奖励
	private void _UpdateZiplin()
	{
		if (GlobalDefine.VSMode.Campaign != PlayerData.Instance.vsMode || null != m_ZiplinGO)
		{
			return;
		}
		m_ZiplinTime += Time.deltaTime;
		// The daily count lives in PlayerData, and the timer restarts only when a chest is
		// actually spawned.
		if (m_ZiplinTime >= m_ZiplinInterval && PlayerData.Instance.m_ZiplinDaylyShowTimeCount < m_ZiplinDailyMax)
		{
			m_ZiplinTime = 0f;
			PlayerData.Instance.m_ZiplinDaylyShowTimeCount++;
			m_ZiplinGO = Instantiate(ConfManager.Instance.m_ZiplinNChestGO) as GameObject;
			m_ZiplinGO.transform.parent = effectContainerTF;
			m_ZiplinGO.transform.localScale = Vector3.one;
			m_ZiplinGO.transform.localPosition = Vector3.zero;
		}
	}
}
