using System;
using Xunit;

/// <summary>The battle through FightController as the Game view joins it: taps, waves, coins, the boss.</summary>
public class BattleTests
{
    static PlayerData Data { get { return PlayerData.Instance; } }
    static MonsterUnitor Monster { get { return FightController.Instance.monster; } }

    static string NewPlayer()
    {
        string udid = "battle-" + Guid.NewGuid().ToString("N").Substring(0, 8);
        TestGame.Server.AddAccount(udid, "战士", 1);
        TestGame.EnterGame(udid);
        TestGame.Until(() => Monster != null);
        return udid;
    }

    static void KillMonster()
    {
        MonsterUnitor m = Monster;
        TestGame.Until(() => { if (Monster == m && m != null) TestGame.Tap("UI Root/BattleArea"); return Monster != m; });
    }

    [Fact]
    public void TapsKillTheWavesMonstersAddTheirCoinsAndBringTheBossButton()
    {
        NewPlayer();
        ulong hp = Monster.m_CurrentHP, coins = Data.ownCoins;
        TestGame.Tap("UI Root/BattleArea");
        Assert.True(Monster.m_CurrentHP < hp);
        Assert.Equal("1/10", TestGame.Label("UI Root/Wave"));

        KillMonster();
        TestGame.Until(() => Monster != null && Data.ownCoins > coins);
        Assert.Equal(1u, Data.currentWaveIndex);
        Assert.Equal("2/10", TestGame.Label("UI Root/Wave"));

        while (!TestGame.Active("UI Root/FightBoss")) { KillMonster(); TestGame.Until(() => Monster != null); }
        Assert.Equal(1u, Data.currentLevelID);
    }

    [Fact]
    public void TheBossComesWithItsTimerGivingUpGoesBackAndKillingItPassesTheLevel()
    {
        NewPlayer();
        while (!TestGame.Active("UI Root/FightBoss")) { KillMonster(); TestGame.Until(() => Monster != null); }

        TestGame.Tap("UI Root/FightBoss");
        TestGame.Until(() => Monster != null && Monster.m_IsBoss);
        Assert.True(FightController.Instance.challengeCD > 0);
        TestGame.Tap("UI Root/GiveUpBoss");
        TestGame.Until(() => Monster != null && !Monster.m_IsBoss && TestGame.Active("UI Root/FightBoss"));
        Assert.Equal(1u, Data.currentLevelID);

        TestGame.Tap("UI Root/FightBoss");
        TestGame.Until(() => Monster != null && Monster.m_IsBoss);
        KillMonster();
        TestGame.Until(() => Data.currentLevelID == 2u);
        Assert.Equal(0u, Data.currentWaveIndex);
    }

    [Fact]
    public void AQuitPastTheLastWaveWithTheBossUnbeatenOpensTheSameLevelWithItsBoss()
    {
        string udid = NewPlayer();
        while (!TestGame.Active("UI Root/FightBoss")) { KillMonster(); TestGame.Until(() => Monster != null); }
        KillMonster();
        TestGame.Until(() => Monster != null && Data.currentWaveIndex == 10u);

        TestGame.EnterGame(udid);
        Assert.Equal(1u, Data.currentLevelID);
        Assert.True(TestGame.Active("UI Root/FightBoss"));
    }

    [Fact]
    public void ThePassedLevelWavesAndGoldAreSavedSoTheNextLoginOpensThere()
    {
        string udid = NewPlayer();
        while (!TestGame.Active("UI Root/FightBoss")) { KillMonster(); TestGame.Until(() => Monster != null); }
        TestGame.Tap("UI Root/FightBoss");
        TestGame.Until(() => Monster != null && Monster.m_IsBoss);
        KillMonster();
        TestGame.Until(() => Monster != null && Data.currentLevelID == 2u);
        KillMonster();
        ulong coins = Data.ownCoins;

        TestGame.EnterGame(udid);
        Assert.Equal(2u, Data.currentLevelID);
        Assert.Equal(1u, Data.currentWaveIndex);
        Assert.Equal("2/10", TestGame.Label("UI Root/Wave"));
        Assert.Equal(coins, Data.ownCoins);
    }

    [Fact]
    public void TheNextLoginPaysOfflineCashThatCollectCashAddsToTheCoins()
    {
        string udid = NewPlayer();
        KillMonster();
        System.Threading.Thread.Sleep(1500);

        TestGame.EnterGame(udid);
        ulong coins = Data.ownCoins, offline = Data.m_OfflineCash;
        Assert.True(offline > 0);
        Assert.Equal(offline.ToString(), TestGame.Label("UI Root/CollectCash/Label"));
        TestGame.Tap("UI Root/CollectCash");
        Assert.Equal(coins + offline, Data.ownCoins);
        Assert.False(TestGame.Active("UI Root/CollectCash"));
    }
}
