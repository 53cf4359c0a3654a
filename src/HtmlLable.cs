/*
 * Registers the NGUI rendering device and link hover colour with HtEngine, caches the NGUIHTML
 * component, and applies new markup one frame after the coroutine starts.
 */
using UnityEngine;
using System.Collections;
using HTMLEngine.NGUI;
using HTMLEngine;

public class HtmlLable : MonoBehaviour {
	
	public UILabel lastLinkText;
	
	public UIScrollBar scrollBar;
	
	public NGUIHTML html;
	
	public void Awake() {
		ZMDebug.Log("Initializing Demo");
		
		HtEngine.RegisterDevice(new NGUIDevice());
		HtEngine.LinkHoverColor = HtColor.Parse("#FF4444");
		
		html = GetComponent<NGUIHTML>();
		
	}
	
	public IEnumerator setHtml(string text)
	{
		yield return null;
		html.html = text;
		
	}
}
