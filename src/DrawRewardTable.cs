/*
 * Serializable draw reward row: item ID, a weight, a from-to number range and a further integer
 * field.
 */
using UnityEngine;

[System.Serializable]
public class DrawRewardTable : BaseTable
{
	public int m_ItemID = 0;
	public int m_Weight = 0;
	public int m_FromNum = 0;
	public int m_ToNum = 0;
	public int m_Super = 0;
}
