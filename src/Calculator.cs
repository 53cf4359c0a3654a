/*
 * Static helpers for the game's numbers: per-level coin and HP values, partner and tap damage,
 * weighted item drops with per-scene luck counters, and achievement statistics. Each result is
 * built from rows fetched through TablesManager and buff values from
 * PlayerData.Instance.m_BuffLogic, which GameMathf.Permillage turns into fractional rates. Drop
 * rolls build cumulative weight borders, pick a random point and map the interval that holds it
 * back to an item ID. CalculateLuck writes its counters back to PlayerData and reports its outcome
 * through ConfManager.Instance.m_LuckType. The statistic and progress arrays read as zero until
 * InitializeStatistics loads them, and PostStatisticsToServer sends whatever they hold when it is
 * called.
 */
using System;
using UnityEngine;
using LitJson;

public class Calculator
{
    // Achievement
    private static UInt64[] m_TotalArray = new UInt64[(int)GlobalDefine.Statistics.TotalStatisticMaxType]; //  使用计算器的统计数据数组
    private static int[] m_TotalProgress = new int[(int)GlobalDefine.Statistics.TotalStatisticMaxType]; // 成就进度数组

    #region Monster and Boss

    /// <summary>
    /// This and the two Calculate getters below return the LevelTable row for levelID unchanged; no
    /// buff is applied to coins or to normal HP.
    /// </summary>
    public static UInt64 CalculateBossCoins(UInt32 levelID)
    {
        return TablesManager.Instance.GetTableByID<LevelTable>(levelID).m_BossCoins;
    }

    public static UInt64 CalculateMonsterCoins(UInt32 levelID)
    {
        return TablesManager.Instance.GetTableByID<LevelTable>(levelID).m_MonsterCoins;
    }

    public static UInt64 CalculateBossHP(UInt32 levelID)
    {
        return TablesManager.Instance.GetTableByID<LevelTable>(levelID).m_BossHP;
    }

    /// <summary>
    /// Scales the PVP HP from HosterLevelupTable by one plus the HPRate buff; isSelf picks the
    /// self-buff lookup instead of the general one, e.g. a rate of 0.2 turns 1000 into 1200.
    /// </summary>
    public static UInt64 CalculatePVPBossHP(uint level, bool isSelf = false)
    {
        UInt64 hp = TablesManager.Instance.GetTableByID<HosterLevelupTable>(level).m_PVPHP;
        int hpRateUp;

        if (isSelf)
            hpRateUp = PlayerData.Instance.m_BuffLogic.GetSelfBuffValue(GlobalDefine.eBuffType.HPRate);
        else
            hpRateUp = PlayerData.Instance.m_BuffLogic.GetBuffValue(GlobalDefine.eBuffType.HPRate);

        float hpUp = GameMathf.Permillage(hpRateUp);
        // The product is computed in float and truncated back to UInt64.
        hp = (UInt64)((float)hp * (hpUp + 1));

        return hp;
    }

    public static UInt64 CalculateMonsterHP(UInt32 levelID)
    {
        return TablesManager.Instance.GetTableByID<LevelTable>(levelID).m_MonsterHP;
    }

    /// <summary>
    /// Rolls one equipment drop from the loot group of a scene and returns its ID. With isBuy
    /// false, an empty slot is kept at the front of the border table, so a roll that lands nowhere
    /// returns -1. With isBuy true, that slot is absent and the result is always a listed entry.
    /// </summary>
    public static int calEquipDropItemID(UInt32 levelID, bool isBuy)
    {
        int dropListID = 0;
        int sceneID = 0;

        // A purchase uses the scene of levelID itself, and any other call uses the scene of the
        // level before it.
        if (isBuy)
        {
            sceneID = (int)ConfManager.Instance.Level2SceneID(levelID);
        }
        else
        {
            sceneID = (int)ConfManager.Instance.Level2SceneID(levelID - 1);
        }

        dropListID = TablesManager.Instance.GetTableByID<SceneLootableItemsTable>((uint)sceneID).m_LootID;
        ZMDebug.Log("calEquipDropItemID： dropListID = " + dropListID + ", sceneID = " + sceneID);

        int ID = 0;
        int minLevel;
        int maxRanWeight = 0;
        int[] listIDArray = new int[GlobalDefine.ItemDropNum];
        int[] needLevelArray = new int[GlobalDefine.ItemDropNum];
        // Border k and border k+1 bound interval k; the two extra slots let the non-buy layout
        // shift every entry up by one while keeping a leading zero-width interval.
        int[] weightBorders = new int[GlobalDefine.ItemDropNum + 2];

        weightBorders[0] = 0;
        weightBorders[1] = 0;

        maxRanWeight += weightBorders[1];

        for (int i = 0; i < GlobalDefine.ItemDropNum; i++)
        {
            ID = TablesManager.Instance.GetTableByID<ItemDropTable>((uint)dropListID).m_EquipInfoArray[i].m_ID;
            listIDArray[i] = ID;
            minLevel = TablesManager.Instance.GetTableByID<ItemDropTable>((uint)dropListID).m_EquipInfoArray[i].m_LevelID;
            needLevelArray[i] = minLevel;

            // Only entries that are filled (ID not -1) and whose required level is at or below
            // levelID add weight, so the total covers only what can drop now.
            if (ID != -1 && levelID >= needLevelArray[i])
            {
                int pow = TablesManager.Instance.GetTableByID<ItemDropTable>((uint)dropListID).m_EquipInfoArray[i].m_Pow;

                // Non-buy writes entry i's upper border at i+2, and buy writes it at i+1. E.g.
                // weights 30 and 70: non-buy gives borders 0,0,30,100 and buy gives 0,30,100.
                if (isBuy == false)
                {
                    weightBorders[i + 2] = maxRanWeight + pow;
                    maxRanWeight += pow;
                }
                else
                {
                    weightBorders[i + 1] = maxRanWeight + pow;
                    maxRanWeight += pow;
                }
            }
        }

        // The int overload of UnityEngine.Random.Range excludes its maximum, so the roll falls in
        // 0 to maxRanWeight-1; with no eligible weight the roll is 0 and no interval matches,
        // leaving num at 0.
        int ranWeight = UnityEngine.Random.Range(0, maxRanWeight);
        int max;
        int min;
        int num = 0;

        // Finds the first half-open interval [border i, border i+1) that holds the roll. For
        // non-buy borders 0,0,30,100, a roll of 45 skips [0,0) and [0,30) and stops at i = 2.
        for (int i = 0; i < GlobalDefine.ItemDropNum + 1; i++)
        {
            min = weightBorders[i];
            max = weightBorders[i + 1];
            
            if (ranWeight >= min && ranWeight < max)
            {
                num = i;
                break;
            }
        }
        
        // Maps the interval index to an entry. Non-buy index 0 means nothing was hit and returns
        // -1, and non-buy index n returns entry n-1 (45 above gives entry 1). Buy index n returns
        // entry n directly.
        if (num == 0 && isBuy == false)
        {
            ID = -1;
        }
        else if (num == 0 && isBuy == true)
        {
            ID = listIDArray[num];
        }
        else if (num != 0 && isBuy == false)
        {
            ID = listIDArray[num - 1];
        }
        else
        {
            ID = listIDArray[num];
        }

        return ID;
    }

