/*
 * Serializable buff description; Clone passes itself and a new instance to
 * GameTools.CopyObjectValue and returns the new instance.
 */
using System;
using LitJson;

[Serializable]
public class BuffInfo
{
    public string m_Name;
    public string m_Description;

    public GlobalDefine.eBuffType m_BuffType;
    public int m_Data;
    public GlobalDefine.eBuffCalculateType m_CalculateType;
    public int m_Value;

    public BuffInfo Clone()
    {
        BuffInfo clone = new BuffInfo();
        GameTools.CopyObjectValue(this ,clone);
        return clone;
    }
}
