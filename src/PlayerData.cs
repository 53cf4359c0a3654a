/*
 * Holds the logged-in player's state as a scene singleton: currencies, main-line level and wave,
 * unlocked units and their battle formation, purchase and VIP card data, and one logic object for
 * each subsystem. InitData must run first with the login JSON. It builds the logic objects, parses
 * the fields and then sets m_IsInited, after which Update ticks the spirit, skill, events and PVP
 * logic, sends batched level-up reports and posts statistics. Methods that change state update the
 * fields, fire the matching EventDelegate listener lists and post the change to the server through
 * ServerManager. Clear drops the init flag and empties every listener list, so listeners must
 * register again after it.
 */
using System.Collections.Generic;
using LitJson;
using UnityEngine;
using CodeStage.AntiCheat.ObscuredTypes;

/// <summary>
/// A singleton MonoBehaviour; several methods below reach this same object again through
/// SingletonMonoBehaviour&lt;PlayerData&gt;.Instance.
/// </summary>
public class PlayerData : SingletonMonoBehaviour<PlayerData>
{

    /// <summary>
    /// Number of waves in one main-line level. InitData moves to the next level when the stored
    /// wave has reached it, and canChallengeBoss turns true once the wave index is WAVE_MAX - 1.
    /// </summary>
    private const int WAVE_MAX = 10;
    /// <summary>
    /// Avatar IDs matched in _CreateNewBuffinfo: 5 and 70 give a crit-rate buff of 30, and 6 gives
    /// an avoid-rate buff of 30. InitData also stores 70 and 6 as the diamond and honor avatar
    /// choices.
    /// </summary>
    public const int PVP_AVATAR_DALUOSI = 5;     //达罗斯 
    public const int PVP_AVATAR_WUYAOWANG = 6;   //无妖王
    public const int PVP_AVATAR_MEIMO = 70;      //魅魔
    public const int PVP_CHALLENGE_TIME = 30;    // 挑战次数
    /// <summary>
    /// Type ID of the main hero. GetFightingHeroes appends it to its result when the formation
    /// lacks it, and level caps use 2999 for this ID against 1999 for every other unit.
    /// </summary>
    public const int HOSTER_ID = 50000;          //主角类型ID
    public enum PayType { PayType_Jungong = 1, PayType_Diamond = 2, PayType_PayToken = 3, PayType_Coin = 4, PayType_HuolongguoJifen = 7 } // 同GlobalDefine.eResourceType: 功勋=Honor 噩梦币=Revial 火龙果积分=AwakeSpell
    /// <summary>
    /// Window in seconds used by the delayed upgrade methods to decide whether a pending level-up
    /// report is still being gathered.
    /// </summary>
    private const float TIME_INTEVAL = 0.9f;

    /// <summary>
    /// Static, so it can be read without the instance; Awake sets it and the shown code never
    /// resets it.
    /// </summary>
    public static bool m_IsCreated = false;

    public delegate void HeroFormateDelegate(int typeID);
    public delegate void UnlockLevelDelegate(int typeID);
    //************装备系统开始
    public EquipmentLogic m_EquipmentLogic;
    //***********装备系统结束

    //************技能解锁系统开始
    public AbilityLogic m_AbilityLogic;
    //************技能解锁系统结束

    //************事件系统开始
    public EventsLogic m_EventsLogic;
    //************事件系统结束

    //************技能系统开始
    public SkillLogic m_SkillLogic;
    //************技能系统结束

    //************PVP系统开始
    public PVPLogic m_PVPLogic;
    //************PVP系统结束

    //************Buff系统开始
    public BuffLogic m_BuffLogic;
    //************Buff系统结束

    //************体力值系统开始
    public SpirtLogic m_SpirtLogic;
    //************体力值系统结束

    public int m_PlayerID;                       // 玩家ID
    /// <summary>
    /// Diamond balance, read from "gems" at login and changed through AddResource and
    /// ConsumeResource.
    /// </summary>
    public ulong m_Gems;                         // 宝石数量
    /// <summary>
    /// Only SetVsMode writes this, which lets mode listeners fire on a change.
    /// </summary>
    private GlobalDefine.VSMode m_VSMode;        // VS模式
    /// <summary>
    /// Backing field of revialValue; it holds the Revial resource.
    /// </summary>
    public ulong m_Revial;
    private bool m_IsInited;            //used Avoid execute awake before login initial.

    /// <summary>
    /// Anti-cheat type that converts implicitly to and from uint; the comparisons, += 1 and the
    /// uint property below depend on that.
    /// </summary>
    private CodeStage.AntiCheat.ObscuredTypes.ObscuredUInt m_GameLevel;       // 主线关卡

    /// <summary>
    /// Read from "offlineCash"; InitData subtracts it from ownCoins right after reading "cash".
    /// </summary>
    public ulong m_OfflineCash;

    public int m_LoginPrize; // 登陆的当天奖励

    /// <summary>
    /// Read from "login_num" in InitData.
    /// </summary>
    public int m_LoginDays; // 登陆的天数

    public string m_PlayerName;       //  玩家名称

    /// <summary>
    /// Wave index inside the current level. SaveProgress raises it by one up to WAVE_MAX and resets
    /// it to 0 when a level is passed.
    /// </summary>
    private uint m_GameWave;                     // 主线关卡 波

    public uint m_GameProgress;

    /// <summary>
    /// Gold balance. Code reads and writes it through ownCoins, and gains go through
    /// BigInteger.UlongAdd rather than plain +.
    /// </summary>
    private ulong m_OwnCoins;

    /// <summary>
    /// AwakeSpell resource, read from "awake_spell_num".
    /// </summary>
    private ulong m_OwnAwkeSpell;
    /// <summary>
    /// Read and written through challengedBoss; SaveProgress clears it when a level is passed.
    /// </summary>
    private bool m_ChallengedBoss = false;

    /// <summary>
    /// HeroLevelUp sets it before a partner upgrade and clientUpgradeCompanion clears it at the
    /// end. While it is set, a further partner upgrade returns false. Clear also resets it.
    /// </summary>
    private bool m_Upgrading;
    /// <summary>
    /// Time.time of the last partner upgrade tap; in this file it is only logged.
    /// </summary>
    public float m_UpgradeTapTime;

    /// <summary>
    /// Read from "random_reward_num" at login.
    /// </summary>
    public int m_ZiplinDaylyShowTimeCount = 0;

    /// <summary>
    /// Holds three flags for recharge gift tiers "1" to "3". A flag is true when the server status
    /// is 1.
    /// </summary>
    public List<bool> m_PurchaseBonusCollectedList = new List<bool>();

    /// <summary>
    /// Always 24 hours after m_LastFreeDrawDatetime. GetRestFreeLotteryTimes counts one extra draw
    /// once this time is before the server's now.
    /// </summary>
    public System.DateTime m_NextFreeDrawDatetime;
    public System.DateTime m_LastFreeDrawDatetime = System.DateTime.Now;
    [System.NonSerialized]
    public BuffInfo m_NewAvatarBuff = new BuffInfo();
    [System.NonSerialized]
    public BuffInfo m_OldAvatarBuff = new BuffInfo();
    [System.NonSerialized]
    public int m_BackPackCapacity = 6;
    /// <summary>
    /// Seven tutorial flags, loaded from the keys Tutor1Finished to Tutor7Finished and checked by
    /// IsAllPassed.
    /// </summary>
    public bool[] m_TutorFinishedArray = new bool[7];
    /// <summary>
    /// Only IsAllPassed sets it, and only to true.
    /// </summary>
    public bool m_AllPassed;
    /// <summary>
    /// InitData sets entry i from the status stored under the price m_PriceArray[i], for i from 0
    /// to 6.
    /// </summary>
    public bool[] m_PurchasedArray = new bool[8];
    /// <summary>
    /// The seven price tiers, also used as JSON keys: index 2 reads recharge_each_status["30"].
    /// </summary>
    public int[] m_PriceArray = new int[] {6,12,30,68,163,328,648};
    /// <summary>
    /// Maps a store product ID to the cash value that PurchaseGems adds to SpentCash. InitData
    /// builds a new dictionary before the Add calls, so a second login does not throw on duplicate
    /// keys.
    /// </summary>
    private Dictionary<string, int> m_GoodsTableDictionary = new Dictionary<string, int>();

    /// <summary>
    /// Read from "avatorid"; ChangeBuff applies the buff for this avatar at login.
    /// </summary>
    public int m_PVPAvatar;
    public int m_PVPAvatarByDiamond;
    public int m_PvpAvatarByHonor;

    /// <summary>
    /// The three card counts choose the free-lottery allowance in GetRestFreeLotteryTimes, with the
    /// highest card tier present taking priority. They are loaded from "cardInfo" at login and
    /// refreshed by GetVIPCardInfo.
    /// </summary>
    public int card1_count;
    public int card2_count;
    public int card3_count;
    public int m_useSkillCount;
    public int m_usedFreeLotteryCount;
    /// <summary>
    /// Only GetVIPCardInfo fills this; the login "cardInfo" block does not read it.
    /// </summary>
    public int m_chanllenge_num;
    public int m_card_level;

    public int mCampBossBuffLevel;
    public bool mDontShowBuySkillPopup;
    public ulong mBossLastHP;
    public int mFactionWarSkillLevel = -1;

    #region - 扩展数据 -
    /// <summary>
    /// The UnitInfo objects of unlocked units; InitHeros adds the partners first and the hoster
    /// last. GetUnitInfoByID looks here before the table. The count is used as the next unlock
    /// order and as the HeroUnlockTable row for unlock costs.
    /// </summary>
    private List<UnitInfo> m_UnlockHeroList = new List<UnitInfo>();
    /// <summary>
    /// Type IDs whose "hadBeenUnlocked" flag was above 0 at login. For these IDs the unlock cost
    /// and cost icon use gold, whatever the unit's own cost type is.
    /// </summary>
    public List<int> m_UnlockFirstHeroIDList = new List<int>();
    /// <summary>
    /// Start adds HOSTER_ID to this list if it is missing.
    /// </summary>
    public List<int> m_InitUnlockHeroIDList = new List<int>();
    /// <summary>
    /// Rebuilt by OnInitPromotionDataList.
    /// </summary>
    public List<PromotionData> mPromotionDataList = new List<PromotionData>();

    /// <summary>
    /// Set from "server_id" only when the login data carries that key.
    /// </summary>
    [System.NonSerialized]
    public int server_id;

    [System.NonSerialized]
    public long m_StandardDate;
    /// <summary>
    /// runStandardTime adds one to this for each game-time second it detects.
    /// </summary>
    [System.NonSerialized]
    public long m_StandardDateNSec;
    /// <summary>
    /// Time.time of the last step of m_StandardDateNSec.
    /// </summary>
    private float standardTimeCheck;

