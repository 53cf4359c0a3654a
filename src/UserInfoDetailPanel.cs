/*
 * Panel that Show turns on and its close button turns off. It is toggled with SetActive and never
 * destroyed, so the same object is reused each time it opens.
 */
using UnityEngine;
using ZMTool;

public class UserInfoDetailPanel : MonoBehaviour {

	public GameObject closebtn;
	
	// Use this for initialization
	void Start () {
		UIEventListener.Get(closebtn).onClick	= onCloseHandler;
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}
	
	public void Show()
	{
		gameObject.SetActive(true);
	}

    void onCloseHandler(GameObject button)
    {
		gameObject.SetActive(false);
    }
}
