/*
 * Controls a button's clickable state and its highlight sprite, which is red when usable and gray
 * while loading.
 */
using UnityEngine;

public class LevelUpButton : MonoBehaviour {
	public GameObject activeTrans;
	public UILabel costlabel;

	public ulong lvupcost;
	public ulong gold;
	
	
	private bool _loadingStatus = false;

	private bool _isEnabled = true;
	
	private Color buttonRedCor = new Color(0.7911111f,0.05333333f,0.05333333f);
	private Color buttonGrayCor = new Color(0.3066667f,0.3066667f,0.3066667f);

	
	public bool isEnabled
	{
		get
		{
			return _isEnabled;
		}set
		{
			// Loading is reset first because that setter turns the collider on; the next lines
			// then set the collider to the wanted value.
			loadingStatus = false;
			_isEnabled = value;
			GetComponent<Collider>().enabled = value;	
			activeTrans.SetActive(_isEnabled);
			activeTrans.GetComponent<UISprite>().color = buttonRedCor;
		}
	}
	
	public bool loadingStatus
	{
		get{return _loadingStatus;}
		set
		{
			// Setting the same value again is ignored, so the collider and colour are not touched.
			if(_loadingStatus == value)
				return;
			
			_loadingStatus = value;
			if(_loadingStatus)
			{
				GetComponent<Collider>().enabled = false;
				activeTrans.SetActive(true);
				activeTrans.GetComponent<UISprite>().color = buttonGrayCor;
			}else{
				GetComponent<Collider>().enabled = true;
				activeTrans.SetActive(true);
				activeTrans.GetComponent<UISprite>().color = buttonRedCor;
			}
			
		}
	}
}
