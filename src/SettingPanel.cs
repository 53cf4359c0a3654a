/*
 * A settings popup that sends clicks from its five buttons to one handler, which tells them apart
 * by comparing the clicked object; the close button asks GamePlayUI to close this panel's
 * GameObject.
 */
using UnityEngine;

public class SettingPanel : MonoBehaviour {
	
	public GameObject bgMusicBtn, soundBtn, buyBtn, scoreBtn, btnClose;

	// Use this for initialization
	void Start () {
		// Assigning onClick with = replaces any handler already set on that listener rather than
		// adding to it.
		UIEventListener.Get(bgMusicBtn).onClick = onButtonClickHandler;
		UIEventListener.Get(soundBtn).onClick = onButtonClickHandler;
		UIEventListener.Get(buyBtn).onClick = onButtonClickHandler;
		UIEventListener.Get(scoreBtn).onClick = onButtonClickHandler;
		UIEventListener.Get(btnClose).onClick = onButtonClickHandler;

	}
	
	// Update is called once per frame
	void Update () {
	
	}

	void onButtonClickHandler(GameObject button){
		if (button == bgMusicBtn) {

		} else if (button == soundBtn) {
			
		} else if (button == buyBtn) {
			
		} else if (button == scoreBtn) {
			
		} else if (button == btnClose) {
			GamePlayUI.Instance.ClosePopup(gameObject);
		}
	}

}
