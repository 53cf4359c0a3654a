using UnityEngine;
using System.Collections;

/// <summary>
/// 战斗控制: 当前怪物, 主角, 阵位, 挑战boss, 阵营boss与PVP
/// </summary>
public class FightController : SingletonMonoBehaviour<FightController>
{
	public MonsterUnitor monster;
	public MainHero mainHero;
	public Transform containerTF;
	public Transform effectContainerTF;
	public Transform[] formations;
	public GameObject m_HitEffectGO;
	public Camera mockCam;

	[System.NonSerialized]
	public int challengeCD;
	[System.NonSerialized]
	public int m_BrokenCount;
	[System.NonSerialized]
	public int m_TapCount;

	public void ChallengeBoss()
	{
	}

	public void AbandonChallenge()
	{
	}

	public void EnterPVP(PlayerInfo opponent)
	{
	}

	public void OnPVPFail()
	{
	}

	public void ExitPVP()
	{
	}

	public void BeginCampBoss(string sign, int bossId, int bossAvatarId, string bossName, ulong maxHP, ulong currentHP, string bgName)
	{
	}

	public void EndCampBoss(bool win)
	{
	}
}
