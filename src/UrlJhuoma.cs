/*
 * Opens m_URL when the assigned button is clicked.
 */
using UnityEngine;

public class UrlJhuoma : MonoBehaviour
{
	public GameObject m_GetJiHuoMaButtonGO;
	
	public string m_URL;
	
	void Start ()
	{
		UIEventListener.Get(m_GetJiHuoMaButtonGO).onClick = _OnHandler;
	}
	void _OnHandler (GameObject button)
	{
		Application.OpenURL(m_URL);
	}
}
