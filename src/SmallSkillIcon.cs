/*
 * Shows one skill icon with its unlock level, and keeps it masked while uInfolevel is below that
 * level.
 */
using UnityEngine;

public class SmallSkillIcon : MonoBehaviour {
	
	
	public UISprite IconSprite;
	public GameObject maskTrans;
    public UILabel unlockLvlabel;

    /// <summary>
    /// Must be set before data, because the setter reads it only at that moment to decide the mask.
    /// </summary>
    public int uInfolevel; //用户等级
	
	private SkillInfo _data;

	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}
	
	public SkillInfo data{
		set{
			_data = value;
			if(_data != null)
			{
					IconSprite.spriteName = data.m_Icon;
				unlockLvlabel.text = string.Format("Lv {0}", data.m_UnlockLevel);
					maskTrans.SetActive(uInfolevel < data.m_UnlockLevel);
			}
			else
			{
				// A null skill clears the icon and hides the mask but leaves the old level text in
				// place.
				IconSprite.spriteName = string.Empty;
				maskTrans.SetActive(false);
			}
		}get{
			return _data;
		}
	}
}
