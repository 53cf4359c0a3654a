/*
 * Adds a shop row under mItemRoot for every promotion in PlayerData still below its completion
 * limit, and turns on the promotion masks when any promotions exist. New rows are tracked in
 * mDynamicItemList so OnDestroy can remove them, and the UIGrid is repositioned after adding.
 * ResetGrid repositions it again at the end of a frame.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;  
using ZMTool;
using static GlobalDefine;

public class ShopEx : MonoBehaviour
{
	public Transform mItemRoot;
	
	public List<Transform> mPromotionMaskList = new List<Transform>();
	
	List<GameObject> mDynamicItemList = new List<GameObject>();
	
	/// <summary>
	/// Set after the first fill so promotions are added only once.
	/// </summary>
	bool mInit = false;
	void Start () {
		if(mInit == false)
		{
			_SetPromotionMask(false);
			_CheckPromotion();
			mInit = true;
		}
	}
	
	void _SetPromotionMask(bool active)
	{
		foreach(Transform promotionMask in mPromotionMaskList)
		{
			if(promotionMask != null)
			{
				promotionMask.gameObject.SetActive(active);
			}
		}
	}

    public void ResetGrid()
    {
        StartCoroutine(_ResetGrid());
    }

    IEnumerator _ResetGrid()
    {
        // Waiting for the end of the frame means children added or removed this frame are in place
        // before the grid lays them out.
        yield return new WaitForEndOfFrame();
        UIGrid grid = mItemRoot.GetComponent<UIGrid>();
        if (null != grid)
        {
            grid.Reposition();
        }
    }
	
	// 检测促销活动
	void _CheckPromotion()
	{
		if(SingletonMonoBehaviour<PlayerData>.Instance.mPromotionDataList.Count > 0)
		{
			foreach(PromotionData promotionData in SingletonMonoBehaviour<PlayerData>.Instance.mPromotionDataList)
			{
                // A promotion with mCompleteCount 3 and mMaxCount 3 adds no row.
                if (promotionData.mCompleteCount < promotionData.mMaxCount)
				{
                    GameObject inst = Resources.Load<GameObject>("Prefabs/UI/PromotionItem");
                    if (null != inst)
                    {
                        GameObject instGO = NGUITools.AddChild(mItemRoot.gameObject, inst);
                        if (null != instGO)
                        {
                            PromotionItem proItem = instGO.GetComponent<PromotionItem>();
                            if (null != proItem)
                            {
                                proItem.mID = promotionData.mID;
                                proItem.SetInfo("libao", promotionData.mContent, promotionData.mType, promotionData.mCondition.ToString());
                            }

                            BuyDiamondPlate buyDiamondPlate = instGO.GetComponent<BuyDiamondPlate>();
                            if (null != buyDiamondPlate)
                            {
                                // Rows that carry a BuyDiamondPlate are switched to the promotion
                                // purchase type.
                                buyDiamondPlate.PurchaseType = (int)(PromotionPayment.PromotionPayment_Purchase);
                            }
                            mDynamicItemList.Add(instGO);
                        }
                    }
				}
			}
			// The masks turn on whenever the list is non-empty, even if every promotion was
			// skipped as complete.
			_SetPromotionMask(true);
            UIGrid grid = mItemRoot.GetComponent<UIGrid>();
            if (null != grid)
            {
                grid.Reposition();
            }
		}
	}
	
	void OnDestroy()
	{
		foreach(GameObject go in mDynamicItemList)
		{
			if(null != go)
			{
				Destroy(go);
			}
		}
		mDynamicItemList.Clear();
	}
}
