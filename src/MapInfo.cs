/*
 * Serializable map entry with prefab and icon names, boss identifiers that default to zero, drop
 * and luck identifiers with their drop counts, and fog color, end distance and density.
 */
using System;
using UnityEngine;


[System.Serializable]
public class MapInfo
{
    public int m_ID;
    public string m_Name;
    public string m_PrefabID;
    public string m_MapIcon;
    public int m_BigBoss = 0;
    public int m_MinBoss0 = 0;
    public int m_MinBoss1 = 0;
    //奖励
    public int m_DropID;

    //金币或者财宝
    public int m_BigLuckID;
    public int m_SmallLuckID;
    //大小forture掉落数量
    public int m_BigLuckNum;
    public int m_SmallLuckNum;

    //地图雾
    public float[] m_MapFogColor = new float[4];
    public int m_MapFogEndDistance;
    public float m_MapFogDensity;


}
