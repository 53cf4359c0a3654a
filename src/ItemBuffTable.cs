/*
 * Serializable buff definition: calculation type, name, description, discount, per-level modifier
 * and base value.
 */
using UnityEngine;

[System.Serializable]
public class ItemBuffTable : BaseTable
{
	public int m_CalType = 0;
    public string m_Name;
    public string m_Description;
	public float m_Discount = 0.0f;
	public float m_LevelModifiy = 0.0f;
	public int m_BuffBaseValue = 0;
}
