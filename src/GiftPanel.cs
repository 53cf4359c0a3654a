using UnityEngine;
using _ISys.GameSystem;

/// <summary>
/// Popup whose only handled button is btnClose; closing goes through GamePlayUI.ClosePopup.
/// </summary>
public class GiftPanel : MonoBehaviour {

	public GameObject btnClose;

	// Use this for initialization
	void Start () {
		UIEventListener.Get(btnClose).onClick = onButtonClickHandler;
	}
	
	// Update is called once per frame
	void Update () {
	}

	void onButtonClickHandler(GameObject button)
	{
		if(button == btnClose)
		{
			GamePlayUI.Instance.ClosePopup(gameObject);
		}
	}
}
