using UnityEngine;
using System;
using System.Collections;

/// <summary>
/// 聊天弹幕: each line's label moves from its place leftwards over distance at the given speed,
/// times times, then hides and frees its line. endflag (many messages waiting) doubles the speed.
/// </summary>
public class BroadcastChat : MonoBehaviour {

	public UILabel[] ChatLabel;
	// 一条弹幕线一个标记, 与GamePlayUI的5个聊天队列对应
	[NonSerialized]
	public bool[] IfBroadcasting = new bool[5];
	public float distance = 1200f;

	public void Play(UILabel label, string msg, int times, int speed, int line, bool endflag) {
		StartCoroutine(playLine(label, msg, times, endflag ? speed * 2 : speed, line));
	}

	IEnumerator playLine(UILabel label, string msg, int times, float speed, int line) {
		Vector3 start = label.transform.localPosition;
		label.text = msg;
		label.gameObject.SetActive(true);
		for (int i = 0; i < Mathf.Max(1, times); i++) {
			for (float x = 0; x < distance; x += speed * Time.deltaTime) {
				label.transform.localPosition = start - Vector3.right * x;
				yield return null;
			}
		}
		label.transform.localPosition = start;
		label.text = string.Empty;
		label.gameObject.SetActive(false);
		IfBroadcasting[line] = false;
	}
}
