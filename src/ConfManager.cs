/*
 * Singleton component that holds inspector-assigned prefabs and config lists, and builds level
 * data from TablesManager. At Start it loads the tables and sorts monster IDs into a monster pool
 * and a boss pool by monster type. GetLevelInfoByID maps a level ID to a scene row and map, picks
 * a boss by stage, fills ten random monsters with level-scaled HP and coins, and caches the
 * result. Start must run before any level is created, because the monster pool it fills is drawn
 * from. Other members clone prefabs, roll level drops, play tap sounds and show error codes on
 * test labels.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

public class ConfManager : SingletonMonoBehaviour<ConfManager> {
	public List<Unitor> m_HeroList = new List<Unitor>();
	public UnityEngine.Vector2[] m_Skill2RangeArray = new UnityEngine.Vector2[]{new UnityEngine.Vector2(1.0f, 1.0f), new UnityEngine.Vector2(100.0f, 100.0f)};
	public List<MonsterUnitor> m_MonsterList = new List<MonsterUnitor>();
	public List<AbilityInfo> m_AblitiyInfoList = new List<AbilityInfo>();
	public List<MapInfo> m_MapInfoList = new List<MapInfo>();
    
    private bool m_TutorialReset = false;
    public bool retestTutorial {
        get;
        set;
    }

	private const int PREMAP_LEVELS = 5;
	/// <summary>
	/// Boss and monster ID pools filled in Start; the monster pool feeds the random monsters of
	/// each new level.
	/// </summary>
	private List<int> m_BossIDRandomList = new List<int>();
	private List<int> m_MonsterIDRandomList = new List<int>();

	public List<UIAtlas> m_AtlasList;
	public GameObject m_EffectLabelPrefabGO;
	public GameObject m_GoldCollectingNumberGO;
	public GameObject m_CoinsDropPrefabGO;
	public GameObject m_EffectSleepPrefabGO;
	public GameObject m_EffectSpwanPrefabGO;
	public GameObject m_EffectCompanionLeaveSceneGO;
	public GameObject m_EffectCompanionUpgradeGO;
	public GameObject m_EffectItemUpgradeGO;
	public GameObject m_EffectSalvageItemGO;
	public GameObject m_EffectDiamondDisappearGO;
	public GameObject m_ShadowPrefabGO;
    public GameObject m_HitRangePrefabGO;
    public GameObject m_EffectPVPRewardPrefabGO;
	public GameObject m_EffectPlayerPrestageGO;
    public GameObject m_ZiplinNChestGO;
    public GameObject m_OfflineCashCoinGO;
    public GameObject m_DiamondDropGO;
    [System.NonSerialized] public GameObject m_TopLeftMenuGO;
    public GameObject[] m_TweenCureGOArray;

	/// <summary>
	/// Hero IDs other than the hoster, filled once on the first GetAllUnitIDArray call.
	/// </summary>
	private List<int> m_HeroIDList = new List<int>();
	public const int PVP_LIMIT_LEVEL = 40;
    public const float MAX_CHALLENGE_CD = 300.0f;
	public const int RELIVE_LEVEL_MAX = 80;
	public const int RELIVE_ID = 7;

	public int m_LuckType = 0;

	/// <summary>
	/// Hero ID to hero type, filled together with m_HeroIDList so every listed ID has an entry.
	/// </summary>
	private Dictionary<int, int> m_HeroCategoryDictionary = new Dictionary<int, int>();
	/// <summary>
	/// Every built level is kept here and never removed, so repeat lookups return the same object
	/// with the same random monsters.
	/// </summary>
	private List<LevelInfo> m_CacheLevelInfoList = new List<LevelInfo>();

    protected override void Awake()
    {
        // Tutorial retest flags are reset on every Awake, so a retest must be requested again each
        // run.
        base.Awake();
        retestTutorial = false;
        m_TutorialReset = false;
    }

    UnitInfo m_HosterInfo = null;
    public UnitInfo hosterInfo 
	{
		get {
			// The hoster's unit info is loaded from the tables on first access and reused
			// afterwards.
			if (m_HosterInfo == null)
			{
				m_HosterInfo = TablesManager.Instance.GetUnitInfoByID(PlayerData.HOSTER_ID);
			}

			return m_HosterInfo;
		}
	}

	private void Start()
	{
		TablesManager.Instance.InitTables();

		m_BossIDRandomList.Clear();
		m_MonsterIDRandomList.Clear();

        Dictionary<uint, MonsterTable> monsterTableDictionary = TablesManager.Instance.GetMonsterTableDictionary();
        
        // Type 0 goes into both pools, type 1 only into the monster pool, and type 2 only into the
        // boss pool; other types are skipped.
        foreach ( KeyValuePair<uint, MonsterTable> kv in monsterTableDictionary)
        {
            if (kv.Value.m_Type == 0)
            {
                m_MonsterIDRandomList.Add((int)kv.Key);
                m_BossIDRandomList.Add((int)kv.Key);
            }
            else if (kv.Value.m_Type == 1)
            {
                m_MonsterIDRandomList.Add((int)kv.Key);
            }
            else if (kv.Value.m_Type == 2)
            {
                m_BossIDRandomList.Add((int)kv.Key);
            }
        }
	}

    /// <summary>
    /// A filterID of 0 returns the player's unlocked heroes without the hoster; any other value
    /// returns all known heroes whose hero type equals filterID.
    /// </summary>
    public int[] GetAllUnitIDArray(int filterID = 0)
	{
		// The list is only built while empty, so a hero table change after the first call is not
		// picked up.
		if (m_HeroIDList == null || m_HeroIDList.Count == 0)
		{
			m_HeroCategoryDictionary.Clear();

            Dictionary<uint, HeroTable> heroTableDictionary = TablesManager.Instance.GetHeroTableDictionary();
			foreach (KeyValuePair<uint, HeroTable> kv in heroTableDictionary)
            {
                if (kv.Key != PlayerData.HOSTER_ID)
                {
                    m_HeroIDList.Add((int)kv.Key);
                    m_HeroCategoryDictionary[(int)kv.Key] = (int)kv.Value.m_HeroType;
                }
            }
		}

		List<int> tempList;

		if (filterID == 0)
		{
			tempList = new List<int>(PlayerData.Instance.GetUnlockHeroIDList(false));
			tempList = tempList.FindAll( x => x != PlayerData.HOSTER_ID);
		}
		else
		{
			tempList = m_HeroIDList.FindAll( x => m_HeroCategoryDictionary[x] == filterID);
		}

		return tempList.ToArray();
	}

	public int[] abilityIDArray
	{
		get {
			List<int> ids = new List<int>();
			// A new array is built on every read, in list order.
			m_AblitiyInfoList.ForEach(x => ids.Add(x.m_AbilityID));
			return ids.ToArray();
		}
	}

	public AbilityInfo GetAbilityInfoByID(int abilityID)
	{
		// Returns the first match, or null when no ability has this ID.
		return m_AblitiyInfoList.Find(x => x.m_AbilityID == abilityID);
	}

	public UnitInfo GetUnitInfoByID(int typeID)
	{
        // The hoster is served from the cached property instead of a new table lookup.
        if (typeID == PlayerData.HOSTER_ID)
        {
            return this.hosterInfo;
        }

        return TablesManager.Instance.GetUnitInfoByID((uint)typeID);
	}

	public LevelInfo GetLevelInfoByID(uint levelID)
	{
		LevelInfo cachedInfo = m_CacheLevelInfoList.Find(x => x.m_ID == levelID);
		if (cachedInfo != null)
		{
			return cachedInfo;
		}

		return _CreateNewLevelInfo(levelID);
	}

	public uint Level2SceneID(uint levelID)
	{
		// Player ID plus relive count, mod 10, picks the scene column, so players and relive runs
		// see different scene orders; each row's scene array needs ten entries.
		int sceneIndex = (PlayerData.Instance.m_PlayerID + PlayerData.Instance.reliveCount) % 10;

		// Levels wrap every 1000, with 0 treated as 1. For example, 1000 becomes 1 and uses table
		// row 0, 1006 becomes 6 and uses row 1, so every five levels share a row.
		levelID %= 1000u;
		if (levelID == 0u)
		{
			levelID++;
		}

		uint tableID = (levelID - 1u) / 5u;
		return (uint)TablesManager.Instance.GetTableByID<Level2SceneTable>(tableID).m_SceneArray[sceneIndex];
	}

	private LevelInfo _CreateNewLevelInfo(uint levelID)
	{
		// Stage is the position 1 to 5 within a group of five. For example, level 10 gives 0,
		// which becomes stage 5.
		uint stage = levelID % 5u;
		if (stage == 0u)
		{
			stage = 5u;
		}

		uint sceneID = Level2SceneID(levelID);
		MapInfo mapInfo = TablesManager.Instance.GetMapInfoByID(sceneID);

		LevelInfo levelInfo = new LevelInfo();
		levelInfo.m_ID = levelID;
		levelInfo.m_BGName = mapInfo.m_PrefabID;
		// For example, scene 2 at stage 3 gives "bg3-3".
		levelInfo.m_IconName = "bg" + (sceneID + 1u) + "-" + stage;
		levelInfo.m_MapFogColor = mapInfo.m_MapFogColor;
		levelInfo.m_MapFogDensity = mapInfo.m_MapFogDensity;
		levelInfo.m_MapFogEndDistance = mapInfo.m_MapFogEndDistance;
		levelInfo.m_DropID = mapInfo.m_DropID;
		levelInfo.m_MapName = mapInfo.m_Name;

		int bossID;
		// Stages 1 and 3 use minor boss 0, stages 2 and 4 use minor boss 1, and stage 5 uses the
		// big boss.
		if (stage == 1u || stage == 3u)
		{
			bossID = mapInfo.m_MinBoss0;
		}
		else if (stage == 2u || stage == 4u)
		{
			bossID = mapInfo.m_MinBoss1;
		}
		else
		{
			bossID = mapInfo.m_BigBoss;
		}

		MonsterInfo bossInfo = TablesManager.Instance.GetMonsterInfoByID((uint)bossID);
		// The table values are overwritten: challenge cooldown is set to 30, and HP and coins are
		// scaled from the level ID.
		bossInfo.m_ChallengeCD = 30;
		bossInfo.maxHP = Calculator.CalculateBossHP(levelID);
		bossInfo.hp = bossInfo.maxHP;
		bossInfo.m_InitCoins = Calculator.CalculateBossCoins(levelID);
		levelInfo.m_MonsterInfoBoss = bossInfo;

		levelInfo.m_MonsterInfoArray = new MonsterInfo[10];
		ulong monsterCoins = Calculator.CalculateMonsterCoins(levelID);
		ulong monsterHP = Calculator.CalculateMonsterHP(levelID);

		// All ten monsters share one HP and coin value. The IDs are drawn independently, so
		// repeats can occur.
		for (int i = 0; i < levelInfo.m_MonsterInfoArray.Length; i++)
		{
			// The integer Random.Range excludes its max. This indexes the pool, so an empty pool
			// throws here.
			int monsterID = m_MonsterIDRandomList[UnityEngine.Random.Range(0, m_MonsterIDRandomList.Count)];
			MonsterInfo monsterInfo = TablesManager.Instance.GetMonsterInfoByID((uint)monsterID);
			monsterInfo.maxHP = monsterHP;
			monsterInfo.hp = monsterHP;
			monsterInfo.m_InitCoins = monsterCoins;
			levelInfo.m_MonsterInfoArray[i] = monsterInfo;
		}

		m_CacheLevelInfoList.Add(levelInfo);
		return levelInfo;
	}

	//CreateMonster
	public MonsterUnitor CreateMonster(int id, Transform container)
	{
		MonsterUnitor monsterPrefab = m_MonsterList.Find( x => x.monsterID == id);

        // An unknown id is only logged; monsterPrefab.gameObject below then throws on null.
        if (null == monsterPrefab)
        {
            ZMDebug.LogError("monsterID:[" + id + "]");
        }

		return this.Clone<MonsterUnitor> (monsterPrefab.gameObject, container);
	}

	public T Clone<T>(string id, Transform container = null) where T : Component
	{
		// Loads the prefab by Resources path. A path that does not resolve gives null, and the
		// overload below then returns null.
		GameObject prefabGO = Resources.Load<GameObject>(id);
		return this.Clone<T>(prefabGO, container);
	}

	public T Clone<T>(GameObject prefabGO, Transform container = null) where T : Component
	{
		if (null == prefabGO)
		{
			return null;
		}

		GameObject instance = (GameObject) GameObject.Instantiate(prefabGO);
		// The local scale is reset after parenting so the clone takes on the container's scale. A
		// null container leaves it at the scene root.
		instance.transform.parent = container;
		instance.transform.localScale = UnityEngine.Vector3.one;
		// Returns the root's component of type T, or null if the clone has none.
		return instance.GetComponent<T>();
	}

	//用于精确的关卡相关物品掉落
	public EquipInfo GenerateLevelDropItem(bool isBuy, int dropLevel = 99999, int itemID = -1)
	{
        uint levelID = (uint)dropLevel;

        // 99999 is the marker for the player's current level.
        if (dropLevel == 99999)
		{
			levelID = SingletonMonoBehaviour<PlayerData>.Instance.currentLevelID;
		}

		// An itemID of -1 asks for a roll for this level, which the luck adjustment may then
		// change. If the result is still -1, there is no drop and null is returned.
		if (itemID == -1)
		{
			itemID = Calculator.calEquipDropItemID(levelID, isBuy);
            itemID = Calculator.CalculateLuck(itemID);
        }

		if (itemID == -1)
		{
			return null;
		}

		return TablesManager.Instance.GetEquipInfoByID((uint)itemID);
	}

	public void PlayTapButtonSound(int type = 0)
	{
		// Type 0 plays the first tap sound. Any other value plays the second.
		if (type == 0)
		{
			AudioManager.Instance.PlayAudio(GlobalDefine.AudioType.TapButton1);
		}
		else
		{
			AudioManager.Instance.PlayAudio(GlobalDefine.AudioType.TapButton2);
		}
	}

    private void _RetestTutor()
    {
        // Runs only once per instance, and only after retestTutorial is set. It clears all five
        // tutorial-finished flags.
        if (retestTutorial && !m_TutorialReset)
        {
            m_TutorialReset = true;
            PlayerPrefs.SetInt("Tutor1Finished", 0);
            PlayerPrefs.SetInt("Tutor2Finished", 0);
            PlayerPrefs.SetInt("Tutor3Finished", 0);
            PlayerPrefs.SetInt("Tutor4Finished", 0);
            PlayerPrefs.SetInt("Tutor5Finished", 0);
        }
    }
    
    public void DisplayErrorCode(int errorCode = 0)
    {
        // An errorCode of 0 clears both test labels. Otherwise they show the code, and a label
        // missing from the scene is skipped.
        GameObject labelSceneZeroGO = GameObject.Find("TestLabelScene0");
        GameObject labelSceneOneGO = GameObject.Find("TestLabelScene1");

        if (null != labelSceneZeroGO)
        {
            UILabel sceneZeroLabel = labelSceneZeroGO.GetComponent<UILabel>();
            sceneZeroLabel.text = (0 == errorCode) ? string.Empty : "errorCode : " + errorCode;
        }

        if (null != labelSceneOneGO)
        {
            UILabel sceneOneLabel = labelSceneOneGO.GetComponent<UILabel>();
            sceneOneLabel.text = (0 == errorCode) ? string.Empty : "errorCode : " + errorCode;
        }
    }
}
