/*
 * Serializable equipment record holding table and server identifiers, quality, level, sale and
 * revival cost fields, display text, sprite name, and base and upgraded buff lists that start
 * empty rather than null.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class EquipInfo
{
    public int m_ID;
    public int m_Quality;
    public int m_Level;
    public int m_BodyID;

    public int m_ServerID;
    public int m_SetID;

    public int m_DropLevel;

    public int m_RevialTotalCost;

    public int m_SaleType;

    public int m_SalePrice;

    public string m_Name;
    public string m_Description;
    public string m_SpriteName;

    public List<BuffInfo> m_BaseBuffList = new List<BuffInfo>();
    public List<BuffInfo> m_UpgradedBuffList = new List<BuffInfo>();

    public EquipInfo()
    {
    }
}
