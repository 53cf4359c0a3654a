/*
 * Serializable equipment-set record listing member item IDs, required part count, attribute value
 * and type lists, and upgraded set buffs.
 */
using System;
using System.Collections.Generic;

[Serializable]
public class SetsInfo
{
    public int m_ID;
    public string m_Name;
    public int m_PartCount;

    public List<int> m_SetItemList = new List<int>();
    public List<int> m_AttributeValueList = new List<int>();
    public List<int> m_AttributeTypeList = new List<int>();

    public List<BuffInfo> m_SetUpgradedBuffList = new List<BuffInfo>();
}
