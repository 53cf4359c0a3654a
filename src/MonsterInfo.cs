/*
 * Serializable monster record whose HP and drop-coin values fall back to their initial values
 * while stored as zero; Clone copies the resolved values.
 */
using UnityEngine;


[System.Serializable]
public class MonsterInfo
{
	public int m_ID;
	
	public int m_Type;
	
	private ulong m_InitHP;

	private ulong m_CurrentHP;

	public string m_Name;

	//挑战boss时限
	public int m_ChallengeCD;
	
	public ulong m_InitCoins;

	private ulong m_DropCoin;

    public ulong maxHP
	{
		set{m_InitHP=value;}
		get{return m_InitHP;}
	}

    /// <summary>
    /// A stored current HP of zero reads back as maxHP, e.g. maxHP 500 with m_CurrentHP 0 returns
    /// 500.
    /// </summary>
    public ulong hp
	{
		set{m_CurrentHP=value;}
		get{
            if(m_CurrentHP==0)
			{
                return m_InitHP;
			}
            else{
                return m_CurrentHP;
            }
		}
	}

    /// <summary>
    /// Reading this while it is zero writes m_InitCoins into m_DropCoin, so the first read fixes
    /// the value.
    /// </summary>
    public ulong dropCoin
    {
        set { m_DropCoin = value; }
        get { 

            if(m_DropCoin==0)
            {
                m_DropCoin = m_InitCoins;
            }

            return m_DropCoin; }
    }

	public MonsterInfo Clone()
	{
		MonsterInfo mi=new MonsterInfo();
		mi.m_ID=m_ID;
		mi.m_Type=m_Type;
		mi.maxHP=maxHP;
        mi.hp = hp;
        mi.m_Name = m_Name;

        mi.m_ChallengeCD = m_ChallengeCD;
        mi.m_InitCoins = m_InitCoins;
        mi.dropCoin = dropCoin;
        return mi;
	}
}
