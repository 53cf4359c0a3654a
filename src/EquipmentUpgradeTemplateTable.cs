/*
 * Serializable row with an integer base cost and a floating-point buff increment.
 */
using UnityEngine;

[System.Serializable]
public class EquipmentUpgradeTemplateTable : BaseTable
{
	public int m_CostBase = 0;
	public float m_BuffAdd = 0.0f;
}
