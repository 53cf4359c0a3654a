/*
 * Parses one battle-log entry from a JSON object into attacker and target ids, names, ranks and a
 * result code.
 */
using LitJson;

public class BattleLogInfo
{
    public int m_AttakerID;
    public int m_TargetID;

    public string m_AttackerName;
    public string m_TargeterName;

    public int m_Result;

    public int m_AttackerRank;
    public int m_TargeterRank;

    public static BattleLogInfo Parse(JsonData data)
    {
        BattleLogInfo battleInfo = new BattleLogInfo();
        // Numeric fields go through ToString and int.Parse, so a value that is not an integer
        // throws FormatException; the ranks are read from attacker_num and target_num.
        battleInfo.m_AttakerID = int.Parse(data["attack_id"].ToString());
        battleInfo.m_TargetID = int.Parse(data["target_id"].ToString());
        battleInfo.m_Result = int.Parse(data["result"].ToString());
        battleInfo.m_AttackerRank = int.Parse(data["attacker_num"].ToString());
        battleInfo.m_TargeterRank = int.Parse(data["target_num"].ToString());
        battleInfo.m_AttackerName = data["attack_name"].ToString();
        battleInfo.m_TargeterName = data["target_name"].ToString();
        return battleInfo;
    }
}
