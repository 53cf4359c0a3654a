/*
 * Shows one mail's body and attachment icons and claims the attachments from the server. MailPopup
 * sets mID and the labels, then calls CreateIcons, which reads the mail from MailManager's list
 * and builds one icon per goods entry, reusing pooled icons. Accepting first checks backpack space
 * against the equipment count, then posts the mail ID. On success it removes the mail, rebuilds
 * the list, grants each returned item and refreshes the matching top-bar label. The panel destroys
 * itself after a successful claim, a reply or a cancel.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using LitJson;

public class MailContent : MonoBehaviour {
	
	public int mID;
	
	public GameObject mDeleteButtonGO;
	
	public GameObject mReplyButtonGO;
	
	public GameObject mAcceptButtonGO;
	
	public GameObject mCancelButtonGO;
	
	public UILabel mTitleLabel;
	
	public UILabel mContentLabel;
	
	public Transform mIconRoot;
	
	/// <summary>
	/// Icon pool reused across CreateIcons calls. Entries beyond the current mail's goods stay
	/// hidden.
	/// </summary>
	private List<MailContentIcon> mIconList = new List<MailContentIcon>();
	
	private string mIconPrefabName = "Prefabs/UI/MailContentIcon";

	private bool ifItemInGifts = false;

	/// <summary>
	/// Number of equipment attachments in the shown mail, compared with the free backpack slots on
	/// accept.
	/// </summary>
	private int mTotalItemCount = 0;

	private EquipmentLogic EquipLogic;
	
	// Use this for initialization
	void Start () {
		
		UIEventListener.Get (mDeleteButtonGO) .onClick = OnDeleteBtn;
		UIEventListener.Get (mReplyButtonGO) .onClick = OnReplyBtn;
		UIEventListener.Get (mAcceptButtonGO) .onClick = OnAcceptBtn;
		UIEventListener.Get (mCancelButtonGO) .onClick = OnCancelBtn;
		EquipLogic = SingletonMonoBehaviour<PlayerData>.Instance.m_EquipmentLogic;
	}
	
	public void CreateIcons()
	{
		if(null != GamePlayUI.Instance
		   && null != GamePlayUI.Instance.mMailManager
		   && null != mIconRoot)
		{
			for(int i = 0; i < mIconList.Count; ++i)
			{
				mIconList[i].gameObject.SetActive(false);
			}
			mTotalItemCount = 0;
			
			// The indexer throws if mID is absent; onOpenMail checks the key before calling
			// CreateIcons.
			MailInfo mail = GamePlayUI.Instance.mMailManager.mMailList[mID];
			
			if(null != mail)
			{
				int iconIndex = 0;
				foreach (KeyValuePair<int, int> kvp in mail.mGoodsDictionary)
				{
					MailContentIcon mi = null;
					if(iconIndex < mIconList.Count)
					{
						mi = mIconList[iconIndex];
						mi.gameObject.SetActive(true);
					}
					else
					{
						GameObject giftItemGo = NGUITools.AddChild(
							mIconRoot.gameObject,
							(GameObject)Resources.Load(mIconPrefabName));
						mi = giftItemGo.GetComponent<MailContentIcon>();
						mIconList.Add(mi);
					}

					// Reset for each entry so that a previous equipment icon does not suppress
					// this entry's count label.
					ifItemInGifts = false;
					string iconName = string.Empty;
					if(kvp.Key == 1)
					{
						iconName = "rongyuxiongzhang";
					}
					if(kvp.Key == 2)
					{
						iconName = "diamond";
					}
					if(kvp.Key == 3)
					{
						iconName = "renascence_icon";
					}
					if(kvp.Key == 4)
					{
						iconName = "coin";
					}
					if (kvp.Key == 7)
					{
						iconName = "shop_01";
					}
					// Keys from 99 up are equipment, and the key minus 99 is the index into the
					// item arrays. For example, the second equipment attachment has key 100 and
					// reads index 1. Its sprite is the item ID, its frame is chosen by quality,
					// and it has no count.
					if(99 <= kvp.Key)
					{
						int itemIndex = kvp.Key - 99;
						iconName = mail.mItemIds[itemIndex].ToString();
						// The offset is applied 0.03 s later, so it lands after grid.Reposition
						// below has placed the icon.
						StartCoroutine(move(mi.gameObject.transform));
						ifItemInGifts = true;
						mi.mCountLabel.text = string.Empty;
						mi.mIconItemFrame.spriteName = "title_13_0" + mail.mItemQualitys[itemIndex].ToString();
						mTotalItemCount += 1;
					}
					if (ifItemInGifts == false)
					{
						mi.mCountLabel.text = GameTools.FormatNum(kvp.Value);
						mi.mIconItemFrame.spriteName = string.Empty;
					}

					mi.mIconSprite.spriteName = iconName;
					mi.mIconSprite.MakePixelPerfect();
					
					++iconIndex;
				}
			}
			
			UIGrid grid = mIconRoot.GetComponent<UIGrid>();
			if(null != grid)
			{
				grid.Reposition();
			}
		}
	}

	IEnumerator move(Transform tf)
	{
		yield return new WaitForSeconds(0.03f);
		tf.localPosition = new Vector3(tf.localPosition.x, tf.localPosition.y - 10, tf.localPosition.z);
	}
	
	public void OnDeleteBtn(GameObject go)
	{
	}
	
	public void OnReplyBtn(GameObject go)
	{
		NGUITools.Destroy(gameObject);
	}
	
	public void OnAcceptBtn(GameObject go)
	{
		// Only equipment counts toward the needed slots. For example, 3 items with 2 empty slots
		// shows the dialog and reveals the cancel button without posting.
		if(mTotalItemCount > EquipLogic.GetBackPackEmptySlots())
		{
			GamePlayUI.Instance.showDialog(false,"你背包里没有足够的空间：\n储存发放的装备\n需要" + mTotalItemCount + "个空格。", null,false,0f);
			mCancelButtonGO.SetActive(true);
			return;
		}		
		
		JsonData jd = new JsonData ();
		jd ["mail_id"] = (JsonData)mID;
		SingletonMonoBehaviour<ServerManager>.Instance.Post (
			"/mail/accept/", OnAcceptResponse, jd, true
			);
	}
	
	// 信件领取 参数mail_id 暂时成功后直接删除成功邮件
	public void OnAcceptResponse (JsonData data)
	{
		// A response that lacks "data" or has a nonzero result changes nothing and leaves the
		// panel open.
		if (null == data || !data.Keys.Contains ("data"))
		{
			return;
		}
		
		if ((int)data ["result"] != 0)
		{
			ZMDebug.Log("onResponseNewMail ERROR! " + data["error"]);
			return;
		}
		
		if(null != GamePlayUI.Instance
		   && null != GamePlayUI.Instance.mMailManager
		   && null != GamePlayUI.Instance.mMailManager.mMailPopup
		   && null != GamePlayUI.Instance.mMailManager.mMailList)
		{
			// The mail is removed before CreateMailList so the claimed mail is left out of the
			// rebuilt list.
			if(GamePlayUI.Instance.mMailManager.mMailList.ContainsKey(mID))
				GamePlayUI.Instance.mMailManager.mMailList.Remove(mID);
			GamePlayUI.Instance.mMailManager.mMailPopup.CreateMailList();
		}
		
		JsonData list= data ["data"];
		if(list.IsArray)
		{
			
			// Every entry is passed to AddResource, with its item number cast to eResourceType.
			// The branches below only refresh the label tied to that item. Item 99 also drops the
			// equipment, using the entry's level, id, quality and cost.
			for(int j = 0; j < list.Count; ++j)
			{
				JsonData jdd = list[j];


				SingletonMonoBehaviour<PlayerData>.Instance.AddResource((GlobalDefine.eResourceType)(int)jdd["item"],(ulong)(int)jdd["count"], GlobalDefine.UmengStatistics.uNull);
				int item = (int)jdd["item"];
				if(item == 2)
				{
					GamePlayUI.Instance.DiamondCountLabel.text = "" + SingletonMonoBehaviour<PlayerData>.Instance.m_Gems;
					Calculator.UmengDoStatistics(GlobalDefine.UmengStatistics.UmengInMail, (int)jdd["count"]);
				}
				else if(item == 3)
				{
					GamePlayUI.Instance.revialCountLabel.text = "" + SingletonMonoBehaviour<PlayerData>.Instance.revialValue;
				}
				else if(item == 4)
				{
					GamePlayUI.Instance.coinsLabel.text = GameTools.FormatNum(SingletonMonoBehaviour<PlayerData>.Instance.ownCoins);
					GamePlayUI.Instance.allCoinsLabel.text = GameTools.FormatNum(SingletonMonoBehaviour<PlayerData>.Instance.ownCoins);
				}
				else if(item == 7)
				{
					GamePlayUI.Instance.PotionCountLabel.text = SingletonMonoBehaviour<PlayerData>.Instance.GetResourceNum(GlobalDefine.eResourceType.AwakeSpell).ToString();
				}
				else if (item == 99)
				{
					EquipLogic.DropEquip(false, (int)jdd["level"],(int)jdd["id"],(int)jdd["quality"],(int)jdd["cost"]);
				}
			}
		}
		
		if(null != GamePlayUI.Instance
		   && null != GamePlayUI.Instance.mMailManager
		   && null != GamePlayUI.Instance.mMailButtonGO)
		{
			// When no mail is left, the mail button is hidden and the whole popup is destroyed;
			// otherwise the button stays visible.
			if(0 < GamePlayUI.Instance.mMailManager.mMailList.Count)
			{
				GamePlayUI.Instance.mMailButtonGO.SetActive(true);
			}
			else
			{
				GamePlayUI.Instance.mMailButtonGO.SetActive(false);
				NGUITools.Destroy(GamePlayUI.Instance.mMailManager.mMailPopup.gameObject);
			}
		}
		NGUITools.Destroy(gameObject);

	}

	private void OnCancelBtn(GameObject btn)
	{
		// Closes only this content panel; the mail stays in the list.
		NGUITools.Destroy(gameObject);
	}
}
