/*
 * Plain data for one promotion kept in PlayerData.mPromotionDataList. ShopEx lists a promotion
 * only while mCompleteCount is below mMaxCount, and mGoodsDataList pairs item ids with counts.
 */
using UnityEngine;  
using System.Collections.Generic;

public class PromotionData
{
	public int mID;
	public long mCondition;
	public int mType;
	public string mEndTime;
	public string mContent;
	public string mBeginTime;
	public string mTitle;
	public int mCompleteCount;
	public int mMaxCount;
    public string mEveryDay;
	public List<GoodsData> mGoodsDataList = new List<GoodsData>();
	
	public class GoodsData
	{
		public int mItem;
		public long mCount;
	}
}