    /// <summary>
    /// Seven login gift statuses, read from the keys "1" to "7".
    /// </summary>
    public List<int> m_LoginGiftStatuList = new List<int>();
    /// <summary>
    /// Seven entries each, one per entry of "scenesInfo", filled by InitLuckyCounts.
    /// </summary>
    public List<int> m_SmallLuckyCountList = new List<int>() ;
    public List<int> m_BigLuckyCountList = new List<int>();

    /// <summary>
    /// The battle formation as an ordered list of type IDs. A unit's index here is its m_StandID.
    /// The whole list is posted to /config/partners/ after each change.
    /// </summary>
    private List<int> m_StandHeroTypeIDList = new List<int>();
    /// <summary>
    /// Caches of the summed base attack per level, used by GetUnitorBaseDPS. The hoster and the
    /// partners read different level-up tables, so each keeps its own cache.
    /// </summary>
    private Dictionary<int, ulong> m_HosterAtkTableCacheDictionary = new Dictionary<int, ulong>();
    private Dictionary<int, ulong> m_HeroAtkTableCacheDictionary = new Dictionary<int, ulong>();
    #endregion






    #region - Public Method -
    #region - System Method -
    //当前VSMode
    public GlobalDefine.VSMode vsMode
    {
        get
        {
            return m_VSMode;
        }
    }

    //设置当前VSMode
    public void SetVsMode(GlobalDefine.VSMode mode, bool isFire = true)
    {
        // Setting the current mode again does nothing, so listeners fire only on a real change,
        // and only when isFire is true.
        if (m_VSMode != mode)
        {
            m_VSMode = mode;
            if (isFire && EventDelegate.IsValid(OnVsModeChanged))
            {
                EventDelegate.Execute(OnVsModeChanged);
            }
        }
    }
    /// <summary>
    /// Marks the object as created but not initialised, so Update stays idle until InitData has
    /// run.
    /// </summary>
    protected override void Awake()
    {
        base.Awake();
        m_IsCreated = true;
        m_IsInited = false;

    }

    //初始化各个系统的Aogic
    private void _InitLogics()
    {
        // InitData calls this on each login, so a new login replaces every logic object created
        // before.
        m_EquipmentLogic = new EquipmentLogic();
        m_AbilityLogic = new AbilityLogic();
        m_EventsLogic = new EventsLogic();
        m_SkillLogic = new SkillLogic();
        m_PVPLogic = new PVPLogic();
        m_BuffLogic = new BuffLogic();
        m_SpirtLogic = new SpirtLogic();
    }


    /// <summary>
    /// Parses the login response. Optional blocks are guarded by Keys.Contains, but "player_id",
    /// "name", "gems", "revial", "game_level", "game_wave", "cash", "awake_spell_num",
    /// "equipments", "skills", "offlineCash", "random_reward_num", "selected_partners", "partners"
    /// and "scenesInfo" are read with no check. Values arrive as JSON and go through ToString and
    /// Parse.
    /// </summary>
    public void InitData(JsonData loginData)
    {
        /////////////////// 初始化字段
        m_GoodsTableDictionary = new Dictionary<string, int>();
        // Product ID to cash value: "dg.tap.gems30" counts 30 toward SpentCash, and "dg.tap.card3"
        // counts 128.
        m_GoodsTableDictionary.Add("dg.tap.gems6", 6);
        m_GoodsTableDictionary.Add("dg.tap.gems12", 12);
        m_GoodsTableDictionary.Add("dg.tap.gems30", 30);
        m_GoodsTableDictionary.Add("dg.tap.gems68", 68);
        m_GoodsTableDictionary.Add("dg.tap.gems163", 163);
        m_GoodsTableDictionary.Add("dg.tap.gems328", 328);
        m_GoodsTableDictionary.Add("dg.tap.gems648", 648);
        m_GoodsTableDictionary.Add("dg.tap.card1", 30);
        m_GoodsTableDictionary.Add("dg.tap.card2", 68);
        m_GoodsTableDictionary.Add("dg.tap.card3", 128);

        // The logic objects must exist before the rest of this method, because ChangeBuff below
        // uses m_BuffLogic and the Init calls further down use the others.
        _InitLogics();
        // Passing false resets the mode to PVE without firing OnVsModeChanged during login.
        SetVsMode(GlobalDefine.VSMode.PVE, false);

        m_PlayerID = int.Parse(loginData["player_id"].ToString());
        m_PlayerName = loginData["name"].ToString();

        /////////////////////
        //player info.
        m_Gems = ulong.Parse(loginData["gems"].ToString());
        m_Revial = ulong.Parse(loginData["revial"].ToString());
        // Assigned through the implicit conversion from uint.
        m_GameLevel = uint.Parse(loginData["game_level"].ToString());
        m_GameWave = uint.Parse(loginData["game_wave"].ToString());

        // Goes through the ownCoins property into m_OwnCoins.
        ownCoins = ulong.Parse(loginData["cash"].ToString());

        m_OwnAwkeSpell = ulong.Parse(loginData["awake_spell_num"].ToString());

        #region - 扩展数据 -
        // The total spent and the three gift statuses are read together. When "recharge_total_num"
        // is present, "recharge_get_gifts_status" must hold the keys "1" to "3".
        if (loginData.Keys.Contains("recharge_total_num"))
        {
            SpentCash = int.Parse(loginData["recharge_total_num"].ToString());
            m_PurchaseBonusCollectedList.Clear();
            for (int i = 0; i < 3; i++)
            {
                int j = i + 1;
                // i = 0 reads the status under "1", and a value of 1 means the gift was collected.
                bool collected = int.Parse(loginData["recharge_get_gifts_status"][j.ToString()].ToString()) == 1;
                m_PurchaseBonusCollectedList.Add(collected);
            }
        }
        if (loginData.Keys.Contains("server_id"))
        {
            server_id = int.Parse(loginData["server_id"].ToString());
        }
        // Without this key the server's current time stands in as the last draw, so the next free
        // draw becomes available 24 hours after this login.
        if (loginData.Keys.Contains("last_free_draw_datetime"))
        {
            m_LastFreeDrawDatetime = GameTools.Parse2DateTime(loginData["last_free_draw_datetime"].ToString());
            m_NextFreeDrawDatetime = m_LastFreeDrawDatetime.Add(new System.TimeSpan(24, 0, 0));
        }
        else
        {
            ZMDebug.LogError("loginData has no 'last_free_draw_datetime'");
            m_LastFreeDrawDatetime = ServerManager.Instance.now;
            m_NextFreeDrawDatetime = m_LastFreeDrawDatetime.Add(new System.TimeSpan(24, 0, 0));
        }

        // Only Tutor1Finished is checked, but all seven Tutor{n}Finished keys are read once it is
        // present.
        if (loginData.Keys.Contains("Tutor1Finished"))
        {
            for (int i = 0; i < 7; i++)
            {
                m_TutorFinishedArray[i] = int.Parse(loginData[string.Format("Tutor{0}Finished", i + 1)].ToString()) == 1 ? true : false;
            }
        }
        // Each statistic takes its running value from "achievement" and its completion value from
        // "achievement_complete"; both objects must hold every key named below.
        if (loginData.Keys.Contains("achievement"))
        {
            Calculator.InitializeStatistics(GlobalDefine.Statistics.TotalGold,
                ulong.Parse(loginData["achievement"]["TotalGold"].ToString()),
                int.Parse(loginData["achievement_complete"]["TotalGold"].ToString()));
            Calculator.InitializeStatistics(GlobalDefine.Statistics.TotalPvpWins,
                ulong.Parse(loginData["achievement"]["TotalPvpWins"].ToString()),
                int.Parse(loginData["achievement_complete"]["TotalPvpWins"].ToString()));
            Calculator.InitializeStatistics(GlobalDefine.Statistics.TotalPvpTimes,
                ulong.Parse(loginData["achievement"]["TotalPvpTimes"].ToString()),
                int.Parse(loginData["achievement_complete"]["TotalPvpTimes"].ToString()));
            Calculator.InitializeStatistics(GlobalDefine.Statistics.TotalMonsterKills,
                ulong.Parse(loginData["achievement"]["TotalMonsterKills"].ToString()),
                int.Parse(loginData["achievement_complete"]["TotalMonsterKills"].ToString()));
            Calculator.InitializeStatistics(GlobalDefine.Statistics.TotalBossKills,
                ulong.Parse(loginData["achievement"]["TotalBossKills"].ToString()),
                int.Parse(loginData["achievement_complete"]["TotalBossKills"].ToString()));
            Calculator.InitializeStatistics(GlobalDefine.Statistics.TotalCriticals,
                ulong.Parse(loginData["achievement"]["TotalCriticals"].ToString()),
                int.Parse(loginData["achievement_complete"]["TotalCriticals"].ToString()));
            Calculator.InitializeStatistics(GlobalDefine.Statistics.TotalChests,
                ulong.Parse(loginData["achievement"]["TotalChests"].ToString()),
                int.Parse(loginData["achievement_complete"]["TotalChests"].ToString()));
            Calculator.InitializeStatistics(GlobalDefine.Statistics.TotalGameHighestLevel,
                ulong.Parse(loginData["achievement"]["TotalGameHighestLevel"].ToString()),
                int.Parse(loginData["achievement_complete"]["TotalGameHighestLevel"].ToString()));
            Calculator.InitializeStatistics(GlobalDefine.Statistics.TotalPlayerHighestLevel,
                ulong.Parse(loginData["achievement"]["TotalPlayerHighestLevel"].ToString()),
                int.Parse(loginData["achievement_complete"]["TotalPlayerHighestLevel"].ToString()));
            Calculator.InitializeStatistics(GlobalDefine.Statistics.TotalPrestiges,
                ulong.Parse(loginData["achievement"]["TotalPrestiges"].ToString()),
                int.Parse(loginData["achievement_complete"]["TotalPrestiges"].ToString()));
            Calculator.InitializeStatistics(GlobalDefine.Statistics.TotalSkillUsed,
                ulong.Parse(loginData["achievement"]["TotalSkillUsed"].ToString()),
                int.Parse(loginData["achievement_complete"]["TotalSkillUsed"].ToString()));
            Calculator.InitializeStatistics(GlobalDefine.Statistics.TotalItemGet,
                ulong.Parse(loginData["achievement"]["TotalItemGet"].ToString()),
                int.Parse(loginData["achievement_complete"]["TotalItemGet"].ToString()));
            Calculator.InitializeStatistics(GlobalDefine.Statistics.TotalTapTimes,
                ulong.Parse(loginData["achievement"]["TotalTapTimes"].ToString()),
                int.Parse(loginData["achievement_complete"]["TotalTapTimes"].ToString()));
            Calculator.InitializeStatistics(GlobalDefine.Statistics.TotalCompanionLevelUps,
                ulong.Parse(loginData["achievement"]["TotalCompanionLevelUps"].ToString()),
                int.Parse(loginData["achievement_complete"]["TotalCompanionLevelUps"].ToString()));
            Calculator.InitializeStatistics(GlobalDefine.Statistics.TotalRevials,
                ulong.Parse(loginData["achievement"]["TotalRevials"].ToString()),
                int.Parse(loginData["achievement_complete"]["TotalRevials"].ToString()));
            Calculator.InitializeStatistics(GlobalDefine.Statistics.TotalHonor,
                ulong.Parse(loginData["achievement"]["TotalHonor"].ToString()),
                int.Parse(loginData["achievement_complete"]["TotalHonor"].ToString()));
        }

        // "login_get_gifts_status" must hold the keys "1" to "7" when "login_num" is present.
        if (loginData.Keys.Contains("login_num"))
        {
            m_LoginDays = int.Parse(loginData["login_num"].ToString());
            m_LoginGiftStatuList.Clear();
            for (int i = 1; i < 8; i++)
            {
                m_LoginGiftStatuList.Add(int.Parse(loginData["login_get_gifts_status"][i.ToString()].ToString()));
            }
        }
        #endregion

        // Entry i is read under the price string m_PriceArray[i], for example "6" for index 0.
        if (loginData.Keys.Contains("recharge_each_status"))
        {
            for (int i = 0; i < 7; i++)
            {
                m_PurchasedArray[i] = int.Parse(loginData["recharge_each_status"][m_PriceArray[i].ToString()].ToString()) == 1 ? true : false;
            }
        }

        // Reads the card counts and usage from "cardInfo"; m_chanllenge_num is not part of this
        // block.
        if (loginData.Keys.Contains("cardInfo"))
        {
            card1_count = int.Parse(loginData["cardInfo"]["card1_count"].ToString());
            card2_count = int.Parse(loginData["cardInfo"]["card2_count"].ToString());
            card3_count = int.Parse(loginData["cardInfo"]["card3_count"].ToString());
            m_useSkillCount = int.Parse(loginData["cardInfo"]["useSkillCount"].ToString());
            m_usedFreeLotteryCount = int.Parse(loginData["cardInfo"]["useRewardCount"].ToString());
            m_card_level = int.Parse(loginData["cardInfo"]["card_level"].ToString());
        }

        // An old avatar of -1 matches no case in _CreateNewBuffinfo, so ChangeBuff only adds the
        // new avatar's buff.
        if (loginData.Keys.Contains("avatorid"))
        {
            m_PVPAvatar = int.Parse(loginData["avatorid"].ToString());
            ChangeBuff(-1, m_PVPAvatar);
            m_PVPAvatarByDiamond = PVP_AVATAR_MEIMO;
            m_PvpAvatarByHonor = PVP_AVATAR_WUYAOWANG;
        }

        // A "buy_package" level of 1 gives 9 slots and 2 gives 12; any other value keeps the
        // default of 6.
        if (loginData.Keys.Contains("buy_package"))
        {
            int buyPackageLevel = int.Parse(loginData["buy_package"].ToString());
            if (buyPackageLevel == 1)
                m_BackPackCapacity = 9;
            else if (buyPackageLevel == 2)
                m_BackPackCapacity = 12;
        }
        ////////////////////////////// 关卡 /////////////////////////////


        m_GameLevel = 0u < m_GameLevel ? m_GameLevel : (ObscuredUInt)1u;

        // The level was raised to at least 1 just above. A wave at or past WAVE_MAX means every
        // wave of that level was cleared, so play resumes at the next level, wave 0: level 5, wave
        // 10 becomes level 6, wave 0.
        if (WAVE_MAX <= m_GameWave)
        {
            m_GameLevel += 1;
            m_GameWave = 0;
        }
        // Reports the level bucket from UmGameLevel; for example, level 37 is reported as "30".
        Umeng.GA.StartLevel(UmGameLevel(m_GameLevel));

        ZMDebug.Log("dev StartLevel:" + m_GameLevel.ToString());

        /////////////////// 装备 ////////////////////////
        m_EquipmentLogic.Init(loginData["equipments"]);

        ///////////////// 技能 //////////////////////
        m_SkillLogic.Init(loginData["skills"]);

        m_OfflineCash = ulong.Parse(loginData["offlineCash"].ToString());

        // The "cash" value parsed above includes the offline earnings, and they are taken out of
        // the balance here.
        ownCoins -= m_OfflineCash;

        m_ZiplinDaylyShowTimeCount = int.Parse(loginData["random_reward_num"].ToString());

        m_BuffLogic.Init();

        // The formation must be loaded before InitHeros, which sets each unit's m_StandID from its
        // index in this list.
        m_StandHeroTypeIDList.Clear();
        // The JSON array text, for example "[101,102]", loses its brackets to become "101,102",
        // which SplitString turns into type IDs.
        string standHeroesString = loginData["selected_partners"].ToJson();
        standHeroesString = standHeroesString.Replace("[", string.Empty);
        standHeroesString = standHeroesString.Replace("]", string.Empty);
        m_StandHeroTypeIDList.AddRange(GameTools.SplitString(standHeroesString, ","));  /////////////

        /////////////////////// 任务 ///////////////////
        m_EventsLogic.Init(loginData);

        //初始化角色        应该放在控制器初始化完成之后， 因为用控制器获取某些数据 开始之前 和初始化之后分开
        InitHeros(loginData);

        // Needs at least seven entries in "scenesInfo".
        InitLuckyCounts(loginData);
        ///// ///移除客户端集合中有的英雄但玩家没有解锁的条目
        int[] uids = GetUnlockHeroIDList();
        // Drops non-positive IDs and IDs of units that are not unlocked. The hoster stays if
        // present, because InitHeros placed it in the unlocked list.
        m_StandHeroTypeIDList = m_StandHeroTypeIDList.FindAll(x => x > 0 && System.Array.IndexOf(uids, x) >= 0);

        // Starts after InitHeros has set the units' spirit values.
        m_SpirtLogic.Init();

        ///// ////PVP一些初始化信息读取/////////////////////////////////////////////////
        m_PVPLogic.Init(loginData);

        // Set last, so Update does not tick any subsystem before every part of the login data has
        // been applied.
        m_IsInited = true;
    }
    /// <summary>
    /// Groups levels into tens for analytics. Levels 0 to 10 give "10", 11 to 19 also give "10"
    /// because of integer division, 20 gives "20" and 37 gives "30".
    /// </summary>
    public string UmGameLevel(uint level)
    {
        string l = "10";
        if (level > 10)
            l = ((level / 10) * 10).ToString();
        return l;
    }

