/*
 * Serializable localization row mapping a text key to its Chinese string.
 */
using UnityEngine;

[System.Serializable]
public class LangTable : BaseTable
{
	public string m_Key = null;
	public string m_CN = null;
}
