using UnityEngine;

public class SharePanel : MonoBehaviour {
	
	public GameObject btnClose;
	
	// Use this for initialization
	void Start () {
		UIEventListener.Get(btnClose).onClick = onButtonClickHandler;
		
	}
	
	// Update is called once per frame
	void Update () {
		
	}
	
	void onButtonClickHandler(GameObject button){
		
		// Clicks from other objects are ignored; only the assigned close button closes this panel.
		if (button == btnClose) {
			GamePlayUI.Instance.ClosePopup(gameObject);
		}
	}
	
}
