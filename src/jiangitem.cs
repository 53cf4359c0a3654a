using UnityEngine;

public class jiangitem : MonoBehaviour {

	public UISprite iconSprite;


	// Use this for initialization
	void Start () {
	
	}



	/// <summary>
	/// An item id of 0 or less hides the slot; a positive id shows it with that item's icon. itmnum
	/// is not shown.
	/// </summary>
	public void setItem(int itmtype, ulong itmnum=0)
	{
		
		if (itmtype > 0) {

			gameObject.SetActive (true);
			ItemInfo info = SingletonMonoBehaviour<TablesManager>.Instance.GetItemInfoByID ((uint)itmtype);
			iconSprite.spriteName = info.m_SpriteName;
			
		} else {
			gameObject.SetActive (false);
		}
	}

	// Update is called once per frame
	void Update () {
	
	}
}