    //点击退出按钮时回到登录界面的函数
    public static void BackLogin()
    {
        // Resets the dialog flag on ServerManager, then loads the scene named "Welcome".
        ServerManager.Instance.mIsShowDialog = false;
        Application.LoadLevel("Welcome");
    }

    //玩家发生作弊行为时强制退出的函数
    public static void QuitGame()
    {
        // Application.Quit has no effect in the editor; it closes the player build.
        Application.Quit();
    }
    #endregion

    #region - 主角与英雄 -
    public int reliveCount
    {
        get
        {
            // The value is the level of the skill with ConfManager.RELIVE_ID, read from SkillLogic
            // rather than kept as a count here.
            SkillInfo reliveSkill = m_SkillLogic.GetSkillInfoByID(ConfManager.RELIVE_ID);
            return reliveSkill.m_Level;
        }
    }
    #region - 服务器数据初始化处理 -
    /// <summary>
    /// "partners" lists each partner and then the hoster as its last element; only the hoster's
    /// "hp" is read. The hoster needs a full recovery when its hp is 0 or less.
    /// </summary>
    private void InitHeros(JsonData loginData)
    {
        // The new, empty list means mainHeroInfo on the next lines finds nothing here and falls
        // back to the TablesManager entry for HOSTER_ID.
        m_UnlockHeroList = new List<UnitInfo>();
        m_UnlockFirstHeroIDList = new List<int>();
        UnitInfo hosterInfo = mainHeroInfo;

        UnitInfo heroInfo = null;
        JsonData partners = loginData["partners"];

        hosterInfo.m_SpirtValue = int.Parse(partners[partners.Count - 1]["hp"].ToString());
        hosterInfo.m_NeedRecoveFull = hosterInfo.m_SpirtValue <= 0;

        for (int i = 0; i < partners.Count - 1; i++)
        {
            int typeID = int.Parse(partners[i]["partner_id"].ToString());
            int level = int.Parse(partners[i]["partner_level"].ToString());
            int spiritval = int.Parse(partners[i]["hp"].ToString());
            // A partner needs a full recovery if the server marks it asleep (sleep == 1) or its hp
            // is 0 or less.
            bool needRecoveryFull = int.Parse(partners[i]["sleep"].ToString()) == 1 || spiritval <= 0;
            int unlocked = int.Parse(partners[i]["hadBeenUnlocked"].ToString());//" 支线完成flag["0:未完成,1:完成]"
            int order = int.Parse(partners[i]["order"].ToString());
            heroInfo = SingletonMonoBehaviour<TablesManager>.Instance.GetUnitInfoByID((uint)typeID);
            if (heroInfo != null)
            {
                // A partner can enter the first-unlocked list even at level 0; only a positive
                // level together with the flag makes it an unlocked unit below.
                if (0 < unlocked)
                {
                    m_UnlockFirstHeroIDList.Add(heroInfo.m_TypeID);
                }

                if (0 < level && 0 < unlocked)
                {
                    heroInfo.m_UnlockOrderID = order;

                    // Partner levels are capped at 1999, for example a stored 2050 becomes 1999.
                    level = Mathf.Min(level, 1999);
                    heroInfo.m_Level = level;
                    heroInfo.m_SpirtValue = spiritval;
                    // m_StandID is -1 when the partner is not in the loaded formation. A partner
                    // in the formation with hp above 0 skips the recovery even when the server
                    // marks it asleep.
                    heroInfo.m_StandID = m_StandHeroTypeIDList.IndexOf(heroInfo.m_TypeID);
                    if (0 <= heroInfo.m_StandID && 0 < spiritval)
                    {
                        needRecoveryFull = false;
                    }
                    heroInfo.m_NeedRecoveFull = needRecoveryFull;

                    m_UnlockHeroList.Add(heroInfo);

                    m_SkillLogic.UnlockSkills(heroInfo);
                }
            }
        }

        // The hoster is added after the partners, so mainHeroInfo and GetUnitInfoByID(HOSTER_ID)
        // now find it in this list.
        m_UnlockHeroList.Add(hosterInfo);

        // The hoster's level is stored as the level of skill 0 in the first "skills" entry.
        int skillID = int.Parse(loginData["skills"][0]["skillID"].ToString());
        int skillLvl = int.Parse(loginData["skills"][0]["skillLevel"].ToString());
        if (skillID == 0)
        {
            // Clamped to the range 1 to 2999: 0 becomes 1 and 3500 becomes 2999. The same value
            // seeds m_LatestPlayerLevel, the server-confirmed level that AntiCheat compares
            // against.
            mainHeroInfo.m_Level = Mathf.Min(Mathf.Max(1, skillLvl), 2999);
            m_LatestPlayerLevel = mainHeroInfo.m_Level;
        }
        mainHeroInfo.m_AtkInterval = 1f;

        Umeng.GA.SetUserLevel(mainHeroInfo.m_Level);
        ZMDebug.Log("dev SetUserLevel first=" + mainHeroInfo.m_Level);
    }
    #endregion
    #region - 内存数据处理与获取 -
    //主角信息
    public UnitInfo mainHeroInfo
    {
        get
        {
            // Before InitHeros runs, this returns the table entry for HOSTER_ID instead of the
            // player's own copy.
            return GetUnitInfoByID(HOSTER_ID);
        }
    }
    //英雄信息
    public UnitInfo GetUnitInfoByID(int typeID)
    {
        // Unlocked units are found in m_UnlockHeroList; otherwise the TablesManager entry is
        // returned, which is null if the table has no such type.
        UnitInfo unitInfo = m_UnlockHeroList.Find(x => x.m_TypeID == typeID);
        if (unitInfo == null)
        {
            unitInfo = SingletonMonoBehaviour<TablesManager>.Instance.GetUnitInfoByID((uint)typeID);
        }
        return unitInfo;
    }
    #endregion

