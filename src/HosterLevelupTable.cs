/*
 * Serializable level-up row with unsigned cost, effect increase and PVP hit-point values.
 */
using UnityEngine;

[System.Serializable]
public class HosterLevelupTable : BaseTable
{
	public ulong m_Cost = 0;
	public ulong m_EffAdd = 0;
	public ulong m_PVPHP = 0;
}
