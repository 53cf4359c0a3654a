/*
 * Loads 24 configuration tables, each a dictionary from uint row ID to a row object, and answers
 * lookups over them. InitTables fills every dictionary through FileHelper.Deserialize, using the
 * row class's name, then unloads unused assets and forces a garbage collection; before it runs,
 * every lookup returns null. GetTableByID picks a dictionary by matching typeof(T).Name against
 * the name constants, and the Get...Info methods copy chosen columns of one row into a new info
 * object. GetEquipInfoByID chains both, reading SetTable through GetTableByID and buffs through
 * GetBuffInfoByID. Lookups return null when no row matches.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using System.Xml.Serialization;

public class TablesManager : SingletonMonoBehaviour<TablesManager> {

    #region Key-value


    /// <summary>
    /// Each value must equal its row class's name exactly, spelling included, because GetTableByID
    /// switches on typeof(T).Name and _DeserializeTable loads the resource named by typeof(T).Name;
    /// renaming a class without its constant makes GetTableByID return null for every ID of that
    /// type.
    /// </summary>
    public const string ACHIEVEMENT_TABLE = "AchievementTable";
    public const string DRAW_REWARD_TABLE = "DrawRewardTable";
    public const string EQUIPMENT_DEPUT_BUFF_TABLE = "EquipmentDeputbuffTable";
    public const string EQUIPMENTS_TABLE = "EquipmentsTable";
    public const string EQUIPMENT_UPGRADE_QUALITY_TABLE = "EquipmentUpgradeQualityTable";
    public const string EQUIPMENT_UPGRADE_TEMPLATE_TABLE = "EquipmentUpgradeTemplateTable";
    public const string EVENTS_TABLE = "EventsTable";
    public const string GLOBA_CONF_TABLE = "GlobaConfTable";
    public const string HERO_LEVELUP_TABLE = "HeroLevelupTable";
    public const string HERO_SKILL_TABLE = "HeroSkillTable";
    public const string HERO_TABLE = "HeroTable";
    public const string HERO_UNLOCK_TABLE = "HeroUnlockTable";
    public const string HOSTER_LEVELUP_TABLE = "HosterLevelupTable";
    public const string ITEM_BUFF_TABLE = "ItemBuffTable";
    public const string ITEM_DROP_TABLE = "ItemDropTable";
    public const string LANG_TABLE = "LangTable";
    public const string LEVEL2SCENE_TABLE = "Level2SceneTable";
    public const string LEVEL_TABLE = "LevelTable";
    public const string MONSTER_TABLE = "MonsterTable";
    public const string OPEN_SERVER_TABLE = "OpenServerTable";
    public const string PVP_TIMER_REWARD_TABLE = "PVPTimerRewardTable";
    public const string PVP_SHOP_TABLE = "PVPShopTable";
    public const string SCENE_LOOTABLE_ITEMS_TABLE = "SceneLootableItemsTable";
    public const string SET_TABLE = "SetTable";
    /// <summary>
    /// Holds the 24 names in the same order as the indices in m_TableIndexDictionary, so entry n
    /// here is the table that dictionary maps to n; adding a table means keeping both in step with
    /// the constants, fields, InitTables and GetTableByID.
    /// </summary>
    public string[] m_TableArray = {
        TablesManager.ACHIEVEMENT_TABLE,
        TablesManager.DRAW_REWARD_TABLE,
        TablesManager.EQUIPMENT_DEPUT_BUFF_TABLE,
        TablesManager.EQUIPMENTS_TABLE,
        TablesManager.EQUIPMENT_UPGRADE_QUALITY_TABLE,
        TablesManager.EQUIPMENT_UPGRADE_TEMPLATE_TABLE,
        TablesManager.EVENTS_TABLE,
        TablesManager.GLOBA_CONF_TABLE,
        TablesManager.HERO_LEVELUP_TABLE,
        TablesManager.HERO_SKILL_TABLE,
        TablesManager.HERO_TABLE,
        TablesManager.HERO_UNLOCK_TABLE,
        TablesManager.HOSTER_LEVELUP_TABLE,
        TablesManager.ITEM_BUFF_TABLE,
        TablesManager.ITEM_DROP_TABLE,
        TablesManager.LANG_TABLE,
        TablesManager.LEVEL2SCENE_TABLE,
        TablesManager.LEVEL_TABLE,
        TablesManager.MONSTER_TABLE,
        TablesManager.OPEN_SERVER_TABLE,
        TablesManager.PVP_TIMER_REWARD_TABLE,   
        TablesManager.PVP_SHOP_TABLE,
        TablesManager.SCENE_LOOTABLE_ITEMS_TABLE,
        TablesManager.SET_TABLE
    };
    #endregion

    #region Data
    /// <summary>
    /// One dictionary per table, keyed by row ID; these empty instances only serve until
    /// InitTables, which clears each one and replaces the field with the deserialized dictionary.
    /// </summary>
    private Dictionary<uint, AchievementTable> m_AchievementTableDictionary = new Dictionary<uint, AchievementTable>();
    private Dictionary<uint, DrawRewardTable> m_DrawRewardTableDictionary = new Dictionary<uint, DrawRewardTable>();
    private Dictionary<uint, EquipmentDeputbuffTable> m_EquipmentDeputbuffTableDictionary = new Dictionary<uint, EquipmentDeputbuffTable>();
    private Dictionary<uint, EquipmentsTable> m_EquipmentsTableDictionary = new Dictionary<uint, EquipmentsTable>();
    private Dictionary<uint, EquipmentUpgradeQualityTable> m_EquipmentUpgradeQualityTableDictionary = new Dictionary<uint, EquipmentUpgradeQualityTable>();
    private Dictionary<uint, EquipmentUpgradeTemplateTable> m_EquipmentUpgradeTemplateTableDictionary = new Dictionary<uint, EquipmentUpgradeTemplateTable>();
    private Dictionary<uint, EventsTable> m_EventsTableDictionary = new Dictionary<uint, EventsTable>();
    private Dictionary<uint, GlobaConfTable> m_GlobaConfTableDictionary = new Dictionary<uint, GlobaConfTable>();
    private Dictionary<uint, HeroLevelupTable> m_HeroLevelupTableDictionary = new Dictionary<uint, HeroLevelupTable>();
    private Dictionary<uint, HeroSkillTable> m_HeroSkillTableDictionary = new Dictionary<uint, HeroSkillTable>();
    private Dictionary<uint, HeroTable> m_HeroTableDictionary = new Dictionary<uint, HeroTable>();
    private Dictionary<uint, HeroUnlockTable> m_HeroUnlockTableDictionary = new Dictionary<uint, HeroUnlockTable>();
    private Dictionary<uint, HosterLevelupTable> m_HosterLevelupTableDictionary = new Dictionary<uint, HosterLevelupTable>();
    private Dictionary<uint, ItemBuffTable> m_ItemBuffTableDictionary = new Dictionary<uint, ItemBuffTable>();
    private Dictionary<uint, ItemDropTable> m_ItemDropTableDictionary = new Dictionary<uint, ItemDropTable>();
    private Dictionary<uint, LangTable> m_LangTableDictionary = new Dictionary<uint, LangTable>();
    private Dictionary<uint, Level2SceneTable> m_Level2SceneTableDictionary = new Dictionary<uint, Level2SceneTable>();
    private Dictionary<uint, LevelTable> m_LevelTableDictionary = new Dictionary<uint, LevelTable>();
    private Dictionary<uint, MonsterTable> m_MonsterTableDictionary = new Dictionary<uint, MonsterTable>();
    private Dictionary<uint, OpenServerTable> m_OpenServerTableDictionary = new Dictionary<uint, OpenServerTable>();
    private Dictionary<uint, PVPTimerRewardTable> m_PVPTimerRewardTableDictionary = new Dictionary<uint, PVPTimerRewardTable>();
    private Dictionary<uint, PVPShopTable> m_PVPShopTableDictionary = new Dictionary<uint, PVPShopTable>();
    private Dictionary<uint, SceneLootableItemsTable> m_SceneLootableItemsTableDictionary = new Dictionary<uint, SceneLootableItemsTable>();
    private Dictionary<uint, SetTable> m_SetTableDictionary = new Dictionary<uint, SetTable>();

    #endregion

    /// <summary>
    /// Name-keyed map of tables that only _AddTable writes; every typed lookup in this class reads
    /// the per-table fields instead.
    /// </summary>
    private Dictionary<string, Dictionary<uint, BaseTable>> m_TablesDictionary = new Dictionary<string, Dictionary<uint, BaseTable>>();

    #region key must be Table's name .

    /// <summary>
    /// Scans every LangTable row for one whose m_Key equals key and returns its m_CN text, so the
    /// cost grows with the table size; a duplicated key yields whichever row enumeration meets
    /// first, and an unknown key returns null.
    /// </summary>
    public string GetLanguageCNByKey(string key)
    {
        foreach (KeyValuePair<uint, LangTable> pairs in m_LangTableDictionary)
        {
            if (key == pairs.Value.m_Key)
            {
                return pairs.Value.m_CN;
            }
        }

        return null;
    }
    /// <summary>
    /// Static, so one copy serves all instances; maps each table name to its position in
    /// m_TableArray, from 0 for AchievementTable to 23 for SetTable.
    /// </summary>
    static Dictionary<string, int> m_TableIndexDictionary = new Dictionary<string, int>() {
        {TablesManager.ACHIEVEMENT_TABLE,0},
        { TablesManager.DRAW_REWARD_TABLE , 1},
        { TablesManager.EQUIPMENT_DEPUT_BUFF_TABLE , 2},
        { TablesManager.EQUIPMENTS_TABLE , 3},
        { TablesManager.EQUIPMENT_UPGRADE_QUALITY_TABLE , 4},
        { TablesManager.EQUIPMENT_UPGRADE_TEMPLATE_TABLE , 5},
        { TablesManager.EVENTS_TABLE , 6},
        { TablesManager.GLOBA_CONF_TABLE , 7},
        { TablesManager.HERO_LEVELUP_TABLE , 8},
        { TablesManager.HERO_SKILL_TABLE , 9},
        { TablesManager.HERO_TABLE , 10},
        { TablesManager.HERO_UNLOCK_TABLE , 11},
        { TablesManager.HOSTER_LEVELUP_TABLE , 12},
        { TablesManager.ITEM_BUFF_TABLE , 13},
        { TablesManager.ITEM_DROP_TABLE , 14},
        { TablesManager.LANG_TABLE , 15},
        { TablesManager.LEVEL2SCENE_TABLE , 16},
        { TablesManager.LEVEL_TABLE , 17},
        { TablesManager.MONSTER_TABLE , 18},
        { TablesManager.OPEN_SERVER_TABLE , 19},
        {TablesManager.PVP_TIMER_REWARD_TABLE,20 },
        { TablesManager.PVP_SHOP_TABLE , 21},
        { TablesManager.SCENE_LOOTABLE_ITEMS_TABLE , 22},
        { TablesManager.SET_TABLE , 23},
    };


    /// <summary>
    /// Returns the stored dictionary itself, not a copy, so a caller's edits change every later
    /// lookup; a reference obtained before InitTables points to the old instance, which InitTables
    /// clears.
    /// </summary>
    public Dictionary<uint, EquipmentDeputbuffTable> GetEquipmentDeputbuffTableDictionary()
    {
        return m_EquipmentDeputbuffTableDictionary;
    }
    /// <summary>
    /// Linear scan over all skill rows that copies the first row matching skillID and, when given,
    /// skillLevel into a new SkillInfo; null when nothing matches.
    /// </summary>
    public SkillInfo GetHeroSkillInfoBySkillIDAndSkillLevel(uint skillID, uint skillLevel = uint.MaxValue)
    {
        foreach (KeyValuePair<uint, HeroSkillTable> pairs in m_HeroSkillTableDictionary)
        {
            if (pairs.Value.m_SkillID == skillID)
            {
                // skillLevel defaults to uint.MaxValue, which is treated as any level: with
                // skillID 5 and rows for levels 1 and 2, a call without a level returns whichever
                // of those rows enumeration reaches first, so pass the level when a skill has
                // several rows.
                if (skillLevel == uint.MaxValue || pairs.Value.m_SkillLevel == skillLevel)
                {
                    SkillInfo skillInfo = new SkillInfo();
                    HeroSkillTable skillTable = pairs.Value;
                    skillInfo.m_ID = skillTable.m_SkillID;
                    skillInfo.m_Name = skillTable.m_Name;
                    skillInfo.m_Description = skillTable.m_Description;
                    skillInfo.m_DescriptionDetail = skillTable.m_Description1;
                    skillInfo.m_VFX = skillTable.m_VFX;
                    skillInfo.m_Level = skillTable.m_SkillLevel;
                    skillInfo.m_UnlockLevel = skillTable.m_UnlockLevel;
                    skillInfo.m_Icon = skillTable.m_Icon;
                    skillInfo.m_UpCost = skillTable.m_UpCost;
                    skillInfo.m_Type = skillTable.m_Type;
                    skillInfo.tapCnt = skillTable.m_TapCnt;
                    skillInfo.coldDown = skillTable.m_CD;
                    skillInfo.m_TriggleRate = skillTable.m_TriggleRate;
                    skillInfo.duration = skillTable.m_Duration;
                    skillInfo.applyTimes = skillTable.m_ApplyTimes;
                    skillInfo.applyTarget = skillTable.m_ApplyTarget;
                    skillInfo.applyTargetNum = skillTable.m_ApplyTargetNum;
                    // A plain cast, so any number in m_EffectType0 becomes an eSkillEffectType
                    // value even when no named member has it.
                    skillInfo.m_EffectType0 = (GlobalDefine.eSkillEffectType)skillTable.m_EffectType0;
                    skillInfo.effectValue0 = skillTable.m_EffectValue0;
                    skillInfo.buffValue0 = skillTable.m_BuffValue0;
                    skillInfo.m_SpawnNewID = skillTable.m_SpawnNewID;

                    return skillInfo;
                }
            }
        }

        return null;
    }
    public Dictionary<uint, MonsterTable> GetMonsterTableDictionary()
    {
        return m_MonsterTableDictionary;
    }
    /// <summary>
    /// Key lookup in MonsterTable; the uint ID is cast to int for MonsterInfo, and an absent id
    /// returns null rather than the empty object built above.
    /// </summary>
    public MonsterInfo GetMonsterInfoByID(uint id)
    {
        MonsterInfo monsterInfo = new MonsterInfo();

        if (m_MonsterTableDictionary.ContainsKey(id))
        {
            MonsterTable monsterTable = m_MonsterTableDictionary[id];
            monsterInfo.m_ID = (int)monsterTable.m_ID;
            monsterInfo.m_Name = monsterTable.m_Name;
            monsterInfo.m_Type = monsterTable.m_Type;

            return monsterInfo;
        }

        return null;
    }

    public Dictionary<uint, HeroTable> GetHeroTableDictionary()
    {
        return m_HeroTableDictionary;
    }
    /// <summary>
    /// Key lookup in HeroTable that copies the row into a new UnitInfo, storing the row ID as
    /// m_TypeID, casting hero type to int and cost type to eResourceType; an absent id returns
    /// null.
    /// </summary>
    public UnitInfo GetUnitInfoByID(uint id)
    {
        UnitInfo unitInfo = new UnitInfo();

        if (m_HeroTableDictionary.ContainsKey(id))
        {
            HeroTable heroTable = m_HeroTableDictionary[id];
            unitInfo.m_TypeID = (int)heroTable.m_ID;
            unitInfo.m_Name = heroTable.m_Name;
            unitInfo.m_Description = heroTable.m_Description;
            unitInfo.m_AtkInterval = heroTable.m_AtkInterval;
            unitInfo.m_PropModify = heroTable.m_PropModify;
            unitInfo.m_SkillArray = heroTable.m_SkillArray;
            unitInfo.m_NoSleepTime = heroTable.m_NoSleepTime;
            unitInfo.m_SleepTime = heroTable.m_SleepTime;
            unitInfo.m_HP = heroTable.m_HP;
            unitInfo.m_AddHP = heroTable.m_AddHP;
            unitInfo.m_SubHP = heroTable.m_SubHP;
            unitInfo.m_HeroType = (int)heroTable.m_HeroType;
            unitInfo.m_UpgradeCostModify = heroTable.m_UpgradeCostModify;
            unitInfo.m_CostType = (GlobalDefine.eResourceType)heroTable.m_CostType;
            unitInfo.m_CostValue = heroTable.m_CostValue;
            unitInfo.m_AwakeCost = heroTable.m_AwakeCost;

            return unitInfo;
        }

        return null;
    }

    public Dictionary<uint, EventsTable> GetEventsTableDictionary()
    {
        return m_EventsTableDictionary;
    }
    /// <summary>
    /// Scans all rows instead of using the key, returning the one whose inclusive range
    /// m_FromRankNum to m_ToRankNum contains rankID: with rows 1–3 and 4–10, rank 7 returns the
    /// second row and rank 11 returns null. If ranges overlap, the row enumeration meets first
    /// wins.
    /// </summary>
    public PVPTimerRewardTable GetPVPRankRewardTable(uint rankID)
    {
        foreach (KeyValuePair<uint, PVPTimerRewardTable> keyValue in m_PVPTimerRewardTableDictionary)
        {
            if (keyValue.Value.m_FromRankNum <= rankID && keyValue.Value.m_ToRankNum >= rankID)
            {
                return keyValue.Value;
            }
        }

        return null;
    }

    /// <summary>
    /// Builds an ItemInfo from the EquipmentsTable row; the sale type and price fill the buy fields
    /// and the icon column fills the sprite name. Null when id is absent.
    /// </summary>
    public ItemInfo GetItemInfoByID(uint id)
    {
        ItemInfo itemInfo = new ItemInfo();

        if (m_EquipmentsTableDictionary.ContainsKey(id))
        {
            EquipmentsTable equipmentsTable = m_EquipmentsTableDictionary[id];
            itemInfo.m_ID = (int)equipmentsTable.m_ID;
            itemInfo.m_Name = equipmentsTable.m_Name;
            itemInfo.m_Description = equipmentsTable.m_Description;
            itemInfo.m_BuyType = equipmentsTable.m_SaleType;
            itemInfo.m_BuyPrice = equipmentsTable.m_SalePrice;
            itemInfo.m_SpriteName = equipmentsTable.m_Icon;
            itemInfo.m_NeedLevel = equipmentsTable.m_NeedLevel;
            itemInfo.m_BodyID = equipmentsTable.m_BodyID;

            return itemInfo;
        }

        return null;
    }
    public Dictionary<uint, DrawRewardTable> GetDrawRewardTableDictionary()
    {
        return m_DrawRewardTableDictionary;
    }

    /// <summary>
    /// Turns one ItemBuffTable row into a BuffInfo whose type normally equals the row ID and whose
    /// m_Data is -1; m_CalType is cast to eBuffCalculateType and the base value copied unchanged.
    /// Null when id is absent.
    /// </summary>
    public BuffInfo GetBuffInfoByID(uint id)
    {
        if (m_ItemBuffTableDictionary.ContainsKey(id))
        {
            BuffInfo buffInfo = new BuffInfo();
            ItemBuffTable itemBuffTable = m_ItemBuffTableDictionary[id];
            buffInfo.m_Name = itemBuffTable.m_Name;
            buffInfo.m_Description = itemBuffTable.m_Description;
            int buffTypeID = (int)itemBuffTable.m_ID;
            int buffData = -1;
            // IDs 31 through 39 all collapse into PartnerSelfDPSRate, with m_Data carrying an
            // index: ID 33 gives 33 % 30 + 1 = 4, so the range maps to 2 through 10. IDs 30 and 40
            // fall outside the strict bounds and keep their own number as buff type.
            if (30 < buffTypeID && 40 > buffTypeID)
            {
                buffData = buffTypeID % 30 + 1;
                buffTypeID = (int)GlobalDefine.eBuffType.PartnerSelfDPSRate;
            }
            buffInfo.m_BuffType = (GlobalDefine.eBuffType)buffTypeID;
            buffInfo.m_Data = buffData;
            buffInfo.m_CalculateType = (GlobalDefine.eBuffCalculateType)itemBuffTable.m_CalType;
            buffInfo.m_Value = itemBuffTable.m_BuffBaseValue;

            return buffInfo;
        }

        return null;
    }
    /// <summary>
    /// Copies one SceneLootableItemsTable row into a new MapInfo, renaming m_LootID to m_DropID and
    /// splitting the boss array into three fields; null when id is absent.
    /// </summary>
    public MapInfo GetMapInfoByID(uint id)
    {
        if (m_SceneLootableItemsTableDictionary.ContainsKey(id))
        {
            MapInfo mapInfo = new MapInfo();
            SceneLootableItemsTable sceneLootableItemsTable = m_SceneLootableItemsTableDictionary[id];
            mapInfo.m_ID = (int)sceneLootableItemsTable.m_ID;
            mapInfo.m_Name = sceneLootableItemsTable.m_Name;
            mapInfo.m_PrefabID = sceneLootableItemsTable.m_PrefabID;
            mapInfo.m_MapIcon = sceneLootableItemsTable.m_MapIcon;
            // m_BossArray must hold at least three entries: indices 0 and 1 fill m_MinBoss0 and
            // m_MinBoss1, index 2 fills m_BigBoss, and a shorter array throws
            // IndexOutOfRangeException.
            mapInfo.m_MinBoss0 = sceneLootableItemsTable.m_BossArray[0];
            mapInfo.m_MinBoss1 = sceneLootableItemsTable.m_BossArray[1];
            mapInfo.m_BigBoss = sceneLootableItemsTable.m_BossArray[2];
            mapInfo.m_DropID = sceneLootableItemsTable.m_LootID;
            mapInfo.m_BigLuckID = sceneLootableItemsTable.m_BigLuckID;
            mapInfo.m_SmallLuckID = sceneLootableItemsTable.m_SmallLuckID;
            mapInfo.m_BigLuckNum = sceneLootableItemsTable.m_BigLuckNum;
            mapInfo.m_SmallLuckNum = sceneLootableItemsTable.m_SmallLuckNum;
            return mapInfo;
        }
        return null;
    }
    /// <summary>
    /// Builds an EquipInfo from the EquipmentsTable row plus a search of SetTable for the set
    /// holding this equipment; level, quality and buffs get fixed starting values rather than table
    /// data. Null when id is absent.
    /// </summary>
    public EquipInfo GetEquipInfoByID(uint id)
    {
        if (m_EquipmentsTableDictionary.ContainsKey(id))
        {
            EquipInfo equipInfo = new EquipInfo();
            EquipmentsTable equipmentsTable = m_EquipmentsTableDictionary[id];
            equipInfo.m_ID = (int)equipmentsTable.m_ID;
            equipInfo.m_Name = equipmentsTable.m_Name;
            equipInfo.m_Description = equipmentsTable.m_Description;
            equipInfo.m_BodyID = equipmentsTable.m_BodyID;
            // The sprite name is the equipment ID as text, so ID 1005 gives "1005", unlike
            // GetItemInfoByID, which uses the icon column.
            equipInfo.m_SpriteName = equipmentsTable.m_ID.ToString();
            // Checks set IDs 0 to 9 and slots 0 to 5 for an entry equal to this equipment's ID;
            // when no set holds it, m_SetID is not assigned here.
            for (int i = 0; i < 10; ++i)
            {
                for (int j = 0; j < 6; ++j)
                {
                    // GetTableByID returns null for a missing SetTable row and the result is
                    // dereferenced at once, so this method needs rows 0 to 9, each with at least
                    // six IDs in m_EquipIDArray.
                    int ID = GetTableByID<SetTable>((uint)i).m_EquipIDArray[j];
                    if (equipInfo.m_ID == ID)
                    {
                        equipInfo.m_SetID = i;
                        // break leaves only the slot loop while the set loop keeps going, so an ID
                        // listed in sets 2 and 7 ends with m_SetID 7.
                        break;
                    }
                }
            }
            // New equipment starts at level 0 and quality 1 whatever the row holds.
            equipInfo.m_Level = 0;
            equipInfo.m_Quality = 1;
            equipInfo.m_SaleType = equipmentsTable.m_SaleType;
            equipInfo.m_SalePrice = equipmentsTable.m_SalePrice;
            // Adds five entries to each buff list, each a separate BuffInfo built from
            // ItemBuffTable row 24, or null if that row is missing.
            for (int i = 0; i < 5; ++i)
            {
                equipInfo.m_BaseBuffList.Add(GetBuffInfoByID(24));
                equipInfo.m_UpgradedBuffList.Add(GetBuffInfoByID(24));
            }
            return equipInfo;
        }
        return null;
    }
    /// <summary>
    /// Copies one SetTable row into a new SetsInfo: the first m_PartCount equipment IDs, then six
    /// effect type and value pairs; null when id is absent.
    /// </summary>
    public SetsInfo GetSetsInfoByID(uint id)
    {
        if (m_SetTableDictionary.ContainsKey(id))
        {
            SetsInfo setsInfo = new SetsInfo();
            SetTable setTable = m_SetTableDictionary[id];
            setsInfo.m_ID = (int)setTable.m_ID;
            setsInfo.m_PartCount = setTable.m_PartCount;
            // m_EquipIDArray must have at least m_PartCount entries; a part count of 0 adds no
            // items.
            for (int i = 0; i < setsInfo.m_PartCount; ++i)
            {
                setsInfo.m_SetItemList.Add(setTable.m_EquipIDArray[i]);
            }
            // Reads six effect entries whatever m_PartCount is, so m_EffInfoArray needs at least
            // six; each pass also adds a BuffInfo from ItemBuffTable row 1, or null if that row is
            // missing.
            for (int i = 0; i < 6; ++i)
            {
                setsInfo.m_AttributeTypeList.Add(setTable.m_EffInfoArray[i].m_Type);
                setsInfo.m_AttributeValueList.Add(setTable.m_EffInfoArray[i].m_Value);
                setsInfo.m_SetUpgradedBuffList.Add(GetBuffInfoByID(1));
            }
            return setsInfo;
        }
        return null;
    }
    #endregion

    /// <summary>
    /// Loads the tables one after another; each call replaces its dictionary field, so calling this
    /// again reloads everything, and an exception from FileHelper.Deserialize leaves the tables
    /// after it unloaded.
    /// </summary>
    public void InitTables()
    {
        _DeserializeTable(ref m_AchievementTableDictionary);
        _DeserializeTable(ref m_DrawRewardTableDictionary);
        _DeserializeTable(ref m_EquipmentDeputbuffTableDictionary);
        _DeserializeTable(ref m_EquipmentsTableDictionary);
        _DeserializeTable(ref m_EquipmentUpgradeQualityTableDictionary);
        _DeserializeTable(ref m_EquipmentUpgradeTemplateTableDictionary);
        _DeserializeTable(ref m_EventsTableDictionary);
        _DeserializeTable(ref m_GlobaConfTableDictionary);
        _DeserializeTable(ref m_HeroLevelupTableDictionary);
        _DeserializeTable(ref m_HeroSkillTableDictionary);
        _DeserializeTable(ref m_HeroTableDictionary);
        _DeserializeTable(ref m_HeroUnlockTableDictionary);
        _DeserializeTable(ref m_HosterLevelupTableDictionary);
        _DeserializeTable(ref m_ItemBuffTableDictionary);
        _DeserializeTable(ref m_ItemDropTableDictionary);
        _DeserializeTable(ref m_LangTableDictionary);
        _DeserializeTable(ref m_Level2SceneTableDictionary);
        _DeserializeTable(ref m_LevelTableDictionary);
        _DeserializeTable(ref m_MonsterTableDictionary);
        _DeserializeTable(ref m_OpenServerTableDictionary);
        _DeserializeTable(ref m_PVPTimerRewardTableDictionary);
        _DeserializeTable(ref m_PVPShopTableDictionary);
        _DeserializeTable(ref m_SceneLootableItemsTableDictionary);
        _DeserializeTable(ref m_SetTableDictionary);

        // Frees unused Unity assets and forces a full garbage collection once all tables are in
        // place, which can also reclaim the dictionaries replaced above.
        Resources.UnloadUnusedAssets();
        GC.Collect();
    }

    private void _AddTable<T>() where T : BaseTable
    {
        Type tableType = typeof(T);
        Dictionary<uint, T> tableDictionary = FileHelper.Deserialize<T>(tableType.Name);
        Dictionary<uint, BaseTable> curTableDictionary = tableDictionary as Dictionary<uint, BaseTable>;
        m_TablesDictionary.Add(tableType.Name, curTableDictionary);
    }

    /// <summary>
    /// Returns row id of table type T by switching on T's class name; each case consults only the
    /// dictionary whose constant matches, and the stored row is converted with as T.
    /// </summary>
    public T GetTableByID<T>(uint id) where T : BaseTable
    {
        Type tableType = typeof(T);
        switch (tableType.Name)
        {
            case TablesManager.ACHIEVEMENT_TABLE:
                if (m_AchievementTableDictionary.ContainsKey(id))
                {
                    return m_AchievementTableDictionary[id] as T;
                }
                break;
            case TablesManager.DRAW_REWARD_TABLE:
                if (m_DrawRewardTableDictionary.ContainsKey(id))
                {
                    return m_DrawRewardTableDictionary[id] as T;
                }
                break;
            case TablesManager.EQUIPMENT_DEPUT_BUFF_TABLE:
                if (m_EquipmentDeputbuffTableDictionary.ContainsKey(id))
                {
                    return m_EquipmentDeputbuffTableDictionary[id] as T;
                }
                break;
            case TablesManager.EQUIPMENTS_TABLE:
                if (m_EquipmentsTableDictionary.ContainsKey(id))
                {
                    return m_EquipmentsTableDictionary[id] as T;
                }
                break;
            case TablesManager.EQUIPMENT_UPGRADE_QUALITY_TABLE:
                if (m_EquipmentUpgradeQualityTableDictionary.ContainsKey(id))
                {
                    return m_EquipmentUpgradeQualityTableDictionary[id] as T;
                }
                break;
            case TablesManager.EQUIPMENT_UPGRADE_TEMPLATE_TABLE:
                if (m_EquipmentUpgradeTemplateTableDictionary.ContainsKey(id))
                {
                    return m_EquipmentUpgradeTemplateTableDictionary[id] as T;
                }
                break;
            case TablesManager.EVENTS_TABLE:
                if (m_EventsTableDictionary.ContainsKey(id))
                {
                    return m_EventsTableDictionary[id] as T;
                }
                break;
            case TablesManager.GLOBA_CONF_TABLE:
                if (m_GlobaConfTableDictionary.ContainsKey(id))
                {
                    return m_GlobaConfTableDictionary[id] as T;
                }
                break;
            case TablesManager.HERO_LEVELUP_TABLE:
                if (m_HeroLevelupTableDictionary.ContainsKey(id))
                {
                    return m_HeroLevelupTableDictionary[id] as T;
                }
                break;
            case TablesManager.HERO_SKILL_TABLE:
                if (m_HeroSkillTableDictionary.ContainsKey(id))
                {
                    return m_HeroSkillTableDictionary[id] as T;
                }
                break;
            case TablesManager.HERO_TABLE:
                if (m_HeroTableDictionary.ContainsKey(id))
                {
                    return m_HeroTableDictionary[id] as T;
                }
                break;
            case TablesManager.HERO_UNLOCK_TABLE:
                if (m_HeroUnlockTableDictionary.ContainsKey(id))
                {
                    return m_HeroUnlockTableDictionary[id] as T;
                }
                break;
            case TablesManager.HOSTER_LEVELUP_TABLE:
                if (m_HosterLevelupTableDictionary.ContainsKey(id))
                {
                    return m_HosterLevelupTableDictionary[id] as T;
                }
                break;
            case TablesManager.ITEM_BUFF_TABLE:
                if (m_ItemBuffTableDictionary.ContainsKey(id))
                {
                    return m_ItemBuffTableDictionary[id] as T;
                }
                break;
            case TablesManager.ITEM_DROP_TABLE:
                if (m_ItemDropTableDictionary.ContainsKey(id))
                {
                    return m_ItemDropTableDictionary[id] as T;
                }
                break;
            case TablesManager.LANG_TABLE:
                if (m_LangTableDictionary.ContainsKey(id))
                {
                    return m_LangTableDictionary[id] as T;
                }
                break;
            case TablesManager.LEVEL2SCENE_TABLE:
                if (m_Level2SceneTableDictionary.ContainsKey(id))
                {
                    return m_Level2SceneTableDictionary[id] as T;
                }
                break;
            case TablesManager.LEVEL_TABLE:
                if (m_LevelTableDictionary.ContainsKey(id))
                {
                    return m_LevelTableDictionary[id] as T;
                }
                break;
            case TablesManager.MONSTER_TABLE:
                if (m_MonsterTableDictionary.ContainsKey(id))
                {
                    return m_MonsterTableDictionary[id] as T;
                }
                break;
            case TablesManager.OPEN_SERVER_TABLE:
                if (m_OpenServerTableDictionary.ContainsKey(id))
                {
                    return m_OpenServerTableDictionary[id] as T;
                }
                break;
            case TablesManager.PVP_TIMER_REWARD_TABLE:
                if (m_PVPTimerRewardTableDictionary.ContainsKey(id))
                {
                    return m_PVPTimerRewardTableDictionary[id] as T;
                }
                break;
            case TablesManager.PVP_SHOP_TABLE:
                if (m_PVPShopTableDictionary.ContainsKey(id))
                {
                    return m_PVPShopTableDictionary[id] as T;
                }
                break;
            case TablesManager.SCENE_LOOTABLE_ITEMS_TABLE:
                if (m_SceneLootableItemsTableDictionary.ContainsKey(id))
                {
                    return m_SceneLootableItemsTableDictionary[id] as T;
                }
                break;
            case TablesManager.SET_TABLE:
                if (m_SetTableDictionary.ContainsKey(id))
                {
                    return m_SetTableDictionary[id] as T;
                }
                break;
        }
        // Reached when id is absent or T's name matches no constant; default(T) is null when T is
        // a class.
        return default(T);
    }

    /// <summary>
    /// Loads the table named after T through FileHelper.Deserialize and writes the result through
    /// ref, so the caller's field itself is replaced, not only its contents.
    /// </summary>
    private void _DeserializeTable<T>(ref Dictionary<uint, T> tableDictionary)
    {
        Type tableType = typeof(T);
        // Clears the old dictionary before the field is reassigned, so any outside reference to
        // it, such as one taken from a getter, then sees it empty instead of holding old rows.
        tableDictionary.Clear();
        tableDictionary = FileHelper.Deserialize<T>(tableType.Name);

    }
}