    /// <summary>
    /// Logs the first ItemDropNum+1 borders of a table built by the drop rolls, for tracing which
    /// interval a roll fell in.
    /// </summary>
    private static void printWeightBorder(int[] weightBorders)
    {
        string log = "Borders = ";

        for (int i = 0; i < GlobalDefine.ItemDropNum + 1; i++)
        {
            log += i + ":" + weightBorders[i] + ", ";
        }

        ZMDebug.Log(log);
    }

    /// <summary>
    /// Returns the row index of the first row of mat that holds value, scanning rows in order. A
    /// miss also returns 0, so a miss cannot be told apart from a match in row 0.
    /// </summary>
    private static int FindIndex(int[][] mat, int value)
    {
        for (int i = 0; i < mat.Length; i++)
        {
            for (int j = 0; j < mat[i].Length; j++)
            {
                if (mat[i][j] == value)
                {
                    return i;
                }
            }
        }

        return 0;

    }

    #endregion

    /// <summary>
    /// Partner damage: the base DPS that PlayerData gives for level is scaled by the hero's
    /// m_PropModify. It is then raised by the sum of three buffs: this partner's own rate, the
    /// all-partner rate and the all-damage rate. E.g. base 100, modifier 1.5 and a summed rate of
    /// 0.2 give 180.
    /// </summary>
    public static double CalculateUnitorRealDPS(int level, int typeID)
    {
        double baseDPS = PlayerData.Instance.GetUnitorBaseDPS(level, false);

        float propModify = TablesManager.Instance.GetTableByID<HeroTable>((uint)typeID).m_PropModify;
        baseDPS *= propModify;

        int buffVal = 0;
        buffVal += PlayerData.Instance.m_BuffLogic.GetBuffValue(GlobalDefine.eBuffType.PartnerSelfDPSRate, typeID);
        buffVal += PlayerData.Instance.m_BuffLogic.GetBuffValue(GlobalDefine.eBuffType.PartnerALLDPSRate);
        buffVal += PlayerData.Instance.m_BuffLogic.GetBuffValue(GlobalDefine.eBuffType.AllDPSRate);
        float rate = GameMathf.Permillage(buffVal);

        baseDPS += baseDPS * rate;

        return baseDPS;
    }

    /// <summary>
    /// Same scaling and buff sum as CalculateUnitorRealDPS, but applied to a caller-supplied base
    /// instead of one looked up from a level.
    /// </summary>
    public static double CalculateDoubleDPS(double baseDPS, int typeID)
    {
        float propModify = TablesManager.Instance.GetTableByID<HeroTable>((uint)typeID).m_PropModify;
        baseDPS *= propModify;

        int buffVal = 0;
        buffVal += PlayerData.Instance.m_BuffLogic.GetBuffValue(GlobalDefine.eBuffType.PartnerSelfDPSRate, typeID);
        buffVal += PlayerData.Instance.m_BuffLogic.GetBuffValue(GlobalDefine.eBuffType.PartnerALLDPSRate);
        buffVal += PlayerData.Instance.m_BuffLogic.GetBuffValue(GlobalDefine.eBuffType.AllDPSRate);
        float rate = GameMathf.Permillage(buffVal);

        baseDPS += baseDPS * rate;

        return baseDPS;
    }

