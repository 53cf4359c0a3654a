/*
 * Drives one shop plate whose PurchaseType picks the flow. Real-money diamond and card purchases
 * go through a server order, the 360 SDK payment and a delayed order-status check. In-game
 * exchanges instead spend diamonds, honor or promotion resources locally and then report to the
 * server. Start wires the button and calls RefreshBtn, which derives PurchaseAmount and the
 * labels, and FixedUpdate keeps level-dependent and avatar state current. Success paths end in
 * PaySuccess or validateBuy, which credit resources, record Umeng statistics, mark the price's
 * first-purchase slot in PlayerData as used and refresh the plate again.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using LitJson;
using Umeng;

public class BuyDiamondPlate : MonoBehaviour {
	
	/// <summary>
	/// Values 5 and 6 are also handled: 5 follows the same server-order path as 0, and 6 buys the
	/// PromotionItem on the same object.
	/// </summary>
	public int PurchaseType = 0;	//0-钻石充值	1-金币购买	2-买血	3-魔法闪绿皮	4-魔法闪
	/// <summary>
	/// Units depend on PurchaseType: diamonds for 0, coins for 1, potions for 2, and Price times 10
	/// for 5; RefreshBtn sets it and onPurchase sends it.
	/// </summary>
	public ulong PurchaseAmount;
	/// <summary>
	/// For type 0 this should be one of the prices getDiamondNum maps; it is also matched against
	/// PlayerData.m_PriceArray to track first purchases.
	/// </summary>
	public int Price;
	
	/// <summary>
	/// Checked against the three card IDs to pick fixed diamond amounts and remaining days, and
	/// sent with the platform order.
	/// </summary>
	public string productID;
	
	public UILabel LabelPlateName;
	
	public UILabel LabelGiftDiamondCount;
	
	public UILabel LabelPrice;
	
	public UILabel LabelDesc;
	
	public UILabel Remaindays;
	
	public GameObject BuyBtn;
	public GameObject BuyCoinsEffect;
	public GameObject GoldRainLabel;
	
	public GameObject NoEnoughGemWarning;
	
	/// <summary>
	/// Counts the FixedUpdate steps left before delayedChecks refreshes the plate again.
	/// </summary>
	int checkInterval = 0;
	/// <summary>
	/// Remaining card days; this stays 29 unless ResDays finds a card productID.
	/// </summary>
	int resdays = 29;
	/// <summary>
	/// PVP shop row for potions, chosen by price in RefreshBtn.
	/// </summary>
	int shopID = 0;
	
	/// <summary>
	/// Order number returned by /order/create/ and later queried in PayResult.
	/// </summary>
	string orderID;
	
	/// <summary>
	/// True while this price's first-purchase slot is unused, which doubles the diamonds granted;
	/// getDiamondNum recomputes it on every call.
	/// </summary>
	bool ifNeverPurchased = false;
	
	
	
	// Use this for initialization
	void Start () {
		UIEventListener.Get( BuyBtn).onClick = onPurchase;
		// ResDays must run before RefreshBtn so a card plate shows the player's remaining days
		// instead of the default.
		ResDays();
		RefreshBtn();
	}
	
	#region 360
	private void OnPurchaseBack(string data) 
	{
		// Unsubscribes at once, so each subscription made by onPurchase handles exactly one SDK
		// result.
		SDK360Listener.onPurchased -= OnPurchaseBack;
		JsonData jd = JsonMapper.ToObject(data);
		string s_pid = jd["productID"].ToString();
		string s_error = jd["error"].ToString();
		ZMDebug.Log("dbg error="+s_error);
		ZMDebug.Log("dbg proID="+s_pid);
		// An error of "0" means the SDK reported a payment, but the server is still asked about
		// the order before anything is credited. Any other code shows a canceled-recharge dialog.
		if(s_error == "0"){
			StartCoroutine(PayResult());
		}else{
			GamePlayUI.Instance.showDialog(false, "取消充值!", null, false, 0.0f);
		}
		
	}
	
	/// <summary>
	/// Credits a confirmed real-money diamond purchase. ifNeverPurchased still holds the value from
	/// the last getDiamondNum call. For example, a first purchase at 30 gives 656 diamonds and logs
	/// 328 as bought and 328 as event-doubled.
	/// </summary>
	public void PaySuccess(String transaction = null){
		print("++++++++++++ PaySuccess ++++++++++");
		
		if(ifNeverPurchased){
			Calculator.UmengDoStatistics(GlobalDefine.UmengStatistics.UmengInBuyDiamond, this.getDiamondNum(Price)/2);
			Calculator.UmengDoStatistics(GlobalDefine.UmengStatistics.UmengInEventDoubledDiamond, this.getDiamondNum(Price)/2);
		}
		else{
			Calculator.UmengDoStatistics(GlobalDefine.UmengStatistics.UmengInBuyDiamond, this.getDiamondNum(Price));
		}
		
		SingletonMonoBehaviour<PlayerData>.Instance.AddResource(GlobalDefine.eResourceType.Diamond,(ulong)this.getDiamondNum(Price), GlobalDefine.UmengStatistics.uNull);
		// Passing false keeps the doubled amount in the payment record, so it matches what was
		// credited.
		GA.Pay((double)Price, (GA.PaySource)VerInfo.Instance.m_payType, GA.djId_diamond, (double)this.getDiamondNum(Price,false), 1d);
		
		GamePlayUI.Instance.showDialog(false, "充值成功!您获得了 " + this.getDiamondNum(Price)+ "个钻石！", null, false, 0.0f);
		
		// Only diamond purchases add to SpentCash; when promotions are loaded, mail is fetched
		// again.
		if(PurchaseType == 0){
			SingletonMonoBehaviour<PlayerData>.Instance.SpentCash += this.Price;
			if(SingletonMonoBehaviour<PlayerData>.Instance.mPromotionDataList.Count > 0){
				SingletonMonoBehaviour<ServerManager>.Instance.Post("/mail/get/", GamePlayUI.Instance.OnResponseNewMail);
			}
		}
		
		// Marking the slot before RefreshBtn makes the plate drop the first-purchase text and the
		// gift label.
		ifPurchasedSetTrue();
		RefreshBtn();
	}
	
	public IEnumerator PayResult(){
		// Waits two seconds after the SDK result before asking the server about orderID.
		yield return new WaitForSeconds(2);
		JsonData paras = new JsonData();
		paras["order"] = orderID;
		ZMDebug.Log("dbg orderID="+orderID);
		SingletonMonoBehaviour<ServerManager>.Instance.Post("/order/status/", PayResultCallback, paras);
	}
	
	void PayResultCallback(JsonData data) {
		ZMDebug.Log("dbg PayResultCallback data="+data);
		// Requires both result "0" and order status "1"; a null reply or any other value shows the
		// recharge-failed dialog. Card purchases first reload card data, and that step then calls
		// PaySuccess.
		if (data != null && data["result"].ToString() == "0" && data["data"]["status"].ToString() == "1") {
			if(PurchaseType == 5){
				GetUrlCardInfo();
			}
			else{
				PaySuccess();
			}
		}
		else{
			GamePlayUI.Instance.showDialog (false, "充值失败！", null, false, 0.0f);
		}
	}
	#endregion
	
	public void RefreshBtn(){
		// Example for a first purchase at Price 30: the name shows 328 because ignoreFTP skips the
		// doubling, while PurchaseAmount and the description show 656.
		if(PurchaseType == 0){
			PurchaseAmount = (ulong)(getDiamondNum(Price));//Price已经跟表匹配过了
			
			if(null != LabelPlateName){
				LabelPlateName.text = getDiamondNum(Price,true)+"钻石";
			}
			if(ifNeverPurchased){
				LabelDesc.text = "[00ff1e]首充[-]即可获得"+PurchaseAmount+"钻石";
				if(null != LabelGiftDiamondCount){LabelGiftDiamondCount.gameObject.SetActive(true);}
			}
			else{
				LabelDesc.text = "充值即可获得"+PurchaseAmount+"钻石";
				if(null != LabelGiftDiamondCount){LabelGiftDiamondCount.gameObject.SetActive(false);}
				
			}
			LabelPrice.text = "￥ "+Price;
			
			GamePlayUI.Instance.DiamondCountLabel.text = SingletonMonoBehaviour<PlayerData>.Instance.GetResourceNum(GlobalDefine.eResourceType.Diamond).ToString();
		}
		else if(PurchaseType == 1){
			int num = (int)SingletonMonoBehaviour<PlayerData>.Instance.currentLevelID;
			// The coins given for 100 diamonds come from the current level's row, so the amount
			// changes with the level; delayedChecks repeats this lookup.
			PurchaseAmount = SingletonMonoBehaviour<TablesManager>.Instance.GetTableByID<LevelTable>((uint)num).m_ZsBuyGodRate;
			string buycost = GameTools.FormatNum (PurchaseAmount);
			
			if(null != LabelPlateName){
				LabelPlateName.text = buycost+"金币";
			}
			LabelDesc.text = "100钻石兑换\n"+buycost+"金币";
			LabelPrice.text = ""+Price;
		}
		else if(PurchaseType == 2){
			// A Price of 99 or less uses shop row 1 and anything higher uses row 2; onPurchase
			// sends this shopID with the buy.
			if(Price <= 99){
				shopID = 1;
			}else{
				shopID = 2;
			}
			PurchaseAmount = SingletonMonoBehaviour<TablesManager>.Instance.GetTableByID<PVPShopTable>((uint)(this.shopID)).m_BuyItemValue;
			string num2 = GameTools.FormatNum(PurchaseAmount);
			if(null != LabelPlateName){
				LabelPlateName.text = num2+"瓶体力药水";
			}
			LabelDesc.text = Price+"钻石兑换\n"+num2+"瓶体力药水";
			LabelPrice.text = ""+Price;
		}
		else if(PurchaseType == 3){
			LabelPrice.text = ""+Price;
			// The button is shown only while the current PVP avatar differs from the diamond
			// avatar.
			if(SingletonMonoBehaviour<PlayerData>.Instance.m_PVPAvatar!=SingletonMonoBehaviour<PlayerData>.Instance.m_PVPAvatarByDiamond){
				BuyBtn.SetActive(true);
			}
			else{
				BuyBtn.SetActive(false);
			}
		}
		else if(PurchaseType == 4){
			LabelPrice.text = ""+Price;
			if(SingletonMonoBehaviour<PlayerData>.Instance.m_PVPAvatar!=SingletonMonoBehaviour<PlayerData>.Instance.m_PvpAvatarByHonor){
				BuyBtn.SetActive(true);
			}
			else{
				BuyBtn.SetActive(false);
			}
		}
		else if(PurchaseType == 5){
			// Example: a Price of 30 gives 300.
			PurchaseAmount = (ulong)(Price*10);//Price已经跟表匹配过了
			// While days remain, the plate shows them, reads as bought and disables the button's
			// collider. At zero, the day label hides and the button object is activated.
			if(resdays!= 0){
				Remaindays.gameObject.SetActive(true);
				Remaindays.text = "有效期限"+resdays+"天";
				LabelPrice.text = string.Empty + "已购买";
				BuyBtn.GetComponent<BoxCollider>().enabled = false;
			}
			else{
				Remaindays.gameObject.SetActive(false);
				BuyBtn.SetActive(true);
			}
		}
	}
	void FixedUpdate(){
		delayedChecks();
	}
	/// <summary>
	/// Checks once every 73 fixed steps (72 skipped, then one check), about 1.46 s at Unity's
	/// default 0.02 s step. This keeps level-based coin amounts and avatar buttons in line with
	/// changes made elsewhere.
	/// </summary>
	void delayedChecks(){
		if(checkInterval>0){
			checkInterval -= 1;
		}
		else{
			checkInterval = 72;
			if(PurchaseType == 1){
				int num = (int)SingletonMonoBehaviour<PlayerData>.Instance.currentLevelID;
				PurchaseAmount = SingletonMonoBehaviour<TablesManager>.Instance.GetTableByID<LevelTable>((uint)num).m_ZsBuyGodRate;
				string buycost = GameTools.FormatNum (PurchaseAmount);
				
				if(null != LabelPlateName){
					LabelPlateName.text = buycost+"金币";
				}
				LabelDesc.text = "100钻石兑换\n"+buycost+"金币";
				LabelPrice.text = ""+Price;
			}
			else if(PurchaseType == 3){
				if(SingletonMonoBehaviour<PlayerData>.Instance.m_PVPAvatar!=SingletonMonoBehaviour<PlayerData>.Instance.m_PVPAvatarByDiamond){
					BuyBtn.SetActive(true);
				}
				else{
					BuyBtn.SetActive(false);
				}
			}
			else if(PurchaseType == 4){
				if(SingletonMonoBehaviour<PlayerData>.Instance.m_PVPAvatar!=SingletonMonoBehaviour<PlayerData>.Instance.m_PvpAvatarByHonor){
					BuyBtn.SetActive(true);
				}
				else{
					BuyBtn.SetActive(false);
				}
			}
		}
	}
	//------button onclick----//
	void onPurchase(GameObject obj){
		SingletonMonoBehaviour<ConfManager>.Instance.PlayTapButtonSound ();

		JsonData paras = ServerManager.Hash(new object[]{"got_gems_num", (int)(PurchaseAmount), "got_rmb_num", Price});
		// For real-money diamonds and cards, an order is first created on the server, and only its
		// order number starts the 360 SDK payment. The SDK result then arrives in OnPurchaseBack.
		if(PurchaseType == 0 || PurchaseType == 5){//钻石购买//月卡
			SDK360Listener.onPurchased += OnPurchaseBack;
			string partner = "lordanor";
			string ces = "YOUR_SIGN_KEY";
			// The MD5 signature covers, in this order, productID, partner, the server id "1" that
			// is also sent as server_id, the platform account and the key. Changing any sent value
			// means changing the signed string too.
			string sign = GameTools.MD5(productID + partner + "1" + ServerManager.m_PaltfromAccID + ces);
			JsonData jd = ServerManager.Hash(new object[]{"productid", productID, "partner", partner, "server_id", 1, "account_id", ServerManager.m_PaltfromAccID, "sign", sign});
			SingletonMonoBehaviour<ServerManager>.Instance.Post("/order/create/", (JsonData paltformOrderJson) => {
				// On failure no payment starts; the raw reply, or "isNULL", is toasted and logged.
				if(paltformOrderJson != null && paltformOrderJson["result"].ToString() == "0" && paltformOrderJson["data"] != null){
					orderID = paltformOrderJson["data"]["order_no"].ToString();
					SDK360Binding.Buy(productID, orderID);
				}
				else{
					string errorInfo = (paltformOrderJson == null) ? "isNULL" : paltformOrderJson.ToJson();
					SDK360Binding.ShowToast("ERROR getOrderID: " + errorInfo);
					ZMDebug.Log("ERROR getOrderID: " + errorInfo);
				}
				return;
			}, jd);
		}
		else if(PurchaseType == 1){//金币购买
			// Re-reads the level-based amount just before spending, so the coins match the current
			// level.
			int num = (int)SingletonMonoBehaviour<PlayerData>.Instance.currentLevelID;
			PurchaseAmount = SingletonMonoBehaviour<TablesManager>.Instance.GetTableByID<LevelTable>((uint)num).m_ZsBuyGodRate;
			string buycost = GameTools.FormatNum (PurchaseAmount);
			if(null != LabelPlateName){
				LabelPlateName.text = buycost+"金币";
			}
			LabelDesc.text = "100钻石兑换\n"+buycost+"金币";
			LabelPrice.text = ""+Price;
			
			// Costs a fixed 100 diamonds; with fewer, the not-enough warning plays and nothing
			// changes.
			if(SingletonMonoBehaviour<PlayerData>.Instance.m_Gems >= 100){
				GameObject gobj = GameObject.Find("UI Root");
				GameObject labelEffect = Instantiate(BuyCoinsEffect) as GameObject;
				// Reparenting under UI Root keeps world position, so scale and position are reset
				// afterwards. The prefab's own height is kept, while x and z are zeroed.
				float transY = labelEffect.transform.localPosition.y;
				labelEffect.transform.parent = gobj.transform;
				labelEffect.transform.localScale = new Vector3(1,1,1);
				labelEffect.transform.localPosition = new Vector3(0,transY,0);
				Destroy(labelEffect, 4);
				
				GameObject labelEffect2 = Instantiate(GoldRainLabel) as GameObject;
				labelEffect2.GetComponent<UILabel>().text = GameTools.FormatNum (PurchaseAmount);
				transY = labelEffect2.transform.localPosition.y;
				labelEffect2.transform.parent = gobj.transform;
				labelEffect2.transform.localScale = new Vector3(1,1,1);
				labelEffect2.transform.localPosition = new Vector3(0,transY,0);
				Destroy(labelEffect2, 2);
			
				// Coins and diamonds change locally before the server is told; validateBuy only
				// logs a failed reply, so the local change stays.
				SingletonMonoBehaviour<PlayerData>.Instance.AddCoins(PurchaseAmount);
				GamePlayUI.Instance.isRefreshCoin = true;
				SingletonMonoBehaviour<PlayerData>.Instance.ConsumeResource(GlobalDefine.eResourceType.Diamond,100, GlobalDefine.UmengStatistics.UmengOutStore);
				GamePlayUI.Instance.DiamondCountLabel.text = string.Empty + SingletonMonoBehaviour<PlayerData>.Instance.m_Gems;
				
				paras = ServerManager.Hash(new object[]{"game_level", (int)SingletonMonoBehaviour<PlayerData>.Instance.currentLevelID, "revial_num", SingletonMonoBehaviour<PlayerData>.Instance.reliveCount, "add_cash", PurchaseAmount});
				ZMDebug.Log(paras.ToJson());
				SingletonMonoBehaviour<ServerManager>.Instance.Post ("/shop/gems2cash/", validateBuy, paras);
				
				StartCoroutine(makeSound());
			}
			else{
				GameObject go = GameObject.Find("UIPopups");
				GameTools.PlayUIvfx(NoEnoughGemWarning, go.transform, 1.5f, Vector3.zero);
			}
		}
		else if(PurchaseType == 2){//买血瓶
			
			// Spends Price diamonds for PurchaseAmount potions from the shopID row chosen in
			// RefreshBtn; for example, a Price of 50 uses row 1.
			if(SingletonMonoBehaviour<PlayerData>.Instance.m_Gems >= (ulong)Price){
				SingletonMonoBehaviour<PlayerData>.Instance.AddResource(GlobalDefine.eResourceType.AwakeSpell, PurchaseAmount, GlobalDefine.UmengStatistics.uNull);
				GamePlayUI.Instance.PotionCountLabel.text = string.Empty + SingletonMonoBehaviour<PlayerData>.Instance.GetResourceNum(GlobalDefine.eResourceType.AwakeSpell);
				SingletonMonoBehaviour<PlayerData>.Instance.ConsumeResource(GlobalDefine.eResourceType.Diamond, (ulong)Price, GlobalDefine.UmengStatistics.UmengOutStore);
				GamePlayUI.Instance.DiamondCountLabel.text = string.Empty + SingletonMonoBehaviour<PlayerData>.Instance.m_Gems;
				
				paras = ServerManager.Hash(new object[]{"shop_id", shopID, "value", PurchaseAmount});
				ZMDebug.Log(paras.ToJson());
				SingletonMonoBehaviour<ServerManager>.Instance.Post ("/shop/buy/", validateBuy, paras);
				// The success popup shows at once and closes after one second, without waiting for
				// /shop/buy/.
				GameObject o = GamePlayUI.Instance.showPopup ("PurchaseSuccessPopup", null);
				Destroy(o, 1.0f);
			}
			else{
				GameObject go = GameObject.Find("UIPopups");
				GameTools.PlayUIvfx(NoEnoughGemWarning, go.transform, 1.5f, Vector3.zero);
			}
		}
		else if(PurchaseType == 3){//魔法闪绿皮//解锁
			
			// Needs Price diamonds and an avatar not already in use; the popup opens with Type 2
			// and receives this plate and the price.
			if(SingletonMonoBehaviour<PlayerData>.Instance.m_Gems >= (ulong)Price && SingletonMonoBehaviour<PlayerData>.Instance.m_PVPAvatar!=SingletonMonoBehaviour<PlayerData>.Instance.m_PVPAvatarByDiamond){
				BuyPvpAvatarPopup popup = GamePlayUI.Instance.showPopup ("BuyPvpAvatarPopup", null).GetComponent<BuyPvpAvatarPopup>();
				popup.Type = 2;
				popup.BDPscript = this;
				popup.Price = Price;
			}
			else{
				GameObject go = GameObject.Find("UIPopups");
				GameTools.PlayUIvfx(NoEnoughGemWarning, go.transform, 1.5f, Vector3.zero);
			}
		}
		else if(PurchaseType == 4){//魔法闪//解锁
			// Works the same as the diamond avatar but checks Honor and opens the popup with Type
			// 1.
			if(SingletonMonoBehaviour<PlayerData>.Instance.GetResourceNum(GlobalDefine.eResourceType.Honor) >= (ulong)Price && SingletonMonoBehaviour<PlayerData>.Instance.m_PVPAvatar!=SingletonMonoBehaviour<PlayerData>.Instance.m_PvpAvatarByHonor){
				BuyPvpAvatarPopup popup = GamePlayUI.Instance.showPopup ("BuyPvpAvatarPopup", null).GetComponent<BuyPvpAvatarPopup>();
				popup.Type = 1;
				popup.BDPscript = this;
				popup.Price = Price;
			}
			else{
				GameObject go = GameObject.Find("UIPopups");
				GameTools.PlayUIvfx(NoEnoughGemWarning, go.transform, 1.5f, Vector3.zero);
			}
		}
		else if(PurchaseType == 6){//提供时间内购买
			// Promotions read their type, price and id from the PromotionItem on the same object;
			// without one, the click does nothing.
			PromotionItem promotionPlate = this.GetComponent<PromotionItem>();
			
			if(null != promotionPlate){
				// The price is parsed from the price label's text, so that label must hold a plain
				// unsigned number. The server reply is handled by _OnBuyPromotion.
				if(SingletonMonoBehaviour<PlayerData>.Instance.GetResourceNum((GlobalDefine.eResourceType)promotionPlate.mType) >= ulong.Parse(promotionPlate.mLabelPrice.text)){
					paras = ServerManager.Hash(new object[]{"opevent_id", promotionPlate.mID});
					SingletonMonoBehaviour<ServerManager>.Instance.Post ("/opevent/accept/", _OnBuyPromotion, paras);
					
					GameObject o = GamePlayUI.Instance.showPopup ("PurchaseSuccessPopup", null);
					Destroy(o, 1.0f);
				}
				else{
					GameObject go = GameObject.Find("UIPopups");
					GameTools.PlayUIvfx(NoEnoughGemWarning, go.transform, 1.5f, Vector3.zero);
				}
			}
		}
	}
	/// <summary>
	/// Applies a confirmed promotion: grants each returned item, charges the promotion's cost,
	/// counts the completion and removes the plate once it is used up. Any result other than "0" is
	/// ignored.
	/// </summary>
	private void _OnBuyPromotion(JsonData data){
		if(data["result"].ToString() == "0"){
			JsonData itemsData = data["data"];
			for(int i=0; i<itemsData.Count; i++){
				int type = int.Parse(itemsData[i]["item"].ToString());
				ulong count = ulong.Parse(itemsData[i]["count"].ToString());
				// Item 4 is treated as coins, with the gold-rain effect and amount label; every
				// other item id is cast directly to a resource type.
				if(type == 4){
					ZMDebug.Log("dbg  gold rain");
					GameObject gobj = GameObject.Find("UI Root");
					GameObject labelEffect = Instantiate(BuyCoinsEffect) as GameObject;
					float transY = labelEffect.transform.localPosition.y;
					labelEffect.transform.parent = gobj.transform;
					labelEffect.transform.localScale = new Vector3(1,1,1);
					labelEffect.transform.localPosition = new Vector3(0,transY,0);
					Destroy(labelEffect, 5);
					
					GameObject labelEffect2 = Instantiate(GoldRainLabel) as GameObject;
					labelEffect2.GetComponent<UILabel>().text = GameTools.FormatNum (count);
					transY = labelEffect2.transform.localPosition.y;
					labelEffect2.transform.parent = gobj.transform;
					labelEffect2.transform.localScale = new Vector3(1,1,1);
					labelEffect2.transform.localPosition = new Vector3(0,transY,0);
					Destroy(labelEffect2, 5);
					SingletonMonoBehaviour<PlayerData>.Instance.AddCoins(count);
				}
				else{
					SingletonMonoBehaviour<PlayerData>.Instance.AddResource((GlobalDefine.eResourceType)type, count, GlobalDefine.UmengStatistics.uNull);
				}
			}
			// The cost is charged only now, from the PromotionData matching the returned id:
			// mCondition units of resource mType.
			int mid = int.Parse(data["opevent_id"].ToString());
			foreach(PromotionData pd in SingletonMonoBehaviour<PlayerData>.Instance.mPromotionDataList){
				if(pd != null && mid == pd.mID){
					if(pd.mType == 2){//钻石
						Calculator.UmengDoStatistics(GlobalDefine.UmengStatistics.UmengOutStore, (int)pd.mCondition);
					}
					SingletonMonoBehaviour<PlayerData>.Instance.ConsumeResource((GlobalDefine.eResourceType)pd.mType, (ulong)pd.mCondition, GlobalDefine.UmengStatistics.uNull);
					pd.mCompleteCount++;
					
					// Detaching before Destroy matters because Unity destroys the object only at
					// the end of the frame; this way the parent no longer lists it when the shop
					// grid resets.
					if(pd.mCompleteCount >= pd.mMaxCount){
						transform.parent = null;
						Destroy(gameObject);
						
						ShopEx se = GamePlayUI.Instance.menuPanels[4].GetComponent<ShopEx>();
						if(null != se){
							se.ResetGrid();
						}
					}
				}
			}
			// All counters are redrawn because the granted item types vary.
			GamePlayUI.Instance.isRefreshCoin = true;
			GamePlayUI.Instance.PotionCountLabel.text = string.Empty + SingletonMonoBehaviour<PlayerData>.Instance.GetResourceNum(GlobalDefine.eResourceType.AwakeSpell);
			GamePlayUI.Instance.DiamondCountLabel.text = string.Empty + SingletonMonoBehaviour<PlayerData>.Instance.m_Gems;
			GamePlayUI.Instance.coinsLabel.text = GameTools.FormatNum(SingletonMonoBehaviour<PlayerData>.Instance.ownCoins);	
			GamePlayUI.Instance.allCoinsLabel.text = GameTools.FormatNum(SingletonMonoBehaviour<PlayerData>.Instance.ownCoins);
			GamePlayUI.Instance.revialCountLabel.text = string.Empty + SingletonMonoBehaviour<PlayerData>.Instance.revialValue;
		}
	}
	
	/// <summary>
	/// Handles replies from /shop/gems2cash/ and /shop/buy/; a non-zero result is only logged, and
	/// a null reply is ignored.
	/// </summary>
	private void validateBuy(JsonData backData){
		if(backData != null && backData["result"].ToString() != "0"){
			ZMDebug.Log("result = " + backData["result"]);
		}
		else if(backData != null && backData["result"].ToString() == "0"){
			if(PurchaseType == 0){SingletonMonoBehaviour<PlayerData>.Instance.SpentCash += this.Price;}
			
			if(ifNeverPurchased){
				Calculator.UmengDoStatistics(GlobalDefine.UmengStatistics.UmengInBuyDiamond, (int)PurchaseAmount);
				Calculator.UmengDoStatistics(GlobalDefine.UmengStatistics.UmengInEventDoubledDiamond, (int)PurchaseAmount);
			}
			else{
				Calculator.UmengDoStatistics(GlobalDefine.UmengStatistics.UmengInBuyDiamond, (int)PurchaseAmount);
			}
			
			if (PurchaseType == 0) {
				if(null != LabelGiftDiamondCount && LabelGiftDiamondCount.gameObject.activeSelf){LabelGiftDiamondCount.gameObject.SetActive(false);}
			}
			if (PurchaseType == 5) {
				// Each card grants a fixed amount by productID (card1 328, card2 788, card3 1888)
				// and then reloads VIP card info.
				if(productID.Equals("dg.tap.card1")){
					SingletonMonoBehaviour<PlayerData>.Instance.AddResource(GlobalDefine.eResourceType.Diamond, (ulong)328, GlobalDefine.UmengStatistics.uNull);
					SingletonMonoBehaviour<PlayerData>.Instance.GetVIPCardInfo();
				}else if(productID.Equals("dg.tap.card2")){
					SingletonMonoBehaviour<PlayerData>.Instance.AddResource(GlobalDefine.eResourceType.Diamond, (ulong)788, GlobalDefine.UmengStatistics.uNull);
					SingletonMonoBehaviour<PlayerData>.Instance.GetVIPCardInfo();
				}else if (productID.Equals("dg.tap.card3")) {
					SingletonMonoBehaviour<PlayerData>.Instance.AddResource(GlobalDefine.eResourceType.Diamond, (ulong)1888, GlobalDefine.UmengStatistics.uNull);
					SingletonMonoBehaviour<PlayerData>.Instance.GetVIPCardInfo();
				}
				
			}else if(PurchaseType == 0){
				SingletonMonoBehaviour<PlayerData>.Instance.AddResource(GlobalDefine.eResourceType.Diamond,(ulong)this.getDiamondNum(Price), GlobalDefine.UmengStatistics.uNull);
			}
			ifPurchasedSetTrue();
			RefreshBtn ();
			// The coin exchange skips the popup because it already plays its own effects.
			if (PurchaseType != 1) {
				GameObject o = GamePlayUI.Instance.showPopup ("PurchaseSuccessPopup", null);
				Destroy(o, 1.0f);
			}
		}
	}
	/// <summary>
	/// Waits half a second, then plays the coin sound 30 times at random 0.04–0.12 s gaps, roughly
	/// 1.7 to 4.1 s in total.
	/// </summary>
	IEnumerator makeSound(){
		yield return new WaitForSeconds (0.5f);
		for(int i=0; i<30; i++){
			float time = UnityEngine.Random.Range(0.04f, 0.12f);
			yield return new WaitForSeconds (time);
			SingletonMonoBehaviour<AudioManager>.Instance.PlayAudio(GlobalDefine.AudioType.CollectCoin);
		}
	}
	
	
	/// <summary>
	/// Maps a price to diamonds (for example 30 → 328), and unknown prices keep their own value.
	/// Card productIDs override this with fixed amounts. The result is doubled when this price's
	/// first-purchase slot is unused, unless ignoreFTP is set. As a side effect, each call
	/// refreshes ifNeverPurchased.
	/// </summary>
	private int getDiamondNum(int num, bool ignoreFTP = false){
		switch (num) {
		case 6:
			num = 60;
			break;
		case 12:
			num = 128;
			break;
		case 30:
			num = 328;			
			break;
		case 68:
			num = 788;	
			break;
		case 163:
			num = 2088;	
			break;
		case 328:
			num = 4288;	
			break;
		case 648:
			num = 10000;	
			break;
		default:
			break;
		}
		
		if (productID.Equals ("dg.tap.card1")) {
			num = 328;
		} else if(productID.Equals ("dg.tap.card2")){ 
			num = 788;
		} else if(productID.Equals ("dg.tap.card3")){ 
			num = 1888;
		}
		
		checkIfAlreadyPurchasedOnce();
		if(!ignoreFTP && ifNeverPurchased) num = num*2;
		
		return num;
	}
	/// <summary>
	/// Scans the first seven PlayerData price slots. ifNeverPurchased becomes true only if a slot
	/// equals Price and its purchased flag is false; a price found in no slot gives false, and card
	/// plates keep the old value.
	/// </summary>
	private void checkIfAlreadyPurchasedOnce(){
		if (PurchaseType != 5) {
			ifNeverPurchased = false;
			for(int i= 0; i< 7; i++){
				if(Price == SingletonMonoBehaviour<PlayerData>.Instance.m_PriceArray[i] && !SingletonMonoBehaviour<PlayerData>.Instance.m_PurchasedArray[i]){
					ifNeverPurchased = true;
					break;
				}
			}
		}
		
	}
	/// <summary>
	/// Marks only the first slot whose price equals Price; card plates mark nothing.
	/// </summary>
	private void ifPurchasedSetTrue(){
		if (PurchaseType != 5) {
			for(int i= 0; i< 7; i++){
				if(Price == SingletonMonoBehaviour<PlayerData>.Instance.m_PriceArray[i]){
					SingletonMonoBehaviour<PlayerData>.Instance.m_PurchasedArray[i] = true;
					break;
				}
			}
		}
	}
	/// <summary>
	/// Takes the remaining days from the matching card counter; other product IDs leave resdays
	/// unchanged.
	/// </summary>
	private void ResDays(){
		if(productID.Equals("dg.tap.card1")){
			resdays=SingletonMonoBehaviour<PlayerData>.Instance.card1_count;
		}else if(productID.Equals("dg.tap.card2")){
			resdays=SingletonMonoBehaviour<PlayerData>.Instance.card2_count;
		}else if(productID.Equals("dg.tap.card3")){
			resdays=SingletonMonoBehaviour<PlayerData>.Instance.card3_count;
		}
	}
	/// <summary>
	/// After a card payment, reloads card and daily counters from /player/card/, updates the
	/// remaining days, credits through PaySuccess and fetches mail. An unusable reply shows a
	/// still-processing dialog and credits nothing.
	/// </summary>
	public void GetUrlCardInfo() {
		SingletonMonoBehaviour<ServerManager>.Instance.Get("/player/card/", (JsonData paras) => {
			if(paras!=null && paras["result"].ToString()=="0" && paras["data"]!=null){
				SingletonMonoBehaviour<PlayerData>.Instance.card1_count = int.Parse(paras["data"]["card1_count"].ToString());
				SingletonMonoBehaviour<PlayerData>.Instance.card2_count = int.Parse(paras["data"]["card2_count"].ToString());
				SingletonMonoBehaviour<PlayerData>.Instance.card3_count = int.Parse(paras["data"]["card3_count"].ToString());
				SingletonMonoBehaviour<PlayerData>.Instance.m_useSkillCount = int.Parse(paras["data"]["useSkillCount"].ToString());
				SingletonMonoBehaviour<PlayerData>.Instance.m_usedFreeLotteryCount = int.Parse(paras["data"]["useRewardCount"].ToString());
				SingletonMonoBehaviour<PlayerData>.Instance.m_chanllenge_num = int.Parse(paras["data"]["chanllenge_num"].ToString());
				SingletonMonoBehaviour<PlayerData>.Instance.m_card_level = int.Parse(paras["data"]["card_level"].ToString());
				
				ResDays();
				PaySuccess();
				SingletonMonoBehaviour<ServerManager>.Instance.Post("/mail/get/", GamePlayUI.Instance.OnResponseNewMail);
			}else{
				GamePlayUI.Instance.showDialog(false, "充值处理中,请稍候回来检查。", null, false, 0.0f);
			}
		});
	}
	private string getProductID() {
		string productID = null;
		if (PurchaseType == 0) {
			switch (Price) {
			case 6:
				productID = "com.dormevan.tap.diamond6";
				break;
			case 12:
				productID = "com.dormevan.tap.diamond12";
				break;
			case 30:
				productID = "com.dormevan.tap.diamond30.a";
				break;
			case 68:
				productID = "com.dormevan.tap.diamond68";
				break;
			case 163:
				productID = "com.dormevan.tap.diamond163";
				break;
			case 328:
				productID = "com.dormevan.tap.diamond328";
				break;
			case 648:
				productID = "com.dormevan.tap.diamond648";
				break;
			}
		}
		if (PurchaseType == 5) {
			switch (Price) {
			case 30:
				productID = "com.dormevan.tap.bronzeVIP.a";
				break;
			case 68:
				productID = "com.dormevan.tap.silverVIP.a";
				break;
			case 128:
				productID = "com.dormevan.tap.goldVIP.a";
				break;
			}
		}
		return productID;
	}
}
