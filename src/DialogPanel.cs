using UnityEngine;

/// <summary>
/// 通用对话框 ("CommonDialog", "CommonDialog_Report2Us"): shows the text GamePlayUI.showDialog
/// passes, which is also its key in GamePlayUI's dialog list. OK closes it and runs OnClose;
/// cancel only closes it, unless autoBack is set, when it runs OnClose as well.
/// </summary>
public class DialogPanel : SuperPopupViewer {

	public UILabel infoLabel;
	public GameObject okBtn;
	public GameObject cancelBtn;

	public bool autoBack = false;
	public EventDelegate.Callback OnClose;

	void Start () {
		UIEventListener.Get(okBtn).onClick = onClickHandler;
		if (cancelBtn != null) {
			UIEventListener.Get(cancelBtn).onClick = onClickHandler;
		}
	}

	public override void initData(object data) {
		base.initData(data);
		infoLabel.text = data.ToString();
	}

	void onClickHandler(GameObject button) {
		bool runClose = (button == okBtn || autoBack) && OnClose != null;
		// 先关闭再回调, 回调可能切换场景
		GamePlayUI.Instance.closeDialog(_data.ToString());
		if (runClose) {
			OnClose();
		}
	}
}