    /// <summary>
    /// Tap damage is built in a fixed order: in PVP an avoid roll may zero it first. The hero and
    /// all-damage rates are then added, and the tap multiplier is applied. An optional critical
    /// roll follows, then PVP damage reduction, the boss bonus and the camp-boss bonus.
    /// </summary>
    public static double CalculateRealTapAtk(int level, bool isCrital = false)
    {
        bool isPVP = false;
        bool isMonster = false;

        if (PlayerData.Instance.vsMode == GlobalDefine.VSMode.PVP)
        {
            isPVP = true;
            isMonster = true; // 对方的点击属性影响我方自动打怪
        }

        if (isPVP) // 攻击先算闪
        {
            // In PVP the opponent's avoid chance is rolled before any damage work, and a miss
            // returns 0 at once.
            int avoidVal = AvoidRate();
            float avoidRate = GameMathf.Permillage(avoidVal);

            bool missed = GameMathf.RandomOn(avoidRate);

            if (missed)
            {
                return 0;
            }
        }

        double dps = PlayerData.Instance.GetUnitorBaseDPS(level, true);
        int dpsBuffVal = 0;
        dpsBuffVal += PlayerData.Instance.m_BuffLogic.GetBuffValue(GlobalDefine.eBuffType.HeroDPSRate);
        dpsBuffVal += PlayerData.Instance.m_BuffLogic.GetBuffValue(GlobalDefine.eBuffType.AllDPSRate);
        float dpsRate = GameMathf.Permillage(dpsBuffVal);
        dps += dps * dpsRate;

        int tapAtkBuffVal = PlayerData.Instance.m_BuffLogic.GetBuffValue(GlobalDefine.eBuffType.TapAtkRate);
        float tapRate = GameMathf.Permillage(tapAtkBuffVal);
        // The tap rate is a multiplier floored at 1, so a tap buff that yields less than 1 leaves
        // damage unchanged rather than shrinking it.
        dps *= Mathf.Max(1f, tapRate);

        if (isCrital)
        {
            int critChanceValue = CritalValue();
            float critChance = GameMathf.Permillage(critChanceValue);

            // A successful critical roll multiplies damage by CritalRate, increments m_CritalTimes
            // and adds one to the TotalCriticals statistic.
            bool crit = GameMathf.RandomOn(critChance);

            if (crit)
            {
                double critMultiplier = CritalRate();
                dps *= critMultiplier;

                m_CritalTimes++;
                DoStatistics(false, GlobalDefine.Statistics.TotalCriticals, 1);
            }
        }

        // isMonster is set only in PVP, so the reduction applies only there; a reduction rate of 1
        // or more is clamped to 0 damage, not a negative value.
        if (isMonster)
        {
            int reduceVal = ReduceRate();
            float reduceRate = GameMathf.Permillage(reduceVal);

            dps -= dps * reduceRate;

            dps = dps <= 0 ? 0 : dps;
        }

        // The Dmg2Boss bonus depends on isCrital having been passed and the current monster being
        // a boss, not on whether the critical roll above succeeded.
        if (isCrital && FightController.Instance.monster.m_IsBoss)
        {
            int critalBossBuff = PlayerData.Instance.m_BuffLogic.GetBuffValue(GlobalDefine.eBuffType.Dmg2Boss);
            dps *= 1f + GameMathf.Permillage(critalBossBuff);
        }

        // In camp-boss mode damage grows linearly with mCampBossBuffLevel. The step is
        // m_BuffBaseValue of ItemBuffTable row 25 divided by 100, or 0 when that row is missing.
        // E.g. a base value of 10 and level 3 give a factor of 1.3.
        if (PlayerData.Instance.vsMode == GlobalDefine.VSMode.CampBoss)
        {
            ItemBuffTable table = TablesManager.Instance.GetTableByID<ItemBuffTable>(25);
            float buffValue = 0;
            if (table != null)
            {
                buffValue = table.m_BuffBaseValue / 100.0f;
            }
            dps *= 1f + PlayerData.Instance.mCampBossBuffLevel * buffValue;
        }

        return dps;
    }

    /// <summary>
    /// Returns the raw AvoidRate buff value, before Permillage. isSelf selects the self-buff lookup
    /// used for the player's own figures.
    /// </summary>
    public static int AvoidRate(bool isSelf = false)
    {
        if (isSelf)
            return PlayerData.Instance.m_BuffLogic.GetSelfBuffValue(GlobalDefine.eBuffType.AvoidRate);
        else
            return PlayerData.Instance.m_BuffLogic.GetBuffValue(GlobalDefine.eBuffType.AvoidRate);
    }

    /// <summary>
    /// Returns the raw DmgReduceRate buff value; isSelf selects the self-buff lookup, as in
    /// AvoidRate.
    /// </summary>
    public static int ReduceRate(bool isSelf = false)
    {
        if (isSelf)
            return PlayerData.Instance.m_BuffLogic.GetSelfBuffValue(GlobalDefine.eBuffType.DmgReduceRate);
        else
            return PlayerData.Instance.m_BuffLogic.GetBuffValue(GlobalDefine.eBuffType.DmgReduceRate);
    }

    /// <summary>
    /// Critical chance as a raw value: the CritalRate buff plus GlobaConfTable row 1 as a base,
    /// capped by row 2. E.g. base 50, buff 30 and cap 70 give 70.
    /// </summary>
    public static int CritalValue()
    {
        int initVal = (int)TablesManager.Instance.GetTableByID<GlobaConfTable>(1).m_Value;
        int maxValue = (int)TablesManager.Instance.GetTableByID<GlobaConfTable>(2).m_Value;

        int value = PlayerData.Instance.m_BuffLogic.GetBuffValue(GlobalDefine.eBuffType.CritalRate) + initVal;

        return Mathf.Min(value, maxValue);
    }

