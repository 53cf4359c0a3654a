/*
 * Drives the hero tab end to end through TestGame: each test makes a fresh account, taps paths
 * under the companion grid and checks PlayerData's levels, gold, formation and stamina against
 * what the rows and popups show. Taps act on the shared PlayerData.Instance, so many assertions
 * read state right after a tap, while effects that wait on the server or the battle are awaited
 * with TestGame.Until or given time with TestGame.Run and Engine.RunFor. Several tests re-enter
 * the same account to prove that what was sent to the server comes back at login.
 */
using System;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>Companions and stamina (hero tab: SoldierPanel, SoldierItem, UnitStatus, HeroDetailPopup, wake-up).</summary>
public class HeroTests
{
    /// <summary>
    /// Every row path in these tests is built on this prefix, so a change to the scroll view's
    /// hierarchy only needs updating here.
    /// </summary>
    const string Grid = "UI Root/BottomUI/Panels/Panel1/CompanionScrollView/Grid/";
    /// <summary>
    /// Read through the property on each use instead of being cached, so it always returns whatever
    /// PlayerData.Instance is at that moment, including after a re-login in the middle of a test.
    /// </summary>
    static PlayerData Data { get { return PlayerData.Instance; } }

    /// <summary>A new account with gold, on the hero tab filtered to category 1 (companions 1..6 in rows 0..5).</summary>
    static string Open(ulong gold = 1000000)
    {
        // An eight hex character suffix gives every test its own server account, so no test sees
        // another's heroes, gold or formation.
        string udid = "hero-" + Guid.NewGuid().ToString("N").Substring(0, 8);
        TestGame.Server.AddAccount(udid, "伙伴测试", 45);
        TestGame.EnterGame(udid);
        // Gold is set on the client after login, so every cost assertion starts from this exact
        // amount, 1000000 unless a test passes less.
        Data.ownCoins = gold;
        TestGame.Tap("UI Root/BottomUI/Tabs/Tab1");
        TestGame.Tap("UI Root/BottomUI/Panels/Panel1/Types/Type1");
        return udid;
    }

    /// <summary>
    /// A row button counts as busy while its collider is disabled; the level-up loop waits for it
    /// to be enabled again before the next tap.
    /// </summary>
    static bool Loading(string button) { return !TestGame.Find(Grid + button).GetComponent<Collider>().enabled; }
    /// <summary>
    /// Type ids of every live Unitor that has unit info, i.e. the units spawned in the battle, as
    /// opposed to the formation flags PlayerData keeps.
    /// </summary>
    static int[] Fighters() { return Engine.AllLiveObjects().Select(g => g.GetComponent<Unitor>()).Where(u => u != null && u.m_UnitInfo != null).Select(u => u.m_UnitInfo.m_TypeID).ToArray(); }

    [Fact]
    public void UnlockAndLevelUpByOneAndTenTakeTheTableCostAndTheRowsCallbackRunsOnTheServersAnswer()
    {
        Open();
        // Cost from level 0 to 1, read before the tap so the deduction can be compared exactly.
        ulong unlock = Data.GetUnitorLevelUpCost(1, 0);
        TestGame.Tap(Grid + "Hero0/LevelUp1");
        Assert.Equal(1, (int)Data.GetUnitInfoByID(1).m_Level);
        Assert.Equal(1000000 - unlock, Data.ownCoins);
        // Unlocking also puts the companion into the formation.
        Assert.True(Data.IsHeroInBattle(1));

        // Levels 1 to 5 one tap at a time: each tap charges GetUnitorLevelUpCost(1, current
        // level), and the next tap waits until Loading is false again.
        for (int n = 0; n < 4; n++)
        {
            ulong cost = Data.GetUnitorLevelUpCost(1, 1 + n);
            ulong before = Data.ownCoins;
            TestGame.Tap(Grid + "Hero0/LevelUp1");
            Assert.Equal(before - cost, Data.ownCoins);
            TestGame.Until(() => !Loading("Hero0/LevelUp1"));
        }
        // One unlock plus four taps gives level 5, wrapped in colour markup by the label.
        Assert.Equal("Lv.[0EF000]5[-]", TestGame.Label(Grid + "Hero0/levelLabel"));
        Assert.True(TestGame.Active(Grid + "Hero0/LevelUp10"));
        // At level 5 the ten-level button shows, and its cost label must equal the ten-level cost
        // from 5 formatted by GameTools.FormatNum.
        ulong ten = Data.GetUnitorLevelUpCost(1, 5, false, 10);
        Assert.Equal(GameTools.FormatNum(ten), TestGame.Label(Grid + "Hero0/LevelUp10/costlabel"));
        ulong gold = Data.ownCoins;
        TestGame.Tap(Grid + "Hero0/LevelUp10");
        // 5 + 10 = 15.
        Assert.Equal(15, (int)Data.GetUnitInfoByID(1).m_Level);
        Assert.Equal(gold - ten, Data.ownCoins);
        // Two seconds let the row and the header refresh their DPS labels before they are compared
        // with dpsShow and teamDPS.
        TestGame.Run(2f);
        Assert.Equal("DPS:" + GameTools.FormatNum((ulong)Data.GetUnitInfoByID(1).dpsShow), TestGame.Label(Grid + "Hero0/dpsLabel"));
        Assert.Equal(GameTools.FormatNum(Data.teamDPS), TestGame.Label("UI Root/BottomUI/Header/TeamDPSIcon/Value"));

        // the row's callback is handed on to the batched /upgrade/partner/ and runs on its answer
        UnitInfo answered = null;
        UnitInfo u;
        // HeroLevelUp returns true at once, but answered stays null until the request is answered,
        // hence the wait; 15 + 1 = 16.
        Assert.True(Data.HeroLevelUp(1, out u, 1, x => answered = x));
        TestGame.Until(() => answered != null);
        Assert.Equal(16, (int)answered.m_Level);
    }

