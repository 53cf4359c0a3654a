/*
 * Displays the data given to initData as text and closes itself through GamePlayUI after either
 * button is clicked; only OK runs onConfirm, and only when a callback is set.
 */
using UnityEngine;

public class BuyConfirmDialog : SuperPopupViewer {

	public GameObject okBtn, cancelBtn;
	public UILabel infoLabel;
	public EventDelegate.Callback onConfirm;

	// Use this for initialization
	void Start () {
		UIEventListener.Get(okBtn).onClick = onClickhandler;
		UIEventListener.Get(cancelBtn).onClick = onClickhandler;
		
	}

	public override void initData(object data){
		base.initData (data);
		// The data must not be null, because ToString is called on it directly.
		infoLabel.text = data.ToString();
	}

	void onClickhandler(GameObject button){
		
		if (button == okBtn) {
			if(onConfirm!=null){
				onConfirm();
			}
		}
		GamePlayUI.Instance.ClosePopup (gameObject);
	}
}
