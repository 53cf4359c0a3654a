/*
 * Shows a schedule of three faction-war bosses and tracks where the current server time falls in
 * it. RefreshData runs on Start, on resume from pause, and every 60 seconds from Update while no
 * popup is held. Its server callback fills the per-boss fields, then calls setupPanel and
 * setupJoinWarButton, in that order. setupPanel picks the current phase and sets the labels,
 * avatar tints, countdown target and canJoinWar, which the button then reads. Update ticks the
 * countdown label and re-runs both methods once the target time has passed.
 */
using UnityEngine;

public class FactionWarPanel : MonoBehaviour {
	
	public GameObject m_ButtonJoinWar;
	public GameObject m_ButtonIntro;
	public GameObject m_Boss1;
	public GameObject m_Boss2;
	public GameObject m_Boss3;
	public GameObject m_KO_Label1;
	public GameObject m_KO_Label2;
	public GameObject m_KO_Label3;
	
	public UILabel m_LabelJoinWar;
	
	/// <summary>
	/// Set by setupPanel to the boss whose window is open, or by onCheckWarDetail to the clicked
	/// boss, and copied into the popup's m_boss_id.
	/// </summary>
	private int m_challengingBossId;
	
	public UILabel m_BossName1;
	public UILabel m_BossName2;
	public UILabel m_BossName3;
	
	public UILabel m_WarState1;
	public UILabel m_WarState2;
	public UILabel m_WarState3;
	/// <summary>
	/// Parsed from boss_kill_camps: setupBossState shows 1 and 2 as the two faction wins and any
	/// other value as a loss, and canJoinWar requires 0.
	/// </summary>
	private int m_boss1State;
	private int m_boss2State;
	private int m_boss3State;
	private int m_boss1Id;
	private int m_boss2Id;
	private int m_boss3Id;
	
	public UISprite m_BossAvatar1;
	public UISprite m_BossAvatar2;
	public UISprite m_BossAvatar3;
	
	/// <summary>
	/// True only when boss_status parses to 1; decides between a live countdown and a result
	/// display during that boss's window.
	/// </summary>
	private bool m_ifBoss1Alive;
	private bool m_ifBoss2Alive;
	private bool m_ifBoss3Alive;
	
	private ulong m_Boss1CurHP;
	private ulong m_Boss2CurHP;
	private ulong m_Boss3CurHP;
	
	private ulong m_Boss1MaxHP;
	private ulong m_Boss2MaxHP;
	private ulong m_Boss3MaxHP;
	
	///TIME STAMPS/////
	public long m_ServerTime;
	/// <summary>
	/// Unix-style stamps from GameTools, compared against PlayerData.Instance.m_StandardDateNSec in
	/// setupPanel.
	/// </summary>
	public long m_Boss1StartTime;
	public long m_Boss1EndTime;
	public long m_Boss2StartTime;
	public long m_Boss2EndTime;
	public long m_Boss3StartTime;
	public long m_Boss3EndTime;
	
	private int playerFaction;
	/// <summary>
	/// 1 = counting down to a start, 2 = counting down to an end, 0 = no countdown; Update uses it
	/// to choose the label suffix.
	/// </summary>
	private int cdState;
	/// <summary>
	/// Time.time of the last refresh, for the 60-second period in Update.
	/// </summary>
	private float checkTime;
	/// <summary>
	/// Label that receives the live countdown, or null when the current phase has none.
	/// </summary>
	private UILabel curCDLabel;
	private long nextTimeStamp;
	/// <summary>
	/// Holds the last opened popup; while it is non-null the periodic refresh in Update is skipped
	/// (Unity compares a destroyed component equal to null).
	/// </summary>
	private FactionWarPopup fwpScript;
	private bool canJoinWar;
	
	/// <summary>
	/// Dim tint for avatars that are not currently fightable.
	/// </summary>
	private Color gray = new Color(0.314f, 0.314f, 0.314f);
	
