/*
 * Serializable row pairing a cost type code with an unsigned cost amount.
 */
using UnityEngine;

[System.Serializable]
public class EquipmentUpgradeQualityTable : BaseTable
{
	public int m_CostType = 0;
	public ulong m_CostValue = 0;
}
