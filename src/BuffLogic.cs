/*
 * Tracks active buffs and keeps a combined value for each buff key in two separate pools. The self
 * pool receives every buff added through AddBuff. The general pool leaves out the three PVP types
 * unless they arrive through AddPVPBuff. Every add or remove edits a list and then rebuilds that
 * list's totals dictionary from scratch, so GetBuffValue and GetSelfBuffValue are plain lookups.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class BuffLogic
{

    List<BuffInfo> m_BuffList = new List<BuffInfo>();
    /// <summary>
    /// Totals for m_BuffList, keyed by _GetKeyID and rebuilt by _CalculateBuffsValue after each
    /// change to the list.
    /// </summary>
    Dictionary<int, int> m_BuffValueDictionary = new Dictionary<int, int>();

    List<BuffInfo> m_SelfBuffList = new List<BuffInfo>();
    Dictionary<int, int> m_SelfBuffValueDictionary = new Dictionary<int, int>();

    //PVP
    List<GlobalDefine.eBuffType> m_PVPBuffList = new List<GlobalDefine.eBuffType>();

    /// <summary>
    /// These types enter the general pool only through AddPVPBuff.
    /// </summary>
    public BuffLogic()
    {
        m_PVPBuffList.Add(GlobalDefine.eBuffType.HPRate);
        m_PVPBuffList.Add(GlobalDefine.eBuffType.AvoidRate);
        m_PVPBuffList.Add(GlobalDefine.eBuffType.DmgReduceRate);
    }

    public void Init()
    {

    }

    public BuffInfo AddBuff(int buffType, int buffValue, int data = -1)
    {
        // GetBuffInfoByID builds a new BuffInfo on each call, so two adds of the same type are two
        // entries, each with its own value and data.
        BuffInfo buffInfo = SingletonMonoBehaviour<TablesManager>.Instance.GetBuffInfoByID((uint)buffType);
        buffInfo.m_Value  = buffValue;
        buffInfo.m_Data   = data;
        this.AddBuff(buffInfo);
        return buffInfo;
    }

    /// <summary>
    /// The self pool always receives the buff, so GetSelfBuffValue also sees PVP types that
    /// GetBuffValue leaves out.
    /// </summary>
    public void AddBuff(BuffInfo buffInfo)
    {
        _AddBuff(buffInfo, m_SelfBuffList, m_SelfBuffValueDictionary);

        if (m_PVPBuffList.Contains(buffInfo.m_BuffType))
        {
            return;
        }

        _AddBuff(buffInfo, m_BuffList, m_BuffValueDictionary);
    }

    /// <summary>
    /// Buffs of any other type are ignored here and reach neither pool.
    /// </summary>
    public void AddPVPBuff(BuffInfo buffInfo)
    {
        if (m_PVPBuffList.Contains(buffInfo.m_BuffType) == true)
        {
            _AddBuff(buffInfo, m_BuffList, m_BuffValueDictionary);
        }
    }

    /// <summary>
    /// An entry equal to the new one by BuffInfo.Equals is dropped before appending, so the new
    /// entry moves to the end of the list.
    /// </summary>
    private void _AddBuff(BuffInfo buffInfo, List<BuffInfo> buffList, Dictionary<int, int> buffValueDictionary)
    {
        int index = buffList.FindIndex(x => x.Equals(buffInfo));
        if (0 <= index)
        {
            buffList.RemoveAt(index);
        }

        buffList.Add(buffInfo);
        this._CalculateBuffsValue(buffList, buffValueDictionary);
    }

    //移除指定 buff
    public void RemoveBuff(BuffInfo buffInfo)
    {
        // 加成 buff 移除
        int removeIndex = -1;
        // Matches on type, value and data (the hero a skill buff belongs to), and keeps the last
        // match, so of two identical entries the later one is removed.
        for (int i = 0; i < m_BuffList.Count; i++)
        {
            if (m_BuffList[i].m_BuffType != buffInfo.m_BuffType)
            {
                continue;
            }

            // Both pools are searched on their own, and each pool's totals are recomputed only if
            // that pool lost an entry.
            if (m_BuffList[i].m_Value != buffInfo.m_Value || m_BuffList[i].m_Data != buffInfo.m_Data)
            {
                continue;
            }
            
            removeIndex = i;
        }

        if(0 <= removeIndex)
        {
            m_BuffList.RemoveAt(removeIndex);
            this._CalculateBuffsValue(m_BuffList, m_BuffValueDictionary);
        }

        // 自己类型的 buff 类型
        removeIndex = -1;
        for (int i = 0; i < m_SelfBuffList.Count; i++)
        {
            if (m_SelfBuffList[i].m_BuffType != buffInfo.m_BuffType)
            {
                continue;
            }

            if (m_SelfBuffList[i].m_Value != buffInfo.m_Value || m_SelfBuffList[i].m_Data != buffInfo.m_Data)
            {
                continue;
            }

            removeIndex = i;
        }

        if (0 <= removeIndex)
        {
            m_SelfBuffList.RemoveAt(removeIndex);
            this._CalculateBuffsValue(m_SelfBuffList, m_SelfBuffValueDictionary);
        }
    }

    private void _CalculateBuffsValue(List<BuffInfo> buffList, Dictionary<int, int> buffValueDictionary)
    {
        // Totals are rebuilt rather than adjusted, so a removal needs no inverse of the Mul step.
        buffValueDictionary.Clear();

        for (int i = 0; i < buffList.Count; i++)
        {
            BuffInfo buff = buffList[i];
            int key       = _GetKeyID(buff.m_BuffType, buff.m_Data);
            int value     = buffValueDictionary.ContainsKey(key) ? buffValueDictionary[key] : 0;

            // Entries are folded in list order, so a Mul entry scales only the total built from
            // entries before it for that key.
            if (buff.m_CalculateType == GlobalDefine.eBuffCalculateType.Add)
            {
                value += buff.m_Value;
            }
            else if (buff.m_CalculateType == GlobalDefine.eBuffCalculateType.Mul)
            {
                float value1 = GameMathf.Permillage(value);
                float value2 = GameMathf.Permillage(buff.m_Value);
                value        = GameMathf.InversePermillage(value1 * value2);
            }
            else 
            {
                value += buff.m_Value;
            }

            buffValueDictionary[key] = value;
        }
    }

    // 用于非 "自己类型"  的 buff
    public int GetBuffValue(GlobalDefine.eBuffType buffType, int data = -1)
    {
        int value 	= 0;
        int key 	= _GetKeyID(buffType, data);
        
        // A key with no entries yields 0.
        if(m_BuffValueDictionary.ContainsKey(key))
        {
            value   = m_BuffValueDictionary[key];
        }

        return  value;
    }


    // 用于 "自己类型"  的 buff
    public int GetSelfBuffValue(GlobalDefine.eBuffType buffType, int data = -1)
    {
        int value = 0;
        int key = _GetKeyID(buffType, data);

        if (m_SelfBuffValueDictionary.ContainsKey(key))
        {
            value = m_SelfBuffValueDictionary[key];
        }

        return value;
    }

    /// <summary>
    /// Only PartnerSelfDPSRate with a data value other than -1 gets its own key per data value. For
    /// example, if the type's value were 7 and data were 12, the key would be 7 * 1000 + 12 = 7012.
    /// Other types ignore data, so all of their entries share one total.
    /// </summary>
    private int _GetKeyID(GlobalDefine.eBuffType buffType, int data)
    {
        int key = (int)buffType;
        if (data != -1 && buffType == GlobalDefine.eBuffType.PartnerSelfDPSRate)
        {
            key = key * 1000 + data;
        }
        return key;
    }
}
