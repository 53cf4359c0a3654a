/*
 * Runs the lucky-draw popup: single or ten draws paid in diamonds, with a single draw free when
 * the timer has run out or free chances remain. Start wires the buttons, fills the ring of cells
 * from the draw reward table and shows the prices. A click goes to DoChou, which checks the cost,
 * locks the buttons and posts the draw. On success, its callback charges the diamonds or records
 * the free use, stores the results in backChouData and starts showChou. showChou animates the
 * result, credits it through addResource and unlocks the buttons at its end. Update shows the
 * free-draw countdown and reloads the winners list every 60 seconds.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using LitJson;

public class Chou : MonoBehaviour {

	/// <summary>
	/// Ring of cells that the single-draw highlight travels around; Start sets cell i to show
	/// chouIDList[i].
	/// </summary>
	public List<ChouCell> choucells;

	public UISprite getSprite;

	//抽卡响应范围 ..
	public GameObject closeBtn;
	public GameObject closeBG;
	public GameObject choubtn1;
	public GameObject choubtn10;
	public GameObject win10closebtn;
	public GameObject win1closebtn;
	public GameObject DiamondCost30;
	//抽卡公告栏
	public UILabel infoStr;
	//图标标签
	public UILabel chou1;
	public UILabel chou10;
	public UILabel chou1cost;
	public UILabel chou10cost;

	public Transform getTrans;

	//查看获取结果窗体
	public Transform winTrans;
	public Transform win10Trans;

	//抽卡逻辑表 and 卡池 ..
	public List<int> chouIDList;
	/// <summary>
	/// Result slots for a multi draw; only as many results as there are slots are credited and
	/// shown.
	/// </summary>
	public jiangitem[] jiangList;
	public jiangitem[] historyjiangList;

	//当前窗体资源展示 ..
	public UILabel DiamondCountLabel;
	public UILabel GoldCountLabel;
	public UILabel RevialCountLabel;
	public UILabel PotionCountLabel;

	//10连抽结果统计 ..
	public UILabel totalGoldAddLabel;
	public UILabel totalRevialAddLabel;
	public UILabel totalPotionAddLabel;

	//免费抽卡剩余次数 ..
	public UILabel RestTimesLabel;

	//统计抽奖获得数量 ..
	private ulong totalGoldAdd = 0;
	/// <summary>
	/// Sums of gold, revive and potion gained. addResource adds to them and showWin10Handler resets
	/// them at its start, so a single draw's gain counts only until the next multi draw.
	/// </summary>
	private ulong totalRevialAdd = 0;
	private ulong totalPotionAdd = 0;

	//抽卡范围动画 ..
	public Transform historyTrans;
	public Transform benTrans;
	public Transform chouAnimatorTrans;

	/// <summary>
	/// Results array from the last successful draw, written by DoChou's callback and read by
	/// showChou and showWin10Handler.
	/// </summary>
	private JsonData backChouData;

	//关闭当前抽卡界面 ..
	void onCloseHandler(GameObject button)
	{
		SingletonMonoBehaviour<ConfManager>.Instance.m_TopLeftMenuGO.GetComponent<MenuController>().CheckNewStuff();
		GamePlayUI.Instance.ClosePopup(this.gameObject);
	}

	//是否算是免费抽卡...
	public bool chkIsFree () {
		bool isfree;
		// CompareTo is below zero only when the next free time is strictly earlier than the server
		// time; a remaining free chance makes the draw free either way.
		int chkFree = SingletonMonoBehaviour<PlayerData>.Instance.m_NextFreeDrawDatetime.CompareTo(SingletonMonoBehaviour<ServerManager>.Instance.now);
		if (chkFree < 0) { isfree = true; } else { isfree = false; }
		if (SingletonMonoBehaviour<PlayerData>.Instance.GetRestFreeLotteryTimes() > 0) { isfree = true; }
		return isfree;
	}

	//判断抽卡是单抽还是10抽
	//isFreechou 标志是否是24小时免费抽加免费任务抽奖
	void onChouHandler(GameObject button)
	{
		// Any button other than choubtn1 starts a ten draw, which never takes the free path.
		if (button == choubtn1)
		{
			isFreechou = chkIsFree();
			DoChou(1, isFreechou);
		}
		else
		{
			DoChou(10);//十连抽没有免费
		}
		
	}

	//开启所有按钮 ..
	void enablebuttons() {
		closeBtn.gameObject.SetActive(true);
		closeBG.GetComponent<Collider>().enabled = true;
		choubtn1.GetComponent<UIButton>().isEnabled = true;
		choubtn10.GetComponent<UIButton>().isEnabled = true;
	}

	//关闭所有按钮 ..
	void disableButtons()
	{
		closeBtn.gameObject.SetActive(false);
		closeBG.GetComponent<Collider>().enabled = false;
		choubtn1.GetComponent<UIButton>().isEnabled = false;
		choubtn10.GetComponent<UIButton>().isEnabled = false;
	}

	/// <summary>
	/// Price of the current paid draw, kept in a field because the server callback charges it
	/// later.
	/// </summary>
	private ulong needCost = 0;
	private bool isFreechou = false;
	//进行单抽或者10连抽
	//isfree是为了免费和计费区分
	private void DoChou(int drawTimes, bool isfree = false)
	{
		if (isfree == false) {
			if (drawTimes == 1) {
				// Config entries 16 and 17 hold the single and ten draw prices, the same entries
				// Start shows on the labels.
				needCost = SingletonMonoBehaviour<TablesManager>.Instance.GetTableByID<GlobaConfTable>(16).m_Value;
			}
			else {
				needCost = SingletonMonoBehaviour<TablesManager>.Instance.GetTableByID<GlobaConfTable>(17).m_Value;
			}
			if (SingletonMonoBehaviour<PlayerData>.Instance.CheckResourceEnough(GlobalDefine.eResourceType.Diamond, needCost) == false)
			{
				GamePlayUI.Instance.showDialog(false, "你的钻石数量不足。", null, false);
				return;
			}
		}
        

		// The buttons stay locked until the animation or a failed request ends, so a second draw
		// can't overwrite needCost or backChouData while one is running.
		disableButtons();
		// A free draw's isfree is worked out again here from the free-chance count, so a timer-only free draw
		// reaches this point with isfree false.
		isfree = isfree && SingletonMonoBehaviour<PlayerData>.Instance.GetRestFreeLotteryTimes(true) > 0 ? true : false;
		int free = 0;
		// A result of 1 (the next free time still ahead) keeps free_draw at 0, while equal times
		// fall into the free branch.
		int chkFree = SingletonMonoBehaviour<PlayerData>.Instance.m_NextFreeDrawDatetime.CompareTo(SingletonMonoBehaviour<ServerManager>.Instance.now);
		// free_draw is 1 only for a single draw once the timer has run out. It is forced back to 0 when a free
		// chance is used, so one draw never spends both the timer and a chance.
		if (chkFree == 1 || drawTimes != 1) { //24小时内免费
			free = 0;
		} else { //免费
			free = 1;
		}
		if (isfree == true) {//免费任务抽奖
			free = 0;
		}
		// A timer draw sends free_draw 1, a draw on a free chance sends use_card_auth true, and a
		// paid draw sends both as off.
		JsonData paras = ServerManager.Hash("drawtimes", drawTimes, "free_draw", free, "use_card_auth", isfree);
		SingletonMonoBehaviour<ServerManager>.Instance.Post("/reward/draw_reward/", (paras1)=> {
			if (paras1 != null && paras1 ["result"].ToString () == "0") {

				if (isfree == true || free == 1) {
					// When GetRestFreeLotteryTimes(true) reports none left, the next free time is
					// set 24 hours past the server time.
					int times = SingletonMonoBehaviour<PlayerData>.Instance.GetRestFreeLotteryTimes(true);
					if (times <= 0) {
						SingletonMonoBehaviour<PlayerData>.Instance.m_LastFreeDrawDatetime = SingletonMonoBehaviour<ServerManager>.Instance.now;
						SingletonMonoBehaviour<PlayerData>.Instance.m_NextFreeDrawDatetime = SingletonMonoBehaviour<ServerManager>.Instance.now.Add (new System.TimeSpan (24, 0, 0));
					}
					SingletonMonoBehaviour<PlayerData>.Instance.m_usedFreeLotteryCount++;
					refreshChouInfos();
				} else {
					// Diamonds are taken only after the server accepts the draw, and the label is
					// updated right away.
					SingletonMonoBehaviour<PlayerData>.Instance.ConsumeResource(GlobalDefine.eResourceType.Diamond, needCost, GlobalDefine.UmengStatistics.UmengOutLottery);
					DiamondCountLabel.text = GameTools.FormatNum(SingletonMonoBehaviour<PlayerData>.Instance.GetResourceNum(GlobalDefine.eResourceType.Diamond));
				}
				backChouData=paras1["data"];
				StartCoroutine(showChou());
			} else {
				// On failure nothing is charged, and the buttons are unlocked again.
				enablebuttons();
			}
		}, paras, true);
	}

	//抽卡环节具体操作 ..
	IEnumerator showChou()
	{
		// More than one result takes the multi-draw path; otherwise only element 0 is used.
		if (backChouData.Count > 1)
		{
			//粒子动画 ..
			chouAnimatorTrans.gameObject.SetActive(true);
			chouAnimatorTrans.GetComponentInChildren<Animator>().Play("OpenChestAnim");
			chouAnimatorTrans.GetComponentInChildren<ParticleSystem>().Play();
			choucells.ForEach((x) =>{x.selectedSprite.gameObject.SetActive(true);});
			//抽奖框框动画 ..
			choucells.ForEach((x) =>{
				iTween.FadeFrom(x.selectedSprite.gameObject, iTween.Hash("alpha",0f,"time",1f,"easetype", iTween.EaseType.linear, "looptype", iTween.LoopType.loop));
			});
			//将奖励发送到奖励栏 ..
			for (int chouIdx = 0; chouIdx < backChouData.Count; chouIdx++)
			{
				int itmId = int.Parse(backChouData[chouIdx]["itemid"].ToString());
				ItemInfo itminfo = SingletonMonoBehaviour<TablesManager>.Instance.GetItemInfoByID((uint)itmId);
				if (itminfo != null)
				{
					// Each icon starts after a random delay of 0 to 0.8 s and flies for 1.1 s
					// along a path from getpaths, then onmoveCompletehandler drops it.
					float dtime = Random.Range(0, 0.8f);
					GameObject itm = Instantiate(getSprite.gameObject) as GameObject;
					itm.SetActive(true);
					itm.transform.parent = getTrans;
					itm.transform.localScale = Vector3.one;
					itm.transform.localPosition = getSprite.transform.localPosition;
					itm.GetComponent<UISprite>().atlas = GameTools.FindAtlas(itminfo.m_SpriteName);
					itm.GetComponent<UISprite>().spriteName = itminfo.m_SpriteName;
					Vector3[] paths = getpaths(itm.transform);
					iTween.MoveTo(itm.gameObject, iTween.Hash("path",paths,"movetopath",true,"time",1.1f,"delay",dtime,"oncomplete","onmoveCompletehandler","oncompleteparams",itm.gameObject,"oncompletetarget",this.gameObject));
				}
			}
			//播放开空投箱 ..
			SingletonMonoBehaviour<AudioManager>.Instance.PlayAudio(GlobalDefine.AudioType.OpenBox);
			// Resources for a multi draw are credited in showWin10Handler after this wait, not
			// when the icons land.
			yield return new WaitForSeconds(1.8f);
			chouAnimatorTrans.gameObject.SetActive(false);
			showWin10Handler();
		}
		else
		{
			int targetItemId = int.Parse(backChouData[0]["itemid"].ToString());
			ulong itmVal = ulong.Parse(backChouData[0]["value"].ToString());
			// A single draw credits its reward before the spin, so the counts change before the
			// animation shows it.
			addResource(targetItemId, itmVal);
			int tarIdx = choucells.FindIndex((x) =>{ return x.resTypeID == targetItemId; });
			//让奖励币转4-5圈 ..
			int num = tarIdx + Random.Range(4, 6) * choucells.Count;
			int idx = 0;
			float time = 1.5f;
			ChouCell cc = null;
			while (num >= 0)
			{
				//把奖励币框框去除掉 ..
				if (cc != null)
				{
					cc.selectedSprite.gameObject.SetActive(false);
				}
				//将挨着的奖励币框框打开 ..
				choucells[idx].selectedSprite.gameObject.SetActive(true);
				SingletonMonoBehaviour<AudioManager>.Instance.PlayAudio(GlobalDefine.AudioType.CollectCoin);
				cc = choucells[idx];
				//前面速度慢，往后越来越快 ..
				time = Mathf.Lerp(time, 0.05f, 0.5f);
				idx++;
				if (idx >= choucells.Count)
				{
					idx = 0;
				}
				yield return new WaitForSeconds(time);
				num--;
			}
			//将抽到的奖励放到次数奖励栏上面去 ..
			getSprite.atlas = cc.iconSprite.atlas;
			getSprite.spriteName = cc.iconSprite.spriteName;
			//显示获取奖励的动画表现 ..
			chouAnimatorTrans.gameObject.SetActive(true);
			chouAnimatorTrans.GetComponentInChildren<Animator>().Play("OpenChestAnim");
			chouAnimatorTrans.GetComponentInChildren<ParticleSystem>().Play();
			SingletonMonoBehaviour<AudioManager>.Instance.PlayAudio(GlobalDefine.AudioType.OpenBox);
			yield return new WaitForSeconds(1);
			chouAnimatorTrans.gameObject.SetActive(false);
			//现实获取结果的界面 ..
			winTrans.gameObject.SetActive(true);
			yield return new WaitForSeconds(1);
			cc.selectedSprite.gameObject.SetActive(false);
		}
		// Both paths reach this line, which unlocks what DoChou locked.
		enablebuttons();
	}

	//这个动作是用来给游戏物体加上刚体，方便物体自由下坠 ..
	private void onmoveCompletehandler(GameObject bo)
	{
		// A Rigidbody makes the icon fall under gravity once its path ends; the copy is destroyed
		// after 2 s of falling.
		bo.AddComponent<Rigidbody>();
		Destroy(bo, 2f);
	}

	private void showWin10Handler()
	{
		//10连抽结束动画 ..
		choucells.ForEach((x)=>{iTween.Stop(x.selectedSprite.gameObject);});
		choucells.ForEach((x)=>{x.selectedSprite.gameObject.SetActive(false);});
		choucells.ForEach((x)=>{x.selectedSprite.color=Color.white;});
		//奖励结算 ..
		win10Trans.gameObject.SetActive(true);
		//清空十连抽奖结果 ..
		totalGoldAdd = 0;
		totalRevialAdd = 0;
		totalPotionAdd = 0;
		// Slots past the result count are hidden with setItem(0, 0), and results past
		// jiangList.Length are not credited.
		for (int j = 0; j < jiangList.Length; j++) {
			if(j<backChouData.Count){
				int itmtype = int.Parse(backChouData[j]["itemid"].ToString());
				ulong itmval = ulong.Parse(backChouData[j]["value"].ToString());
				addResource(itmtype, itmval);
				jiangList[j].setItem(itmtype, itmval);
			}else{
				jiangList[j].setItem(0, 0);
			}
		}
		//获取十连抽奖的结算结果 ..
		System.Array.ForEach<jiangitem>(historyjiangList, (x)=>{x.setItem(0, 0);});
		totalGoldAddLabel.text = GameTools.FormatNum(totalGoldAdd);
		totalRevialAddLabel.text = GameTools.FormatNum(totalRevialAdd);
		totalPotionAddLabel.text = GameTools.FormatNum(totalPotionAdd);
	}

	//关闭10连抽结算 ..
	void onClosewin10Handler (GameObject button)
	{
		// Resource counters on this window refresh only when a result window closes.
		refreshCounts();
		win10Trans.gameObject.SetActive(false);
	}

	//关闭单抽结算 ..
	void onClosewin1Handler (GameObject button)
	{
		refreshCounts();
		winTrans.gameObject.SetActive(false);
	}


	//刷新抽奖公告 ..
	private float refreshInterval = 60;

	void refreshChouInfos()
    {
        // Called from Update when the interval runs out and after each free draw; either way the
        // 60 s count starts again.
        refreshInterval = 60;
        ServerManager.NetResponseDelegate done = (paras1)=> {
			if (paras1 != null && paras1 ["result"].ToString () == "0") {
				string chougongGao = SingletonMonoBehaviour<TablesManager>.Instance.GetLanguageCNByKey ("char_chougonggao");
				string str = string.Empty;
				for (int i = 0; i < paras1["data"].Count; i++) {
					ulong itemid = ulong.Parse (paras1 ["data"] [i] ["itemid"].ToString ());
					string itemname = SingletonMonoBehaviour<TablesManager>.Instance.GetTableByID<EquipmentsTable> ((uint)itemid).m_Name;
					// The language template gets the winner name, the item name from
					// EquipmentsTable and the value. Entries are joined by newlines, with none
					// after the last.
					str += string.Format(chougongGao, paras1 ["data"] [i] ["name"].ToString (), itemname, paras1 ["data"] [i] ["value"].ToString ());					
					if (i < paras1["data"].Count - 1) {
						str += "\n";
					}
				}
				infoStr.text = str;
			}
		};
		SingletonMonoBehaviour<ServerManager>.Instance.Post ("/reward/better_draw_history/", done, null, true);
		SingletonMonoBehaviour<PlayerData>.Instance.GetVIPCardInfo();  
        int reslotteryTime = SingletonMonoBehaviour<PlayerData>.Instance.GetRestFreeLotteryTimes();  	
        // The label shows the remaining free chances only when there are any.
        if (reslotteryTime > 0){ RestTimesLabel.text="剩余"+reslotteryTime+"次"; RestTimesLabel.gameObject.SetActive(true); } 
        else { RestTimesLabel.gameObject.SetActive(false); }
	}


	void Update () {
		System.TimeSpan ts = SingletonMonoBehaviour<PlayerData>.Instance.m_NextFreeDrawDatetime.Subtract(SingletonMonoBehaviour<ServerManager>.Instance.now);
        int reslotteryTime = SingletonMonoBehaviour<PlayerData>.Instance.GetRestFreeLotteryTimes();
		// The countdown and diamond cost show only while the timer runs and no free chance is
		// left; otherwise the single draw is labelled free.
		if (ts.TotalSeconds > 0 && reslotteryTime == 0) {
			DiamondCost30.SetActive (true);
			chou1.text = GameTools.Format2TimeStr (ts) + "后免费";
		} else { //可以免费抽奖
			DiamondCost30.SetActive (false);
			chou1.text = "本次免费";
		}

		// The interval is reset before the request is sent, so the announcement reloads about
		// every 60 s even when a request fails.
		if (refreshInterval < 0) {
			refreshChouInfos ();
		}
		refreshInterval -= Time.deltaTime;
	}

	// Use this for initialization
	void Start () {
		UIEventListener.Get (closeBtn).onClick = onCloseHandler;
		UIEventListener.Get (closeBG).onClick = onCloseHandler;
		UIEventListener.Get (choubtn1).onClick = onChouHandler;
		UIEventListener.Get (choubtn10).onClick = onChouHandler;
		UIEventListener.Get (win10closebtn).onClick = onClosewin10Handler;
		UIEventListener.Get (win1closebtn).onClick = onClosewin1Handler;

		refreshCounts();
		chouIDList = new List<int>();
		// Item ids are taken in the dictionary's enumeration order. The loop below reads
		// chouIDList[i] for each cell, so the table needs at least as many entries as there are
		// cells.
		Dictionary<uint, DrawRewardTable> dict = SingletonMonoBehaviour<TablesManager>.Instance.GetDrawRewardTableDictionary();
		foreach (var itm in dict)
		{
			chouIDList.Add((int)itm.Value.m_ItemID);
		}
		
		for (int i = 0; i < choucells.Count; i++)
		{
			int rid = chouIDList[i];
			ItemInfo info = SingletonMonoBehaviour<TablesManager>.Instance.GetItemInfoByID((uint)rid);
			choucells[i].resTypeID = rid;
			choucells[i].iconSprite.atlas = GameTools.FindAtlas(info.m_SpriteName);
			choucells[i].iconSprite.spriteName = info.m_SpriteName;
			choucells[i].selectedSprite.gameObject.SetActive(false);
		}
        
        //抽卡价格 ..
		ulong singlePrice = SingletonMonoBehaviour<TablesManager>.Instance.GetTableByID<GlobaConfTable>(16).m_Value;
		ulong tenPrice = SingletonMonoBehaviour<TablesManager>.Instance.GetTableByID<GlobaConfTable>(17).m_Value;
		chou1cost.text = singlePrice.ToString();
		chou10cost.text = tenPrice.ToString();
        
        //关闭十连抽的界面 ..
		winTrans.gameObject.SetActive(false);
		win10Trans.gameObject.SetActive(false);
		refreshChouInfos();
		chouAnimatorTrans.gameObject.SetActive(false);
	}

	//获取UI动画的微分移动 ..
	private Vector3[] getpaths(Transform tran)
	{
		Vector3[] path;
		// Half the time the icon arcs up and left, otherwise up and right, ending 200 units to the
		// side and 30 up.
		if (Random.Range(0f, 1f) < 0.5f)
		{
			path = new Vector3[] {
				tran.localPosition,
				tran.localPosition + Vector3.left*160 + Vector3.up*200,
				tran.localPosition + Vector3.left*200 + Vector3.up*30
			};
		}
		else
		{
			path = new Vector3[] {
				tran.localPosition,
				tran.localPosition + Vector3.right*160 + Vector3.up*200,
				tran.localPosition + Vector3.right*200 + Vector3.up*30
			};
		}
		for (int i = 0; i < path.Length; i++)
		{
			// The points are turned into world positions through the parent, because MoveTo is not
			// told to use local ones.
			path[i] = tran.parent.TransformPoint(path[i]);
		}
		
		return path;
	}

	//将抽到的奖励放到玩家的资源身上
	void addResource(int itemID, ulong value = 0)
	{
		// Item id 0 is skipped.
		if (itemID == 0)
			return;

		EquipmentsTable itemTable = SingletonMonoBehaviour<TablesManager>.Instance.GetTableByID<EquipmentsTable>((uint)itemID);
		// Effect types 7, 4 and 3 go to awakening potion, gold and revive; any other type is
		// neither credited nor counted.
		if (itemTable.m_EffectType == 7) { //觉醒药
			SingletonMonoBehaviour<PlayerData>.Instance.AddResource(GlobalDefine.eResourceType.AwakeSpell, value, GlobalDefine.UmengStatistics.uNull);
			totalPotionAdd += value;
			GamePlayUI.Instance.PotionCountLabel.text = "" + SingletonMonoBehaviour<PlayerData>.Instance.GetResourceNum(GlobalDefine.eResourceType.AwakeSpell);
		} else if (itemTable.m_EffectType == 4) { //金币
			SingletonMonoBehaviour<PlayerData>.Instance.AddCoins(value);
			totalGoldAdd += value;
			GamePlayUI.Instance.isRefreshCoin = true;
		} else if (itemTable.m_EffectType == 3) { //复活药
			SingletonMonoBehaviour<PlayerData>.Instance.AddResource(GlobalDefine.eResourceType.Revial, value, GlobalDefine.UmengStatistics.uNull);
			totalRevialAdd += value;
			GamePlayUI.Instance.revialCountLabel.text = "" + SingletonMonoBehaviour<PlayerData>.Instance.GetResourceNum(GlobalDefine.eResourceType.Revial);
		}
	}

	//重置resource计数器 ..
	void refreshCounts()
	{
        DiamondCountLabel.text = GameTools.FormatNum(SingletonMonoBehaviour<PlayerData>.Instance.GetResourceNum(GlobalDefine.eResourceType.Diamond));  
        GoldCountLabel.text = GameTools.FormatNum(SingletonMonoBehaviour<PlayerData>.Instance.GetResourceNum(GlobalDefine.eResourceType.Gold));
        RevialCountLabel.text = GameTools.FormatNum(SingletonMonoBehaviour<PlayerData>.Instance.GetResourceNum(GlobalDefine.eResourceType.Revial));
        PotionCountLabel.text = GameTools.FormatNum(SingletonMonoBehaviour<PlayerData>.Instance.GetResourceNum(GlobalDefine.eResourceType.AwakeSpell));
	}

	//启动音频按钮
	public void PlaySoundEffect(){
		SingletonMonoBehaviour<AudioManager>.Instance.PlayAudio(GlobalDefine.AudioType.DiamondSound);
	}

}
