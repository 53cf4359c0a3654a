/*
 * Serializable data record for one ability: its ids, name, levels, effect values, growth, cooldown
 * fields and an attached buff.
 */
using System;
using CodeStage.AntiCheat.ObscuredTypes;
using LitJson;

[Serializable]
public class AbilityInfo
{
    public int m_AbilityID;
    public string m_Name;
    public int m_Level;
    public int m_UnlockLevel;
    public int m_InitEffectValue;
    public ulong m_EffectValue;
    public string m_Description;
    public int m_GrowValue;
    public int m_ColdDown;
    public int m_NowCD;
    public BuffInfo m_BuffInfo;
}
