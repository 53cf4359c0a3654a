using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Rules the jobs rest on, run through the game's own classes.</summary>
public class RulesTests
{
    static BuffInfo Buff(GlobalDefine.eBuffType type, int value, GlobalDefine.eBuffCalculateType calc = GlobalDefine.eBuffCalculateType.Add)
    {
        return new BuffInfo { m_BuffType = type, m_Value = value, m_Data = -1, m_CalculateType = calc };
    }

    [Fact]
    public void BuffTotalsAddUpAndKeepPvpTypesOutOfCombatTotals()
    {
        BuffLogic logic = new BuffLogic();
        logic.AddBuff(Buff(GlobalDefine.eBuffType.AllDPSRate, 100));
        logic.AddBuff(Buff(GlobalDefine.eBuffType.AllDPSRate, 50));
        logic.AddBuff(Buff(GlobalDefine.eBuffType.HPRate, 300));

        Assert.Equal(150, logic.GetBuffValue(GlobalDefine.eBuffType.AllDPSRate));
        Assert.Equal(0, logic.GetBuffValue(GlobalDefine.eBuffType.HPRate));
        Assert.Equal(300, logic.GetSeflBuffValue(GlobalDefine.eBuffType.HPRate));
    }
}