    /// <summary>
    /// Critical multiplier: GlobaConfTable row 6 plus ten times the Permillage rate of the
    /// CritalValue buff. E.g. a base of 2 and a rate of 0.05 give 2.5.
    /// </summary>
    public static double CritalRate()
    {
        int baseMultiplier = (int)TablesManager.Instance.GetTableByID<GlobaConfTable>(6).m_Value;

        int buff = PlayerData.Instance.m_BuffLogic.GetBuffValue(GlobalDefine.eBuffType.CritalValue);

        return (double)baseMultiplier + GameMathf.Permillage(buff) * 10f;
    }

    // 计算挑战CD
    public static int calRealChallengeCD(int cd)
    {
        // Stretches or shrinks cd by the ChallengeTimeRate buff and truncates to int. E.g. cd 300
        // with a rate of 0.1 gives 330, and a negative rate shortens it.
        int timeRate = PlayerData.Instance.m_BuffLogic.GetBuffValue(GlobalDefine.eBuffType.ChallengeTimeRate);
        float rate = GameMathf.Permillage(timeRate);

        return (int)(cd + rate * cd);
    }

    /// <summary>
    /// Divides by 60 and then by 10, rounds up and multiplies by 10, giving multiples of 10. E.g.
    /// 1300 gives 21.67 / 10 = 2.17, which rounds up to 3, so the cost is 30; an input of 0 costs
    /// 0.
    /// </summary>
    public static int CalculateClearSkillCDCost(float nowTimeCD)
    {
        return Mathf.CeilToInt(nowTimeCD / 60f / 10f) * 10;
    }

    #region 折磨逻辑回忆录
    /// <summary>
    /// Draws a normally distributed value around mean with spread sigma. It then pulls it toward
    /// the range given by min and max; note that max comes before min in the parameter list.
    /// </summary>
    public static float NormalDistribution(float mean, float sigma, float max, float min)
    {
        #region 标准差计算正态分布值

        float a, b, c, d, e;
        // Marsaglia polar method: picks points in the square from -1 to 1 until one lies strictly
        // inside the unit circle and not at its centre, since e = 0 would make Log(e) and the
        // division invalid.
        do
        {
            a = UnityEngine.Random.Range(0f, 1f);
            b = UnityEngine.Random.Range(0f, 1f);
            c = 2f * a - 1;
            d = 2f * b - 1;
            e = c * c + d * d;
        }
        while (e > 1f || e == 0);

        float result = Mathf.Sqrt(-2f * Mathf.Log(e) / e) * c;
 
        #endregion

        float randomSigned = result * sigma;
        int numTries;

        // Shrinks an out-of-range deviation by 5% per step, for at most 10 steps, and returns it
        // even if still outside. E.g. mean 50, max 60 and deviation 12 go 11.4, 10.83, 10.29, then
        // 9.77, which fits.
        for (numTries = 10; numTries > 0 && (randomSigned > (max - mean) || randomSigned < (min - mean)); numTries--, randomSigned *= 0.95f)
        {

        }

        randomSigned += mean;
        return randomSigned;
    }
    #endregion

    #region 十连抽随机幸运掉落普通掉落表