	void Start () {
		UIEventListener.Get(m_ButtonJoinWar).onClick = onButtonJoinWar;
		UIEventListener.Get (m_ButtonIntro).onClick = onButtonIntro;
		
		UIEventListener.Get(m_Boss1).onClick = onCheckWarDetail;
		UIEventListener.Get(m_Boss2).onClick = onCheckWarDetail;
		UIEventListener.Get(m_Boss3).onClick = onCheckWarDetail;
		
		// Setting checkTime here makes the first periodic refresh come about 60 seconds after the
		// immediate one below.
		checkTime = Time.time;
		RefreshData ();
	}
	
	void onButtonJoinWar(GameObject btn) {		
		// Outside an open window this only redraws the button label and returns, with no sound or
		// popup.
		if (!canJoinWar) {
			setupJoinWarButton ();
			return;
		}
		
		ConfManager.Instance.PlayTapButtonSound(0);
		
		GameObject popupWindow = GamePlayUI.Instance.showPopup ("FactionWarPopup", null);
		fwpScript = popupWindow.GetComponent<FactionWarPopup>();
		fwpScript.m_boss_id = m_challengingBossId;
	}
	
	void onCheckWarDetail(GameObject btn) {
		// Any sender other than m_Boss1 or m_Boss2 falls through to boss 3.
		if (m_Boss1 == btn)
			m_challengingBossId = m_boss1Id;
		else if (m_Boss2 == btn)
			m_challengingBossId = m_boss2Id;
		else
			m_challengingBossId = m_boss3Id;
			
		ConfManager.Instance.PlayTapButtonSound (0);
		
		GameObject popupWindow = GamePlayUI.Instance.showPopup ("FactionWarPopup", null);
		fwpScript = popupWindow.GetComponent<FactionWarPopup>();
		fwpScript.m_boss_id = m_challengingBossId;
	}
	
	void onButtonIntro(GameObject btn) {
		
		ConfManager.Instance.PlayTapButtonSound (0);
		
		GamePlayUI.Instance.showPopup ("FactionWarIntro", null);
		GamePlayUI.Instance.closeChatShow ();
	}
	
