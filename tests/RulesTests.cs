/*
 * Checks BuffLogic totals, LevelInfo.clone and SkillInfo.ResetSkill on new objects, without going
 * through the UI. The assembly attribute below runs every test class in this assembly one at a
 * time, since the UI tests share PlayerData.Instance and a single game.
 */
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Rules the jobs rest on, run through the game's own classes.</summary>
public class RulesTests
{
    static BuffInfo Buff(GlobalDefine.eBuffType type, int value, GlobalDefine.eBuffCalculateType calc = GlobalDefine.eBuffCalculateType.Add)
    {
        // Builds a buff with m_Data -1 and, unless told otherwise, the Add calculation.
        return new BuffInfo { m_BuffType = type, m_Value = value, m_Data = -1, m_CalculateType = calc };
    }

    [Fact]
    public void BuffTotalsAddUpAndKeepPvpTypesOutOfCombatTotals()
    {
        BuffLogic logic = new BuffLogic();
        logic.AddBuff(Buff(GlobalDefine.eBuffType.AllDPSRate, 100));
        logic.AddBuff(Buff(GlobalDefine.eBuffType.AllDPSRate, 50));
        logic.AddBuff(Buff(GlobalDefine.eBuffType.HPRate, 300));

        // The two AllDPSRate buffs sum, 100 + 50 = 150. The HPRate 300 shows only through
        // GetSelfBuffValue.
        Assert.Equal(150, logic.GetBuffValue(GlobalDefine.eBuffType.AllDPSRate));
        Assert.Equal(0, logic.GetBuffValue(GlobalDefine.eBuffType.HPRate));
        Assert.Equal(300, logic.GetSelfBuffValue(GlobalDefine.eBuffType.HPRate));
    }

    [Fact]
    public void LevelAndMonsterClonesKeepEveryField()
    {
        MonsterInfo boss = new MonsterInfo { m_ID = 7, m_Type = 2, m_InitCoins = 300 };
        LevelInfo level = new LevelInfo { m_MonsterInfoBoss = boss, m_MonsterInfoArray = new[] { boss }, m_MapFogColor = new[] { 0.1f, 0.2f, 0.3f, 1f }, m_MapFogEndDistance = 80, m_MapFogDensity = 0.5f, m_IsRandom = true };

        LevelInfo copy = level.clone();
        // The copy must carry the fog settings, the random flag, and the boss and monster-array
        // values.
        Assert.Equal(level.m_MapFogColor, copy.m_MapFogColor);
        Assert.Equal(80, copy.m_MapFogEndDistance);
        Assert.Equal(0.5f, copy.m_MapFogDensity);
        Assert.True(copy.m_IsRandom);
        Assert.Equal(2, copy.m_MonsterInfoBoss.m_Type);
        Assert.Equal(300UL, copy.m_MonsterInfoArray[0].m_InitCoins);
    }

    [Fact]
    public void ASkillResetWithItsDefaultDurationRateRunsItsTableDuration()
    {
        SkillInfo skill = new SkillInfo { duration = 30, applyTimes = 1 };
        skill.ResetSkill();
        // With duration 30 and applyTimes 1, both totalDuration and m_Duration come out as 30.
        Assert.Equal(30, skill.totalDuration);
        Assert.Equal(30f, skill.m_Duration);
    }
}
