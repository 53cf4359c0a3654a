/*
 * Serializable row holding a single integer rate alongside the inherited row ID.
 */
using UnityEngine;

[System.Serializable]
public class EquipmentDeputbuffTable : BaseTable
{
	public int m_Rate = 0;
}
