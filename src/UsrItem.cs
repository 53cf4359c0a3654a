/*
 * Shows one player row, used both for challenge targets and for the ranking list. Setting data
 * fills rank and name, or hides the row when it is null. canChallenge shows or hides the challenge
 * button and challengeAbled enables or disables it, and the player's own row stays disabled in
 * both. Clicking the button starts a challenge, and clicking the row opens the opponent info
 * popup.
 */
using UnityEngine;

public class UsrItem : MonoBehaviour
{
    public UILabel rankNoLabel;
    public UILabel usrNameLabel;
    public GameObject challengeBtn;
    private bool _canChallenge;
    private PlayerInfo _data;
    
    void Start()
    {
        // Rows without a challenge button also get no row click.
        if (challengeBtn != null)
        {
            UIEventListener.Get(challengeBtn).onClick = onChallengeHandler;
            UIEventListener.Get(gameObject).onClick = onShowOpponentInfo;
        }
    }

    public bool challengeAbled
    {
        set
        {
            // Matching the PVP self ID keeps the player from challenging their own entry, whatever
            // value is passed in.
            if (data != null && data.m_ID == SingletonMonoBehaviour<PlayerData>.Instance.m_PVPLogic.self.m_ID)
            {
                challengeBtn.GetComponent<UIButton>().isEnabled = false;
            }
            else
            {
                challengeBtn.GetComponent<UIButton>().isEnabled = value;
            }
        }
    }

    public bool canChallenge
    {
        get
        {
            return _canChallenge;
        }
        set
        {
            _canChallenge = value;
            // The button is visible only when allowed, when the row has data and when the entry is
            // not the player. This check compares against m_PlayerID, not the PVP self ID.
            challengeBtn.SetActive(_canChallenge && data != null && data.m_ID != SingletonMonoBehaviour<PlayerData>.Instance.m_PlayerID);
        }
    }

    public PlayerInfo data
    {
        get
        {
            return _data;
        }
        set
        {
            _data = value;
            if (data != null)
            {
                gameObject.SetActive(true);
                rankNoLabel.text = data.m_RankNo.ToString();
                usrNameLabel.text = data.m_Name;
                if (data.m_ID == SingletonMonoBehaviour<PlayerData>.Instance.m_PVPLogic.self.m_ID)
                {
                    challengeBtn.GetComponent<UIButton>().isEnabled = false;
                }
            }
            else
            {
                rankNoLabel.text = string.Empty;
                gameObject.SetActive(false);
            }
        }
    }

    void onChallengeHandler(GameObject button)
    {
        if (data != null)
        {
            SingletonMonoBehaviour<PlayerData>.Instance.m_PVPLogic.Challenge(data);
            // The collider stays off after a challenge so repeat clicks are blocked; nothing here
            // turns it back on.
            button.GetComponent<Collider>().enabled = false;
        }
    }

    void onShowOpponentInfo(GameObject button)
    {
        GamePlayUI.Instance.showPopup<OpponentInfoPopup>("PVPOpponentInfoPopup", data);
    }
}
