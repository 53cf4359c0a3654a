/*
 * A popup that shows a PvP battle outcome. initData takes a bool, true for a win, and fills the
 * win or loss view and the message from the challenged user's name and, on a win, the player's new
 * rank. The OK button closes it through GamePlayUI, and any disabling fires onClose.
 */
using UnityEngine;

public class PVPResultPanel : SuperPopupViewer {

	public GameObject buttonOK;
	public Transform winTrans;
	public Transform failTrans;
	public EventDelegate.Callback onClose;
	public UILabel infoTxt;

	private bool battleResult;

	// Use this for initialization
	void Start () {
		UIEventListener.Get(buttonOK).onClick = onOKhandler;
	}

	public override void initData(object data){

		battleResult = (bool)data;

		string nt = PlayerData.Instance.m_PVPLogic.m_CurrentChallengedUser.m_Name;

		if (battleResult) {
			winTrans.gameObject.SetActive(true);
			failTrans.gameObject.SetActive(false);
			int rankNo = PlayerData.Instance.m_PVPLogic.self.m_RankNo;
			infoTxt.text = string.Format("你战胜{0},排名变成了{1},获得了{2}荣誉",nt,rankNo,100);
		} else {
			winTrans.gameObject.SetActive(false);
			failTrans.gameObject.SetActive(true);
			infoTxt.text = string.Format("你挑战{0},排名保持不变,获得了{1}荣誉",nt,50);
		}
	}

	// Update is called once per frame
	void Update () {
	
	}

	void OnDisable(){
		if (onClose != null)
			onClose();
	}

	private void onOKhandler(GameObject button){
		GamePlayUI.Instance.ClosePopup(gameObject);
	}
}
