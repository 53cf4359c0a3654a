/*
 * A message popup destroyed by its OK button, which first quits the app when QuitApp is set;
 * otherwise it also destroys itself after autoClose seconds unless that is 0.
 */
using UnityEngine;

public class ServerMessagePopup : MonoBehaviour {

	public UILabel infoLabel;
	public GameObject okbutton;
	public bool QuitApp = false;
	public float autoClose = 3f;
	// Use this for initialization
	void Start () {
		UIEventListener.Get(okbutton).onClick = onClickHandler;
		if( autoClose != 0 && !QuitApp )
			Destroy(this.gameObject,autoClose);
	}

	private void onClickHandler(GameObject button){
		if(QuitApp)
			Application.Quit();
		Destroy(this.gameObject);
	}
}