    #endregion

    #region - 关卡处理 -
    //获取当前关卡信息
    public LevelInfo GetCurrentLevelInfo()
    {
        // Looks up the level config using the current main-line level ID.
        return SingletonMonoBehaviour<ConfManager>.Instance.GetLevelInfoByID(currentLevelID);
    }
    //每1波的冲击结束后进行的自动数据保存方法
    public void SaveProgress(bool isPassLevel = false)
    {
        // The wave advances by one and never goes past WAVE_MAX. A passed level resets it to 0 and
        // clears the boss flag. Level, wave and gold then go to the server, which the login answers;
        // the saved wave stays below WAVE_MAX, which the login reads as a beaten boss.
        m_GameWave = (uint)Mathf.Min(WAVE_MAX, m_GameWave + 1);
        if (isPassLevel)
        {
            challengedBoss = false;
            m_GameLevel += 1;
            m_GameWave = 0;
            // The bucket is worked out after the increment, so passing level 19 reports the bucket
            // "20" for level 20.
            Umeng.GA.FinishLevel(UmGameLevel(m_GameLevel));

        }
        else
        {
            Umeng.GA.FailLevel(UmGameLevel(m_GameLevel));
        }
        // Posted with no callback, so the response is not checked.
        ServerManager.Instance.Post("/synchronization/progress/", null, ServerManager.Hash("game_level", currentLevelID, "game_wave", Mathf.Min(WAVE_MAX - 1, (int)currentWaveIndex), "cash", ownCoins));
    }


    //当前打的BOSS
    public bool challengedBoss
    {
        get
        {
            return m_ChallengedBoss;
        }
        set
        {
            m_ChallengedBoss = value;
        }
    }
    //当前主线关卡ID
    public uint currentLevelID
    {
        get
        {
            return m_GameLevel;
        }
    }
    //获取关卡中的波数
    public uint currentWaveIndex
    {
        get
        {
            return m_GameWave;
        }
    }

    //是否可以挑战BOSS
    public bool canChallengeBoss
    {
        get
        {
            // True once the wave index reaches 9. Because SaveProgress caps the wave at WAVE_MAX,
            // it then stays true until the level is passed and the wave returns to 0.
            return (currentWaveIndex + 1) >= WAVE_MAX;
        }
    }
    #endregion

    #region - 英雄上阵管理 -
    //该英雄是否上阵
    public bool IsHeroInBattle(int typeID)
    {
        return m_StandHeroTypeIDList.Contains(typeID);
    }

    public int heroInBattleCount
    {
        get
        {
            // Counts every ID in the formation list, including the hoster if it was placed there.
            return m_StandHeroTypeIDList.Count;
        }
    }

    //布阵
    public void SetHeroInBattle(int typeID, bool inBattle = true)
    {
        ZMDebug.Log("typeID = " + typeID + ", inBattle = " + inBattle);
        // Adding an ID already present, or removing one that is absent, returns before any event
        // or server post.
        if (inBattle && !m_StandHeroTypeIDList.Contains(typeID))
        {
            m_StandHeroTypeIDList.Add(typeID);
        }
        else if (!inBattle && m_StandHeroTypeIDList.Contains(typeID))
        {
            m_StandHeroTypeIDList.Remove(typeID);
        }
        else
            return;
        //************* 上阵时 处理监听函数  

        UnitInfo unitInfoByID = GetUnitInfoByID(typeID);
        if (unitInfoByID != null)
        {
            // The unit's m_StandID becomes its new index. After a removal IndexOf finds nothing
            // and it becomes -1.
            unitInfoByID.m_StandID = m_StandHeroTypeIDList.IndexOf(typeID);
        }

        if (EventDelegate.IsValid(OnReArrageHero))
        {
            EventDelegate.Execute(OnReArrageHero, typeID);
        }

        // The whole ordered formation is posted on each change; the callback ignores the result.
        ServerManager.Instance.Post("/config/partners/", _OnConfPartnerBack, ServerManager.Hash("partner_ids", m_StandHeroTypeIDList),true);
    }

    private void _OnConfPartnerBack(JsonData result)
    {
    }

    //获取上阵英雄ID
    public int[] GetFightingHeroes()
    {
        // 只获取英雄列表中玩家已经解锁的英雄
        int[] ids = GetUnlockHeroIDList();
        // Keeps the formation order but drops IDs that are not unlocked. HOSTER_ID is then added
        // at the end if it is missing, so the result always contains it.
        List<int> ret = m_StandHeroTypeIDList.FindAll(x => System.Array.IndexOf(ids, x) >= 0); /////////////////////////////////

        if (!ret.Contains(HOSTER_ID))
        {
            ret.Add(HOSTER_ID);
        }

        return ret.ToArray();
    }
    //获取解锁英雄的ID列表
    public int[] GetUnlockHeroIDList(bool includeHero = false)
    {
        // After InitHeros the hoster is already in this list. includeHero adds it when it is
        // absent, for example before login data has been applied.
        List<int> idList = new List<int>();
        m_UnlockHeroList.ForEach(x => idList.Add(x.m_TypeID));
        if (includeHero
            && !idList.Contains(HOSTER_ID))
        {
            idList.Add(HOSTER_ID);
        }
        return idList.ToArray();
    }
    #endregion

    #region - 资源管理 -
    //增加金币
    public void AddCoins(ulong coins)
    {
        // Records the TotalGold statistic but fires no OnResourceUpdate event; CoinsUpNotice sends
        // that event separately.
        ownCoins = BigInteger.UlongAdd(ownCoins, coins);
        Calculator.DoStatistics(false, GlobalDefine.Statistics.TotalGold, coins);
    }
    //更新金币
    public void CoinsUpNotice()
    {
        if (EventDelegate.IsValid(OnResourceUpdate))
        {
            EventDelegate.Execute(OnResourceUpdate, GlobalDefine.eResourceType.Gold);
        }
    }

    /// <summary>
    /// Lets callers announce a change to any resource type that they made directly.
    /// </summary>
    public void NoticeResUpdate(GlobalDefine.eResourceType resourceType)
    {
        if (EventDelegate.IsValid(OnResourceUpdate))
        {
            EventDelegate.Execute(OnResourceUpdate, resourceType);
        }
    }

    /// <summary>
    /// Diamond, AwakeSpell and Revial gains fire OnResourceUpdate; Gold and Honor gains do not.
    /// Diamond gains report the amount to Umeng, while Gold, Revial and Honor gains add to the
    /// matching statistic. Any other type is ignored.
    /// </summary>
    public void AddResource(GlobalDefine.eResourceType resType, ulong addNum,
        GlobalDefine.UmengStatistics type = GlobalDefine.UmengStatistics.uNull)
    {
        if (resType == GlobalDefine.eResourceType.Diamond)
        {
            m_Gems += addNum;
            if (EventDelegate.IsValid(OnResourceUpdate))
            {
                EventDelegate.Execute(OnResourceUpdate, GlobalDefine.eResourceType.Diamond);
            }
            // The amount is cast to int for the analytics call.
            Calculator.UmengDoStatistics(type, (int)addNum);
        }
        else if (resType == GlobalDefine.eResourceType.Gold)
        {
            ownCoins = BigInteger.UlongAdd(ownCoins, addNum);
            Calculator.DoStatistics(false, GlobalDefine.Statistics.TotalGold, addNum);

        }
        else if (resType == GlobalDefine.eResourceType.AwakeSpell)
        {
            m_OwnAwkeSpell += addNum;
            if (EventDelegate.IsValid(OnResourceUpdate))
            {
                EventDelegate.Execute(OnResourceUpdate, GlobalDefine.eResourceType.AwakeSpell);
            }

        }
        else if (resType == GlobalDefine.eResourceType.Revial)
        {
            // Goes through the revialValue property into m_Revial.
            revialValue += addNum;

            Calculator.DoStatistics(false, GlobalDefine.Statistics.TotalRevials, addNum);
            if (EventDelegate.IsValid(OnResourceUpdate))
            {
                EventDelegate.Execute(OnResourceUpdate, GlobalDefine.eResourceType.Revial);
            }
        }
        else if (resType == GlobalDefine.eResourceType.Honor)
        {
            m_PVPLogic.m_PVPMedal += addNum;
            Calculator.DoStatistics(false, GlobalDefine.Statistics.TotalHonor, addNum);
        }
    }


    //获取资源数量
    public ulong GetResourceNum(GlobalDefine.eResourceType resType)
    {
        // Returns 0 for any type not handled here.
        if (resType == GlobalDefine.eResourceType.Diamond)
            return m_Gems;
        else if (resType == GlobalDefine.eResourceType.Gold)
            return ownCoins;
        else if (resType == GlobalDefine.eResourceType.AwakeSpell)
            return m_OwnAwkeSpell;
        else if (resType == GlobalDefine.eResourceType.Revial)
            return revialValue;
        else if (resType == GlobalDefine.eResourceType.Honor)
            return m_PVPLogic.m_PVPMedal;
        else
            return 0;
    }

