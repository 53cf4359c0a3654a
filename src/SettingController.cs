/*
 * A settings panel that toggles background music and sound effects through AudioManager and
 * redeems a gift code by posting it to the server's "/cdkey/use/" route. Start reads the current
 * audio flags into the labels and close signs. Each toggle stops or allows playback, flips the
 * flag and writes it back. A redemption request blocks further sends until its response arrives.
 * The response then either maps the server's error text to a local message or shows the exchange
 * window with the returned data and destroys the panel.
 */
using UnityEngine;
using System.Collections.Generic;
using Mogo.Util;
using LitJson;

public class SettingController : MonoBehaviour {
	// enum
	private enum InfoState
	{
		None,
		Sending,
		Error,
		Success,
	}

	public List<GameObject> Buttons;
	public UILabel BGMSwitch;
	public UILabel SoundSwtich;
	public  bool BGM_On;
	public bool SoundOn;
	public GameObject BGMCloseSign;
	public GameObject SoundCloseSign;
	public GameObject CloseBtn;


	private string mExchangeSuccessInfoPrefabName = "Prefabs/UI/ExchangeSuccessInfo";

	public UIInput mInputExchangeCode;
	public UILabel mLabelInfo;
	public GameObject mButtonConfirmGO;
	private InfoState mInfoState;
	private string mBlankInputInfo = "请输入兑换码";
	private string mErrorInputInfo = "兑换码输入错误";

	private string mErrorInfoKeyNotExists = "Gift cdkey is not exists ";
	private string mErrorKeyNotExists = "礼包码不存在";

	private string mErrorInfoKeyHasUsed = "Gift cdkey has been used ";
	private string mErrorKeyHasUsed = "礼包码已被使用";

	private string mErrorInfoRepeatUse = "The same gift cannot repeat use ";
	private string mErrorRepeatUse = "同类礼包已领取过";

	private string mErrorInfoNotEnough = "Gift cdkey is not enough ";
	private string mErrorNotEnough = "礼包码数量不足";

	private string mErrorInfoTimeLimit = "Gift cdkey exceed the time limit ";
	private string mErrorTimeLimit = "礼包码已过期";


	// Use this for initialization
	void Start () {
		UIEventListener.Get(Buttons[0]).onClick = onBtnClicked;
		UIEventListener.Get(Buttons[1]).onClick = onBtnClicked;
		UIEventListener.Get(CloseBtn).onClick   = onClose;
		// Clicking the panel background also closes it.
		UIEventListener.Get(gameObject).onClick = onClose;

		BGM_On = AudioManager.Instance.isEnabledMusic;
		SoundOn = AudioManager.Instance.isEnabled;
		
		BGMSwitch.text = (BGM_On == true) ? "音乐：开" : "音乐：关";
		BGMCloseSign.SetActive( !BGM_On );
		SoundSwtich.text = (SoundOn == true) ? "音效：开" : "音效：关";
		SoundCloseSign.SetActive( !SoundOn );

		UIEventListener.Get(mButtonConfirmGO).onClick = OnResquestExchangeCode;
		mInfoState = InfoState.None;
	}
	
	private void onBtnClicked(GameObject button){
		if(button == Buttons[0]){

			// Playback is stopped or allowed according to the old state, before the flag flips.
			if (BGM_On) {
				AudioManager.Instance.StopBGM (); 
			} else {
				AudioManager.Instance.AllowBGMToPlay();
			}

			BGM_On = !BGM_On;
			AudioManager.Instance.isEnabledMusic = BGM_On;
			
			BGMSwitch.text = (BGM_On == true) ? "音乐：开" : "音乐：关";
			BGMCloseSign.SetActive( !BGM_On );

		}
		else if(button == Buttons[1]){
			
			if (SoundOn) {
				AudioManager.Instance.StopAudio (); 
			} else {
				AudioManager.Instance.AllowAudioToPlay();
			}

			SoundOn = !SoundOn;
			AudioManager.Instance.isEnabled = SoundOn;
			
			SoundSwtich.text = (SoundOn == true) ? "音效：开" : "音效：关";
			SoundCloseSign.SetActive( !SoundOn );
		}
	}

	private void onClose(GameObject button){
		Destroy(gameObject);
	}

	public void OnResquestExchangeCode(GameObject go)
	{
		// Only one request runs at a time: later clicks are ignored while Sending.
		if (mInfoState == InfoState.Sending)
		{
			return;
		}
		
		// Blank input sends nothing and shows the prompt instead.
		if (!string.IsNullOrEmpty(mInputExchangeCode.value))
		{
			mInfoState = InfoState.Sending;
			JsonData requestData = new JsonData();
			requestData["cdkey"] = mInputExchangeCode.value;
			ServerManager.Instance.Post("/cdkey/use/", OnResponseExchangeCode, requestData, true);
			
			GamePlayUI.Instance.ShowLoading();
		}
		else
		{
			mLabelInfo.text = mBlankInputInfo;
		}
	}

	public void OnResponseExchangeCode(JsonData data)
	{
		// Any response, error or not, leaves Sending, so another code can be tried.
		mInfoState = InfoState.Success;
		GamePlayUI.Instance.HideLoading();

		string error = (string)data["error"];
		if (!string.IsNullOrEmpty(error))
		{
			// Matches are exact, trailing space included; any other error text shows the generic
			// wrong-code message.
			if (error.Equals(mErrorInfoKeyNotExists))
			{
				mLabelInfo.text = mErrorKeyNotExists;
			}
			else if (error.Equals(mErrorInfoKeyHasUsed))
			{
				mLabelInfo.text = mErrorKeyHasUsed;
			}
			else if (error.Equals(mErrorInfoRepeatUse))
			{
				mLabelInfo.text = mErrorRepeatUse;
			}
			else if (error.Equals(mErrorInfoNotEnough))
			{
				mLabelInfo.text = mErrorNotEnough;
			}
			else if (error.Equals(mErrorInfoTimeLimit))
			{
				mLabelInfo.text = mErrorTimeLimit;
			}
			else
			{
				mLabelInfo.text = mErrorInputInfo;
			}
			
			return;
		}

		// On success the panel is destroyed after handing data["data"] to the exchange window.
		GamePlayUI.Instance.OnShowExchangeInfoWindow(mExchangeSuccessInfoPrefabName, data["data"]);

		NGUITools.Destroy(gameObject);
	}
}
