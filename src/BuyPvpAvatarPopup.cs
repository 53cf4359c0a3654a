/*
 * Confirms buying a PvP avatar, the look the player has when attacked in PvP. Type picks both the
 * warning text and the currency: 0 and 2 spend diamonds, and 1 spends honor. On confirm the avatar
 * and its buffs switch locally and the resource is spent. The purchase is then posted to the
 * server, a success popup shows for one second, this popup is destroyed, and the owning
 * BuyDiamondPlate refreshes its button.
 */
using UnityEngine;
using LitJson;

public class BuyPvpAvatarPopup : MonoBehaviour {
	
	public int Type;
	public int Price;
	public BuyDiamondPlate BDPscript;
	
	public UILabel Label;
	public GameObject ConfirmBtn;
	public GameObject CancelBtn;
	
	// Use this for initialization
	void Start () {
	
		UIEventListener.Get(ConfirmBtn).onClick = onConfirmBtn;
		UIEventListener.Get(CancelBtn).onClick = onCancelBtn;
		
		// Any Type other than 0, 1 or 2 leaves the label text as it is.
		switch(Type)
		{
			case 0:
				Label.text = "你在PvP中被攻击时的形象\n将被替换为大螺丝！";
				break;
			case 1:
				Label.text = "你在PvP中被攻击时的形象\n将被替换为巫妖！";
				break;
			case 2:
				Label.text = "你在PvP中被攻击时的形象\n将被替换为魅魔！";
				break;
		}
		
	}
	
	void onConfirmBtn(GameObject btn)
	{
		buyConfirm();
	}

	void onCancelBtn(GameObject btn)
	{
		Destroy(gameObject);
	}

	void buyConfirm()
	{
		JsonData msg = null;
		// Types 0 and 2 share one branch, so both buy m_PVPAvatarByDiamond.
		if(Type == 0 || Type == 2)
		{
			// The purchase goes ahead only when the player can afford it and does not already use
			// that avatar.
			if(PlayerData.Instance.m_Gems >= (ulong)Price && PlayerData.Instance.m_PVPAvatar != PlayerData.Instance.m_PVPAvatarByDiamond)
			{
				// ChangeBuff gets the old avatar before it is overwritten on the next line, so the
				// buff of the old look can be swapped for the new one.
				PlayerData.Instance.ChangeBuff(PlayerData.Instance.m_PVPAvatar, PlayerData.Instance.m_PVPAvatarByDiamond);
				PlayerData.Instance.m_PVPAvatar = PlayerData.Instance.m_PVPAvatarByDiamond;
				
				PlayerData.Instance.m_PVPLogic.ResetPvpAvatar(PlayerData.Instance.m_PVPAvatar);
			
				// 钻石消耗逻辑
				PlayerData.Instance.ConsumeResource(GlobalDefine.eResourceType.Diamond, (ulong)Price, GlobalDefine.UmengStatistics.UmengOutStore);
				
				// 更新界面
				GamePlayUI.Instance.DiamondCountLabel.text = string.Empty + PlayerData.Instance.m_Gems;
				
				msg = ServerManager.Hash (
					"avatorid", PlayerData.Instance.m_PVPAvatarByDiamond);
			}
		}
		else if (Type == 1)
		{
			
			// Same rule as the diamond branch, but it checks the honor count and the honor avatar.
			if(PlayerData.Instance.GetResourceNum(GlobalDefine.eResourceType.Honor) >= (ulong)Price && PlayerData.Instance.m_PVPAvatar != PlayerData.Instance.m_PvpAvatarByHonor)
			{
				PlayerData.Instance.ChangeBuff(PlayerData.Instance.m_PVPAvatar, PlayerData.Instance.m_PvpAvatarByHonor);
				PlayerData.Instance.m_PVPAvatar = PlayerData.Instance.m_PvpAvatarByHonor;
				
				PlayerData.Instance.m_PVPLogic.ResetPvpAvatar(PlayerData.Instance.m_PVPAvatar);
			
				// 荣誉消耗逻辑
				PlayerData.Instance.ConsumeResource(GlobalDefine.eResourceType.Honor, (ulong)Price, GlobalDefine.UmengStatistics.UmengOutStore);
				
				// 更新界面
				if (PlayerData.Instance.m_PVPLogic.m_PVPPanel != null) PlayerData.Instance.m_PVPLogic.m_PVPPanel.pvpMedalLabel.text = string.Empty + PlayerData.Instance.GetResourceNum(GlobalDefine.eResourceType.Honor);
				
				msg = ServerManager.Hash (
					"avatorid", PlayerData.Instance.m_PvpAvatarByHonor);
			}
			
		}
		
		// msg stays null when neither branch's check passed or when Type is not 0, 1 or 2.
		ServerManager.Instance.Post ("/shop/buy_avator/", validateBuy, msg, true);
		
		var go = GamePlayUI.Instance.showPopup("PurchaseSuccessPopup", null);
		Destroy(go, 1);
		Destroy(gameObject);
		// Destroy on this object is deferred to the end of the frame, so this line still runs.
		BDPscript.RefreshBtn();
		
	}
	
	void validateBuy (JsonData backData)
    {

        // A null reply is ignored, and any result other than "0" is only logged.
        if (backData == null)
            return;


        if(backData["result"].ToString() != "0")
        {
			ZMDebug.Log("result = " + backData["result"]);
        }
    }
}