    //消费
    public bool ConsumeResource(GlobalDefine.eResourceType resType, ulong cost,
        GlobalDefine.UmengStatistics type = GlobalDefine.UmengStatistics.uNull)
    {
        // Returns false when the balance is too small and for any type not handled, Revial
        // included; on false nothing changes. Gold and AwakeSpell set GamePlayUI's coin refresh
        // flag, and every branch except Gold also fires OnResourceUpdate.
        if (resType == GlobalDefine.eResourceType.Diamond)
        {
            if (m_Gems >= cost)
            {
                m_Gems -= cost;
                // Reports the spent amount, cast to int, under the analytics key the caller chose.
                Calculator.UmengDoStatistics(type, (int)cost);
                if (EventDelegate.IsValid(OnResourceUpdate))
                {
                    EventDelegate.Execute(OnResourceUpdate, GlobalDefine.eResourceType.Diamond);
                }
                return true;
            }
        }
        else if (resType == GlobalDefine.eResourceType.Gold)
        {
            if (ownCoins >= cost)
            {
                ownCoins -= cost;
                GamePlayUI.Instance.isRefreshCoin = true;
                return true;
            }
        }
        else if (resType == GlobalDefine.eResourceType.AwakeSpell)
        {
            if (m_OwnAwkeSpell >= cost)
            {
                m_OwnAwkeSpell -= cost;
                GamePlayUI.Instance.isRefreshCoin = true;
                if (EventDelegate.IsValid(OnResourceUpdate))
                {
                    EventDelegate.Execute(OnResourceUpdate, GlobalDefine.eResourceType.AwakeSpell);
                }
                return true;
            }
        }
        else if (resType == GlobalDefine.eResourceType.Honor)
        {
            // Reaches this same object through the singleton instance and takes the honor from
            // PVPLogic's medal count.
            if (SingletonMonoBehaviour<PlayerData>.Instance.m_PVPLogic.m_PVPMedal >= cost)
            {
                SingletonMonoBehaviour<PlayerData>.Instance.m_PVPLogic.m_PVPMedal -= cost;
                if (EventDelegate.IsValid(OnResourceUpdate))
                {
                    EventDelegate.Execute(OnResourceUpdate, GlobalDefine.eResourceType.Honor);
                }
                return true;
            }
        }
        return false;
    }

    //检测资源是否不足
    public bool CheckResourceEnough(GlobalDefine.eResourceType resType, ulong cost)
    {
        // Only Diamond, Gold and AwakeSpell are checked; every other type, Honor and Revial
        // included, returns false whatever the balance.
        if (resType == GlobalDefine.eResourceType.Diamond)
        {
            return m_Gems >= cost;
        }
        else if (resType == GlobalDefine.eResourceType.Gold)
        {
            return ownCoins >= cost;
        }
        else if (resType == GlobalDefine.eResourceType.AwakeSpell)
        {
            return m_OwnAwkeSpell >= cost;
        }
        return false;
    }


    #region - private member variables -
    /// <summary>
    /// All gold reads and writes in this class go through this property.
    /// </summary>
    public ulong ownCoins  {  get { return m_OwnCoins; }  set{m_OwnCoins = value;}  }
    #endregion
    #endregion

    #region - 技能管理 -
    void Start()
    {
        // Makes sure the hoster is in the initial unlock list before the first ability notice
        // fires.
        if (!m_InitUnlockHeroIDList.Contains(HOSTER_ID))
        {
            m_InitUnlockHeroIDList.Add(HOSTER_ID);
        }

        AbilityUpdateNotice(-1);
    }

    /// <summary>
    /// The id argument is not used; the notice fires all OnAbilityUnlock listeners.
    /// </summary>
    public void AbilityUpdateNotice(int id)
    {
        if (EventDelegate.IsValid(OnAbilityUnlock))
        {
            EventDelegate.Execute(OnAbilityUnlock);
        }
    }
    #endregion
    #region - 开启之剑 -
    /// <summary>
    /// Resets the run: level 1, wave 0, hoster back to level 1, gold 0, and every partner and
    /// unlocked skill removed. The formation is emptied in memory and in PlayerPrefs.
    /// </summary>
    public void OnReliveNotice()
    {
        // 重置关卡
        uint prevLevel = currentLevelID;
        UnitInfo hoster = mainHeroInfo;
        m_GameLevel = 1;
        m_GameWave = 0;
        hoster.m_Level = 1;
        ownCoins = 0;
        m_UnlockHeroList.Clear();
        m_UnlockHeroList.Add(hoster);

        m_SkillLogic.ClearUnlockSkills();
        m_StandHeroTypeIDList.Clear();
        PlayerPrefs.SetString("StandHeroes", string.Empty);

        // This local variable hides the revialValue property.
        ulong revialValue = SingletonMonoBehaviour<TablesManager>.Instance.GetTableByID<LevelTable>(prevLevel).m_ReliveGold;
        // Goes through AddResource, so the Revial gain also fires OnResourceUpdate and adds to the
        // TotalRevials statistic.
        AddResource(GlobalDefine.eResourceType.Revial, revialValue);

        if (EventDelegate.IsValid(OnReLive))
        {
            EventDelegate.Execute(OnReLive);
        }
        GamePlayUI.Instance.isRefreshCoin = true;
    }
    #endregion

    #region - 队伍伤害计算 -
    public ulong teamDPS
    {
        get
        {
            double dps = 0;
            // Adds dpsShow only for units that are in the formation (m_StandID >= 0), above level
            // 0 and with spirit above 0. The double total is truncated to ulong.
            m_UnlockHeroList.ForEach(x => dps += x.m_StandID >= 0 && 0 < x.m_Level && 0 < x.m_SpirtValue ? x.dpsShow : 0);
            return (ulong)dps;
        }
    }
    #endregion
    #region - 英雄管理 -
    /// <summary>
    /// 菜单红点显示所需的状态
    /// 已解锁：资源足够升级且未满级返回 2，否则返回 0
    /// 未解锁：资源足够解锁返回 1，否则返回 -1
    /// </summary>
    public int CheckUnitorStatus(int typeID)
    {
        // Looks the unit up whether or not it is unlocked; the branch below is chosen by
        // membership in m_UnlockHeroList.
        UnitInfo unitInfo = GetUnitInfoByID(typeID);
        GlobalDefine.eResourceType costType = GlobalDefine.eResourceType.Gold;
        if (m_UnlockHeroList.Exists(x => x.m_TypeID == typeID))
        {
            // 处于已解锁状态的英雄可以升级
            ulong lvUpCost = GetUnitorLevelUpCost(unitInfo.m_TypeID, unitInfo.m_Level, unitInfo.m_TypeID == HOSTER_ID);
            bool enoughCoins = SingletonMonoBehaviour<PlayerData>.Instance.CheckResourceEnough(costType, lvUpCost);
            // Status 2 requires the level to be under the cap: 2999 for the hoster, 1999 for partners.
            if (enoughCoins && ((unitInfo.m_TypeID == HOSTER_ID ? 2999 : 1999) > unitInfo.m_Level))
                return 2;
            else
                return 0;
        }
        // A locked unit that was unlocked before pays its unlock cost in gold; any other locked
        // unit pays in its own m_CostType.
        costType = m_UnlockFirstHeroIDList.Contains(typeID) ? costType : unitInfo.m_CostType;
        // 处于未解锁状态的英雄可以解锁
        ulong cost = GetUnitorLevelUpCost(typeID, 0, typeID == HOSTER_ID);
        if (SingletonMonoBehaviour<PlayerData>.Instance.CheckResourceEnough(costType, cost))
        {
            return 1;
        }
        else
            return -1;
    }
    

    /// <summary>  根据当前拥有的金，英雄等级，以及升级次数，返回是否有这样的钱可以支付  </summary>
    public bool CheckCanLevelUpMore(int typeID, int levelNum)
    {
        UnitInfo unitInfo = GetUnitInfoByID(typeID);

        // A 10-level batch is refused from 9 levels below the cap upward, and any upgrade is refused
        // at the cap: 2999 for the hoster, 1999 for partners.
        int maxLevel = typeID == HOSTER_ID ? 2999 : 1999;
        // Hoster example with a cap of 2999: at level 2990 a 10-level batch is refused, while at
        // 2989 it is allowed and would reach exactly 2999.
        bool isMaxLvel = (maxLevel - 9 <= unitInfo.m_Level && levelNum == 10) || (maxLevel <= unitInfo.m_Level);
        if (isMaxLvel == true) return false;

        // The cost for levelNum levels is summed level by level in GetUnitorLevelUpCost.
        ulong cost = GetUnitorLevelUpCost(typeID, unitInfo.m_Level, typeID == HOSTER_ID, levelNum);

        if ((SingletonMonoBehaviour<PlayerData>.Instance.CheckResourceEnough(GlobalDefine.eResourceType.Gold, cost) == true))
        {
            return true;
        }
        return false;
    }

    /// <summary> 获取升级钱的 图标  </summary>
    public string GetLevelUpCostSpriteName(UnitInfo unitInfo)
    {
        // The resource type, cast to uint, is used as the item ID, so the icon comes from the item
        // table entry with that number.
        GlobalDefine.eResourceType resType = m_UnlockFirstHeroIDList.Contains(unitInfo.m_TypeID)
            ? GlobalDefine.eResourceType.Gold : unitInfo.m_CostType;
        ItemInfo itemInfo = SingletonMonoBehaviour<TablesManager>.Instance.GetItemInfoByID((uint)resType);
        return itemInfo.m_SpriteName;
    }

