/*
 * Shows one PVP medal shop row and performs its purchase. Start reads the ShopID's shop table row
 * and its equipment row to set the price, name, description and icon and to compute income.
 * onPurchase deducts medals and grants the reward locally, then posts the purchase to the server,
 * and validateBuy only logs a non-zero result.
 */
using UnityEngine;

public class PvpBonuItem : MonoBehaviour
{
    public UILabel PriceLabel;
    public UILabel DescLabel;
    public UILabel pvpMedalLabel;
    public UILabel DescLabel2;
    public UISprite ItemIcon;
    public int ShopID;
    public GameObject BuyBtn;
    /// <summary>
    /// Both values are fixed in Start and reused by every purchase.
    /// </summary>
    private ulong price;
    private ulong income;
    private ItemInfo _data;

    void Start()
    {
        UIEventListener.Get(BuyBtn).onClick = onPurchase;
        var pvpshop = SingletonMonoBehaviour<TablesManager>.Instance.GetTableByID<PVPShopTable>((uint)ShopID);
        price = pvpshop.m_CostValue;
        PriceLabel.text = price + string.Empty;
        DescLabel.text = pvpshop.m_ItemName;
        int itemID = pvpshop.m_ItemID;
        var item = SingletonMonoBehaviour<TablesManager>.Instance.GetTableByID<EquipmentsTable>((uint)itemID);
        DescLabel2.text = item.m_Description;
        income = item.m_Value;
        ItemIcon.spriteName = item.m_Icon;

        int effectType = item.m_EffectType;
        int currentLevelID = (int)SingletonMonoBehaviour<PlayerData>.Instance.currentLevelID;
        var levelTable = SingletonMonoBehaviour<TablesManager>.Instance.GetTableByID<LevelTable>((uint)currentLevelID);
        // Effect types 4 and 3 scale the item value by the current level's table and replace the
        // description. For example, a value of 2 with m_MonsterCoins 500 gives an income of 1000.
        // Other types keep the raw value and the table description.
        if (effectType == 4)
        {
            income = income * levelTable.m_MonsterCoins;
            DescLabel2.text = "增加" + GameTools.FormatNum(income) + "金币";
        }
        else if (effectType == 3)
        {
            income = income * levelTable.m_Recycle;
            DescLabel2.text = "增加" + GameTools.FormatNum(income) + "重生币";
        }
    }

    void onPurchase(GameObject obj)
    {
        LitJson.JsonData data;

        // A purchase needs medals at least equal to the price. The balance and reward change
        // before the server replies.
        if (SingletonMonoBehaviour<PlayerData>.Instance.m_PVPLogic.m_PVPMedal >= price)
        {
            // ShopIDs 3–4 grant AwakeSpell and refresh the potion label, 5–7 grant coins and flag
            // a coin refresh, and 8–10 grant Revial. Any other ShopID runs no branch, deducts
            // nothing and still shows the success popup.
            if (ShopID == 3 || ShopID == 4)
            {
                SingletonMonoBehaviour<PlayerData>.Instance.m_PVPLogic.m_PVPMedal -= price;
                SingletonMonoBehaviour<PlayerData>.Instance.AddResource(GlobalDefine.eResourceType.AwakeSpell, income, GlobalDefine.UmengStatistics.uNull);
                GamePlayUI.Instance.PotionCountLabel.text = string.Empty + SingletonMonoBehaviour<PlayerData>.Instance.GetResourceNum(GlobalDefine.eResourceType.AwakeSpell);
                data = ServerManager.Hash("shop_id", ShopID, "value", income);
                ZMDebug.Log(data.ToJson());
                SingletonMonoBehaviour<ServerManager>.Instance.Post(
					"/shop/buy/",
                    validateBuy,
                    data,
                    true
                );
            }
            else if (ShopID == 5 || ShopID == 6 || ShopID == 7)
            {
                SingletonMonoBehaviour<PlayerData>.Instance.m_PVPLogic.m_PVPMedal -= price;
                SingletonMonoBehaviour<PlayerData>.Instance.AddCoins(income);
                GamePlayUI.Instance.isRefreshCoin = true;
                data = ServerManager.Hash("shop_id", ShopID, "value", income);
                ZMDebug.Log(data.ToJson());
                SingletonMonoBehaviour<ServerManager>.Instance.Post(
					"/shop/buy/",
                    validateBuy,
                    data,
                    true
                );
            }
            else if (ShopID == 8 || ShopID == 9 || ShopID == 10)
            {
                SingletonMonoBehaviour<PlayerData>.Instance.m_PVPLogic.m_PVPMedal -= price;
                SingletonMonoBehaviour<PlayerData>.Instance.AddResource(GlobalDefine.eResourceType.Revial, income, GlobalDefine.UmengStatistics.uNull);
                data = ServerManager.Hash("shop_id", ShopID, "value", income);
                ZMDebug.Log(data.ToJson());
                SingletonMonoBehaviour<ServerManager>.Instance.Post(
					"/shop/buy/",
                    validateBuy,
                    data,
                    true
                );
            }
            pvpMedalLabel.text = string.Empty+SingletonMonoBehaviour<PlayerData>.Instance.m_PVPLogic.m_PVPMedal;
            // Both result popups destroy themselves after one second.
            var go= GamePlayUI.Instance.showPopup("PurchaseSuccessPopup", null);
            Destroy(go,1);
        }
        else
        {
            var go = GamePlayUI.Instance.showPopup("PurchaseWithHonorFailedPopup", null);
            Destroy(go, 1);
        }
    }

    void validateBuy(LitJson.JsonData backData)
    {
        if (backData != null)
        {
            if (backData["result"].ToString() != "0")
            {
                ZMDebug.Log(
                    "result = " + backData["result"]
                    );
            }
        }
    }

    /// <summary>
    /// Only stores the value; the row's display always comes from ShopID.
    /// </summary>
    public ItemInfo data
    {
        get
        {
            return _data;
        }
        set
        {
            _data = value;
        }
    }
}
