/*
 * Shows a fixed row of PVP battle-report slots. Show opens the panel, asks the PVP logic for fresh
 * reports with GetReporthandler as the callback, and also fills the slots at once from the cached
 * list.
 */
using UnityEngine;

public class BattleReportPanel : MonoBehaviour {
	
	public GameObject closeButton;
	public PVPReportItem[] items;
	
	// Use this for initialization
	void Start () {
		
		UIEventListener.Get(closeButton).onClick = oncloseHandler;
	}
	
	// Update is called once per frame
	void Update () {
	
	}
	
	public void Show()
	{
		gameObject.SetActive(true);
		
		PlayerData.Instance.m_PVPLogic.GetPVPReports(GetReporthandler);
		
		GetReporthandler();
	}
	
	
	void GetReporthandler()
	{
		var reports = PlayerData.Instance.m_PVPLogic.m_BattleLogInfoList;
		
		// Slot i gets report i, and slots past the report count get null.
		for(int i = 0; i < items.Length; i++)
		{
			items[i].Data = i < reports.Count ? reports[i] : null;
		}
	}
	
	void oncloseHandler(GameObject button)
	{
		gameObject.SetActive(false);
	}
}