    [Fact]
    public void TooLittleGoldRefusesUnlockAndLevelUp()
    {
        // With 10 gold the unlock is unaffordable, so the status is -1 and the row's LevelUp1
        // collider stays disabled.
        Open(10);
        Assert.Equal(-1, Data.CheckUnitorStatus(1));
        Assert.False(TestGame.Find(Grid + "Hero0/LevelUp1").GetComponent<Collider>().enabled);
        Data.ownCoins = 1000;
        UnitInfo info;
        Assert.True(Data.HeroLevelUp(1, out info));
        Data.ownCoins = 0;
        // With no gold a ten-level request is refused and the hero stays at the level 1 its unlock
        // gave.
        Assert.False(Data.HeroLevelUp(1, out info, 10));
        Assert.Equal(1, (int)info.m_Level);
    }

    [Fact]
    public void AHeroTheServerFlagsUnlockedIsUnlockedForTheGoldItsRowAsksFor()
    {
        Open();
        // 20 costs diamonds; the login's hadBeenUnlocked flag puts it on this list.
        Data.m_UnlockFirstHeroIDList.Add(20);
        // Both balances are taken before the unlock so the test can show that gold, not gems, pays
        // for it.
        ulong gems = Data.m_Gems, cost = Data.GetUnitorLevelUpCost(20, 0);
        Assert.Equal(1, Data.CheckUnitorStatus(20));
        UnitInfo info;
        Assert.True(Data.HeroLevelUp(20, out info));
        Assert.Equal(1000000 - cost, Data.ownCoins);
        Assert.Equal(gems, Data.m_Gems);
    }

    [Fact]
    public void FormationToggleMovesACompanionOutAndInAndAFullFormationWarns()
    {
        Open();
        // Unlocks companions 1 to 7; only six end up in the formation, so the seventh unlock
        // leaves 7 out.
        for (int id = 1; id <= 7; id++) { UnitInfo u; Data.HeroLevelUp(id, out u); }
        // Half a second lets the battle spawn the fighters before Fighters() is read.
        TestGame.Run(0.5f);
        Assert.Equal(6, Data.heroInBattleCount);
        Assert.False(Data.IsHeroInBattle(7));
        Assert.Contains(1, Fighters());

        // The Status button toggles the formation: the flag and the Wait marker change at once,
        // while the unit leaves the battle only after time runs.
        TestGame.Tap(Grid + "Hero0/Status");
        Assert.False(Data.IsHeroInBattle(1));
        Assert.True(TestGame.Active(Grid + "Hero0/Status/Wait"));
        TestGame.Run(0.5f);
        Assert.DoesNotContain(1, Fighters());
        TestGame.Tap(Grid + "Hero0/Status");
        Assert.True(Data.IsHeroInBattle(1));
        Assert.True(TestGame.Active(Grid + "Hero0/Status/InBattle"));

        // Row 0 of the Type2 category is companion 7; with six already in the formation, its
        // Status tap leaves it out and shows the warning.
        TestGame.Tap("UI Root/BottomUI/Panels/Panel1/Types/Type1");
        TestGame.Tap("UI Root/BottomUI/Panels/Panel1/Types/Type2");
        TestGame.Tap(Grid + "Hero0/Status");
        Assert.False(Data.IsHeroInBattle(7));
        Assert.True(TestGame.Active("UI Root/CompanionFullWarning"));

        Data.RetreatAllCompanions();
        // With every companion retreated only the host id is left among the fighting heroes.
        Assert.Equal(new[] { PlayerData.HOSTER_ID }, Data.GetFightingHeroes());
    }

