/*
 * Player profile built from a server JSON object. Parse reads the basic fields, turns each defense
 * buff entry into a BuffInfo looked up in TablesManager, and fills one entry per equipment slot.
 * AddBuffAll and RemoveBuffAll then apply or withdraw those buffs through PlayerData's buff logic.
 */
using UnityEngine;
using System.Collections.Generic;
using LitJson;

public class PlayerInfo
{
	/// <summary>
	/// Number of equipment slots Parse reads; after Parse both item lists hold exactly this many
	/// entries.
	/// </summary>
	private const int MAX_BODY_SLOT = 6;
	//数据部分
	//基本属性
	public int m_ID;
	public int m_RankNo;
	public string m_Name;
	public uint m_GameLevel;
	public uint m_PlayerLevel;
	public int m_BossID;
	public List<BuffInfo> m_BuffList = new List<BuffInfo>();
	public List<int> m_ItemIDList = new List<int>();
    public List<int> m_ItemQualityList = new List<int>();

    public PlayerInfo()
	{
	}

	public static PlayerInfo Parse(JsonData data)
	{
		PlayerInfo pi=new PlayerInfo();		
		pi.m_ID=int.Parse(data["player_id"].ToString());
		pi.m_Name=data["name"].ToString();
		pi.m_GameLevel=uint.Parse(data["game_level"].ToString());
		pi.m_PlayerLevel=uint.Parse(data["playerLevel"].ToString());
		pi.m_RankNo=int.Parse(data["rankNum"].ToString());
		pi.m_BossID=int.Parse(data["avatorid"].ToString());

		pi.m_BuffList.Clear();
		
		// Buff types the table does not know are skipped; each BuffInfo that is found gets the
		// server's bufValue written onto it before it is added.
		for(int i=0;i<data["defenseBuffs"].Count;i++)
		{
			int bufft=int.Parse(data["defenseBuffs"][i]["bufType"].ToString());
			int bufvalue=int.Parse(data["defenseBuffs"][i]["bufValue"].ToString());
			BuffInfo bi=SingletonMonoBehaviour<TablesManager>.Instance.GetBuffInfoByID((uint)bufft);
			if(bi!=null){
				bi.m_Value = bufvalue;
				pi.m_BuffList.Add(bi);
			}
			
		}

        pi.m_ItemIDList.Clear();
        // Slots are keyed "0" to "5". A missing key stores -1 in both lists, so index i always
        // matches slot i; e.g. only key "2" present gives IDs [-1,-1,id,-1,-1,-1].
        for (int i=0; i<MAX_BODY_SLOT; i++) {
            string id = i.ToString();
            if(data["equipments"].Keys.Contains(id)){
                pi.m_ItemIDList.Add(int.Parse(data["equipments"][id]["equipmentid"].ToString()));
                pi.m_ItemQualityList.Add(int.Parse(data["equipments"][id]["equipment_quality"].ToString()));
            } else {
                pi.m_ItemIDList.Add(-1);
                pi.m_ItemQualityList.Add(-1);
            }
		}

		return pi;
	}

	public void RemoveBuffAll()
	{
		for(int i=0;i<m_BuffList.Count;i++)
		{

			// Counterpart of AddBuffAll, which adds the same list through AddPVPBuff.
			SingletonMonoBehaviour<PlayerData>.Instance.m_BuffLogic.RemoveBuff(m_BuffList[i]);
		}
	}
	
	public void AddBuffAll()
	{
		for(int i=0;i<m_BuffList.Count;i++)
		{
			SingletonMonoBehaviour<PlayerData>.Instance.m_BuffLogic.AddPVPBuff(m_BuffList[i]);
		}
	}

}