    /// <summary>
    /// Pity logic for multi-draws, kept per scene in PlayerData. The big-luck counter counts down
    /// on each draw that misses the big group and forces a big-group item at zero. The small-luck
    /// counter then does the same for the small group. ConfManager.Instance.m_LuckType records the
    /// outcome: 0 normal, 1 forced big, 2 forced small, 3 natural big, 4 natural small.
    /// </summary>
    public static int CalculateLuck(int itemID)
    {
        int dropItemID = -1;
        ConfManager.Instance.m_LuckType = 0;

        uint levelID = PlayerData.Instance.currentLevelID;

        // 重要判断：十连抽与大怒神根据掉落情况之判断是否“+1”导致本判断标准，在升级之此处增加了“1”的判断。
        if (levelID <= 1)
        {
            // Raising levels 0 and 1 to 2 keeps the unsigned levelID - 1 below at 1 or more.
            levelID = 2;
        }

        int sceneID = (int)ConfManager.Instance.Level2SceneID(levelID - 1);
        int bigluck = TablesManager.Instance.GetTableByID<SceneLootableItemsTable>((uint)sceneID).m_BigLuckID;
        int bigluckNum = TablesManager.Instance.GetTableByID<SceneLootableItemsTable>((uint)sceneID).m_BigLuckNum;
        int smallluck = TablesManager.Instance.GetTableByID<SceneLootableItemsTable>((uint)sceneID).m_SmallLuckID;
        int smallluckNum = TablesManager.Instance.GetTableByID<SceneLootableItemsTable>((uint)sceneID).m_SmallLuckNum;
        int bigLuckCount = PlayerData.Instance.m_BigLuckyCountList[sceneID];
        ZMDebug.Log("1, sceneID: " + sceneID + ", bigLuckCount: " + bigLuckCount + ", smallLuckCount: " + PlayerData.Instance.m_SmallLuckyCountList[sceneID]);
        int smallLuckCount;

        // A natural big-group item resets the big counter to bigluckNum and lowers the small
        // counter by one, not below 0.
        if (_CheckContainsThisItem(itemID, bigluck) == true)
        {
            dropItemID = itemID;
            bigLuckCount = bigluckNum;
            PlayerData.Instance.m_BigLuckyCountList[sceneID] = bigLuckCount;
            PlayerData.Instance.m_SmallLuckyCountList[sceneID] = PlayerData.Instance.m_SmallLuckyCountList[sceneID] <= 0 ? 0 : PlayerData.Instance.m_SmallLuckyCountList[sceneID] - 1;
            ConfManager.Instance.m_LuckType = 3;
            ZMDebug.Log("!!!!!!!!!!!!!!!!!!! Big luck NATURAL drop " + ConfManager.Instance.m_LuckType + ": " + dropItemID + ", bigLuckCount:" + PlayerData.Instance.m_BigLuckyCountList[sceneID] + ", SmallLuckyCount:" + PlayerData.Instance.m_SmallLuckyCountList[sceneID]);
            return dropItemID;
        }

        // E.g. with bigluckNum 10 and the counter at 1, a draw outside the big group drops it to
        // 0, and this draw is replaced by a random big-group item.
        bigLuckCount--;
        PlayerData.Instance.m_BigLuckyCountList[sceneID] = bigLuckCount;

        if (bigLuckCount <= 0) // 触发大幸运掉落强制规则
        {
            // The forced pick uses the buy-style weighting of _GetRandomDropFromGroup, so it
            // always returns a listed entry of the group.
            dropItemID = _GetRandomDropFromGroup(bigluck, true);
            bigLuckCount = bigluckNum;
            PlayerData.Instance.m_BigLuckyCountList[sceneID] = bigLuckCount;
            PlayerData.Instance.m_SmallLuckyCountList[sceneID] = PlayerData.Instance.m_SmallLuckyCountList[sceneID] <= 0 ? 0 : PlayerData.Instance.m_SmallLuckyCountList[sceneID] - 1;
            ConfManager.Instance.m_LuckType = 1;
            ZMDebug.Log("!!!!!!!!!!!!!!!!!! Big luck FORCE drop " + ConfManager.Instance.m_LuckType + ": " + dropItemID + ", bigLuckCount:" + PlayerData.Instance.m_BigLuckyCountList[sceneID] + ", SmallLuckyCount:" + PlayerData.Instance.m_SmallLuckyCountList[sceneID]);
            return dropItemID;
        }

        // This step is reached only when the big counter is still above 0 after its decrement.
        smallLuckCount = PlayerData.Instance.m_SmallLuckyCountList[sceneID];

        if (_CheckContainsThisItem(itemID, smallluck) == true)
        {
            dropItemID = itemID;
            smallLuckCount = smallluckNum;
            PlayerData.Instance.m_SmallLuckyCountList[sceneID] = smallLuckCount;
            // A natural small-group item resets the small counter. It also lowers the big counter,
            // already lowered once in this call, by one more, not below 0.
            PlayerData.Instance.m_BigLuckyCountList[sceneID] = PlayerData.Instance.m_BigLuckyCountList[sceneID] <= 0 ? 0 : PlayerData.Instance.m_BigLuckyCountList[sceneID] - 1;
            ConfManager.Instance.m_LuckType = 4;
            ZMDebug.Log("!!!!!!!!!!!!!!!!!!!!!! Small luck NATURAL drop " + ConfManager.Instance.m_LuckType + ": " + dropItemID + ", bigLuckCount:" + PlayerData.Instance.m_BigLuckyCountList[sceneID] + ", SmallLuckyCount:" + PlayerData.Instance.m_SmallLuckyCountList[sceneID]);
            return dropItemID;
        }

        smallLuckCount--;
        PlayerData.Instance.m_SmallLuckyCountList[sceneID] = smallLuckCount;

        // A forced small drop mirrors the forced big drop, using the small group and counters;
        // m_LuckType becomes 2.
        if (smallLuckCount <= 0) // 触发小幸运掉落强制规则
        {
            dropItemID = _GetRandomDropFromGroup(smallluck, true);
            smallLuckCount = smallluckNum;
            PlayerData.Instance.m_SmallLuckyCountList[sceneID] = smallLuckCount;
            PlayerData.Instance.m_BigLuckyCountList[sceneID] = PlayerData.Instance.m_BigLuckyCountList[sceneID] <= 0 ? 0 : PlayerData.Instance.m_BigLuckyCountList[sceneID] - 1;
            ConfManager.Instance.m_LuckType = 2;
            ZMDebug.Log("!!!!!!!!!!!!!!!!!!!!! Small luck FROCE drop " + ConfManager.Instance.m_LuckType + ": " + dropItemID + ", bigLuckCount:" + PlayerData.Instance.m_BigLuckyCountList[sceneID] + ", SmallLuckyCount:" + PlayerData.Instance.m_SmallLuckyCountList[sceneID]);
            return dropItemID;
        }

        ZMDebug.Log("2, bigLuckCount: " + bigLuckCount + ", smallLuckCount: " + smallLuckCount);

        //　常规掉落
        return itemID;
    }

