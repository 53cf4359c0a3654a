/*
 * Month-card shop button: on start it shows the new-bonus sign when any of the three card counters
 * is zero, and a click opens the BuyMonthCard popup.
 */
using UnityEngine;
using LitJson;
using DG.Tweening;
using Spine.Unity;
public class BuyMonthCard : MonoBehaviour {
	public GameObject NewBonusAvailibleSign;

	// Use this for initialization
	void Start () {
		UIEventListener.Get(gameObject).onClick =  m_onClick;	
		IsNewTrue ();
	}
	
	void IsNewTrue(){
		int a = SingletonMonoBehaviour<PlayerData>.Instance.card1_count;
		int b = SingletonMonoBehaviour<PlayerData>.Instance.card2_count;
		int c = SingletonMonoBehaviour<PlayerData>.Instance.card3_count;
		// A single card with zero days left is enough to show the sign.
		if(a == 0 || b==0 || c==0){
			NewBonusAvailibleSign.SetActive(true);
		}else
			NewBonusAvailibleSign.SetActive(false);
	}

	void m_onClick (GameObject btn) {
		SingletonMonoBehaviour<ConfManager>.Instance.PlayTapButtonSound ();
		GamePlayUI.Instance.showPopup<BuyMonthCardPlate>("BuyMonthCard", null);
	
	}
}
