/*
 * Serializable unlock row with an unsigned cost, an integer drop-library field and a float
 * modifier.
 */
using UnityEngine;

[System.Serializable]
public class HeroUnlockTable : BaseTable
{
	public ulong m_Cost = 0;
	public int m_DropLibs = 0;
	public float m_Modify = 0.0f;
}