    //获取英雄升级费用
    public ulong GetUnitorLevelUpCost(int heroID, int level, bool isHoster = false, int upNum = 1)
    {
        UnitInfo unit = GetUnitInfoByID(heroID);

        //未购买时的解锁费用  , 主角用 level = 0 来判断升级时的操作
        if (0 >= level)
        {
            if (unit.m_CostType == GlobalDefine.eResourceType.Gold || m_UnlockFirstHeroIDList.Contains(heroID))
            {
                // The row is the number of units already unlocked, so with the hoster and two
                // partners unlocked the next unlock reads row 3.
                HeroUnlockTable tableByID = SingletonMonoBehaviour<TablesManager>.Instance.GetTableByID<HeroUnlockTable>((uint)m_UnlockHeroList.Count);
                return tableByID.m_Cost;
            }
            else
            {
                return (ulong)unit.m_CostValue;
            }
        }

        double value = 0;
        float costModify = 1;
        if (unit.m_CostType == GlobalDefine.eResourceType.Gold && isHoster == false)
        {
            costModify = SingletonMonoBehaviour<TablesManager>.Instance.GetTableByID<HeroUnlockTable>((uint)unit.m_UnlockOrderID).m_Modify;
        }
        // From level 5 with upNum 3, this adds the costs of levels 6, 7 and 8.
        while (upNum-- > 0)
        {
            level = level + 1;
            // Table rows stop at 1999, so levels above it reuse the cost in row 1999.
            level = Mathf.Clamp(level, 1, 1999);
  
            ulong cost = isHoster ? SingletonMonoBehaviour<TablesManager>.Instance.GetTableByID<HosterLevelupTable>((uint)level).m_Cost
                 : SingletonMonoBehaviour<TablesManager>.Instance.GetTableByID<HeroLevelupTable>((uint)level).m_Cost;


            double step = (double)cost * unit.m_UpgradeCostModify * costModify;
            value += step;
        }
        // The summed cost is truncated to a whole number.
        return (ulong)(value);
    }
    //获取英雄伤害加成数值
    public ulong GetUnitorAtkIncreament(int level, bool isHoster = false)
    {
        // The level is clamped to the range 1 to 1999 before the row lookup, in both tables.
        return isHoster ? SingletonMonoBehaviour<TablesManager>.Instance.GetTableByID<HosterLevelupTable>((uint)Mathf.Clamp(level, 1, 1999)).m_EffAdd
            : SingletonMonoBehaviour<TablesManager>.Instance.GetTableByID<HeroLevelupTable>((uint)Mathf.Clamp(level, 1, 1999)).m_EffAdd;
    }
    //获取英雄基础伤害
    public ulong GetUnitorBaseDPS(int level, bool isHoster = false)
    {
        // Base attack at a level is the sum of the per-level increments from level 1 up to that
        // level. The method walks down to the nearest cached level, adds the increments above it
        // and caches the result. Example: with level 10 cached, asking for 13 returns cache[10]
        // plus the increments for 11, 12 and 13, and then caches 13. A level of 0 or below yields
        // 0.
        ulong atk = 0;
        Dictionary<int, ulong> dictionary = isHoster ? m_HosterAtkTableCacheDictionary : m_HeroAtkTableCacheDictionary;
        int startLvl = level;
        while (!dictionary.ContainsKey(startLvl) && 0 < startLvl)
        {
            startLvl--;
        }
        atk = dictionary.ContainsKey(startLvl) ? dictionary[startLvl] : 0;
        for (int i = startLvl + 1; i <= level; i++)
        {
            atk += GetUnitorAtkIncreament(i, isHoster);
        }
        dictionary[level] = atk;
        return atk;
    }

    //升级
    public bool HeroLevelUp(int typeID)
    {
        // Levels up by one without a callback, discarding the UnitInfo.
        UnitInfo unitInfo = null;
        return HeroLevelUp(typeID, out unitInfo, 1);
    }

    /// <summary>
    /// Unlocks a locked unit, or levels up an unlocked one. The unlock path sets level 1 and full
    /// spirit, charges the unlock cost, posts the unlock for partners and puts the unit into the
    /// formation if there is room. The level-up path needs CheckUnitorStatus to return 2. For the
    /// hoster that path changes nothing and returns true; partners are upgraded on the client at
    /// once, and the server report goes out through the delayed batch.
    /// </summary>
    public bool HeroLevelUp(int typeID, out UnitInfo unitInfo, int lvNum = 1, EventDelegate.Callback<UnitInfo> cb = null)
    {
        JsonData postData = null;

        UnitInfo unLockHeroInfo = m_UnlockHeroList.Find(x => x.m_TypeID == typeID);
        if (unLockHeroInfo == null)
        {
            //如果选择的英雄还没有解锁
        
            unLockHeroInfo = GetUnitInfoByID(typeID);
            unLockHeroInfo.m_Level = 1;
            unitInfo = unLockHeroInfo;
            unitInfo.m_SpirtValue = unitInfo.m_HP;
            // 将英雄的解锁状态更新到服务器
            ulong cost = GetUnitorLevelUpCost(unLockHeroInfo.m_TypeID, 0, typeID == HOSTER_ID);
         
            // The cost above and this order ID both use the unlocked count from before the Add
            // below; taking either afterwards would read the next HeroUnlockTable row.
            int copyOrderID = m_UnlockHeroList.Count;
            m_UnlockHeroList.Add(unLockHeroInfo);
            ConsumeResource(m_UnlockFirstHeroIDList.Contains(typeID) ? GlobalDefine.eResourceType.Gold : unLockHeroInfo.m_CostType, cost, GlobalDefine.UmengStatistics.UmengOutBuyCompanion);
            if (EventDelegate.IsValid(OnUnitUnlock))
            {
                EventDelegate.Execute(OnUnitUnlock);
            }

            if (typeID != PlayerData.HOSTER_ID)
            {
                unitInfo.m_UnlockOrderID = copyOrderID;
                postData = ServerManager.Hash("partner_id", typeID, "order_num", copyOrderID);
                ServerManager.Instance.Post("/partner/unlock/", OnPartenerCallback, postData,true);
            }

            // Room in the formation is the number of formation slots on FightController; when it
            // is full, OnHeroUnlock listeners are told instead.
            if (heroInBattleCount < SingletonMonoBehaviour<FightController>.Instance.formations.Length)
            {
                SetHeroInBattle(typeID, true);
            }
            else if (EventDelegate.IsValid(OnHeroUnlock))
            {
                EventDelegate.Execute(OnHeroUnlock, typeID);
            }
            return true;
        }

        //处于已解锁状态的英雄可以升级
        unitInfo = unLockHeroInfo;
        //如果不满足升级条件
        if (2 != CheckUnitorStatus(typeID))
        {
            return false;
        }
        if (typeID != PlayerData.HOSTER_ID)
        {
            // Refuses a second partner upgrade while one is still being applied.
            if (m_Upgrading)
            {
                return false;
            }
            //标记升级过程中
            m_Upgrading = true;
            // 有足够的钱以供升级
            ulong lvupCost = GetUnitorLevelUpCost(unLockHeroInfo.m_TypeID, unLockHeroInfo.m_Level, typeID == HOSTER_ID, lvNum);

            m_UpgradeTapTime = Time.time;
            ZMDebug.Log("upgrade tapped, time = " + m_UpgradeTapTime);
            // Stamping this time and setting m_ServerUpgrading tells
            // _DelayedServerUpgradeCompanion that a batch is open.
            m_LastUpgradeCompanionTime = Time.time;
            m_ServerUpgrading = true;
            // The report is queued before clientUpgradeCompanion raises the level, so the batch
            // records the level before this upgrade as its starting point.
            _DelayedServerUpgradeCompanion(unLockHeroInfo.m_TypeID, unLockHeroInfo, lvNum, lvupCost, cb);
            clientUpgradeCompanion(unLockHeroInfo, lvNum, lvupCost);
        }
        return true;
    }
    /// <summary>
    /// Only logs when the server result is "0"; it changes no state.
    /// </summary>
    private void OnPartenerCallback(JsonData data)
    {
        if (data != null && data["result"].ToString().Equals("0"))
        {
            ZMDebug.Log("PartenerUnlock Succ!");
        }

    }
    #endregion



    #region - 购买历史 -
    public ulong revialValue
    {
        get
        {
            return m_Revial;
        }
        set
        {
            m_Revial = value;
        }
    }

    /// <summary>
    /// The money that the player has spent on purchasing gems.
    /// Measured with 人民币￥.
    /// </summary>
    public int SpentCash { get; set; }

    /// <summary>
    /// Only product IDs in m_GoodsTableDictionary count. For a known ID, SpentCash grows by the
    /// table's cash value and gems by purchaseAmount, so "dg.tap.gems30" adds 30 to SpentCash; an
    /// unknown ID adds nothing at all.
    /// </summary>
    public void PurchaseGems(string productID, int purchaseAmount)
    {

        int cash = 0;
        if (m_GoodsTableDictionary.TryGetValue(productID, out cash))
        {
            SpentCash += cash;
            AddResource(GlobalDefine.eResourceType.Diamond, (ulong)purchaseAmount);
        }
    }
    #endregion




    #region - pvp -

    public MonsterInfo CreateCampBoss(int bossID, string bossName, ulong bossMaxHP, ulong bossHP)
    {
        // The boss starts with the given HP, which may be below its maximum.
        return new MonsterInfo { hp = bossHP, maxHP = bossMaxHP, m_ID = bossID, m_Name = bossName };
    }

    public MonsterInfo CreatePVPMonster(PlayerInfo playerInfo)
    {
        MonsterInfo info = new MonsterInfo();
        // Current and maximum HP are both set from the opponent's player level.
        ulong hp = Calculator.CalculatePVPBossHP(playerInfo.m_PlayerLevel);
        info.maxHP = hp;
        info.hp = hp;
        info.m_ID = playerInfo.m_BossID;
        info.m_Type = playerInfo.m_ID;
        info.m_Name = playerInfo.m_Name;
        return info;
    }

    #endregion

    #endregion

    #region - Private Method -
    //系统更新接口
    private void Update()
    {
        // Until InitData has finished, the logic objects may not exist, so nothing is ticked.
        if (!m_IsInited)
            return;

        m_SpirtLogic.Update();
        m_SkillLogic.Update();
        m_EventsLogic.Update();
        m_PVPLogic.Update();
        // Called with default arguments each frame; with lvNum 0 these calls can only send a
        // pending batch, never add to it.
        _DelayedServerUpgradeCompanion();
        DelayedServerUpgradePlayer();

        SynchronizeStatistics();


        runStandardTime();
    }

    private void runStandardTime()
    {
        // Advances at most one step per frame, so a single 2.5-second frame adds only 1.
        if (Time.time - standardTimeCheck >= 1f)
        {
            standardTimeCheck = Time.time;
            m_StandardDateNSec += 1;
        }
    }

    #region - report to server -

    //清理系统调度接口数据
    public void Clear()
    {
        // Clears the init flag, the upgrade flags and the listener lists.
        m_IsInited = false;
        m_Upgrading = false;
        m_ServerUpgrading = false;
        OnReLive.Clear();
        OnUnitUnlock.Clear();
        OnAbilityUnlock.Clear();
        OnVsModeChanged.Clear();
        OnReArrageHero.Clear();
        OnSleepInBattle.Clear();
        OnResourceUpdate.Clear();
        OnUnitLevelUp.Clear();
        OnHeroSleep.Clear();
        OnHeroUnlock.Clear();
    }

    /// <summary>
    /// Listener lists fired through EventDelegate.Execute; Clear empties all of them.
    /// </summary>
    public List<EventDelegate<int>> OnReArrageHero = new List<EventDelegate<int>>();
    public List<EventDelegate> OnReLive = new List<EventDelegate>();
    public List<EventDelegate> OnUnitUnlock = new List<EventDelegate>();
    public List<EventDelegate> OnUnitLevelUp = new List<EventDelegate>();
    public List<EventDelegate> OnAbilityUnlock = new List<EventDelegate>();
    public List<EventDelegate> OnVsModeChanged = new List<EventDelegate>();
    public List<EventDelegate<GlobalDefine.eResourceType>> OnResourceUpdate = new List<EventDelegate<GlobalDefine.eResourceType>>();

