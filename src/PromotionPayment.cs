// BuyDiamondPlate.PurchaseType 的购买类型, 6-限时促销
public enum PromotionPayment
{
    PromotionPayment_Purchase = 6,
}
