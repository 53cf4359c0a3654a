/*
 * Holds the mails parsed from server JSON, keyed by mail ID, for the popup and content panels to
 * read.
 */
using UnityEngine;
using System.Collections.Generic;
using LitJson;

public class MailInfo
{
	public int mPlayerID;
	
	public int mID;
	
	public string mContent;
	
	public int mType;

	public string mTitle;
	
	public string mCreateTime;
	
	public bool mIsAccept;

	public Dictionary<int,int> mGoodsDictionary = new Dictionary<int, int> ();
	
	/// <summary>
	/// These four parallel arrays have seven slots each for equipment attachments; slot n matches
	/// goods key 99 + n.
	/// </summary>
	public int[] mItemIds = new int[7];
	
	public int[] mItemLevels = new int[7];
	
	public int[] mItemQualitys = new int[7];

	public int[] mItemCosts = new int[7];
	
	public MailInfo()
	{
	}
}

public class MailManager : MonoBehaviour {

	public MailPopup mMailPopup;

	public Dictionary<int, MailInfo> mMailList = new Dictionary<int, MailInfo> ();

	public void UpdateMailList (JsonData data)
	{
		if (data.IsArray)
		{
			for(int i = 0; i < data.Count; ++i)
			{
				JsonData jd = data[i];
				MailInfo mailInfo = new MailInfo();
				mailInfo.mPlayerID = (int)jd["player_id"];
				mailInfo.mID = (int)jd["id"];
				mailInfo.mContent = (string)jd["content"];
				mailInfo.mType = (int)jd["type"];

				// Goods are parsed only for type-2 mails.
				if(mailInfo.mType == 2)
				{
						JsonData jdGoods = jd["goods"];
						if(jdGoods.IsArray)
						{
						int iForItem = 0;
						for(int j = 0; j < jdGoods.Count; ++j)
						{
							JsonData jdgd = jdGoods[j];
							// Equipment entries take consecutive slots and keys 99, 100 and so on,
							// so several of them can coexist. Other items are keyed by their item
							// number, so a repeated item number makes Dictionary.Add throw.
							if((int)jdgd["item"] == 99)
							{
								mailInfo.mItemIds[iForItem] = (int)jdgd["id"];
								mailInfo.mItemLevels[iForItem] = (int)jdgd["level"];
								mailInfo.mItemQualitys[iForItem] = (int)jdgd["quality"];
								mailInfo.mItemCosts[iForItem] = (int)jdgd["cost"];
								mailInfo.mGoodsDictionary.Add((int)jdgd["item"] + iForItem,(int)jdgd["count"]);
								++iForItem;
							}
							else
							{
								mailInfo.mGoodsDictionary.Add((int)jdgd["item"],(int)jdgd["count"]);
							}
						}
					}
				}

				mailInfo.mTitle = (string)jd["title"];
				mailInfo.mCreateTime = (string)jd["createtime"];
				mailInfo.mIsAccept = (bool)jd["is_accept"];


				// Existing IDs are replaced and new ones are added. Mails that are absent from
				// this data stay in the list.
				if (mMailList.ContainsKey(mailInfo.mID))
				{
					mMailList[mailInfo.mID] = mailInfo;
				}
				else
				{
					mMailList.Add (mailInfo.mID, mailInfo);
				}
			}
		}
	}
}
