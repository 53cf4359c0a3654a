/*
 * Shows a three-tab card purchase popup in which each card button brings up one of three panels
 * and a close button hands the popup back to GamePlayUI. Start wires all four buttons to one
 * shared click handler, greys the three tabs and then picks the opening tab from the popup's
 * _data. That handler is the only place that keeps the tab colours, the visible panel and
 * currentSelectedTab in step.
 */
using UnityEngine;
public class BuyMonthCardPlate : SuperPopupViewer
{
    public GameObject Card1Btn;
	public GameObject Card2Btn;
	public GameObject Card3Btn;
	public GameObject closeBtn;
	
	public Transform tabPanel0;
	public Transform tabPanel1;
	public Transform tabPanel2;
	
	/// <summary>
	/// Sprite of the tab now shown. The handler greys it when another tab is chosen, so at most one
	/// tab is white.
	/// </summary>
	UISprite currentSelectedTab;

    // Use this for initialization
    void Start()
    {
		UIEventListener.Get(Card1Btn).onClick	= onButtonClickHandler;
		UIEventListener.Get(Card2Btn).onClick	= onButtonClickHandler;
		UIEventListener.Get(Card3Btn).onClick	= onButtonClickHandler;
		UIEventListener.Get(closeBtn).onClick	= onButtonClickHandler;
		Card1Btn.GetComponent<UISprite>().color = Color.grey;
		Card2Btn.GetComponent<UISprite>().color = Color.grey;
		Card3Btn.GetComponent<UISprite>().color = Color.grey;
		int ret=0;
		// A null _data counts as 0. For example, a _data of 2 opens the third tab, while 0, any
		// other number or text that does not parse opens the first.
		if(int.TryParse(this._data==null?"0":this._data.ToString(),out ret))
		{
			if(ret==1)
			{
				onButtonClickHandler(Card2Btn);
			}
			else if(ret==2)
			{
				// disable 1,2 card.
				onButtonClickHandler(Card3Btn);
				// With _data 2 the first two tabs lose their colliders, so clicks can no longer
				// leave the third tab; close still works.
				Card1Btn.GetComponent<Collider>().enabled = false;
				Card2Btn.GetComponent<Collider>().enabled = false;
			}
			else
				onButtonClickHandler(Card1Btn);
		}
		else
			onButtonClickHandler(Card1Btn);
    }
	
	void onButtonClickHandler(GameObject button)
	{
		
		if(Card1Btn==button)
		{
			// Clicking the tab already shown skips the grey step and just sets the same sprite
			// white again.
			if(currentSelectedTab!=null && currentSelectedTab.gameObject!=button)
			{
				currentSelectedTab.color = Color.grey;
			}
			tabPanel0.gameObject.SetActive(true);
			tabPanel1.gameObject.SetActive(false);
			tabPanel2.gameObject.SetActive(false);
			currentSelectedTab = button.GetComponent<UISprite>();
			currentSelectedTab.color = Color.white;
			RefreshData(0);
		}
		else if(Card2Btn==button)
		{
			if(currentSelectedTab!=null && currentSelectedTab.gameObject!=button)
			{
				currentSelectedTab.color = Color.grey;
			}
			tabPanel0.gameObject.SetActive(false);
			tabPanel1.gameObject.SetActive(true);
			tabPanel2.gameObject.SetActive(false);
			currentSelectedTab = button.GetComponent<UISprite>();
			currentSelectedTab.color = Color.white;
			RefreshData(1);
		}
		else if(Card3Btn==button)
		{
			if(currentSelectedTab!=null && currentSelectedTab.gameObject!=button)
			{
				currentSelectedTab.color = Color.grey;
			}
			tabPanel0.gameObject.SetActive(false);
			tabPanel1.gameObject.SetActive(false);
			tabPanel2.gameObject.SetActive(true);
			currentSelectedTab = button.GetComponent<UISprite>();
			currentSelectedTab.color = Color.white;
			RefreshData(2);
		}
		
		else if(closeBtn==button)
		{
			GamePlayUI.Instance.ClosePopup(gameObject);
		}
	}
	
	void RefreshData(int type)
	{
		switch(type)
		{
		case 0:
			break;
		case 1:
			break;
		case 2:
			break;
		};
	}
}
