using UnityEngine;

/// <summary>
/// Cost and item amounts are ulong, but m_OldCostValue is int, so convert before comparing them.
/// </summary>
[System.Serializable]
public class PVPShopTable : BaseTable
{
    public int m_ShopType;
    public string m_ShopName;
    public int m_ItemID;
    public string m_ItemName;
    public ulong m_BuyItemValue = 0;
    public int m_ItemSign;
    public int m_CostType;
    public ulong m_CostValue = 0;
    public int m_OldCostValue;
    public int m_JumpAd;
    public int m_JumpTime;
}
