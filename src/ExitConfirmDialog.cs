/*
 * Exit confirmation dialog whose two buttons share one handler. On the egame pay type, OK hands
 * exit to the SDK binding and closes the dialog, and Cancel, relabelled 更多, calls MoreGame and
 * closes it. Elsewhere OK quits the application and Cancel only closes the popup.
 */
using UnityEngine;

public class ExitConfirmDialog : MonoBehaviour {

    public GameObject okBtn;

    public GameObject cancelBtn;

    private UILabel cancelMoreGame;

    // Use this for initialization
	void Start () {
        UIEventListener.Get(okBtn).onClick = onClickhandler;
        UIEventListener.Get(cancelBtn).onClick = onClickhandler;
        if (VerInfo.Instance.m_payType == VerInfo.payType.egame)
        {
            // Requires the cancel button to have a child named Label that carries a UILabel.
            cancelMoreGame = cancelBtn.transform.FindChild("Label").GetComponent<UILabel>();
            cancelMoreGame.text = "更多";
            
        }
	}
	
	// Update is called once per frame
	void Update () {
	
	}

    private void onClickhandler(GameObject button)
    {
        if (button == okBtn)
        {
            if (VerInfo.Instance.m_payType == VerInfo.payType.egame)
            {
                SDK360Binding.Exit();
                GamePlayUI.Instance.ClosePopup(this.gameObject);
            }
            else
            {
                Application.Quit();
            }
        }
        else if (button == cancelBtn)
        {
            if (VerInfo.Instance.m_payType == VerInfo.payType.egame)
            {
                SDK360Binding.MoreGame();
            }
            GamePlayUI.Instance.ClosePopup(this.gameObject);
        }
    }
}