    [Fact]
    public void DetailPopupShowsTheHerosSevenSkillsAndStamina()
    {
        Open();
        UnitInfo u;
        Data.HeroLevelUp(1, out u);
        TestGame.Tap(Grid + "Hero0");
        string popup = "UI Root/UIPopups/HeroDetailPopup(Clone)/";
        Assert.Equal(u.m_Name, TestGame.Label(popup + "Name"));
        // Index 6 is the seventh and last entry of the popup's skill names.
        Assert.Equal(Data.m_SkillLogic.GetSkillInfoByID(u.m_SkillArray[6]).m_Name, TestGame.Label(popup + "SkillNames[6]"));
        Assert.Equal("Lv.10", TestGame.Label(popup + "SkillUnlockLevel[0]"));
        // The stamina label is checked only after a short run has filled it.
        TestGame.Run(0.1f);
        Assert.Contains("/600)", TestGame.Label(popup + "spirtLabel"));
        TestGame.Tap(popup + "Close");
        Assert.False(TestGame.Active("UI Root/UIPopups/HeroDetailPopup(Clone)"));
    }

    [Fact]
    public void ATiredCompanionSleepsLeavesTheAttackAndWakesForPotionsAndReloginKeepsItAll()
    {
        // The account id is kept for the re-login at the end of the test.
        string udid = Open();
        UnitInfo u;
        Data.HeroLevelUp(1, out u);
        Data.HeroLevelUp(2, out u);
        // the unlock's formation request reaches the server before the one that takes the hero out
        UnityEngine.Engine.RunFor(0.5f, 0.05f, true);
        // Companion 2 is taken out so the team DPS depends on companion 1 alone; it stays unlocked
        // at level 1, which the re-login checks.
        Data.SetHeroInBattle(2, false);
        u = Data.GetUnitInfoByID(1);
        // Stamina of 2 drains to 0 in the fight; at 0 the hero must recover fully, team DPS falls
        // to 0 and the row shows the wake-up button.
        u.m_SpirtValue = 2;
        TestGame.Until(() => u.m_SpirtValue == 0);
        TestGame.Run(0.5f);
        Assert.True(u.m_NeedRecoveFull);
        Assert.Equal(0UL, Data.teamDPS);
        Assert.True(TestGame.Active(Grid + "Hero0/wakeUpButton"));

        // Potions are counted first so the test can show exactly one is spent.
        ulong potions = Data.GetResourceNum(GlobalDefine.eResourceType.AwakeSpell);
        TestGame.Tap(Grid + "Hero0/wakeUpButton/buttonSprite");
        Assert.Equal("是否花费1瓶体力药水唤醒该伙伴？", TestGame.Label("UI Root/UIDialogs/BuyConfirmPanel(Clone)/Info"));
        TestGame.Tap("UI Root/UIDialogs/BuyConfirmPanel(Clone)/OK");
        // Waking refills stamina up to m_HP and clears the recovery flag, and the row shows its
        // level-up button again.
        TestGame.Until(() => u.m_SpirtValue == u.m_HP);
        Assert.False(u.m_NeedRecoveFull);
        Assert.Equal(potions - 1, Data.GetResourceNum(GlobalDefine.eResourceType.AwakeSpell));
        TestGame.Run(0.5f);
        Assert.True(TestGame.Active(Grid + "Hero0/LevelUp1"));

        // Puts the hero back to sleep by hand and spends every potion, so the confirmation from
        // the add-stamina button hits the shortage dialog and stamina stays 0.
        u.m_SpirtValue = 0;
        u.m_NeedRecoveFull = true;
        Data.ConsumeResource(GlobalDefine.eResourceType.AwakeSpell, Data.GetResourceNum(GlobalDefine.eResourceType.AwakeSpell));
        TestGame.Tap(Grid + "Hero0/mAddHPButton");
        TestGame.Tap("UI Root/UIDialogs/BuyConfirmPanel(Clone)/OK");
        Assert.Equal("体力药水不足！", TestGame.Find("UI Root/UIDialogs").GetComponentInChildren<DialogPanel>().infoLabel.text);
        Assert.Equal(0, u.m_SpirtValue);

        // Stamina is synced explicitly and 2.5 seconds run so the server holds the sleeping state
        // before the re-login.
        Data.m_SpirtLogic.SyncChararctorEnergy();
        UnityEngine.Engine.RunFor(2.5f, 0.05f, true);
        TestGame.EnterGame(udid);
        Assert.Equal(0, Data.GetUnitInfoByID(1).m_SpirtValue);
        Assert.True(Data.GetUnitInfoByID(1).m_NeedRecoveFull);
        Assert.Equal(1, (int)Data.GetUnitInfoByID(2).m_Level);
        // After login only 1 and the host fight: companion 2's removal was kept, and a sleeping
        // hero still counts as in the formation.
        Assert.Equal(new[] { 1, PlayerData.HOSTER_ID }, Data.GetFightingHeroes());
    }

