/*
 * Fills one shop promotion row: the goods icon, the description and the price text, plus a
 * currency icon chosen from the pay type.
 */
using UnityEngine;  

public class PromotionItem : MonoBehaviour
{
	public UISprite mSpriteGoodsIcon;
	public UILabel mLabelDescription;
	public UISprite mSpriteCurrencyIcon;
	public UILabel mLabelPrice;
	
	/// <summary>
	/// Both stay -1 until set. SetInfo sets mType, and callers such as ShopEx set mID.
	/// </summary>
	public int mType = -1;
	public int mID = -1;
	
	public void SetInfo(string goodsIconName, string description, int type, string price)
	{
        mSpriteGoodsIcon.spriteName = goodsIconName;
        mLabelDescription.text = description;
		mType = type;
		// This default covers pay types the switch does not list, so an unknown type shows the
		// diamond icon.
		string spriteCurrencyIconName = "diamond";
		switch(type)
		{
		case (int)PlayerData.PayType.PayType_Jungong://功勋
			spriteCurrencyIconName = "rongyuxiongzhang";
			break;
		case (int)PlayerData.PayType.PayType_Diamond:
			spriteCurrencyIconName = "diamond";
			break;
		case (int)PlayerData.PayType.PayType_PayToken://噩梦币
			spriteCurrencyIconName = "renascence_icon";
			break;
		case (int)PlayerData.PayType.PayType_Coin:
			spriteCurrencyIconName = "coin";
			break;
		case (int)PlayerData.PayType.PayType_HuolongguoJifen://火龙果积分
			spriteCurrencyIconName = "shop_01";
			break;
		}
        mSpriteCurrencyIcon.spriteName = spriteCurrencyIconName;
        mLabelPrice.text = price;
	}
}
