/*
 * Shows a unit's awake cost and the time left until its spirit is full, and uses an awake spell to
 * wake the unit after the player confirms a purchase. Assigning unInfo fills the cost label, and
 * Update rewrites the timer text every frame.
 */
using UnityEngine;
using LitJson;

public class WakeUpButton : MonoBehaviour
{
    public GameObject buttonSprite;
    public UISprite costSprite;
    public UILabel costlabel;
    public UILabel resumeLabel;

    private UnitInfo _unInfo;
    public UnitInfo unInfo
    { get
        {
            return _unInfo;
        }
        set
        {
            _unInfo = value;
            // The cost label is set only when a unit is assigned, not in Update.
            costlabel.text = _unInfo.m_AwakeCost.ToString();
        } 
    }
    
    void Start()
    {
        UIEventListener.Get(buttonSprite).onClick = onClickWakeUpHandler;
    }

	void Update () 
    {
        if (unInfo == null)
            return;

        float missingSpirit = unInfo.m_HP - unInfo.m_SpirtValue;
        if (missingSpirit <= 0)
        {
            resumeLabel.text = string.Empty;
        }
        else if (unInfo != null && unInfo.m_TypeID == PlayerData.HOSTER_ID)
        {
            resumeLabel.text = "离线一小时\n后可恢复满";
        }
        else 
        {
            // With m_HP 100, m_SpirtValue 40 and m_AddHP 2, 60 points are missing and
            // Format2TimeStr gets 60 / 2 = 30; a full spirit clears the label, and the hoster unit
            // gets fixed text.
            resumeLabel.text = GameTools.Format2TimeStr((int)(missingSpirit / unInfo.m_AddHP));
        }
	}

    void onClickWakeUpHandler(GameObject button)
    {
        ulong cost = (ulong)unInfo.m_AwakeCost;
        string content = SingletonMonoBehaviour<TablesManager>.Instance.GetLanguageCNByKey("buy_awakespell_dailog");
        content = string.Format(content, cost);

        GamePlayUI.Instance.ShowBuyConfirm(content, () =>
        {
            // The resource check runs only after the player confirms, and a shortfall shows a
            // dialog instead of calling WakeUp.
            if (SingletonMonoBehaviour<PlayerData>.Instance.CheckResourceEnough(GlobalDefine.eResourceType.AwakeSpell, cost))
            {
                SingletonMonoBehaviour<PlayerData>.Instance.m_SpirtLogic.WakeUp(unInfo);
            }
            else
            {
                string labelValue = SingletonMonoBehaviour<TablesManager>.Instance.GetLanguageCNByKey("char_awakespell_ntenought");
                GamePlayUI.Instance.showDialog(false, labelValue, null);
            }
        });         
    }
}
