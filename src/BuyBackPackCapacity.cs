/*
 * Popup that offers three more backpack slots for diamonds. Start wires the two buttons and fills
 * the label by Type. Confirm posts a purchase to the server, and the reply callback charges the
 * diamonds, raises the local capacity and closes the popup. Price and package id both switch at a
 * capacity of 9: below it the price is 50 and package 1 is bought, from 9 up it is 300 and package
 * 2. Cancel destroys the popup without sending any request.
 */
using UnityEngine;

public class BuyBackPackCapacity : MonoBehaviour
{
    public int Type = 0; // 0 : 背包已满,钻石购买, 1 : 道具不足,已购买,
    public int Price = 0;
    public UILabel Label;

    public GameObject ConfirmBtn;
    public GameObject CancelBtn;

	void Start () 
    {
        UIEventListener.Get(ConfirmBtn).onClick = onConfirmBtn;
        UIEventListener.Get(CancelBtn).onClick = onCancelBtn;

        // Only Type 0 shows the price; types 1 and 2 show the same text without it, and any other
        // value leaves the label as it was.
        switch (Type)
        {
            case 0:
                Label.text = "使用[00FFFF]" + getPrice() + "[-]钻石，为你的背包再增加[00FF30]3[-]个储物格！";
                break;
            case 1:
                Label.text = "为你的背包增加3个储物格！";
                break;
            case 2:
                Label.text = "为你的背包增加3个储物格！";
                break;
        }
	}

    private void onConfirmBtn(GameObject btn)
    {
        buyConfirm();
    }

    private void onCancelBtn(GameObject btn)
    {
        Destroy(gameObject);
    }

    private void buyConfirm()
    {
        // Package 2 is bought from 9 slots up, at getPrice's 300; smaller sizes buy package 1.
        int mypackageid = 1;
        if (9 <= SingletonMonoBehaviour<PlayerData>.Instance.m_BackPackCapacity)
        {
            mypackageid = 2;
        }
        LitJson.JsonData jsonData = ServerManager.Hash("package", mypackageid);
        SingletonMonoBehaviour<ServerManager>.Instance.Post("/player/buy_package/", validateBuy, jsonData, true);
    }
    /// <summary>
    /// On result "0" the charge comes from getPrice, which still reads the capacity from before the
    /// += 3. At 6 slots, for example, 50 diamonds are charged and the capacity becomes 9, so the
    /// next offer costs 300.
    /// </summary>
    private void validateBuy(LitJson.JsonData backData)
    {
        if (backData["result"].ToString() == "0")
        {
            SingletonMonoBehaviour<PlayerData>.Instance.ConsumeResource(GlobalDefine.eResourceType.Diamond, (ulong)getPrice(), GlobalDefine.UmengStatistics.UmengOutBuyBackPackCapacity);
            SingletonMonoBehaviour<PlayerData>.Instance.m_BackPackCapacity += 3;
            GamePlayUI.Instance.PackFullWarningCheck();
            // The success popup is given its own one-second lifetime, while this popup is
            // destroyed straight away.
            GameObject showPopUp = GamePlayUI.Instance.showPopup("PurchaseSuccessPopup", null);
            Destroy(showPopUp, 1.0f);
            Destroy(gameObject);
        }
        else if(backData !=null && backData["result"].ToString() != "0")
        {
            ZMDebug.Log("result = " + backData["result"]);
        }
        }
    /// <summary>
    /// At capacity 6 this returns 50; at capacity 9 or 12 it returns 300.
    /// </summary>
    private int getPrice()
    {
        int price = 50;
        if (9 <= SingletonMonoBehaviour<PlayerData>.Instance.m_BackPackCapacity)
        {
            price = 300;
        }
        return price;
    }
}
