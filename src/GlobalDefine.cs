/// <summary>
/// Shared constants and enums. Values that name table rows (buff, skill effect, achievement,
/// config ids) or server item ids match the rows in Resources/Tables and the server's data.
/// </summary>
public static class GlobalDefine
{
    // Entries of ItemDropTable.m_EquipInfoArray.
    public const int ItemDropNum = 7;
    // Reward tiers of AchievementTable.m_RewardInfoArray.
    public const int AchievementNum = 5;
    public const int INT_ONE = 1;

    // Keys of AudioManager's clips, set in its ACData entries.
    public enum AudioType
    {
        TapButton1 = 0,
        TapButton2 = 1,
        CollectCoin = 2,
        CollectCoin2 = 3,
        CollectRelic = 4,
        DiamondSound = 5,
        OpenBox = 6,
        MagicLaunch = 7,
        Upgrade = 8,
        MonsterDeath = 9,
        BossDeath = 10,
    }

    // ItemBuffTable.m_CalType.
    public enum eBuffCalculateType
    {
        Add = 0,
        Mul = 1,
    }

    // ItemBuffTable row ids. The equipment panel's names are the damage buffs the Calculator
    // reads. Rows 31 to 39 are PartnerSelfDPSRate with a data value.
    public enum eBuffType
    {
        AllDPSRate = 1,
        AtkPP = AllDPSRate,
        HeroDPSRate = 2,
        EpicSkillHitRate = HeroDPSRate,
        PartnerALLDPSRate = 3,
        CompanionAtkPP = PartnerALLDPSRate,
        TapAtkRate = 4,
        CompanionExtraAtkPP = 5,
        CritalRate = 6,
        CritalValue = 7,
        SkillCDRate = 8,
        SkillDurationRate = 9,
        Dmg2Boss = 10,
        ChallengeTimeRate = 11,
        PartnerSpeedRate = 12,
        HPRate = 13,
        AvoidRate = 14,
        DmgReduceRate = 15,
        PartnerSelfDPSRate = 16,
        LevelUpCostDownRate = 21,
    }

    // HeroTable ids of the main hero and of the PvP entry unit.
    public enum eHeroType
    {
        EHT_HOST = 50000,
        EHT_PVP_ENTRY = 50001,
    }

    public enum eMonsterAudioType
    {
        Male = 0,
        Female = 1,
    }

    // Item ids in the server's data (mail goods, rewards) and the tables' cost and effect types.
    public enum eResourceType
    {
        Honor = 1,
        Diamond = 2,
        Revial = 3,
        Gold = 4,
        Coin = Gold,
        AwakeSpell = 7,
    }

    // HeroSkillTable.m_EffectType0.
    public enum eSkillEffectType
    {
        UpProp = 1,
        ThunderChop = 2,
        Weakness = 3,
        Powering = 4,
    }

    // HeroSkillTable.m_Type.
    public enum eSkillType
    {
        Buff = 1,
    }

    // 0 offline, 1 in battle, 2 waiting.
    public enum eUnitStatus
    {
        EUS_OFFLINE = 0,
        EUS_INBATTLE = 1,
        EUS_WAIT = 2,
    }

    // GlobaConfTable row ids.
    public enum GlobaConfTable
    {
        GlobaConfTable_Attack = 18,
    }

    // AchievementTable row ids and statistic slots. Every slot from TotalTapTimes (0) up but the two
    // highest-level ones is a running total (Calculator.DoStatistics); the count is last.
    public enum Statistics
    {
        TotalTapTimes = 0,
        TotalBossKills = 1,
        TotalPrestiges = 2,
        TotalGameHighestLevel = 3,
        TotalPlayerHighestLevel = 4,
        TotalMonsterKills = 5,
        TotalGold = 6,
        TotalPvpWins = 7,
        TotalHonor = 8,
        TotalPvpTimes = 9,
        TotalCriticals = 10,
        TotalChests = 11,
        TotalSkillUsed = 12,
        TotalItemGet = 13,
        TotalCompanionLevelUps = 14,
        TotalRevials = 15,
        TotalCoinsEarned = 16,
        HPReliveLowWave = 17,
        TotalStatisticMaxType = 18,
    }

    public enum UmengStatistics
    {
        uNull = 0,
        UmengInBuyDiamond,
        UmengInEventDoubledDiamond,
        UmengInAirshipDrop,
        UmengInAchievement,
        UmengInMail,
        UmengInEvent7DayLogin,
        UmengInGiftDiamond,
        UmengOutBuyCompanion,
        UmengOutLottery,
        UmengOutStore,
        UmengOutItemSalvage,
        UmengOutItemLevelUp,
        UmengOutPvpClearCD,
        UmengOutClearSkillCD,
        UmengOutUseShadowAttack,
        UmengOutBuyBackPackCapacity,
    }

    // Campaign is the PvE battle.
    public enum VSMode
    {
        PVE = 0,
        PVP = 1,
        CampBoss = 2,
        Campaign = PVE,
    }
}
