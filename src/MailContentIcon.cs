using UnityEngine;

/// <summary>
/// Sprite, quality frame and count label for one mail good, filled by MailContent.
/// </summary>
public class MailContentIcon : MonoBehaviour {
	
	public UISprite mIconSprite;

	public UISprite mIconItemFrame;

	public UILabel mCountLabel;
	
	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}
}
