using UnityEngine;

public class LevelUpButton : MonoBehaviour {
	public GameObject activeTrans;
	public UILabel costlabel;

	public ulong lvupcost;
	public ulong gold;
	
	
	private bool _loadingStaus = false;

	private bool _isEnabled = true;
	
	private Color buttonRedCor = new Color(0.7911111f,0.05333333f,0.05333333f);
	private Color buttonGrayCor = new Color(0.3066667f,0.3066667f,0.3066667f);

	
	/// <summary>
	/// Setting this also clears the loading state and resets the red colour. False turns off both
	/// the collider and the active sprite.
	/// </summary>
	public bool isEnabled
	{
		get
		{
			return _isEnabled;
		}set
		{
			loadingStaus = false;
			_isEnabled = value;
			GetComponent<Collider>().enabled = value;	
			activeTrans.SetActive(_isEnabled);
			activeTrans.GetComponent<UISprite>().color = buttonRedCor;
		}
	}
	
	public bool loadingStaus
	{
		get{return _loadingStaus;}
		set
		{
			// Setting the same value again does nothing. Loading shows the sprite gray with clicks
			// blocked; clearing it shows red and clickable.
			if(_loadingStaus == value)
				return;
			
			_loadingStaus = value;
			if(_loadingStaus)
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