	public void RefreshData() {
		
		// A null response leaves every field and label as it was. Otherwise the payload must hold
		// data.camps_boss with keys "1" to "3", and each parse throws on a missing or malformed
		// field.
		ServerManager.NetResponseDelegate onBossList = (LitJson.JsonData paras) => {
			if (paras != null) 
			{
				LitJson.JsonData form = paras["data"];

				m_ServerTime = GameTools.GetTimeStamp (GameTools.Parse2DateTime (form ["server_time"].ToString ()));
				playerFaction = int.Parse(form["camps_player"].ToString ());
				
				// These two shared values are the clock that setupPanel and Update measure
				// against: NSec from server_time, and m_StandardDate from server_time_init, which
				// is used for the static start labels.
				PlayerData.Instance.m_StandardDateNSec = GameTools.GetTimeStamp (GameTools.Parse2DateTime (form ["server_time"].ToString ()));
				PlayerData.Instance.m_StandardDate = GameTools.GetTimeStamp (GameTools.Parse2DateTime (form ["server_time_init"].ToString ()));
		
				LitJson.JsonData boss1 = form["camps_boss"]["1"];
				LitJson.JsonData boss2 = form["camps_boss"]["2"];
				LitJson.JsonData boss3 = form["camps_boss"]["3"];
				
				m_BossName1.text = boss1["boss_name"].ToString();
				m_Boss1StartTime = GameTools.GetTimeStamp (GameTools.Parse2DateTime (boss1["begintime"].ToString ()));
				m_Boss1EndTime =  GameTools.GetTimeStamp (GameTools.Parse2DateTime (boss1["endtime"].ToString ()));
				m_ifBoss1Alive = int.Parse (boss1["boss_status"].ToString ()) == 1;
				m_Boss1CurHP = ulong.Parse (boss1["boss_hp"].ToString ());
				m_Boss1MaxHP = ulong.Parse (boss1["boss_maxhp"].ToString ());
				
				m_BossAvatar1.spriteName = PlayerData.Instance.m_PVPLogic.GetPvpAvatar(int.Parse (boss1["boss_avatorid"].ToString ()));
				m_boss1State = int.Parse (boss1["boss_kill_camps"].ToString ());
				
				m_boss1Id = int.Parse (boss1["id"].ToString ());
				
				m_BossName2.text = boss2["boss_name"].ToString();
				m_Boss2StartTime = GameTools.GetTimeStamp (GameTools.Parse2DateTime (boss2["begintime"].ToString ()));
				m_Boss2EndTime =  GameTools.GetTimeStamp (GameTools.Parse2DateTime (boss2["endtime"].ToString ()));
				m_ifBoss2Alive = int.Parse (boss2["boss_status"].ToString ()) == 1;
				m_Boss2CurHP = ulong.Parse (boss2["boss_hp"].ToString ());
				m_Boss2MaxHP = ulong.Parse (boss2["boss_maxhp"].ToString ());
				
				m_BossAvatar2.spriteName = PlayerData.Instance.m_PVPLogic.GetPvpAvatar(int.Parse (boss2["boss_avatorid"].ToString ()));
				m_boss2State = int.Parse (boss2["boss_kill_camps"].ToString ());
				m_boss2Id = int.Parse (boss2["id"].ToString ());
				
				m_BossName3.text = boss3["boss_name"].ToString();				
				m_Boss3StartTime = GameTools.GetTimeStamp (GameTools.Parse2DateTime (boss3["begintime"].ToString ()));
				m_Boss3EndTime =  GameTools.GetTimeStamp (GameTools.Parse2DateTime (boss3["endtime"].ToString ()));
				m_ifBoss3Alive = int.Parse (boss3["boss_status"].ToString ()) == 1;
				m_Boss3CurHP = ulong.Parse (boss3["boss_hp"].ToString ());
				m_Boss3MaxHP = ulong.Parse (boss3["boss_maxhp"].ToString ());
				
				m_BossAvatar3.spriteName = PlayerData.Instance.m_PVPLogic.GetPvpAvatar(int.Parse (boss3["boss_avatorid"].ToString ()));
				m_boss3State = int.Parse (boss3["boss_kill_camps"].ToString ());
				m_boss3Id = int.Parse (boss3["id"].ToString ());
				
				// setupPanel must run first, since setupJoinWarButton reads the canJoinWar it
				// sets.
				setupPanel ();
				setupJoinWarButton ();
			}		
		};
		SingletonMonoBehaviour<ServerManager>.Instance.Get ("/campsboss/list/", onBossList, null, true);
	}
	
