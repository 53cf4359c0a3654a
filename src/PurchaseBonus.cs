/*
 * Shows the three cumulative-purchase bonus tiers and lets the player claim each one. Start fills
 * item icons and names from OpenServerTable rows 1 to 3, then sets each tier's collect button,
 * grey cover and flare from SpentCash, the collected flags and PruchaseStandards. A click grants
 * the tier's first two items locally, marks the tier collected, updates its widgets and posts the
 * claim to the server. The reply is only logged, except that a successful tier 2 claim levels up
 * the hero.
 */
using System.Collections.Generic;
using static GlobalDefine;
using UnityEngine;
using LitJson;

public class PurchaseBonus : MonoBehaviour
{
	public List<UISprite> BonusItemSprites;
	public List<UILabel> BonusItemLabels;
	public List<UILabel> PurchaseAmountLabels;
    public UILabel PurchaseCount;
	public List<GameObject> CollectBtns;
	public List<GameObject> BoxFlares;
	public List<GameObject> CollectBtnsGrayCover;
	public List<GameObject> Fireworks;
    public GameObject CloseBtn;
    /// <summary>
    /// Thresholds for tiers 1 to 3 at indexes 0 to 2. Start reads all three, so the opener must
    /// fill the list before Start runs.
    /// </summary>
    public List<int> PruchaseStandards;
	
    // Use this for initialization
    void Start()
    {
		UIEventListener.Get(CollectBtns[0]).onClick = onCollcet;
		UIEventListener.Get(CollectBtns[1]).onClick = onCollcet;
		UIEventListener.Get(CollectBtns[2]).onClick = onCollcet;
        UIEventListener.Get(CloseBtn).onClick = onClose;
        // Count packs rewards into consecutive sprite and label slots across all tiers. An item id
        // of 0 or less is skipped without using a slot, so tier 1 with items 5, 0 and 7 fills
        // slots 0 and 1.
        int Count = 0;
        for (int i = 1; i < 4; ++i)
        {
            for (int j = 0; j < 3; ++j)
            {
                int itemID = SingletonMonoBehaviour<TablesManager>.Instance.GetTableByID<OpenServerTable>((uint)i).m_ItemInfoArray[j].m_Type;
                if (itemID > 0)
                {
                    BonusItemSprites[Count].spriteName = SingletonMonoBehaviour<TablesManager>.Instance.GetTableByID<EquipmentsTable>((uint)itemID).m_Icon;
                    BonusItemLabels[Count].text = SingletonMonoBehaviour<TablesManager>.Instance.GetTableByID<OpenServerTable>((uint)i).m_ItemInfoArray[j].m_Name;
                    ++Count;
                }
            }
            PurchaseAmountLabels[i - 1].text = "充值￥" + SingletonMonoBehaviour<TablesManager>.Instance.GetTableByID<OpenServerTable>((uint)i).m_Condition + "礼包";
        }

        PurchaseCount.text = "累计充值：" + SingletonMonoBehaviour<PlayerData>.Instance.SpentCash;
        for (int i = 0; i < 3; ++i)
        {
            // Each tier is in one of three states. Reachable and uncollected shows the button with
            // its flare; unreachable shows the button under the grey cover; collected hides both
            // the button and the flare.
            if(!SingletonMonoBehaviour<PlayerData>.Instance.m_PurchaseBonusCollectedList[i] && SingletonMonoBehaviour<PlayerData>.Instance.SpentCash >= PruchaseStandards[i])
            {
                CollectBtnsGrayCover[i].SetActive(false);
                CollectBtns[i].SetActive(true);
                BoxFlares[i].SetActive(true);
            }
            else if(!SingletonMonoBehaviour<PlayerData>.Instance.m_PurchaseBonusCollectedList[i] && SingletonMonoBehaviour<PlayerData>.Instance.SpentCash < PruchaseStandards[i])
            {
                CollectBtnsGrayCover[i].SetActive(true);
                CollectBtns[i].SetActive(true);
                BoxFlares[i].SetActive(false);
            }
            else if (SingletonMonoBehaviour<PlayerData>.Instance.m_PurchaseBonusCollectedList[i])
            {
                CollectBtns[i].SetActive(false);
                BoxFlares[i].SetActive(false);
            }
        }
    }
	
    void onCollcet(GameObject btn)
    {
        if (btn == CollectBtns[0])
            collectGift(1);
        else if(btn == CollectBtns[1])
            collectGift(2);
        else if (btn == CollectBtns[2])
            collectGift(3);
    }

    int __giftID;
    void collectGift(int giftID)
    {
        __giftID = giftID;
        OpenServerTable item = SingletonMonoBehaviour<TablesManager>.Instance.GetTableByID<OpenServerTable>((uint)giftID);
        // Only the first two entries of the tier's item list are granted here. Each is mapped to a
        // resource type through the item's EquipmentsTable effect type.
        ulong amount = item.m_ItemInfoArray[0].m_Num;
        int itemID = item.m_ItemInfoArray[0].m_Type;
        int resourceTye = SingletonMonoBehaviour<TablesManager>.Instance.GetTableByID<EquipmentsTable>((uint)itemID).m_EffectType;
        SingletonMonoBehaviour<PlayerData>.Instance.AddResource((eResourceType)resourceTye, amount, UmengStatistics.uNull);

        amount = item.m_ItemInfoArray[1].m_Num;
        itemID = item.m_ItemInfoArray[1].m_Type;
        resourceTye = SingletonMonoBehaviour<TablesManager>.Instance.GetTableByID<EquipmentsTable>((uint)itemID).m_EffectType;
        SingletonMonoBehaviour<PlayerData>.Instance.AddResource((eResourceType)resourceTye, amount, UmengStatistics.uNull);
        
        GamePlayUI.Instance.RefreshResourcesDisplay();

        JsonData docJson = ServerManager.Hash(new object[] { "gift_no", giftID });
        ZMDebug.Log(docJson.ToJson());
        // Rewards are added and the tier is marked collected before any reply arrives, whatever
        // the result. The callback sets __giftID again because another claim may have changed it
        // in the meantime.
        SingletonMonoBehaviour<ServerManager>.Instance.Post("/opevent/cumulative_Recharge_reward/",  (backData) => { __giftID = giftID; validateGift(backData); }, docJson);
        SingletonMonoBehaviour<PlayerData>.Instance.m_PurchaseBonusCollectedList[giftID - 1] = true;
        Fireworks[giftID - 1].SetActive(true);
        CollectBtnsGrayCover[giftID - 1].SetActive(true);
        BoxFlares[giftID - 1].SetActive(false);
        CollectBtns[giftID - 1].SetActive(false);
    }

    void validateGift(JsonData backData)
    {
        if (backData != null && backData["result"].ToString() != "0")
        {
            ZMDebug.Log("result = " + backData["result"]);
        }

        // Only a tier 2 claim with result 0 triggers HeroLevelUp(20). Any other result is just
        // logged.
        if(__giftID==2 && backData!=null && backData["result"].ToString()=="0")
        {
            SingletonMonoBehaviour<PlayerData>.Instance.HeroLevelUp(20);
        }
    }

    void onClose(GameObject btn)
    {
        Destroy(gameObject, 0.1f);
    }
}
