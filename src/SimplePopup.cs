/*
 * Destroys the popup when its close button is clicked.
 */
using UnityEngine;
public class SimplePopup : MonoBehaviour {

	public GameObject closeBtn;

	void Start () {
	
		UIEventListener.Get(closeBtn).onClick	= onClose;
	}

    void onClose(GameObject btn)
    {
        Destroy(gameObject);
    }
}
