/*
 * Keeps a PvP button's gray cover and a container in step with PlayerData's vsMode. The check runs
 * once in Start and again on each OnVsModeChanged event. Clicking the button opens the PVP popup
 * only at or above the PvP level limit.
 */
using UnityEngine;

public class OptionToolPanel : MonoBehaviour {

	public GameObject pvpBtn;
	public GameObject pvpBtnGrayCover;

	public Transform container;
	// Use this for initialization
	void Start () {
		UIEventListener.Get(pvpBtn).onClick = onClickhandler;

		EventDelegate.Add(PlayerData.Instance.OnVsModeChanged,handlerVsModeChange);
		handlerVsModeChange();
	}
	
	// Update is called once per frame
	void Update () {
	
	}



	void handlerVsModeChange(){
		GlobalDefine.VSMode modeId = PlayerData.Instance.vsMode;
		if (modeId == GlobalDefine.VSMode.PVE ){
			container.gameObject.SetActive(true);
			pvpBtnGrayCover.SetActive(false);
		}else{
			pvpBtnGrayCover.SetActive(true);
			container.gameObject.SetActive(false);
		}
	}

	private void onClickhandler(GameObject button){
		if (PlayerData.Instance.mainHeroInfo.m_Level >= ConfManager.PVP_LIMIT_LEVEL) {
			GamePlayUI.Instance.showPopup<PVPPanel>("PVP");     
		}
	}
}
