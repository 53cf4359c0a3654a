/*
 * Lists every stored mail as a clickable item and opens a content panel for the one clicked.
 * CreateMailList runs on Start and again after a claim; it destroys the old items and builds one
 * per entry in MailManager's list. Closing shows the mail button when mails remain and destroys
 * the popup.
 */
using UnityEngine;
using System.Collections.Generic;

public class MailPopup : MonoBehaviour {
	
	public Transform mMailListRoot;
	
	public Transform mMailContentRoot;
	
	public GameObject mCloseButtonGO;
	
	private string mMailItemPrefabName = "Prefabs/UI/MailListItem";
	
	private string mMailContentPrefabName = "Prefabs/UI/MailContent";
	
	// Use this for initialization
	void Start () {
		CreateMailList();
		UIEventListener.Get (mCloseButtonGO) .onClick = OnBtnClose;
	}
	
	public void OnBtnClose(GameObject go)
	{
		if(null != GamePlayUI.Instance
		   && null != GamePlayUI.Instance.mMailManager
		   && null != GamePlayUI.Instance.mailBtn
		   && 0 < GamePlayUI.Instance.mMailManager.mMailList.Count)
		{
			GamePlayUI.Instance.mMailButtonGO.SetActive(true);
		}
		NGUITools.Destroy(gameObject);
	}
	
	public void CreateMailList()
	{
		if(null != GamePlayUI.Instance
		   && null != GamePlayUI.Instance.mMailManager
		   && null != mMailListRoot)
		{
			
			// Old items are destroyed before rebuilding so that a removed mail disappears and no
			// mail is listed twice.
			MailItem [] mailItems = mMailListRoot.GetComponentsInChildren<MailItem>();
			
			if (mailItems != null) {
				foreach (MailItem item in mailItems)
				{
					NGUITools.Destroy(item.gameObject);
				}
			}
			
			foreach(KeyValuePair<int,MailInfo> kvp in GamePlayUI.Instance.mMailManager.mMailList)
			{
				GameObject mailItemGO = NGUITools.AddChild(mMailListRoot.gameObject, (GameObject)Resources.Load(mMailItemPrefabName));
				
				MailItem mi = mailItemGO.GetComponent<MailItem>();
				if(null != mi)
				{
					// The item keeps the dictionary key so that a click can look the mail up
					// again.
					mi.mID = kvp.Key;
					
					mi.mTitleLabel.text = kvp.Value.mTitle;
					
					UIEventListener.Get (mailItemGO) .onClick = onOpenMail;
				}
			}
			
			UIGrid grid = mMailListRoot.GetComponent<UIGrid>();
			if(null != grid)
			{
				grid.Reposition();
			}
		}
	}
	
	public void onOpenMail(GameObject go)
	{
		MailItem mi = go.GetComponent<MailItem>();
		if(null == mi)
		{
			return;
		}
		
		if(null == GamePlayUI.Instance
		   || null == GamePlayUI.Instance.mMailManager
		   || false == GamePlayUI.Instance.mMailManager.mMailList.ContainsKey(mi.mID))
		{
			// Ignores clicks on mails that have already been removed from the list.
			return;
		}
		
		GameObject mailContentGO = NGUITools.AddChild(mMailContentRoot.gameObject,  (GameObject)Resources.Load(mMailContentPrefabName));
		
		if(null != mailContentGO)
		{
			MailContent mc = mailContentGO.GetComponent<MailContent>();
			
			MailInfo mail =  GamePlayUI.Instance.mMailManager.mMailList[mi.mID];
			
			if(null != mc && null != mail)
			{
				// mID must be set before CreateIcons, which reads the mail through it.
				mc.mID = mi.mID;
				
				mc.mTitleLabel.text = mail.mTitle;
				
				mc.mContentLabel.text = mail.mContent;
				
				mc.CreateIcons();
			}
			else
			{
				// If the prefab lacks MailContent or the entry is null, the panel is destroyed so
				// no empty panel is left behind.
				NGUITools.Destroy(mailContentGO);
			}
		}
	}
}
