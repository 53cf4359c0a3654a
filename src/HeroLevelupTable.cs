/*
 * Serializable level-up row giving an unsigned cost and an unsigned effect increase.
 */
using UnityEngine;

[System.Serializable]
public class HeroLevelupTable : BaseTable
{
	public ulong m_Cost = 0;
	public ulong m_EffAdd = 0;
}
