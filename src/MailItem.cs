using UnityEngine;

/// <summary>
/// A row in the mail list; mID is the key into MailManager.mMailList.
/// </summary>
public class MailItem : MonoBehaviour {
	
	public int mID;
	
	public UILabel mTitleLabel;
	
	// Use this for initialization
	void Start () {
	}
	
	// Update is called once per frame
	void Update () {
	}
}
