/*
 * Serializable rank-range reward row with from and to ranks and two typed rewards; GetRankAward
 * reads only the first reward.
 */
using UnityEngine;

[System.Serializable]
public class PVPTimerRewardTable : BaseTable
{
    [System.Serializable]
    public struct RewardInfo
    {
        public int m_Type;
        public int m_Value;
    }
    public int m_FromRankNum;
    public int m_ToRankNum;
    public PVPTimerRewardTable.RewardInfo[] m_RewardInfoArray = new PVPTimerRewardTable.RewardInfo[2];
}
