using UnityEngine;
using System.Collections;

/// <summary>
/// 系统公告: shows one announcement in its label for showTime seconds, as many times as the
/// server asked, then hides and lets GamePlayUI play the next one.
/// </summary>
public class BroadcastController : MonoBehaviour {

	public GameObject BroadcastMainBody;
	public UILabel BroadcastLabel;
	public float showTime = 10f;

	public void Play(string msg, int times) {
		StopAllCoroutines();
		StartCoroutine(playBroadcast(msg, times));
	}

	IEnumerator playBroadcast(string msg, int times) {
		BroadcastMainBody.SetActive(true);
		BroadcastLabel.text = msg;
		for (int i = 0; i < Mathf.Max(1, times); i++) {
			yield return new WaitForSeconds(showTime);
		}
		BroadcastLabel.text = string.Empty;
		BroadcastMainBody.SetActive(false);
		GamePlayUI.Instance.IfBroadcasting = false;
	}
}