    /// <summary>
    /// Walks the group's entries in order and stops at a match or at the first -1, which ends the
    /// list. It returns true only when itemID matched before any -1.
    /// </summary>
    private static bool _CheckContainsThisItem(int itemID, int groupID)
    {
        string str = ("item: " + itemID + ", Group " + groupID +" contains: ");
        int id = 0;
        bool contains = false;

        for (int i = 0; i < GlobalDefine.ItemDropNum; i++)
        {
            id = TablesManager.Instance.GetTableByID<ItemDropTable>((uint)groupID).m_EquipInfoArray[i].m_ID;
            str += (id + ", ");
            contains = itemID == id;
            if (contains || id == -1)
            {
                break;
            }
        }
        ZMDebug.Log(str + ".");
        return contains;
    }

    /// <summary>
    /// Weighted pick from one drop group, limited to entries whose required level is at most the
    /// player's current level. Unlike calEquipDropItemID, the scan stops at the first -1. With
    /// isBuy true, border i+1 closes entry i's interval and the result is listIDArray[num]. A roll
    /// that matches no interval gives entry 0.
    /// </summary>
    private static int _GetRandomDropFromGroup(int groupID, bool isBuy)
    {
        uint levelID = PlayerData.Instance.currentLevelID;
        int ID = 0;
        int maxRanWeight = 0;
        int[] listIDArray = new int[GlobalDefine.ItemDropNum];
        int[] weightBorders = new int[GlobalDefine.ItemDropNum + 2];
        weightBorders[0] = 0;
        weightBorders[1] = 0;

        maxRanWeight += weightBorders[1];
        int minLevel;
        int[] needLevelArray = new int[GlobalDefine.ItemDropNum];

        for (int i = 0; i < GlobalDefine.ItemDropNum; i++)
        {
            ID = TablesManager.Instance.GetTableByID<ItemDropTable>((uint)groupID).m_EquipInfoArray[i].m_ID;
            if (ID == -1)
            {
                break;
            }

            listIDArray[i] = ID;
            minLevel = TablesManager.Instance.GetTableByID<ItemDropTable>((uint)groupID).m_EquipInfoArray[i].m_LevelID;
            needLevelArray[i] = minLevel;
            if (ID != -1 && levelID >= needLevelArray[i])
            {
                int pow = TablesManager.Instance.GetTableByID<ItemDropTable>((uint)groupID).m_EquipInfoArray[i].m_Pow;

                if (isBuy == false)
                {
                    weightBorders[i + 2] = maxRanWeight + pow;
                    maxRanWeight += pow;
                }
                else
                {
                    weightBorders[i + 1] = maxRanWeight + pow;
                    maxRanWeight += pow;
                }
            }
        }

        int ranWeight = UnityEngine.Random.Range(0, maxRanWeight);
        int max;
        int min;
        int num = 0;

        for (int i = 0; i < GlobalDefine.ItemDropNum + 1; i++)
        {
            max = weightBorders[i + 1];
            min = weightBorders[i];

            ZMDebug.Log(i + ", ranWeight:" + ranWeight + ", min:" + min + ", max:" + max);

            if (ranWeight >= min && ranWeight < max)
            {
                num = i;
                ZMDebug.Log(i + ", Drop item num = " + num + ", ranWeight:" + ranWeight + " is between " + min + " & " + max);
                break;
            }
        }

        ID = listIDArray[num];

        return ID;
    }

    /// <summary>
    /// Incremented once per successful critical roll in CalculateRealTapAtk.
    /// </summary>
    public static int m_CritalTimes; // 当前关卡暴击次数

    #endregion

    #region Achievement

    /// <summary>
    /// getOrSet false adds or records num and returns 0; true reads the value. The two
    /// highest-level types keep the maximum seen. Types at or after TotalTapTimes add num and cap
    /// at the last achievement tier's target. Any other type is left unchanged by a set.
    /// </summary>
    public static UInt64 DoStatistics(bool getOrSet, GlobalDefine.Statistics dataType, UInt64 num = 1)
    {
        UInt64 val = 0;

        if (getOrSet == false) // set
        {
            if (dataType == GlobalDefine.Statistics.TotalGameHighestLevel
                || dataType == GlobalDefine.Statistics.TotalPlayerHighestLevel)
            {
                if (m_TotalArray[(int)dataType] < num) // 将上次游戏采集的数据记录下来，与本次肯定存在保存数值不同的情况，故合并上传，后台只取最大值
                    m_TotalArray[(int)dataType] = num;
            }
            else if (((int)GlobalDefine.Statistics.TotalTapTimes <= (int)dataType) && (getOrSet == false)) // total
            {
                // E.g. a stored value of 990, num 20 and a final target of 1000 give 1010, which
                // is capped to 1000.
                UInt64 total = BigInteger.UlongAdd(m_TotalArray[(int)dataType], num);
                UInt64 target = TablesManager.Instance.GetTableByID<AchievementTable>((uint)dataType).m_RewardInfoArray[GlobalDefine.AchievementNum - 1].m_Value;

                if (total > target)
                {
                    m_TotalArray[(int)dataType] = target;
                }
                else
                {
                    m_TotalArray[(int)dataType] = total;
                }
            }
        }
        else // get
        {
            // A read first clamps the stored value to the final tier's target, so values loaded
            // above it by InitializeStatistics are lowered on first read.
            UInt64 target = TablesManager.Instance.GetTableByID<AchievementTable>((uint)dataType).m_RewardInfoArray[GlobalDefine.AchievementNum - 1].m_Value;
            if (m_TotalArray[(int)dataType] > target)
                m_TotalArray[(int)dataType] = target;
            val = m_TotalArray[(int)dataType];
        }

        if (getOrSet == false) // set
        {
            // Every set except gold and tap counts asks the game UI to mark a possible new
            // achievement, even when the value did not change.
            if (dataType != GlobalDefine.Statistics.TotalGold && dataType != GlobalDefine.Statistics.TotalTapTimes)
            {
                GamePlayUI.Instance.SetNewAchievementSign((int)dataType);
            }
        }

        return val;
    }