    public List<EventDelegate<int>> OnSleepInBattle = new List<EventDelegate<int>>();
    public List<EventDelegate> OnHeroSleep = new List<EventDelegate>();

    public List<EventDelegate<int>> OnHeroUnlock = new List<EventDelegate<int>>();
    #endregion

    /// <summary>
    /// Replaces both lists with the luck counts of the first seven "scenesInfo" entries.
    /// </summary>
    private void InitLuckyCounts(JsonData data)
    {
        m_SmallLuckyCountList.Clear();
        m_BigLuckyCountList.Clear();
        for (int i = 0; i < 7; i++)
        {
            m_SmallLuckyCountList.Add(int.Parse(data["scenesInfo"][i]["small_luck_num"].ToString()));
            m_BigLuckyCountList.Add(int.Parse(data["scenesInfo"][i]["big_luck_num"].ToString()));
        }
    }
    #region - 小玩法 -
    /// <summary>
    /// Calls SetHeroInBattle(false) for every configured unit ID. Units not in the formation return
    /// early, so one server post goes out per unit actually removed, the hoster included if it was
    /// in the formation.
    /// </summary>
    public void RetreatAllCompanions()
    {
        UnitInfo tempInfo = null;
        int[] unitIDArray = SingletonMonoBehaviour<ConfManager>.Instance.GetAllUnitIDArray();
        for (int i = 0; i < unitIDArray.Length; i++)
        {
            tempInfo = SingletonMonoBehaviour<PlayerData>.Instance.GetUnitInfoByID(unitIDArray[i]);
            SingletonMonoBehaviour<PlayerData>.Instance.SetHeroInBattle(tempInfo.m_TypeID, inBattle: false);
        }
    }
    #endregion
    #region - Server Data -
    #region - 升级处理策略 -

    /// <summary>
    /// Applies the level-up locally at once: the level rises, the gold is spent, skills are
    /// unlocked and OnUnitLevelUp fires. Clearing m_Upgrading at the end allows the next tap.
    /// </summary>
    private void clientUpgradeCompanion(UnitInfo unitInfo, int lvNum, ulong lvupCost)
    {
        unitInfo.m_Level += lvNum;
        ConsumeResource(GlobalDefine.eResourceType.Gold, lvupCost);
        m_SkillLogic.UnlockSkills(unitInfo);

        if (EventDelegate.IsValid(OnUnitLevelUp))
        {
            EventDelegate.Execute(OnUnitLevelUp);
        }
        m_Upgrading = false;
    }

    /// <summary>
    /// Sends the target level (starting level plus the levels gathered), so several gathered taps
    /// become one request. The callback runs after any response, including a null one.
    /// </summary>
    private void ServerUpgradeCompanion(UnitInfo unitInfo, int beforeLvUpNum, int lvNum, ulong lvupCost, EventDelegate.Callback<UnitInfo> cb = null)
    {
        // A hero starting a batch at level 20 with 11 levels gathered is sent to_level 31.
        JsonData upgradePostData = ServerManager.Hash("partner_id", unitInfo.m_TypeID, "to_level", beforeLvUpNum + lvNum);
        ServerManager.Instance.Post("/upgrade/partner/", (JsonData backData) =>
        {
            if (backData != null && backData["result"].ToString().Equals("0"))
            {
                ZMDebug.Log("time: " + Time.time + ", hero: " + unitInfo.m_Name + ", lvNum: " + lvNum + ", lvupCost: " + lvupCost);
            }
            else if (backData != null)
                ZMDebug.LogError("mycost:" + lvupCost + " nowGolds:" + SingletonMonoBehaviour<PlayerData>.Instance.ownCoins + backData["error"].ToString());

            if (cb != null)
                cb(unitInfo);
        }, upgradePostData, true);
    }
    #endregion
    #region - 延迟上报升级 -
    #region - private delay member -
    /// <summary>
    /// Batch state shared by the companion and player report paths. m_BeforeLvUpNum is -1 when no
    /// batch has a starting level.
    /// </summary>
    private int m_TotalLvUpNum;
    private ulong m_TotalLvUpCost;
    private int m_BeforeLvUpNum = -1;
    private float m_LastUpgradeCompanionTime = 0; // 伙伴升级合并上报的计时
    public float m_LastUpgradePlayerTime = 0; // 主角升级合并上报的计时
    private UnitInfo m_LastUpgradeHero;
    private EventDelegate.Callback<UnitInfo> m_LastUpgradeCallback;
    private bool m_ServerUpgrading = false;     //伙伴
    public bool m_ServerUpgradingPlayer = false;//主角
    #endregion
    private int m_LastHeroTypeID = -1;
    /// <summary>
    /// Traced: HeroLevelUp calls this with lvNum above 0 right after stamping the time and setting
    /// m_ServerUpgrading, so the first branch adds the levels and cost and returns. The next call
    /// from Update has lvNum 0, passes through that branch and sends the gathered batch, then
    /// resets it. With no open batch it returns at once. Taps of 1 and 10 levels on a level-20 hero
    /// inside one frame therefore become a single request for level 31.
    /// </summary>
    private void _DelayedServerUpgradeCompanion(int typeID = -2, UnitInfo hero = null, int lvNum = 0, ulong lvupCost = 0, EventDelegate.Callback<UnitInfo> cb = null)
    {
        // Only the first tap of a batch records the starting level; later taps keep it even though
        // the client level has risen.
        if (m_BeforeLvUpNum == -1 && hero != null)
        {
            m_BeforeLvUpNum = hero.m_Level;
        }

        if ((Time.time - m_LastUpgradeCompanionTime) < TIME_INTEVAL && m_ServerUpgrading)
        {
            if (m_ServerUpgrading || typeID != -2 && m_LastHeroTypeID == typeID)
            {
                if (0 < lvNum)
                {
                    m_TotalLvUpNum += lvNum;
                    m_TotalLvUpCost += lvupCost;
                    m_LastUpgradeHero = hero;
                    m_LastUpgradeCallback = cb;

                    return;
                }
            }
            else if (m_ServerUpgrading || typeID != -2 && m_LastHeroTypeID != typeID)
            {
                if (0 < lvNum)
                {
                    m_LastUpgradeCompanionTime -= TIME_INTEVAL; // reset the flag
                }
            }
        }
        else if ((Time.time - m_LastUpgradeCompanionTime) < TIME_INTEVAL && !m_ServerUpgrading)
        {
            return;
        }
        else if ((Time.time - m_LastUpgradeCompanionTime) >= TIME_INTEVAL && !m_ServerUpgrading)
        {
            return;
        }
        else
        {
            m_LastHeroTypeID = typeID;
        }

        ServerUpgradeCompanion(m_LastUpgradeHero, m_BeforeLvUpNum, m_TotalLvUpNum, m_TotalLvUpCost, m_LastUpgradeCallback);
        // Counts the levels in the batch toward the TotalCompanionLevelUps statistic.
        Calculator.DoStatistics(false, GlobalDefine.Statistics.TotalCompanionLevelUps, (ulong)m_TotalLvUpNum);
        m_TotalLvUpNum = 0;
        m_TotalLvUpCost = 0;
        m_BeforeLvUpNum = -1;
        m_ServerUpgrading = false;
    }

    /// <summary>
    /// Same batching as the companion path, but driven by the public m_LastUpgradePlayerTime and
    /// m_ServerUpgradingPlayer, and it shares the same batch fields. The TotalPlayerHighestLevel
    /// statistic receives the level reached: starting at 50 with 5 levels gathered records 55.
    /// </summary>
    public void DelayedServerUpgradePlayer(int id = -2, UnitInfo unitInfo = null, int lvNum = 0, ulong lvupCost = 0, EventDelegate.Callback<UnitInfo> cb = null)
    {
        if (m_BeforeLvUpNum == -1 && unitInfo != null)
        {
            m_BeforeLvUpNum = unitInfo.m_Level;
        }

        if (TIME_INTEVAL > (Time.time - m_LastUpgradePlayerTime) && m_ServerUpgradingPlayer)
        {
            if (m_ServerUpgradingPlayer || id != -2 && m_LastHeroTypeID == id)
            {
                if (0 < lvNum)
                {
                    m_TotalLvUpNum += lvNum;
                    m_TotalLvUpCost += lvupCost;
                    m_LastUpgradeHero = unitInfo;
                    ZMDebug.Log("1, " + (Time.time - m_LastUpgradeCompanionTime) + ", serverUpgradingPlayer = " + m_ServerUpgradingPlayer);
                    return;
                }
            }
            else if (m_ServerUpgradingPlayer || id != -2 && m_LastHeroTypeID != id)
            {
                if (0 < lvNum)
                {
                    m_LastUpgradePlayerTime -= TIME_INTEVAL; // reset the flag
                }

            }
        }
        else if (TIME_INTEVAL > (Time.time - m_LastUpgradePlayerTime) && !m_ServerUpgradingPlayer)
        {
            return;
        }
        else if (TIME_INTEVAL <= (Time.time - m_LastUpgradePlayerTime) && !m_ServerUpgradingPlayer)
        {
            return;
        }
        else
        {
            // 自动领奖后，升级过快，解锁前最后一个人物不同步问题
            m_LastHeroTypeID = id;
        }

        ZMDebug.Log("4, " + (Time.time - m_LastUpgradeCompanionTime) + ", serverUpgradingPlayer = " + m_ServerUpgradingPlayer);

        _ServerUpgradePlayer(m_LastUpgradeHero, m_BeforeLvUpNum, m_TotalLvUpNum, m_TotalLvUpCost);
        Calculator.DoStatistics(false, GlobalDefine.Statistics.TotalPlayerHighestLevel, (ulong)(m_BeforeLvUpNum + m_TotalLvUpNum));
        m_TotalLvUpNum = 0;
        m_TotalLvUpCost = 0;
        m_BeforeLvUpNum = -1;
        m_ServerUpgradingPlayer = false;


    }


