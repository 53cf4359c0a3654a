/*
 * Shows the live state of one faction boss and lets the player attack it or buy a damage skill for
 * it. refreshData posts "/campsboss/info/" on Start, every ten seconds, when the countdown appears
 * or disappears, and when the app resumes. _onCallBack parses the reply into fields and redraws
 * the popup through setupBoss and setupAttackBtn. bossGotHit then compares the new HP with the
 * last HP kept in PlayerData and plays hit animations for the drop. The skill level is mirrored
 * into PlayerData, so a level bought here survives a refresh until an attack resets it to -1.
 * Attacking posts the level and hands the fight to FightController.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;

public class FactionWarPopup : MonoBehaviour {
    /// <summary>
    /// Sent as boss_id in every request this popup makes: info, attack and remove_cd.
    /// </summary>
    public int m_boss_id;

    /// <summary>
    /// Time of the last ten-second refresh. It starts at zero, so the first Update refreshes again
    /// if the game has run more than ten seconds.
    /// </summary>
    private float checkTime1;
    /// <summary>
    /// Time of the last once-per-second tick in Update.
    /// </summary>
    private float checkTime2;
    /// <summary>
    /// Time of the previous hit animation, used to work out how close together hits come.
    /// </summary>
    private float m_LastTime;
    /// <summary>
    /// Length of the "attack" clip, or -1 until that state has been seen playing.
    /// </summary>
    private float m_AttackLength= -1;
    
    /// <summary>
    /// Countdown text from the previous tick, compared with the new text to detect a change of
    /// state.
    /// </summary>
    private string lastStr;
    
    /// <summary>
    /// Slot i shows rank i+1 of the top list under key "2"; the Alliance array below uses key "1".
    /// </summary>
    public UILabel[] m_HordePlayers = new UILabel[5];
    public UILabel[] m_AlliancePlayers = new UILabel[5];

    public UILabel m_BossHP;
    public UILabel m_BossName;
    public UILabel m_BossTimeCD;
    public Transform m_BossAvatarOrigin;
    private Transform bossAvatar;
    MonsterUnitor monsterUnitor;
    public UISlider m_SliderBossHP;
    public UILabel m_AllianceMemberCount;
    public UILabel m_HordeMemberCount;
    public UILabel m_AllianceDmgPercentage;
    public UILabel m_HordeDmgPercentage;
    public UISprite m_PlayerStatusFrame;
    public UILabel m_PlayerName;
    public UILabel m_PlayerFaction;
    public UILabel m_AttackTimes;
    public UILabel m_CurrentRank;
    public UILabel m_DamageSum;
    
    public GameObject m_BtnSkill;
    public GameObject m_SkillCover;
    public UILabel m_LabelAttack;
    public UILabel m_AttackCDTime;
    public UILabel m_skillMulTimes;
    public UILabel m_SkillCostDiamonds;
    public UILabel m_SkillLevel;
    public UILabel m_BattleResult;
    public GameObject m_BtnAttack;
    public GameObject m_BtnClose;
    /// <summary>
    /// Cleared by setupAttackBtn when the boss is over, on cooldown or not in status 1; onAttack
    /// then refuses to attack.
    /// </summary>
    private bool canAttack = true;
    private int bossAvatarID;
    /// <summary>
    /// Only status 1 allows an attack, and only in status 1 does a locked attack button offer to
    /// clear the cooldown.
    /// </summary>
    private int boss_status;

	/// <summary>
	/// Current skill level, -1 until the first info reply. Each level shows as +10% and is sent as
	/// skill_count with the attack.
	/// </summary>
	private int dmgMultipleTimes = -1;

    private ulong currentBossHP;
    private ulong maxBossHP;
    private ulong allianceTotalDmg;
    private ulong hordeTotalDmg;
    private string bossName;
    private int attackingMemberCountAlliance;
    private int attackingMemberCountHorde;

    private int boss_order;
    /// <summary>
    /// 0 while nobody has won; 1 or 2 is the faction in boss_kill_camps, and it locks the attack
    /// button.
    /// </summary>
    private int wonFaction = 0;

    /// <summary>
    /// Set after each info reply so the next Update runs the per-second block at once instead of
    /// waiting up to a second.
    /// </summary>
    private bool refreshNow;
    private bool bossIsActive;

    private DateTime serverTime;
    private DateTime challengeEndTime;
    private DateTime challengeStartTime;
    private Color colorBlue = Color.blue;
	private Color colorRed = new Color(1,0.588f,0.588f);
    /// <summary>
    /// End and start timestamps from GameTools.GetTimeStamp, compared in Update with
    /// PlayerData.m_StandardDateNSec to drive the countdown.
    /// </summary>
    long challengeOverTime;
    long challengeBeginTime;
    /// <summary>
    /// Cooldown counted down by one on each per-second tick and reloaded from the server on every
    /// refresh.
    /// </summary>
    private int nextAttackTime;
    private int playerFaction;
    
    private int dmgMaxMultipleTimes;
    private int serverSkillLevel;
    
    /// <summary>
    /// Stays true until the first reply with an active boss seeds PlayerData.mBossLastHP.
    /// </summary>
    private bool firstTimeGetHpFromServer = true;
    
	// Use this for initialization
	void Start () {
        // The three handlers are wired before the first request, so clicks that come during
        // loading still reach them.
        UIEventListener.Get(m_BtnClose).onClick = onClose;
        UIEventListener.Get(m_BtnAttack).onClick = onAttack;
        UIEventListener.Get(m_BtnSkill).onClick = onUsingSkill;
        refreshData();
        GamePlayUI.Instance.closeChatShow();
    }

    private void refreshData() {
        LitJson.JsonData paras =  ServerManager.Hash("boss_id", m_boss_id);
        SingletonMonoBehaviour<ServerManager>.Instance.Post("/campsboss/info/", _onCallBack, paras, true);
    }
    
    /// <summary>
    /// Null data is ignored. Every key read below is expected to be present, and a missing or
    /// non-numeric value makes the Parse calls throw.
    /// </summary>
    private void _onCallBack(LitJson.JsonData data) {
        if (data != null) {
            LitJson.JsonData bossInfo = data["data"]["camps_boss_info"];
            LitJson.JsonData bossTopTen = data["data"]["camps_boss_rank"];
            LitJson.JsonData personalInfo = data["data"]["camps_boss_player"];

            // Server time is used only by setupAttackBtn to decide whether the challenge is
            // before, during or after its window.
            serverTime = GameTools.Parse2DateTime(data["data"]["server_time"].ToString());
            boss_status = int.Parse(bossInfo["boss_status"].ToString());
            currentBossHP = ulong.Parse(bossInfo["boss_hp"].ToString());
            maxBossHP = ulong.Parse(bossInfo["boss_maxhp"].ToString());
            bossAvatarID = int.Parse(bossInfo["boss_avatorid"].ToString());

            bossName = bossInfo["boss_name"].ToString();
            challengeEndTime = GameTools.Parse2DateTime(bossInfo["endtime"].ToString());
            challengeStartTime = GameTools.Parse2DateTime(bossInfo["begintime"].ToString());
            

            // Key "1" feeds the Alliance fields and key "2" the Horde fields, the same as the rank
            // lists below.
            attackingMemberCountAlliance = int.Parse(bossInfo["boss_camps_num"]["1"].ToString());
            attackingMemberCountHorde = int.Parse(bossInfo["boss_camps_num"]["2"].ToString());
            allianceTotalDmg = ulong.Parse(bossInfo["boss_camps_hp"]["1"].ToString());
            hordeTotalDmg = ulong.Parse(bossInfo["boss_camps_hp"]["2"].ToString());

            boss_order = int.Parse(bossInfo["boss_order"].ToString());
            wonFaction = int.Parse(bossInfo["boss_kill_camps"].ToString());
            
            // boss info
            setupBoss();

            // top ten personal
            for(int i = 0; i < 5; i++) {
                // Up to five entries are shown from each list. If list "1" has three entries,
                // slots 4 and 5 show the placeholder text.
                if(bossTopTen["1"].Count > i) {
                    m_AlliancePlayers[i].text = ( i+1 ) + ". " + bossTopTen["1"][i]["player_name"].ToString();
                }
                else {
                    m_AlliancePlayers[i].text = ( i+1 ) + ". " + "(无)";
                }

                if(bossTopTen["2"].Count > i) {
                    m_HordePlayers[i].text = ( i+1 ) + ". " + bossTopTen["2"][i]["player_name"].ToString();
                }
                else {
                    m_HordePlayers[i].text = ( i+1 ) + ". " + "(无)";
                }
            }
            
            // personal info
            if(personalInfo.Count > 0) {
                // A personal record exists, so the level cap comes from the server.
                dmgMaxMultipleTimes = int.Parse(personalInfo["skill_max_count"].ToString());
                
                // -1 means no local level is pending, so the server's skill_count is adopted and
                // written to both PlayerData fields. Otherwise the level kept in
                // mCampBossBuffLevel takes priority over the server's.
                if (SingletonMonoBehaviour<PlayerData>.Instance.mFactionWarSkillLevel == -1)
                {
                    dmgMultipleTimes = int.Parse(personalInfo["skill_count"].ToString());

                    SingletonMonoBehaviour<PlayerData>.Instance.mCampBossBuffLevel =
                    SingletonMonoBehaviour<PlayerData>.Instance.mFactionWarSkillLevel = dmgMultipleTimes;
                }
                else
                {
                    dmgMultipleTimes = SingletonMonoBehaviour<PlayerData>.Instance.mCampBossBuffLevel;
                }
                
                serverSkillLevel = int.Parse(personalInfo["skill_count"].ToString());
            } else {
                // Without a personal record the cap is fixed at 10 levels.
                dmgMaxMultipleTimes = 10;
                // A level bought before the first attack on this boss is kept, as above.
                dmgMultipleTimes = SingletonMonoBehaviour<PlayerData>.Instance.mFactionWarSkillLevel == -1 ? 0 : SingletonMonoBehaviour<PlayerData>.Instance.mCampBossBuffLevel;
            }
            
            if(personalInfo.Count > 0) {
                // Level 3 shows "+30%", a cost label of 30 and "Level 3".
                m_skillMulTimes.text = "所有dps + " + dmgMultipleTimes * 10 + "%";
                m_SkillCostDiamonds.text = "" + (dmgMultipleTimes * 10);
                m_SkillLevel.text = "Level " + dmgMultipleTimes;

                m_AttackTimes.text = "战斗次数：" + personalInfo["count"].ToString();
                ulong dmgSum = ulong.Parse(personalInfo["hp"].ToString());
                m_DamageSum.text = "积累伤害：" + GameTools.FormatNum(dmgSum);
                m_CurrentRank.text = "当前排名：" + personalInfo["rank"].ToString();
                m_PlayerName.text = personalInfo["player_name"].ToString();
                // Reloading the cooldown here overrides the local countdown kept in Update.
                nextAttackTime = int.Parse( personalInfo["nexttime"].ToString() );
                playerFaction = int.Parse( personalInfo["camps"].ToString() );
                // Faction 1 gets a cyan-tinted frame; any other value gets the light red used for
                // the Horde.
                if(playerFaction == 1) {
                    m_PlayerFaction.text = "所属阵营： " + "联盟";
                    m_PlayerStatusFrame.color = new Color(0.588f,1,1);
                }
                else {
                    m_PlayerFaction.text = "所属阵营： " + "部落";
					m_PlayerStatusFrame.color = colorRed;
                }
            } else {
                m_skillMulTimes.text = "所有dps + " + dmgMultipleTimes * 10 + "%";
                m_SkillCostDiamonds.text = "" + (dmgMultipleTimes * 10);
                m_SkillLevel.text = "Level " + dmgMultipleTimes;
                m_AttackTimes.text = "战斗次数： " + "(无)";
                m_DamageSum.text = "积累伤害： " + "(无)";
                m_CurrentRank.text = "当前排名： " + "(无)";
                // With no record, the name comes from PlayerData and the cooldown label is
                // cleared.
                m_PlayerName.text = SingletonMonoBehaviour<PlayerData>.Instance.m_PlayerName;
                m_AttackCDTime.text = string.Empty;
                m_PlayerFaction.text = "所属阵营： " + "(无)";
                m_PlayerStatusFrame.color = Color.white;
            }
			

            // This must run before the bossIsActive checks below, because setupAttackBtn is what
            // sets bossIsActive.
            setupAttackBtn();

            refreshNow = true;

            // When the boss is inactive, the skill labels read zero while dmgMultipleTimes keeps
            // its value.
            if (!bossIsActive)
            {
                m_skillMulTimes.text = "所有dps + " + 0 + "%";
                m_SkillCostDiamonds.text = "0";
                m_SkillLevel.text = "Level 0";
            }
            
            // The first active reply seeds the last HP with max HP, so the bossGotHit call below
            // animates the damage already dealt. At max 1000 and current 700 it plays 10 hits.
            if (bossIsActive && firstTimeGetHpFromServer) {
                SingletonMonoBehaviour<PlayerData>.Instance.mBossLastHP = maxBossHP;
                firstTimeGetHpFromServer = false;
            }
            
            // This runs on every reply and leaves mBossLastHP equal to currentBossHP for the next
            // comparison.
            bossGotHit();
        }
    }

    private void setupBoss() {
        
        m_AllianceMemberCount.text = "人数： " + attackingMemberCountAlliance;
        m_HordeMemberCount.text = "人数： " + attackingMemberCountHorde;
        m_AllianceDmgPercentage.text = GameTools.FormatNum(allianceTotalDmg);
        m_HordeDmgPercentage.text = GameTools.FormatNum(hordeTotalDmg);

        m_BossHP.text = GameTools.FormatNum(currentBossHP) + "/" + GameTools.FormatNum(maxBossHP);
        // The HP ratio is computed in float, so 250 of 1000 gives 0.25.
        m_SliderBossHP.value = (float)currentBossHP/(float)maxBossHP;
        challengeOverTime = GameTools.GetTimeStamp(challengeEndTime);
        challengeBeginTime = GameTools.GetTimeStamp(challengeStartTime);
        m_BossName.text = bossName;

        // The avatar is created only on the first reply; later refreshes reuse it.
        createBossAvatar();
        ZMDebug.Log("***************** Refresh ---- Time: " + Time.time + ", currentBossHP : " + currentBossHP);
    }
    
    /// <summary>
    /// Plays one hit on the avatar. When hits come close together, the clip restarts faster and
    /// further in, and it plays a voice and spawns a hit effect.
    /// </summary>
    void playAvatarAnimator(){
        if (monsterUnitor != null)
        {
            Animator animator = monsterUnitor.transform.GetComponentInChildren<Animator>();
            AnimatorStateInfo asi = animator.GetCurrentAnimatorStateInfo(0);
            if (asi.IsName("attack"))
            {
                // The clip length is taken while the avatar is in the attack state; until then the
                // length stays -1.
                m_AttackLength = asi.length;
            }

            // Before the length is known, the clip plays from its start at its current speed.
            if (0 > m_AttackLength)
            {
                animator.Play("attack");
            }
            else
            {
                // pre is the share of the clip not yet played since the last hit. If a hit comes a
                // quarter clip after the last one, pre is 0.75, the speed is 1.525 and play starts
                // at normalized time 0.55. If a full clip or more has passed, pre is 0, the speed
                // is 1 and play starts at 0.
                float pre = 1 - (Mathf.Min(m_AttackLength, Time.time - m_LastTime) / m_AttackLength);
                m_LastTime = Time.time;
                animator.speed = 1 + pre * 0.7f;
                animator.Play("attack", 0, Mathf.Max(0.0f, pre - 0.2f));
            }

            // Monster ID 70 plays the female noise and every other avatar the male one.
            if(monsterUnitor.m_MonsterInfo != null
               && monsterUnitor.m_MonsterInfo.m_ID == 70)
            {
                SingletonMonoBehaviour<AudioManager>.Instance.PlayMonsterNoise(GlobalDefine.eMonsterAudioType.Female);
            }
            else
            {
                SingletonMonoBehaviour<AudioManager>.Instance.PlayMonsterNoise(GlobalDefine.eMonsterAudioType.Male);    
            }
            
            // The effect lands within a sixth of the screen width either side of the centre and up
            // to a quarter of the height above it. The point is converted through the UI camera
            // and flattened to z = 0.
            Vector3 pos = UICamera.currentCamera.ScreenToWorldPoint(new Vector2((int)(Screen.width / 2) + UnityEngine.Random.Range(-Screen.width/6,Screen.width/6), (int)(Screen.height / 2)+UnityEngine.Random.Range(0,Screen.height/4)));
            pos.z = 0;
            GameTools.PlayVfx(SingletonMonoBehaviour<FightController>.Instance.m_HitEffectGO,pos,  (byte)1);
        }
    }

    MonsterUnitor m_monsterUnitor;
    /// <summary>
    /// Created only while bossAvatar is null. The monster is parented under the origin at zero
    /// offset.
    /// </summary>
    private void createBossAvatar() {
        if(bossAvatar == null) {
            monsterUnitor = SingletonMonoBehaviour<ConfManager>.Instance.CreateMonster(bossAvatarID, m_BossAvatarOrigin);
            m_monsterUnitor = monsterUnitor;
            bossAvatar = monsterUnitor.transform;
            bossAvatar.localPosition = new Vector3(0, 0, 0);
            // Every descendant is moved to the origin's layer, so the whole model renders with the
            // popup.
            searchForChild(m_BossAvatarOrigin, m_BossAvatarOrigin.gameObject.layer);
        }
    }

    /// <summary>
    /// Walks the hierarchy depth first; a transform with no children ends that branch.
    /// </summary>
    void searchForChild(Transform tran, int layerNum) {
        if(tran.childCount >= 1) {
            foreach(Transform eachTran in tran) {
                eachTran.gameObject.layer = layerNum;
                searchForChild(eachTran, layerNum);
            }
        }
    }

	// Update is called once per frame
	void Update () {
        // Full refresh every ten seconds, whatever else happens.
        if(Time.time - checkTime1 > 10) {
            refreshData();
            checkTime1 = Time.time;
        }

        // Runs about once a second, or straight after new data because of refreshNow.
        if(Time.time - checkTime2 >= 1 || refreshNow) {
            refreshNow = false;

			long leftTime = challengeOverTime - SingletonMonoBehaviour<PlayerData>.Instance.m_StandardDateNSec;
			long timeSinceBegin = SingletonMonoBehaviour<PlayerData>.Instance.m_StandardDateNSec - challengeBeginTime;
			// The countdown shows only after the start and up to the end; outside that window the
			// label text becomes null.
			if( leftTime >= 0 && timeSinceBegin > 0)
			{
				string leftTimeStr = GameTools.Format2TimeStr( (int)leftTime );
				m_BossTimeCD.text = leftTimeStr;
            }
            else
            {
				m_BossTimeCD.text = null;
            }

            // Refreshes when the previous text was exactly "01" or when the text switches between
            // null and non-null, which happens as the window opens or closes.
            if(lastStr == "01" || ( lastStr == null && m_BossTimeCD.text != null )  ||  ( lastStr != null && m_BossTimeCD.text == null )) {
                ZMDebug.Log("=================== state changes, refresh data detail! =====================");
                refreshData();
            }
            lastStr = m_BossTimeCD.text;

            checkTime2 = Time.time;

            // Once the cooldown reaches zero, the label is cleared and the attack button is
            // checked again on every tick.
            nextAttackTime--;
            if(nextAttackTime <= 0) {
                m_AttackCDTime.text = string.Empty;
                setupAttackBtn();
            }
            else {
                m_AttackCDTime.text = "冷却：" + GameTools.Format2TimeStr(nextAttackTime);
            }
        }

        // Runs every frame, so the avatar comes back as soon as the last dialog closes.
        checkSmallPopup();
	}

    private void bossGotHit() {
        // Animates only a drop in HP while the boss is active and after the first seeding. A rise
        // or no change plays nothing.
        if( !firstTimeGetHpFromServer && SingletonMonoBehaviour<PlayerData>.Instance.mBossLastHP > currentBossHP && bossIsActive) {
            // The drop is a share of max HP. A drop of 40 in 1000 gives 0.04, then 4 hits; 0.005
            // gives 0, clamped to 2; 0.5 gives 50, clamped to 10.
            float addPercent = (float)(SingletonMonoBehaviour<PlayerData>.Instance.mBossLastHP - currentBossHP)/maxBossHP;
            int hitTimes = (int)(addPercent * 100);
            hitTimes = Mathf.Clamp(hitTimes, 2, 10);
            for(int i = 0; i < hitTimes; i++) { 
                // Each hit runs in its own coroutine with a staggered delay, so the hits spread
                // out instead of landing in one frame.
                StartCoroutine(playHitAnim(i));
            }
            ZMDebug.Log("***************** BossGotHit ---- Time: " + Time.time);
        ZMDebug.Log("******************** hitTimes = " + hitTimes + ", bossLastHP = " + SingletonMonoBehaviour<PlayerData>.Instance.mBossLastHP + ", hp change = " + (currentBossHP - SingletonMonoBehaviour<PlayerData>.Instance.mBossLastHP));
        }
        
        // Stored even when nothing is animated, so each reply is compared with the one before it.
        SingletonMonoBehaviour<PlayerData>.Instance.mBossLastHP = currentBossHP;
    }

    private IEnumerator playHitAnim(int i) {
        // Range with ints excludes 8, so delay is 3 to 7. Hit 2 with delay 5 waits 1.0 second, and
        // hit 0 always plays at once.
        int delay = UnityEngine.Random.Range(3,8);
        float timedelay = 0.1f*delay*i;
        yield return new WaitForSeconds(timedelay);
        // A hit is skipped while the avatar is hidden behind a dialog.
        if( m_BossAvatarOrigin.gameObject.activeSelf ) {
            playAvatarAnimator();
        }
    }
    
    private void checkSmallPopup() {
        // The avatar is hidden whenever a dialog or popup opens over it; it is shown again once
        // DailogContainer has no children.
        if(!m_BossAvatarOrigin.gameObject.activeSelf) {
            int childCount = GamePlayUI.Instance.DailogContainer.childCount;
            if(childCount == 0) 
            {
                m_BossAvatarOrigin.gameObject.SetActive(true);
            }
        }
    }

    private void onUsingSkill(GameObject btn) {
        // 10 diamonds are needed even to reach the confirm popup; the avatar is hidden so the
        // dialog is not covered.
        if( !SingletonMonoBehaviour<PlayerData>.Instance.CheckResourceEnough(GlobalDefine.eResourceType.Diamond, 10) ) {
            m_BossAvatarOrigin.gameObject.SetActive(false);
            GamePlayUI.Instance.showDialog(false, "你的钻石数量不足。", null);
        }
        else {
            // At the cap the click does nothing, with no sound and no message.
            if( dmgMultipleTimes < dmgMaxMultipleTimes ) {
                SingletonMonoBehaviour<ConfManager>.Instance.PlayTapButtonSound(0);
            }
            else {
                return;
            }
            
            // The level is raised only by AddSkillLevel, which the confirm popup gets this script to call.
            if(!SingletonMonoBehaviour<PlayerData>.Instance.mDontShowBuySkillPopup )
            {
                // The confirm popup gets a reference to this script through fwpScript.
                BuySkillConfirm bsc = GamePlayUI.Instance.showPopup<BuySkillConfirm>("BuyConfirmPanel - Faction War");
                bsc.transform.parent = GamePlayUI.Instance.DailogContainer;
                m_BossAvatarOrigin.gameObject.SetActive(false);
                bsc.fwpScript = this;
                
                return;
            }

            // add skill first
            if(btn == m_BtnSkill){
                // Path taken when the player has turned the confirm popup off.
                AddSkillLevel();
            }
        }
    }

    /// <summary>
    /// Raises the level by one, mirrors it into both PlayerData fields so the next refresh keeps
    /// it, updates the labels, and charges a fixed 10 diamonds.
    /// </summary>
    public void AddSkillLevel(){
        dmgMultipleTimes++;
		SingletonMonoBehaviour<PlayerData>.Instance.mCampBossBuffLevel = dmgMultipleTimes;
        SingletonMonoBehaviour<PlayerData>.Instance.mFactionWarSkillLevel = dmgMultipleTimes;
        
        
        m_skillMulTimes.text = "所有dps + " + dmgMultipleTimes * 10 + "%";
        m_SkillCostDiamonds.text = "" + (dmgMultipleTimes * 10);
        m_SkillLevel.text = "Level " + dmgMultipleTimes;
        
        int cost = 10;
        SingletonMonoBehaviour<PlayerData>.Instance.ConsumeResource(GlobalDefine.eResourceType.Diamond, (ulong)cost,GlobalDefine.UmengStatistics.UmengOutPvpClearCD);
    }
    private void onAttack(GameObject btn) {
        // A locked button with boss status 1 means cooldown, so the click offers the paid cooldown
        // clear; any other locked state does nothing.
        if(canAttack == false) {
            if(boss_status == 1) {
                m_BossAvatarOrigin.gameObject.SetActive(false);
                finishCD();
            }
            return;
        }
        // The faction war panel is refreshed and this popup destroyed before the attack request is
        // posted.
        GamePlayUI.Instance.m_FactionWarPanelScript.RefreshData();

        Destroy(this.gameObject);

        // The current skill level goes out as skill_count with skill_id 1.
        LitJson.JsonData paras = ServerManager.Hash("boss_id", m_boss_id, "skill_id", 1, "skill_count", dmgMultipleTimes);
        SingletonMonoBehaviour<ServerManager>.Instance.Post("/campsboss/attack/", _onAttackCallBack, paras, true);
        SingletonMonoBehaviour<ConfManager>.Instance.PlayTapButtonSound(0); 
    }

    private void _onAttackCallBack(LitJson.JsonData data) {
        if(data != null) {
            // A result other than "0" shows the server's error text.
            if("0" != data["result"].ToString()) {
                GamePlayUI.Instance.showDialog(false, data["error"].ToString(), null);
            }
            else {
                // Codes 1202, 1203 and 1205 come back as the bare data value; each shows its
                // message and stops before the fight.
                if("1202" == data["data"].ToString()) {
                    GamePlayUI.Instance.showDialog(false, "阵营BOSS已关闭", null);
                    return;
                }
                else if("1203" == data["data"].ToString()) {
                    GamePlayUI.Instance.showDialog(false, "阵营BOSS已死亡", null);
                    return;
                }
                else if("1205" == data["data"].ToString()) {
                    GamePlayUI.Instance.showDialog(false, "战斗冷却", null);
                    return;
                }
                string sign = data["data"]["camps_boss_sign"].ToString();
                currentBossHP = ulong.Parse(data["data"]["camps_boss_info"]["boss_hp"].ToString());
                
                // clear data after attacking boss
                SingletonMonoBehaviour<PlayerData>.Instance.mFactionWarSkillLevel = -1;
                
                // The fight starts with the server's sign, the boss identity, max HP, the HP just
                // returned and the background "bg100".
                SingletonMonoBehaviour<FightController>.Instance.BeginCampBoss(sign, this.m_boss_id, bossAvatarID, bossName, maxBossHP, currentBossHP, "bg100");
            }
        }
    }

    public void finishCD() {
        // Needs 20 diamonds. The request is sent only after the player confirms, and diamonds are
        // charged only when the server returns an empty error.
        if( !SingletonMonoBehaviour<PlayerData>.Instance.CheckResourceEnough(GlobalDefine.eResourceType.Diamond, 20) ) {
            GamePlayUI.Instance.showDialog(false, "你的钻石数量不足。", null);
        }
        else {
            string msg = "您确定用20钻石，清除挑战CD吗？";
            LitJson.JsonData dataInner = ServerManager.Hash("boss_id", m_boss_id);
            GamePlayUI.Instance.ShowBuyConfirm(msg, delegate
                      {
                // finish CD
                SingletonMonoBehaviour<ServerManager>.Instance.Post("/campsboss/remove_cd/", (LitJson.JsonData paras)  => {
                    if(paras != null && string.IsNullOrEmpty(paras["error"].ToString()) ) {
                        // Zeroing the cooldown and calling setupAttackBtn unlocks the button at
                        // once, without waiting for the next refresh.
                        nextAttackTime = 0;
                        setupAttackBtn();
                        SingletonMonoBehaviour<PlayerData>.Instance.ConsumeResource(GlobalDefine.eResourceType.Diamond, 20,GlobalDefine.UmengStatistics.UmengOutPvpClearCD);
                        m_BossAvatarOrigin.gameObject.SetActive(true);
                    }
                    else {
                        // show dialog msg
                        if("1202" == paras["data"].ToString()) {
                            GamePlayUI.Instance.showDialog(false, "阵营BOSS已关闭", null);
                        }
                        else if("1203" == paras["data"].ToString()) {
                            GamePlayUI.Instance.showDialog(false, "阵营BOSS已死亡", null);
                        }
                        else if("1205" == paras["data"].ToString()) {
                            GamePlayUI.Instance.showDialog(false, "战斗冷却", null);
                        }
                        return;
                    }
                }, dataInner, true);

            });
        }
    }

    // setup attack btn
    private void setupAttackBtn() {
        // faction has won
        if(serverTime >= challengeEndTime || serverTime < challengeStartTime || wonFaction != 0) {
            // Outside the window or after a kill, the attack button is hidden and the skill is
            // covered.
            m_BtnAttack.SetActive(false);
            m_SkillCover.SetActive(true);
            m_BattleResult.gameObject.SetActive(true);
			// A kill by faction 1 or 2 shows that faction's victory text and marks the boss
			// inactive.
			if(wonFaction == 1) {
				m_BattleResult.gameObject.SetActive(true);
				m_BattleResult.color = colorBlue;
				m_BattleResult.text = "联盟胜利";
				canAttack = false;
                bossIsActive = false;
                m_SkillCover.SetActive(true);
			}
            else if(wonFaction == 2) {
				m_BattleResult.gameObject.SetActive(true);
				m_BattleResult.color = colorRed;
				m_BattleResult.text = "部落胜利";
				canAttack = false;
                bossIsActive = false;
                m_SkillCover.SetActive(true);
            }
            else { // time is up and no one win
				m_BattleResult.gameObject.SetActive(true);
				m_BattleResult.color = Color.white;
                bossIsActive = false;
                // With no winner, the text tells apart the time before the window from the time
                // after it.
                if( serverTime < challengeStartTime) {
                    m_BattleResult.text = "战斗未开始";
                }
                else {
                    m_BattleResult.text = "战斗失败";
                }
            }
        }
        else {
            // Inside the window with no winner, the attack is enabled and the label takes the
            // player's faction colour.
            m_BtnAttack.SetActive(true);
            m_SkillCover.SetActive(false);
            canAttack = true;
            bossIsActive = true;
            m_SkillCover.SetActive(false);
            m_BattleResult.gameObject.SetActive(false);
            
            if(playerFaction == 1) {
                m_LabelAttack.text = "攻击";
                m_LabelAttack.color = colorBlue;
            }
            else { // player faction is Horde
                m_LabelAttack.text = "攻击";
                m_LabelAttack.color = Color.red;
            }
        }

        // Applied after both branches: a running cooldown or a status other than 1 locks the
        // attack and greys the label, even while the boss is active.
        if( nextAttackTime > 0 || boss_status != 1) {
            canAttack = false;
            m_LabelAttack.color = Color.gray;
        }
    }

    /// <summary>
    /// Refreshes the faction war panel before the popup is destroyed.
    /// </summary>
    private void onClose(GameObject btn) {
        GamePlayUI.Instance.m_FactionWarPanelScript.RefreshData();
        Destroy(this.gameObject);
    }
    
    void OnApplicationPause(bool pauseStatus)
    {
        // Only resuming triggers a refresh, because the countdown and HP may have changed while
        // paused.
        if(!pauseStatus){
            ZMDebug.Log("=============== Game returned from pause, refresh faction war detail! ================");
            refreshData();
        }
	}
}
