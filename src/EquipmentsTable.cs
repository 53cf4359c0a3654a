/*
 * Serializable equipment definition: display text and icon, body slot and required level, quality,
 * sale settings, and one effect type with its value.
 */
using UnityEngine;

[System.Serializable]
public class EquipmentsTable : BaseTable
{
	public string m_Name = null;
	public string m_Description = null;
	public string m_Icon = null;
	public int m_BodyID = 0;
	public int m_NeedLevel = 0;
	public int m_Quliaty = 0;
	public bool m_CanSale = false;
	public int m_SaleType = 0;
	public int m_SalePrice = 0;
	public int m_EffectType = 0;
	public ulong m_Value = 0;
}
