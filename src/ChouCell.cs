using UnityEngine;

/// <summary>
/// One cell of the spinning prize ring. resTypeID is what the spin matches the server reward
/// against.
/// </summary>
public class ChouCell : MonoBehaviour {

	public int resTypeID = 0;
	public UISprite iconSprite;
	public UISprite selectedSprite;
	
	// Use this for initialization
	void Start () {
		// Raises the icon one depth step, presumably to draw above the cell background.
		iconSprite.depth++;
	}
	
	// Update is called once per frame
	void Update () {
		
	}

}