    [Fact]
    public void AWokenCompanionsDpsIsBackToWhatItWasBeforeItSlept()
    {
        Open();
        UnitInfo u;
        Data.HeroLevelUp(1, out u);
        Data.HeroLevelUp(1, out u, 10);
        // DPS at level 11, the unlock plus ten, taken while awake.
        double awake = u.dpsShow;
        u.m_SpirtValue = 2;
        TestGame.Until(() => u.m_NeedRecoveFull);
        TestGame.Run(0.5f);
        Assert.True(u.dpsShow < awake);
        TestGame.Tap(Grid + "Hero0/wakeUpButton/buttonSprite");
        TestGame.Tap("UI Root/UIDialogs/BuyConfirmPanel(Clone)/OK");
        TestGame.Until(() => !u.m_NeedRecoveFull);
        // After waking the row shows the pre-sleep DPS again, cut to an ulong as the label does.
        Assert.Equal("DPS:" + GameTools.FormatNum((ulong)awake), TestGame.Label(Grid + "Hero0/dpsLabel"));
    }

    [Fact]
    public void TakingOneCompanionOutLeavesTheOthersDpsUnchanged()
    {
        Open();
        UnitInfo u;
        for (int id = 1; id <= 2; id++) { Data.HeroLevelUp(id, out u); Data.HeroLevelUp(id, out u, 10); }
        double other = Data.GetUnitInfoByID(2).dpsShow;
        TestGame.Tap(Grid + "Hero0/Status");
        Assert.False(Data.IsHeroInBattle(1));
        // Exact equality: taking companion 1 out must leave companion 2's dpsShow untouched.
        Assert.Equal(other, Data.GetUnitInfoByID(2).dpsShow);
    }

    [Fact]
    public void ASkillBuffLoadedAtLoginLeavesWithItsSleepingHeroAndComesBackOnce()
    {
        string udid = Open();
        UnitInfo u;
        Data.HeroLevelUp(1, out u);
        // Raises skill 1011 to level 1 straight on the server; the run lets it land before the
        // re-login loads it as a buff.
        ServerManager.Instance.Post("/upgrade/skill/", null, ServerManager.Hash("skill_id", 1011, "to_level", 1), true);
        UnityEngine.Engine.RunFor(2.5f, 0.05f, true);
        TestGame.EnterGame(udid);
        // Re-entering resets the UI, so the hero tab and category are opened again.
        TestGame.Tap("UI Root/BottomUI/Tabs/Tab1");
        TestGame.Tap("UI Root/BottomUI/Panels/Panel1/Types/Type1");
        GlobalDefine.eBuffType own = GlobalDefine.eBuffType.PartnerSelfDPSRate;
        Assert.Equal(1000, Data.m_BuffLogic.GetBuffValue(own));

        u = Data.GetUnitInfoByID(1);
        u.m_SpirtValue = 2;
        TestGame.Until(() => u.m_NeedRecoveFull);
        // Sleeping removes the companion's buff entirely.
        Assert.Equal(0, Data.m_BuffLogic.GetBuffValue(own));
        TestGame.Tap(Grid + "Hero0/wakeUpButton/buttonSprite");
        TestGame.Tap("UI Root/UIDialogs/BuyConfirmPanel(Clone)/OK");
        TestGame.Until(() => !u.m_NeedRecoveFull);
        // After waking the buff is back once: the two values read add up to 1000, so it is not
        // counted twice.
        Assert.Equal(1000, Data.m_BuffLogic.GetBuffValue(own) + Data.m_BuffLogic.GetBuffValue(own, 1));
    }
}
