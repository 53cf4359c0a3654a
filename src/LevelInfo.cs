/*
 * Serializable level description: its monsters and boss, background and icon names, fog settings,
 * drop and map references. clone builds a copy that can be changed on its own.
 */
using UnityEngine;
using System.Collections.Generic;


[System.Serializable]
public class LevelInfo
{
    public uint m_ID;
    public MonsterInfo[] m_MonsterInfoArray;
    public MonsterInfo m_MonsterInfoBoss;	
	public string 		m_BGName;
	public string 		m_IconName;
	
	//地图雾
	public float[] m_MapFogColor = new float[4];
	public int m_MapFogEndDistance;
	public float m_MapFogDensity;

    public bool m_IsRandom;
    public int m_DropID;

    //地图表
    public string m_MapName;

    public LevelInfo()
	{
	}

	/// <summary>
	/// Each monster is copied through MonsterInfo.Clone, but m_MapFogColor is assigned by
	/// reference, so both levels share one fog array. m_MonsterInfoBoss and m_MonsterInfoArray must
	/// both be non-null.
	/// </summary>
	public LevelInfo clone()
	{
		LevelInfo li=new LevelInfo();
		li.m_ID=m_ID;
		li.m_MonsterInfoBoss = m_MonsterInfoBoss.Clone();
		li.m_BGName=m_BGName;
		li.m_IconName=m_IconName;
        li.m_MapName = m_MapName;
        li.m_DropID = m_DropID;
        li.m_MapFogColor = m_MapFogColor;
        li.m_MapFogEndDistance = m_MapFogEndDistance;
        li.m_MapFogDensity = m_MapFogDensity;
        li.m_IsRandom = m_IsRandom;

        List<MonsterInfo> infolist = new List<MonsterInfo>();
		for(int i=0;i<m_MonsterInfoArray.Length;i++)
		{
            infolist.Add(m_MonsterInfoArray[i].Clone());
		}

        li.m_MonsterInfoArray = infolist.ToArray();
        return li;
	}
}