    /// <summary>
    /// The target is clamped to the range 1 to 1999, so 2100 is sent as 1999. On a result of "0"
    /// the unclamped level is stored as the confirmed player level and m_ManuallyUpgraded is set.
    /// </summary>
    private void _ServerUpgradePlayer(UnitInfo unitInfo, int beforeLvUpNum, int lvNum, ulong lvupCost, EventDelegate.Callback<UnitInfo> cb = null)
    {
        int toLevel = beforeLvUpNum + lvNum;
        toLevel = Mathf.Clamp(toLevel, 1, 1999);
        JsonData upgradePostData = ServerManager.Hash("skill_id", 0, "to_level", toLevel);
        ServerManager.Instance.Post("/upgrade/skill/", (JsonData jData) =>
        {
            if (jData != null && jData["result"].ToString().Equals("0"))
            {
                ZMDebug.Log("time: " + Time.time + ", hero: " + unitInfo.m_Name + ", lvNum: " + lvNum + ", lvupCost: " + lvupCost);
                m_LatestPlayerLevel = beforeLvUpNum + lvNum;
                m_ManuallyUpgraded = true;
            }

            if (cb != null)
                cb(SingletonMonoBehaviour<PlayerData>.Instance.mainHeroInfo);
        }, upgradePostData, true);
    }
    #endregion
    #endregion

    /// <summary>
    /// The last hoster level confirmed by the server, set at login and after a successful skill-0
    /// upgrade; AntiCheat compares the local level against it.
    /// </summary>
    [System.NonSerialized]
    public CodeStage.AntiCheat.ObscuredTypes.ObscuredInt m_LatestPlayerLevel;
    [System.NonSerialized]
    public bool m_ManuallyUpgraded;

    //The interval that player level should be check.
    private float m_AntiCheatCheckInteval = 1.5f;
    /// <summary>
    /// Time.time of the last check that passed.
    /// </summary>
    private float m_LastPlayerLevelCheckTime;

    #region - anti - cheat
    private bool m_IfCheated = false;

    private float m_LastSyncTime = 0;
    /// <summary>
    /// Runs at most every 1.5 seconds. A local hoster level more than 41 above the confirmed level
    /// triggers detection, unless an upgrade was just confirmed; in that case the gap may reach
    /// 140. Example: confirmed 100, local 150 gives a gap of 50, which triggers without a confirmed
    /// upgrade and passes with one. Only a passing check stamps the time and clears the flag, so a
    /// tolerated gap is checked again on the next call.
    /// </summary>
    private void AntiCheat()
    {
        if ((Time.time - m_LastPlayerLevelCheckTime) >= m_AntiCheatCheckInteval)
        {
            if ((mainHeroInfo.m_Level - m_LatestPlayerLevel) > 41)
            {
                if (!m_ManuallyUpgraded)
                {
                    _CheatDetected();
                }
                else
                {
                    if ((mainHeroInfo.m_Level - m_LatestPlayerLevel) > 140)
                    {
                        _CheatDetected();
                    }
                }
            }
            else
            {
                m_LastPlayerLevelCheckTime = Time.time;
                m_ManuallyUpgraded = false;
            }
        }
    }

    /// <summary>
    /// Shows a modal dialog whose confirm action calls BackLogin.
    /// </summary>
    private void _CheatDetected()
    {
        ZMDebug.Log("!!!!!!!!!!!Player Level Cheat Detected!!!!!!!!!!!!!!!");
        GamePlayUI.Instance.showDialog(true, "响应时间超时，请重新登录~~\n欢迎你来提供反馈：", delegate()
        {
            BackLogin();
        }, false, 0);
    }

    /// <summary>
    /// A result other than "0", or no response at all, shows a dialog leading back to login and
    /// sets m_IfCheated.
    /// </summary>
    private void _ValidateCheck(JsonData data)
    {
        if (data == null || !data["result"].ToString().Equals("0"))
        {
            if (data != null)
            {
                GamePlayUI.Instance.showDialog(true, data["响应时间超时，请重新登录~~\n欢迎你来提供反馈："].ToString(), delegate()
                {
                    BackLogin();
                }, false, 0);
            }
            else
            {
                GamePlayUI.Instance.showDialog(true, "响应时间超时，请重新登录~~\n欢迎你来提供反馈：", delegate()
                {
                    BackLogin();
                }, false, 0);
            }
            m_IfCheated = true;
        }
    }

    public void SynchronizeStatistics(bool doIt = false)
    {
        // Posts about every 119 seconds when called from Update, or at once when doIt is true.
        // Since m_LastSyncTime starts at 0, the first timed post waits until Time.time passes 119.
        if (119f < Time.time - m_LastSyncTime || doIt)
        {
            //post
            Calculator.PostStatisticsToServer();
            m_LastSyncTime = Time.time;

        }
    }
    #endregion
    #endregion

    //判断任务是否全部完成
    public bool IsAllPassed()
    {
        // Returns false at the first unfinished tutorial; m_AllPassed is set only when all seven
        // are done.
        for (int i = 0; i < 7; i++)
        {
            if (!m_TutorFinishedArray[i])
                return false;
        }
        m_AllPassed = true;
        return true;
    }

    /// <summary>
    /// Builds a BuffInfo for each avatar, adds the new one and removes the old one; an unknown ID
    /// yields null, and that step is skipped. The removed buff is a freshly built object matching
    /// the old avatar, not the instance added earlier.
    /// </summary>
    public void ChangeBuff(int oldAvatar, int newAvatar)
    {
        m_NewAvatarBuff = new BuffInfo();
        m_OldAvatarBuff = new BuffInfo();
        _CreateNewBuffinfo(newAvatar, ref m_NewAvatarBuff);
        _CreateNewBuffinfo(oldAvatar, ref m_OldAvatarBuff);
        if (m_NewAvatarBuff != null)
        {
            ZMDebug.Log("newBuff = " + m_NewAvatarBuff.m_BuffType + ", " + m_NewAvatarBuff.m_Value);
            m_BuffLogic.AddBuff(m_NewAvatarBuff);
        }
        if (m_OldAvatarBuff != null)
        {
            m_BuffLogic.RemoveBuff(m_OldAvatarBuff);
        }
    }

    /// <summary>
    /// ref lets the default case set the caller's field to null.
    /// </summary>
    void _CreateNewBuffinfo(int type, ref BuffInfo buffInfo)
    {
        switch (type)
        {
            case PVP_AVATAR_MEIMO:
                buffInfo.m_BuffType = GlobalDefine.eBuffType.CritalRate;
                buffInfo.m_Value = 30;
                break;
            case PVP_AVATAR_DALUOSI:
                buffInfo.m_BuffType = GlobalDefine.eBuffType.CritalRate;
                buffInfo.m_Value = 30;
                break;
            case PVP_AVATAR_WUYAOWANG:
                buffInfo.m_BuffType = GlobalDefine.eBuffType.AvoidRate;
                buffInfo.m_Value = 30;
                break;
            default:
                buffInfo = null;
                break;
        }
    }




    /// <summary>
    /// The card fields change only when the response arrives; a null response leaves them as they
    /// were.
    /// </summary>
    public void GetVIPCardInfo()
    {
        ServerManager.Instance.Get("/player/card/",
            (JsonData paras) =>
            {
                if (paras != null)
                {
                    card1_count = int.Parse(paras["data"]["card1_count"].ToString());
                    card2_count = int.Parse(paras["data"]["card2_count"].ToString());
                    card3_count = int.Parse(paras["data"]["card3_count"].ToString());
                    m_useSkillCount = int.Parse(paras["data"]["useSkillCount"].ToString());
                    m_usedFreeLotteryCount = int.Parse(paras["data"]["useRewardCount"].ToString());
                    m_chanllenge_num = int.Parse(paras["data"]["chanllenge_num"].ToString());
                    m_card_level = int.Parse(paras["data"]["card_level"].ToString());
                }
            }, null, true
        );
    }

    /// <summary>
    /// Rebuilds the promotion list from data["data"]. Begin and end times and the everyday flag
    /// stay as strings, and each entry's goods are parsed into their own list.
    /// </summary>
    public void OnInitPromotionDataList(JsonData data)
    {
        JsonData promotionDataList = data["data"];
        mPromotionDataList.Clear();
        for (int i = 0; i < promotionDataList.Count; i++)
        {
            PromotionData promotionData = new PromotionData();
            promotionData.mCondition = long.Parse(promotionDataList[i]["condition"].ToString());
            promotionData.mType = int.Parse(promotionDataList[i]["type"].ToString());
            JsonData goodsDataList = promotionDataList[i]["goods"];
            for (int j = 0; j < goodsDataList.Count; j++)
            {
                PromotionData.GoodsData goodsData = new PromotionData.GoodsData();
                goodsData.mCount = long.Parse(goodsDataList[j]["count"].ToString());
                goodsData.mItem = int.Parse(goodsDataList[j]["item"].ToString());
                promotionData.mGoodsDataList.Add(goodsData);
            }
            promotionData.mEndTime = promotionDataList[i]["endtime"].ToString();
            promotionData.mContent = promotionDataList[i]["content"].ToString();
            promotionData.mBeginTime = promotionDataList[i]["begintime"].ToString();
            promotionData.mTitle = promotionDataList[i]["title"].ToString();
            promotionData.mID = int.Parse(promotionDataList[i]["id"].ToString());
            promotionData.mCompleteCount = int.Parse(promotionDataList[i]["complete_count"].ToString());
            promotionData.mMaxCount = int.Parse(promotionDataList[i]["max_count"].ToString());
            promotionData.mEveryDay = promotionDataList[i]["everyday"].ToString();
            mPromotionDataList.Add(promotionData);
        }
    }


    /// <summary>
    /// The base comes from the highest card tier owned: 5, 3 or 1 draws minus those used, so with
    /// card2 and one draw used it is 2. One more draw is added when the next free draw time is
    /// before the server's now, unless onlyCheckVIP is set; the result can be negative.
    /// </summary>
    public int GetRestFreeLotteryTimes(bool onlyCheckVIP = false)
    {
        int lotteryTimes = 0;
        if (card3_count > 0)
        {
            lotteryTimes = 5 - m_usedFreeLotteryCount;
        }
        else if (card2_count > 0)
        {
            lotteryTimes = 3 - m_usedFreeLotteryCount;
        }
        else if (card1_count > 0)
        {
            lotteryTimes = 1 - m_usedFreeLotteryCount;
        }
        if (!onlyCheckVIP)
        {
            int nextFreeDrawVsNow = m_NextFreeDrawDatetime.CompareTo(ServerManager.Instance.now);
            if (nextFreeDrawVsNow < 0)
            {
                lotteryTimes += 1;
            }
        }
        return lotteryTimes;
    }

    private void OnApplicationPause(bool pauseStatus)
    {
        // The null check covers a pause that happens before InitData has created the logic objects.
        if (pauseStatus == true && m_SpirtLogic != null)
        {
            // Syncs only when the application pauses, not when it resumes.
            ZMDebug.Log("=============== Game paused! ================");
            m_SpirtLogic.SyncChararctorEnergy();
        }
    }

    private void OnApplicationQuit()
    {
        ZMDebug.Log("=============== Game Quited! ================");
        // Skipped if InitData never created the logic objects.
        if (m_SpirtLogic != null)
        {
            m_SpirtLogic.SyncChararctorEnergy();
        }
    }
}