    /// <summary>
    /// Loads a saved value and progress for one statistic, overwriting both slots with no clamping.
    /// </summary>
    public static void InitializeStatistics(GlobalDefine.Statistics dataType, UInt64 num = 0, int progress = 0)
    {
        m_TotalProgress[(int)dataType] = progress;
        m_TotalArray[(int)dataType] = num;
    }

    /// <summary>
    /// Sends the 16 counters named here as one syncData object to the synchronisation endpoint. The
    /// string keys are what the server receives, so renaming one changes the upload.
    /// </summary>
    public static void PostStatisticsToServer()
    {
        JsonData syncData = ServerManager.Hash("TotalGold", m_TotalArray[(int)GlobalDefine.Statistics.TotalGold],
            "TotalPvpWins", m_TotalArray[(int)GlobalDefine.Statistics.TotalPvpWins],
            "TotalHonor", m_TotalArray[(int)GlobalDefine.Statistics.TotalHonor],
            "TotalPvpTimes", m_TotalArray[(int)GlobalDefine.Statistics.TotalPvpTimes],
            "TotalMonsterKills", m_TotalArray[(int)GlobalDefine.Statistics.TotalMonsterKills],
            "TotalBossKills", m_TotalArray[(int)GlobalDefine.Statistics.TotalBossKills],
            "TotalCriticals", m_TotalArray[(int)GlobalDefine.Statistics.TotalCriticals],
            "TotalChests", m_TotalArray[(int)GlobalDefine.Statistics.TotalChests],
            "TotalGameHighestLevel", m_TotalArray[(int)GlobalDefine.Statistics.TotalGameHighestLevel],
            "TotalPlayerHighestLevel", m_TotalArray[(int)GlobalDefine.Statistics.TotalPlayerHighestLevel],
            "TotalPrestiges", m_TotalArray[(int)GlobalDefine.Statistics.TotalPrestiges],
            "TotalSkillUsed", m_TotalArray[(int)GlobalDefine.Statistics.TotalSkillUsed],
            "TotalItemGet", m_TotalArray[(int)GlobalDefine.Statistics.TotalItemGet],
            "TotalTapTimes", m_TotalArray[(int)GlobalDefine.Statistics.TotalTapTimes],
            "TotalCompanionLevelUps", m_TotalArray[(int)GlobalDefine.Statistics.TotalCompanionLevelUps],
            "TotalRevials", m_TotalArray[(int)GlobalDefine.Statistics.TotalRevials]
        );
        JsonData request = ServerManager.Hash("syncData", syncData);
        SingletonMonoBehaviour<ServerManager>.Instance.Post("/achievement/synchronous/",
                                                            new ServerManager.NetResponseDelegate(_OnPostStatisticsCallback), request, true);
    }

    /// <summary>
    /// Only logs on a result of "0"; a null or failed response is ignored and nothing is retried.
    /// </summary>
    private static void _OnPostStatisticsCallback(JsonData data)
    {
        if (data != null && data["result"].ToString().Equals("0"))
        {
            ZMDebug.Log("Post Statistics To Server Succeeded!");
        }
    }

    // Archivement
    public static int GetAchievementProgress(GlobalDefine.Statistics dataType)
    {
        // A type at or past TotalStatisticMaxType reads as 0, and a stored progress above
        // AchievementNum is logged and clamped.
        int val = 0;
        if ((int)dataType < (int)GlobalDefine.Statistics.TotalStatisticMaxType)
        {
            val = m_TotalProgress[(int)dataType];
        }

        int maxProgress = GlobalDefine.AchievementNum;
        if (val > maxProgress)
        {
            ZMDebug.LogWarning("!!! Wrong data: " + dataType + " = " + val + " !!!");
            val = maxProgress;
        }

        return val;
    }

    /// <summary>
    /// Adds change with no bound, so a negative change lowers progress; out-of-range types are
    /// ignored.
    /// </summary>
    public static void SetAchievementProgress(GlobalDefine.Statistics dataType, int change)
    {
        if ((int)dataType < (int)GlobalDefine.Statistics.TotalStatisticMaxType)
        {
            m_TotalProgress[(int)dataType] += change;
        }
    }

