/*
 * Renders one battle log row. Setting Data to null hides the row; otherwise one of four localized
 * templates is chosen from the result and from whether the local player attacked. The names and
 * rank are filled in and the win or fail icon is shown.
 */
using UnityEngine;

public class PVPReportItem : MonoBehaviour
{
    public UILabel infoLabel;
    public GameObject lookBtn;
    public GameObject winIcon;
    public GameObject failIcon;
    private BattleLogInfo _Data;

    public BattleLogInfo Data
    {
        get
        {
            return _Data;
        }
        set
        {
            _Data = value;
            if (_Data == null)
            {
                gameObject.SetActive(false);
            }
            else
            {
                gameObject.SetActive(true);
                string msg = string.Empty;
                // Outcomes are read from the local player's side: result 1 counts as a win when
                // the player attacked and as a loss when the player was the target, and any other
                // result reverses both.
                if (_Data.m_Result == 1)
                {
                    if (Data.m_AttakerID == SingletonMonoBehaviour<PlayerData>.Instance.m_PlayerID)
                    {
                        msg = SingletonMonoBehaviour<TablesManager>.Instance.GetLanguageCNByKey("cha_win_report");
                        // Own-attack templates receive attacker name, target name and attacker
                        // rank; defence templates receive target name, attacker name and target
                        // rank. Placeholder {0} therefore always holds the player's own name.
                        msg = string.Format(msg, _Data.m_AttackerName, _Data.m_TargeterName, _Data.m_AttackerRank);
                        winIcon.SetActive(true);
                        failIcon.SetActive(false);
                    }
                    else
                    {
                        msg = SingletonMonoBehaviour<TablesManager>.Instance.GetLanguageCNByKey("cha_fail0_report");
                        msg = string.Format(msg, _Data.m_TargeterName, _Data.m_AttackerName, _Data.m_TargeterRank);
                        winIcon.SetActive(false);
                        failIcon.SetActive(true);
                    }
                }
                else
                {
                    if (Data.m_AttakerID == SingletonMonoBehaviour<PlayerData>.Instance.m_PlayerID)
                    {
                        msg = SingletonMonoBehaviour<TablesManager>.Instance.GetLanguageCNByKey("cha_fail_report");
                        msg = string.Format(msg, _Data.m_AttackerName, _Data.m_TargeterName, _Data.m_AttackerRank);
                        winIcon.SetActive(false);
                        failIcon.SetActive(true);
                    }
                    else
                    {
                        msg = SingletonMonoBehaviour<TablesManager>.Instance.GetLanguageCNByKey("cha_win0_report");
                        msg = string.Format(msg, _Data.m_TargeterName, _Data.m_AttackerName, _Data.m_TargeterRank);
                        winIcon.SetActive(true);
                        failIcon.SetActive(false);
                    }
                }
                infoLabel.text = msg;
            }
        }
    }
}