	/// <summary>
	/// Branches walk the schedule in order: before boss 1, boss 1 window, gap, boss 2 window, gap,
	/// boss 3 window, after. Earlier bosses show their result, later ones a start time. Example:
	/// time 100, boss 1 ending at 80, boss 2 starting at 120 takes the gap branch, and label 2
	/// counts 20 seconds to a start.
	/// </summary>
	void setupPanel() {
		long curServerTime = PlayerData.Instance.m_StandardDateNSec;
		
		// Time from m_StandardDate to the start of boss 2 and boss 3, written to the later bosses'
		// labels without a suffix.
		string cd1 = GameTools.Format2TimeStr((int)(m_Boss2StartTime - PlayerData.Instance.m_StandardDate));
		string cd2 = GameTools.Format2TimeStr((int)(m_Boss3StartTime - PlayerData.Instance.m_StandardDate));
		
		// Reset on every call so a label or join flag from the previous phase does not carry over.
		curCDLabel = null;
		canJoinWar = false;
		
		if (curServerTime < m_Boss1StartTime) {
			curCDLabel = m_WarState1;
			cdState = 1;
			nextTimeStamp = m_Boss1StartTime;
			
			m_WarState2.text = cd1;
			m_WarState3.text = cd2;
			
			setupBossesIconColor (0);
		}
		else if (curServerTime >= m_Boss1StartTime && curServerTime < m_Boss1EndTime) {
			
			// The window is joinable only while no faction has been credited with the kill.
			canJoinWar = m_boss1State == 0;
			
			m_challengingBossId = m_boss1Id;
			
			if (m_ifBoss1Alive) {
				curCDLabel = m_WarState1;
				cdState = 2;
				nextTimeStamp = m_Boss1EndTime;
				setupBossesIconColor (1);
			}
			else {
				cdState = 0;
				// A dead boss inside its window shows its result at once and gets no countdown.
				setupBossState (m_KO_Label1, m_WarState1, m_boss1State);
				setupBossesIconColor (0);
			}
			
			m_WarState2.text = cd1;
			m_WarState3.text = cd2;
		}
		else if (curServerTime >= m_Boss1EndTime && curServerTime < m_Boss2StartTime) {
			setupBossState (m_KO_Label1, m_WarState1, m_boss1State);
			curCDLabel = m_WarState2;
			cdState = 1;
			nextTimeStamp = m_Boss2StartTime;
			
			m_WarState3.text = cd2;
			setupBossesIconColor (0);
		}
		else if (curServerTime >= m_Boss2StartTime && curServerTime < m_Boss2EndTime) {
			
			canJoinWar = m_boss2State == 0;
			
			m_challengingBossId = m_boss2Id;
			
			setupBossState (m_KO_Label1, m_WarState1, m_boss1State);
			if (m_ifBoss2Alive) {
				curCDLabel = m_WarState2;
				cdState = 2;
				nextTimeStamp = m_Boss2EndTime;
				setupBossesIconColor (2);
			}
			else {
				setupBossState (m_KO_Label2, m_WarState2, m_boss2State);
				cdState = 0;
				setupBossesIconColor (0);
			}			

			m_WarState3.text = cd2;
		}
		else if (curServerTime >= m_Boss2EndTime && curServerTime < m_Boss3StartTime) {
			setupBossState (m_KO_Label1, m_WarState1, m_boss1State);
			setupBossState (m_KO_Label2, m_WarState2, m_boss2State);
			curCDLabel = m_WarState3;
			cdState = 1;
			nextTimeStamp = m_Boss3StartTime;
			setupBossesIconColor (0);
		}
		else if (curServerTime >= m_Boss3StartTime && curServerTime < m_Boss3EndTime) {
			
			canJoinWar = m_boss3State == 0;
			
			m_challengingBossId = m_boss3Id;			
			
			setupBossState (m_KO_Label1, m_WarState1, m_boss1State);
			setupBossState (m_KO_Label2, m_WarState2, m_boss2State);
			if (m_ifBoss3Alive) {
				curCDLabel = m_WarState3;
				cdState = 2;
				nextTimeStamp = m_Boss3EndTime;
				setupBossesIconColor (3);
			}
			else {
				cdState = 0;
				setupBossState(m_KO_Label3, m_WarState3, m_boss3State);
				setupBossesIconColor (0);
			}
		}
		else if (curServerTime >= m_Boss3EndTime) {
			cdState = 0;
			setupBossState (m_KO_Label1, m_WarState1, m_boss1State);
			setupBossState (m_KO_Label2, m_WarState2, m_boss2State);
			setupBossState (m_KO_Label3, m_WarState3, m_boss3State);
			setupBossesIconColor (0);
		}
		else {
			cdState = 0;
			m_WarState1.text = string.Empty; 
			m_WarState2.text = string.Empty;
			m_WarState3.text = string.Empty;
			setupBossesIconColor (0);
		}
		
		// Writes the bare time; Update adds the start or end suffix on the next frame.
		if (curCDLabel != null) {
			int nextTimeStampNSec = (int)(nextTimeStamp - PlayerData.Instance.m_StandardDateNSec);
			curCDLabel.text = GameTools.Format2TimeStr(nextTimeStampNSec);
		}
	}