    /// <summary>
    /// Returns how many achievement tiers curNumber has reached, from 0 to AchievementNum. A
    /// curNumber of exactly 9999 is treated as "read the stored statistic", and lvNums is always
    /// overwritten with the table targets.
    /// </summary>
    public static int CheckCurrentAchievementProgress(UInt64[] lvNums = null, UInt64 curNumber = 9999, int type = 0)
    {                                                                // 成就达成判断
        if (curNumber == 9999)
        {
            curNumber = DoStatistics(true, (GlobalDefine.Statistics)type);
        }

        if (lvNums == null)
        {
            lvNums = new UInt64[GlobalDefine.AchievementNum];
        }
        for (int i = 0; i < GlobalDefine.AchievementNum; i++)
        {
            lvNums[i] = TablesManager.Instance.GetTableByID<AchievementTable>((uint)type).m_RewardInfoArray[i].m_Value;
        }

        int result = 0;
        bool flagConfirmed = false;
        // E.g. targets 10, 100 and 1000 with a current value of 150: i = 0 and i = 1 match
        // nothing, and i = 2 finds 100 <= 150 < 1000, so the result is 2. A value of 5 gives 0,
        // and 1000 or more gives 3.
        for (int i = 0; i < GlobalDefine.AchievementNum; i++)
        {
            int smallNum = Mathf.Max(0, i - 1);

            if (curNumber < lvNums[0])
            {
                result = 0;
                flagConfirmed = true;
            }
            else if ((curNumber >= lvNums[smallNum]) && (curNumber < lvNums[i]))
            {
                result = i;
                flagConfirmed = true;
            }
            else if (curNumber >= lvNums[GlobalDefine.AchievementNum - 1])
            {
                result = GlobalDefine.AchievementNum;
                flagConfirmed = true;
            }

            if (flagConfirmed)
            {
                break;
            }
        }
        return result;
    }
    #endregion

    // 友盟统计数据传此统计
    public static void UmengDoStatistics(GlobalDefine.UmengStatistics statType, int number)
    {
        // Income types call Umeng.GA.Bonus for diamonds with a source tag. Spending types call
        // Umeng.GA.Use with a spending tag joined to the diamond ID. uNull and any unlisted type
        // send nothing.
        if (statType == GlobalDefine.UmengStatistics.uNull)
            return;

        if (statType == GlobalDefine.UmengStatistics.UmengInBuyDiamond)
            Umeng.GA.Bonus(Umeng.GA.djId_diamond, number, 1, Umeng.GA.BonusSource.充值);

        if (statType == GlobalDefine.UmengStatistics.UmengInAirshipDrop)
            Umeng.GA.Bonus(Umeng.GA.djId_diamond, number, 1, Umeng.GA.BonusSource.飞艇);
        if (statType == GlobalDefine.UmengStatistics.UmengInAchievement)
            Umeng.GA.Bonus(Umeng.GA.djId_diamond, number, 1, Umeng.GA.BonusSource.成就);
        if (statType == GlobalDefine.UmengStatistics.UmengInMail)
            Umeng.GA.Bonus(Umeng.GA.djId_diamond, number, 1, Umeng.GA.BonusSource.邮箱);
        if (statType == GlobalDefine.UmengStatistics.UmengInEvent7DayLogin)
            Umeng.GA.Bonus(Umeng.GA.djId_diamond, number, 1, Umeng.GA.BonusSource.七日登入);
        if (statType == GlobalDefine.UmengStatistics.UmengInEventDoubledDiamond)
            Umeng.GA.Bonus(Umeng.GA.djId_diamond, number, 1, Umeng.GA.BonusSource.充值双倍奖励);
        if (statType == GlobalDefine.UmengStatistics.UmengInGiftDiamond)
            Umeng.GA.Bonus(Umeng.GA.djId_diamond, number, 1, Umeng.GA.BonusSource.礼品兑换);

        if (statType == GlobalDefine.UmengStatistics.UmengOutBuyCompanion)
            Umeng.GA.Use(Umeng.GA.xf_xiaohuoban + Umeng.GA.djId_diamond, number, 1);
        if (statType == GlobalDefine.UmengStatistics.UmengOutLottery)
            Umeng.GA.Use(Umeng.GA.xf_choujiang + Umeng.GA.djId_diamond, number, 1);
        if (statType == GlobalDefine.UmengStatistics.UmengOutStore)
            Umeng.GA.Use(Umeng.GA.xf_shangdian + Umeng.GA.djId_diamond, number, 1);
        if (statType == GlobalDefine.UmengStatistics.UmengOutItemSalvage)
            Umeng.GA.Use(Umeng.GA.xf_zhuangbeifenjie + Umeng.GA.djId_diamond, number, 1);
        if (statType == GlobalDefine.UmengStatistics.UmengOutItemLevelUp)
            Umeng.GA.Use(Umeng.GA.xf_shengji + Umeng.GA.djId_diamond, number, 1);
        if (statType == GlobalDefine.UmengStatistics.UmengOutPvpClearCD)
            Umeng.GA.Use(Umeng.GA.xf_pvpcd + Umeng.GA.djId_diamond, number, 1);
        if (statType == GlobalDefine.UmengStatistics.UmengOutClearSkillCD)
            Umeng.GA.Use(Umeng.GA.xf_pvecd + Umeng.GA.djId_diamond, number, 1);
        if (statType == GlobalDefine.UmengStatistics.UmengOutUseShadowAttack)
            Umeng.GA.Use(Umeng.GA.xf_pveyifens + Umeng.GA.djId_diamond, number, 1);
        if (statType == GlobalDefine.UmengStatistics.UmengOutBuyBackPackCapacity)
            Umeng.GA.Use(Umeng.GA.xf_bag + Umeng.GA.djId_diamond, number, 1);
    }
}

/// <summary>
/// A serializable pair of buff type and raw value, so the pair can be stored and restored by
/// serializers, such as Unity's.
/// </summary>
[Serializable]
public class BuffInit
{
    public GlobalDefine.eBuffType m_BuffType;
    public int m_BuffValue;
}
