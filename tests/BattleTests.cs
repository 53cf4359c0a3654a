/*
 * Plays the battle through the TestGame harness. Each test makes a fresh account on the shared
 * test server, enters the game and waits for a monster. It then taps the battle area and reads
 * labels, PlayerData.Instance and FightController.Instance to check waves, coins, the boss, what a
 * later login restores, offline cash and a few combat components. KillMonster returns as soon as
 * the monster reference changes, which may leave no monster at all, so callers that need the next
 * one wait for Monster to be non-null again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>The battle through FightController as the Game view joins it: taps, waves, coins, the boss.</summary>
public class BattleTests
{
    static PlayerData Data { get { return PlayerData.Instance; } }
    static MonsterUnitor Monster { get { return FightController.Instance.monster; } }

    static string NewPlayer()
    {
        // Eight hex characters of a fresh Guid make the account id unique, so tests sharing
        // TestGame.Server never reuse a record.
        string udid = "battle-" + Guid.NewGuid().ToString("N").Substring(0, 8);
        TestGame.Server.AddAccount(udid, "战士", 1);
        TestGame.EnterGame(udid);
        TestGame.Until(() => Monster != null);
        return udid;
    }

    static void KillMonster()
    {
        MonsterUnitor m = Monster;
        // The tap is made only while the same monster is still current, so no tap lands on the
        // monster that replaces it. The wait ends once Monster differs from m, and that includes
        // null between waves.
        TestGame.Until(() => { if (Monster == m && m != null) TestGame.Tap("UI Root/BattleArea"); return Monster != m; });
    }

    [Fact]
    public void TapsKillTheWavesMonstersAddTheirCoinsAndBringTheBossButton()
    {
        NewPlayer();
        // HP and coins are read before the first tap so that both changes can be measured against
        // them.
        ulong hp = Monster.m_CurrentHP, coins = Data.ownCoins;
        TestGame.Tap("UI Root/BattleArea");
        Assert.True(Monster.m_CurrentHP < hp);
        // The wave label shows currentWaveIndex + 1 out of 10: index 0 gives "1/10", and after one
        // kill index 1 gives "2/10".
        Assert.Equal("1/10", TestGame.Label("UI Root/Wave"));

        KillMonster();
        // Coins may arrive after the monster is replaced, so the test waits for them instead of
        // reading them at once.
        TestGame.Until(() => Monster != null && Data.ownCoins > coins);
        Assert.Equal(1u, Data.currentWaveIndex);
        Assert.Equal("2/10", TestGame.Label("UI Root/Wave"));

        // Clearing the waves only brings up the boss button; the level stays 1 until the boss is
        // killed.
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
        // Giving up brings back an ordinary monster and shows the boss button again, with the
        // level unchanged.
        TestGame.Until(() => Monster != null && !Monster.m_IsBoss && TestGame.Active("UI Root/FightBoss"));
        Assert.Equal(1u, Data.currentLevelID);

        TestGame.Tap("UI Root/FightBoss");
        TestGame.Until(() => Monster != null && Monster.m_IsBoss);
        KillMonster();
        TestGame.Until(() => Data.currentLevelID == 2u);
        // A passed level starts again from wave index 0.
        Assert.Equal(0u, Data.currentWaveIndex);
    }

    [Fact]
    public void AQuitPastTheLastWaveWithTheBossUnbeatenOpensTheSameLevelWithItsBoss()
    {
        string udid = NewPlayer();
        while (!TestGame.Active("UI Root/FightBoss")) { KillMonster(); TestGame.Until(() => Monster != null); }
        // One more kill after the boss button appears pushes the wave index to 10, past the last
        // wave; the login that follows must still open level 1 with its boss.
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
        // Coins are read after the level-2 kill so that the next login can be checked against the
        // exact saved amount.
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
        // Real time has to pass between the two logins, because the test expects offline cash
        // above zero for it.
        System.Threading.Thread.Sleep(1500);

        TestGame.EnterGame(udid);
        ulong coins = Data.ownCoins, offline = Data.m_OfflineCash;
        Assert.True(offline > 0);
        Assert.Equal(offline.ToString(), TestGame.Label("UI Root/CollectCash/Label"));
        TestGame.Tap("UI Root/CollectCash");
        Assert.Equal(coins + offline, Data.ownCoins);
        Assert.False(TestGame.Active("UI Root/CollectCash"));
    }

    [Fact]
    public void ALandedDiamondIsNotCollectedAsCoins()
    {
        NewPlayer();
        int count = GamePlayUI.Instance.coinCount;
        CoinDropItem diamond = CoinDropItem.CreateDiamond(5, Vector3.zero);
        // Running 1.6 s lets the diamond land before it is tapped.
        TestGame.Run(1.6f);
        UICamera.Tap(diamond.gameObject);
        // Tapping a landed diamond must spawn no FlushLabel in the effect container, and coinCount
        // stays as it was.
        Assert.Null(FightController.Instance.effectContainerTF.GetComponentInChildren<FlushLabel>());
        TestGame.Run(1.5f);
        Assert.Equal(count, GamePlayUI.Instance.coinCount);
    }

    [Fact]
    public void WeaponTrailsStopWhenTheSwingGivesWayToAnUnlistedState()
    {
        NewPlayer();
        GameObject go = new GameObject("swoosh");
        Animator animator = go.AddComponent<Animator>();
        MeleeWeaponTrail trail = go.AddComponent<MeleeWeaponTrail>();
        SwooshNew swoosh = go.AddComponent<SwooshNew>();
        // Only the "attack" clip, frames 0 to 15, is listed, so switching to "idle" moves into a
        // state that the trail must not emit in.
        swoosh._animations = new[] { new SwoonNode { clipname = "attack", start = 0, end = 15 } };
        swoosh._trails = new List<MeleeWeaponTrail> { trail };
        animator.Play("attack");
        TestGame.Run(0.2f);
        Assert.True(trail.Emit);
        animator.Play("idle");
        TestGame.Run(0.1f);
        Assert.False(trail.Emit);
    }

    [Fact]
    public void ACompanionWithAnAttackDelayStartsAttackingAfterIt()
    {
        NewPlayer();
        Data.ownCoins = 1000000;
        UnitInfo u;
        Data.HeroLevelUp(1, out u);
        // Finds the live Unitor built for the UnitInfo that HeroLevelUp returned and gives it a 3
        // s attack delay. The coins set just above make the level-up affordable.
        Engine.AllLiveObjects().Select(g => g.GetComponent<Unitor>()).First(x => x != null && x.m_UnitInfo == u).m_AttackDelay = 3f;
        MonsterUnitor m = Monster;
        ulong hp = m.m_CurrentHP;
        TestGame.Run(2.9f);
        // At 2.9 s, just under the delay, the monster's HP must be unchanged; this holds only if
        // nothing else damaged it in that time.
        Assert.Equal(hp, m.m_CurrentHP);
        TestGame.Until(() => m.m_CurrentHP < hp);
    }
}
