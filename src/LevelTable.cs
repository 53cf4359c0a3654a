/*
 * Serializable per-level economy row: monster and boss hit points and coin rewards, offline and
 * revive gold, equipment costs and a recycle value.
 */
using UnityEngine;

[System.Serializable]
public class LevelTable : BaseTable
{
	public ulong m_MonsterHP = 0;
	public ulong m_MonsterCoins = 0;
	public ulong m_BossHP = 0;
	public ulong m_BossCoins = 0;
	public ulong m_ZsBuyGodRate = 0;
	public int m_OfflineGold = 0;
	public ulong m_ReliveGold = 0;
	public float m_EqmUpgradeAddCost = 0;
    public ulong m_DrawEquipCost = 0;
    public ulong m_Recycle = 0;

}
