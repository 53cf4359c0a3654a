/*
 * Result popup for a camp boss fight. initData takes a boxed bool, shows the win or fail panel
 * from it and sets the info text. The OK button closes the popup through GamePlayUI.
 */
using UnityEngine;

public class CampBossResultPopup : SuperPopupViewer
{
    public GameObject buttonOK;               //确认
    public Transform winTrans;
    public Transform failTrans;
    public EventDelegate.Callback onClose;
    public UILabel infoTxt;

    bool battleResult;

    void Start()
    {
        UIEventListener.Get(buttonOK).onClick = onOKhandler;
    }

    public override void initData(object data)
    {
        // data must be a boxed bool; any other type makes this cast throw.
        battleResult = (bool)data;

        if (battleResult)
        {
            winTrans.gameObject.SetActive(true);
            failTrans.gameObject.SetActive(false);

            int selfRank = SingletonMonoBehaviour<PlayerData>.Instance.m_PVPLogic.self.m_RankNo;

        }
        else
        {
            winTrans.gameObject.SetActive(false);
            failTrans.gameObject.SetActive(true);
        }

        infoTxt.text = "本轮战斗已结束";
    }

	// Update is called once per frame
	void Update () {
	
	}

    /// <summary>
    /// Runs onClose on every disable, whatever the cause, so the callback is not tied to the OK
    /// button.
    /// </summary>
    void OnDisable()
    {
        if (onClose != null)
            onClose();
    }

    void onOKhandler(GameObject button)
    {
        GamePlayUI.Instance.ClosePopup(this.gameObject);
    }
}