	/// <summary>
	/// 0 grays all three avatars; 1 to 3 restores white on that boss only.
	/// </summary>
	void setupBossesIconColor(int num) {
		
		m_BossAvatar1.color = gray;
		m_BossAvatar2.color = gray;
		m_BossAvatar3.color = gray;
		
		if (num == 1)
			m_BossAvatar1.color = Color.white;
		else if (num == 2)
			m_BossAvatar2.color = Color.white;
		else if (num == 3)
			m_BossAvatar3.color = Color.white;
	}
	
	void setupJoinWarButton() {
		// Gray text when no window is open; otherwise the text and colour follow playerFaction 1,
		// 2, or other.
		if (!canJoinWar) {
			m_LabelJoinWar.text = "阵营战未到时";
			m_LabelJoinWar.color = Color.gray;
			
		}
		else if (playerFaction == 1) {
			m_LabelJoinWar.text = "进入联盟大厅";
			m_LabelJoinWar.color = new Color(0.0f, 0.886f, 1.0f);

		}
		else if (playerFaction == 2) {
			m_LabelJoinWar.text = "进入部落大厅";
			m_LabelJoinWar.color = Color.red;
		}
		else {
			m_LabelJoinWar.text = "随机加入阵营";
			m_LabelJoinWar.color = Color.green;
		}
	}
	
	/// <summary>
	/// The KO label is activated in every case; only its text and the result colour differ, blue
	/// for 1, red for 2, white otherwise.
	/// </summary>
	void setupBossState(GameObject koSign, UILabel label, int state) {
		if (state == 1) {
			label.text = "联盟胜利";
			label.color = Color.blue;
			koSign.SetActive (true);
			koSign.GetComponent<UILabel>().text = "已 击 杀 ！";
		}
		else if (state == 2) {
			label.text = "部落胜利";
			label.color = Color.red;
			koSign.SetActive (true);
			koSign.GetComponent<UILabel>().text = "已 击 杀 ！";
		}
		else {
			label.text = "战斗结束";
			label.color = Color.white;
			koSign.SetActive (true);
			koSign.GetComponent<UILabel>().text = "失  败";
		}
	}
	
	void Update () {
		// Refreshes once more than 60 seconds have passed, but only while no popup script is held.
		if (Time.time - checkTime > 60.0f && fwpScript == null)
		{
			RefreshData();
			checkTime = Time.time;
		}
		
		if (curCDLabel != null) {
			// Remaining seconds to the phase boundary, taken against the shared
			// m_StandardDateNSec.
			int nextTimeStampNSec = (int)(nextTimeStamp - PlayerData.Instance.m_StandardDateNSec);
			
			// At exactly 0 the countdown still shows; once the value is negative, setupPanel moves
			// to the next phase and picks a new label or none.
			if (nextTimeStampNSec >= 0) {
				if (cdState == 1) {
					curCDLabel.text = GameTools.Format2TimeStr(nextTimeStampNSec) + "后开启";
				} 
				else if (cdState == 2) {
					curCDLabel.text = GameTools.Format2TimeStr(nextTimeStampNSec) + "后结束";
				}
			}
			else {
				setupPanel ();
				setupJoinWarButton();
			}
		}
		
	}
	
	void OnApplicationPause(bool pauseStatus) {
		// On resume the schedule is refetched, since the phase may have changed while paused;
		// checkTime is left unchanged.
		if (!pauseStatus) {
			ZMDebug.Log ("=============== Game returned from pause, refresh faction war! ================");
			RefreshData ();
		}
    }
}
