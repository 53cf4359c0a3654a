/*
 * Drives the PvP arena and the faction war through the running game's UI. Each test makes a new
 * server account with Enter, taps paths under the UI root, and waits with Until for a popup or for
 * PVPLogic state to settle before it asserts. OpenArena and Challenge chain together to reach a
 * live PvP fight, and CloseResult brings the arena back afterwards. OpenWar does the same for the
 * faction war popup and returns the number of the boss whose window is current. Every check reads
 * PlayerData.Instance, so it always concerns the account entered last, and each test must keep the
 * order: enter, open, act, assert.
 */
using System;
using UnityEngine;
using Xunit;

/// <summary>PvP arena (MenuController's PVP button, PVPPanel, PVPLogic) and faction war (FactionWarPanel, FactionWarPopup).</summary>
public class PvpTests
{
    /// <summary>
    /// Each prefix ends in a slash so a child name can be appended directly, and "(Clone)" is the
    /// name Unity gives an instantiated prefab.
    /// </summary>
    const string Arena = "UI Root/UIPopups/PVP(Clone)/";
    const string War = "UI Root/UIPopups/FactionWarPopup(Clone)/";
    const string Panel = "UI Root/BottomUI/Panels/Panel3/";
    const string Result = "UI Root/UIPopups/PvpResult(Clone)/";
    const string Buy = "UI Root/UIDialogs/BuyConfirmPanel(Clone)/";
    /// <summary>
    /// Both properties are read again on every access, so they never hold a value over from an
    /// earlier account.
    /// </summary>
    static PlayerData Data { get { return PlayerData.Instance; } }
    static PVPLogic Pvp { get { return PlayerData.Instance.m_PVPLogic; } }

    /// <summary>A new account (300 diamonds, no honor, ranked last), so the shared accounts keep their state.</summary>
    static void Enter(int heroLevel)
    {
        // The first 8 hex characters of a new GUID give each call its own account, so no test
        // inherits another test's diamonds, rank or honor.
        string udid = "pvp-" + Guid.NewGuid().ToString("N").Substring(0, 8);
        TestGame.Server.AddAccount(udid, udid, heroLevel);
        TestGame.EnterGame(udid);
    }

    /// <summary>The arena open on the opponents.</summary>
    static void OpenArena(int heroLevel = 45)
    {
        Enter(heroLevel);
        TestGame.Tap("UI Root/TopLeft Menu/PVP");
        // Below level 40 the arena never opens, so waiting for it would only time out; the refused
        // case just runs briefly and returns.
        if (heroLevel >= 40) TestGame.Until(() => TestGame.Active(Arena + "Arena/Row4/Name"));
        TestGame.Run(0.1f);
    }

    /// <summary>Challenges the opponent just above (the last row offering a challenge) and returns it.</summary>
    static PlayerInfo Challenge()
    {
        int row = 0;
        // Keeps the highest row index whose Challenge button is shown. For example, buttons on
        // rows 2 and 3 give row 3. If no button shows, row stays 0.
        for (int i = 0; i < 5; i++) if (TestGame.Active(Arena + "Arena/Row" + i + "/Challenge")) row = i;
        // The opponent is captured before the tap, so its old rank and name can be compared after
        // the fight has changed them.
        PlayerInfo opponent = Pvp.GetChallenges()[row];
        TestGame.Tap(Arena + "Arena/Row" + row + "/Challenge");
        // Waits for both the PVP mode and a spawned monster, because callers read the opponent's
        // name from that monster.
        TestGame.Until(() => Data.vsMode == GlobalDefine.VSMode.PVP && FightController.Instance.monster != null);
        return opponent;
    }

    /// <summary>OK on the result popup: the arena opens again.</summary>
    static void CloseResult()
    {
        // The short run lets the result popup finish appearing before its OK is tapped.
        TestGame.Run(0.1f);
        TestGame.Tap(Result + "OK");
        TestGame.Until(() => TestGame.Active(Arena + "Arena/ReportsButton"));
        TestGame.Run(0.1f);
    }

    static void Confirm() { TestGame.Tap(Buy + "OK"); TestGame.Run(0.5f); }

    [Fact]
    public void TheArenaListsTheOpponentsByRankWithTheirInfoAndIsRefusedUnderLevel40()
    {
        // At level 39 the PVP button keeps its gray cover and no arena panel opens.
        OpenArena(39);
        Assert.False(TestGame.Active(Arena + "Arena"));
        Assert.True(TestGame.Active("UI Root/TopLeft Menu/PVP/Gray"));

        // A second new account, at the default level 45, opens the arena for the listing checks.
        OpenArena();
        Assert.Equal(Pvp.self.m_RankNo.ToString(), TestGame.Label(Arena + "Header/MyRank"));
        for (int i = 0; i < 5; i++)
        {
            PlayerInfo p = Pvp.GetChallenges()[i];
            Assert.Equal(p.m_RankNo + p.m_Name, TestGame.Label(Arena + "Arena/Row" + i + "/Rank") + TestGame.Label(Arena + "Arena/Row" + i + "/Name"));
            // Ranks must rise strictly down the list, so row 0 holds the best-ranked opponent
            // offered.
            Assert.True(i == 0 || Pvp.GetChallenges()[i - 1].m_RankNo < p.m_RankNo);
        }
        TestGame.Tap(Arena + "Arena/Row4");
        // Tapping a row, rather than its Challenge button, opens that opponent's info popup, whose
        // label ends in the row's rank.
        Assert.Equal("玩家排名：" + Pvp.GetChallenges()[4].m_RankNo, TestGame.Label("UI Root/UIPopups/PVPOpponentInfoPopup(Clone)/Rank"));
    }

    [Fact]
    public void AWonChallengeTakesTheOpponentsRankAndHonorThenTheArenaAndTheCampaignReturn()
    {
        OpenArena();
        PlayerInfo opponent = Challenge();
        Assert.False(TestGame.Active(Arena + "Arena"));
        // A new account starts with 5 attempts (see the cancel test below), so one challenge
        // leaves 4.
        Assert.Equal(4, Pvp.m_ChallengeTimes);
        Assert.Equal(opponent.m_Name, FightController.Instance.monster.m_MonsterInfo.m_Name);

        // Taps the battle area up to 400 times to beat the opponent, stopping early once the
        // result's OK shows. The Until after the loop covers a result that arrives after the last
        // tap.
        for (int i = 0; i < 400 && !TestGame.Active(Result + "OK"); i++) TestGame.Tap("UI Root/BattleArea");
        TestGame.Until(() => TestGame.Active(Result + "OK"));
        Assert.True(TestGame.Active(Result + "Win"));
        // the server swapped the ranks
        Assert.Equal(opponent.m_RankNo, Pvp.self.m_RankNo);
        Assert.Equal("你战胜" + opponent.m_Name + ",排名变成了" + opponent.m_RankNo + ",获得了100荣誉", TestGame.Label(Result + "Info"));
        // Honor starts at zero, so the 100 named in the result text is the whole total.
        Assert.Equal(100UL, Pvp.m_PVPMedal);

        CloseResult();
        Assert.Equal("100", TestGame.Label(Arena + "Header/Honor"));
        // After a fight, the cooldown value is shown in the arena.
        Assert.True(TestGame.Active(Arena + "Arena/CD/Value"));
        TestGame.Tap(Arena + "Close");
        // Closing the arena returns to a campaign fight against an ordinary monster, not a boss.
        TestGame.Until(() => Data.vsMode == GlobalDefine.VSMode.Campaign && FightController.Instance.monster != null);
        Assert.False(FightController.Instance.monster.m_IsBoss);
    }

    [Fact]
    public void GivingUpKeepsTheRankTheReportTellsItAndTheCooldownIsClearedForDiamonds()
    {
        OpenArena();
        // The rank is read before the fight so the loss can be shown to keep it.
        int rank = Pvp.self.m_RankNo;
        string name = Challenge().m_Name;
        TestGame.Tap("UI Root/GiveUpBoss");
        TestGame.Until(() => TestGame.Active(Result + "OK"));
        Assert.True(TestGame.Active(Result + "Fail"));
        Assert.Equal(rank, Pvp.self.m_RankNo);
        // A lost or abandoned challenge still earns 50 honor, half of the 100 a win gives.
        Assert.Equal(50UL, Pvp.m_PVPMedal);
        CloseResult();
        TestGame.Tap(Arena + "Arena/ReportsButton");
        TestGame.Until(() => TestGame.Active(Arena + "Reports/Report0/Info"));
        Assert.Equal(Data.m_PlayerName + "挑战" + name + "失败，排名仍为第" + rank + "名", TestGame.Label(Arena + "Reports/Report0/Info"));
        Assert.True(TestGame.Active(Arena + "Reports/Report0/Fail"));
        TestGame.Tap(Arena + "Reports/Close");

        // the cooldown refuses a challenge until it is bought off
        Assert.False(Pvp.Challenge(Pvp.GetChallenges()[4]));
        TestGame.Tap(Arena + "Arena/CD");
        Assert.Equal("是否花费10钻石清除挑战冷却时间？", TestGame.Label(Buy + "Info"));
        // The balance is checked before confirming so the 10-diamond charge shows as 300 becoming
        // 290.
        Assert.Equal(300UL, Data.m_Gems);
        Confirm();
        TestGame.Until(() => Pvp.m_CurrentChallengeCD <= 0);
        TestGame.Run(0.1f);
        Assert.Equal(290UL, Data.m_Gems);
        // Once the cooldown is cleared, the attempts value shows again.
        Assert.True(TestGame.Active(Arena + "Arena/Times/Value"));
    }

    [Fact]
    public void AttemptsAreBoughtAtARisingPriceAndACancelTakesNothing()
    {
        OpenArena();
        TestGame.Tap(Arena + "Arena/Times");
        TestGame.Tap(Buy + "Cancel");
        // Cancelling the purchase dialog leaves the starting 5 attempts and takes no diamonds.
        Assert.Equal(5, Pvp.m_ChallengeTimes);
        TestGame.Tap(Arena + "Arena/Times");
        Confirm();
        TestGame.Until(() => Pvp.m_ChallengeTimes == 6);
        TestGame.Tap(Arena + "Arena/Times");
        Assert.Equal("是否花费20钻石购买挑战次数？", TestGame.Label(Buy + "Info"));
        Confirm();
        TestGame.Until(() => Pvp.m_ChallengeTimes == 7);
        TestGame.Run(0.1f);
        // The first attempt costs 10 and the second 20, so diamonds go 300 → 290 → 270 while
        // attempts go 5 → 6 → 7.
        Assert.Equal(270UL, Data.m_Gems);
        Assert.Equal("7", TestGame.Label(Arena + "Arena/Times/Value"));
    }

    [Fact]
    public void TheTopRanksShowOnTheTabAndFromTheMenu()
    {
        OpenArena();
        TestGame.Tap(Arena + "Tabs/TopRank");
        TestGame.Until(() => TestGame.Active(Arena + "TopRank/Row0/Name"));
        int n = Pvp.GetRankList().Count;
        // The top list holds 7 to 10 entries, and the last row's rank label equals its position n.
        Assert.InRange(n, 7, 10);
        Assert.Equal(n + Pvp.GetRankList()[n - 1].m_Name, TestGame.Label(Arena + "TopRank/Row" + (n - 1) + "/Rank") + TestGame.Label(Arena + "TopRank/Row" + (n - 1) + "/Name"));
        TestGame.Tap(Arena + "Close");

        // The menu's Rank button opens the arena straight onto the top ranks and hides the menu
        // until the arena closes.
        TestGame.Tap("UI Root/TopLeft Menu/Buttons/Rank");
        Assert.False(TestGame.Active("UI Root/TopLeft Menu"));
        TestGame.Until(() => TestGame.Active(Arena + "TopRank/Row0/Name"));
        Assert.False(TestGame.Active(Arena + "Arena"));
        TestGame.Tap(Arena + "Close");
        Assert.True(TestGame.Active("UI Root/TopLeft Menu"));
    }

    [Fact]
    public void TheHourlyMedalsAddTheServersCountAndTheHonorShopSpendsThem()
    {
        OpenArena();
        TestGame.Tap(Arena + "Tabs/HonorShop");
        // Item 8 costs 100 honor (see below), so with no honor it opens the failure popup and
        // takes nothing.
        TestGame.Tap(Arena + "HonorShop/Item8/Buy");
        Assert.True(TestGame.Active("UI Root/UIPopups/PurchaseWithHonorFailedPopup(Clone)"));
        Assert.Equal(0UL, Pvp.m_PVPMedal);

        TestGame.Tap(Arena + "Header/MedalButton");
        TestGame.Until(() => Pvp.m_PVPMedal > 0);
        // never taken before: a day of the rank's hourly honor, at the rate the arena shows (x2)
        ulong medals = (ulong)(24 * 2 * Pvp.GetRankAward(Pvp.self.m_RankNo).m_Number);
        Assert.Equal(medals, Pvp.m_PVPMedal);
        // The medal button is disabled after a claim, so the hourly honor cannot be taken twice.
        Assert.False(TestGame.Find(Arena + "Header/MedalButton").GetComponent<UIButton>().isEnabled);

        ulong relics = Data.revialValue;
        TestGame.Tap(Arena + "HonorShop/Item8/Buy");
        Assert.Equal(medals - 100, Pvp.m_PVPMedal);
        Assert.Equal((medals - 100).ToString(), TestGame.Label(Arena + "Header/Honor"));
        // The honor shop item grants relics, which are read through revialValue.
        Assert.True(Data.revialValue > relics);
    }

    /// <summary>The faction war tab, and the popup of the boss whose window is now (the server's day in three).</summary>
    static int OpenWar()
    {
        Enter(45);
        // On tab 3, the JoinWar label changes once the server has answered, and only then does
        // tapping it open the popup.
        TestGame.Tap("UI Root/BottomUI/Tabs/Tab3");
        TestGame.Until(() => TestGame.Label(Panel + "JoinWar/Label").Contains("大厅"));
        TestGame.Tap(Panel + "JoinWar");
        TestGame.Until(() => TestGame.Active(War + "Attack") && TestGame.Label(War + "Boss/Name") != "");
        // the popup asks again on its first frame; let that answer land too
        System.Threading.Thread.Sleep(500);
        TestGame.Run(0.1f);
        // Splits the local day into three 8-hour windows: hours 0–7, 8–15 and 16–23 give bosses 1,
        // 2 and 3. For example, at 13:00 the result is 13 / 8 + 1 = 2.
        return DateTime.Now.Hour / 8 + 1;
    }

    [Fact]
    public void AFactionWarAttackWithABoughtLevelFightsTheBossAndShowsTheResult()
    {
        int now = OpenWar();
        string boss = TestGame.Label(War + "Boss/Name");
        Assert.Equal(boss, TestGame.Label(Panel + "Boss" + now + "/Name"));
        // The current boss's state label counts down to the end of its window.
        Assert.EndsWith("后结束", TestGame.Label(Panel + "Boss" + now + "/State"));
        TestGame.Tap(War + "Skill");
        TestGame.Tap("UI Root/UIDialogs/BuyConfirmPanel - Faction War(Clone)/Cancel");
        // Cancelling the skill purchase leaves level 0 and 300 diamonds; confirming then buys
        // level 1 for 10 diamonds.
        Assert.Equal("Level 0", TestGame.Label(War + "Skill/Level"));
        Assert.Equal(300UL, Data.m_Gems);
        TestGame.Tap(War + "Skill");
        TestGame.Tap("UI Root/UIDialogs/BuyConfirmPanel - Faction War(Clone)/Confirm");
        Assert.Equal("Level 1", TestGame.Label(War + "Skill/Level"));
        Assert.Equal(290UL, Data.m_Gems);
        // the 10-second refresh (this player has not attacked this boss yet) writes the level again
        TestGame.Find(War + "Skill/Level").GetComponent<UILabel>().text = "";
        TestGame.Until(() => TestGame.Label(War + "Skill/Level") != "");
        Assert.Equal("Level 1", TestGame.Label(War + "Skill/Level"));
        TestGame.Tap(War + "Attack");
        TestGame.Until(() => Data.vsMode == GlobalDefine.VSMode.CampBoss && FightController.Instance.monster != null);
        Assert.Equal(boss, FightController.Instance.monster.m_MonsterInfo.m_Name);
        // The bought level is carried into the fight as mCampBossBuffLevel.
        Assert.Equal(1, Data.mCampBossBuffLevel);
        // With no taps the boss survives, so this waits up to 40 for the fight to end by itself
        // with a fail.
        TestGame.Until(() => TestGame.Active("UI Root/UIPopups/CampBossResultPopup(Clone)/OK"), 40);
        Assert.True(TestGame.Active("UI Root/UIPopups/CampBossResultPopup(Clone)/Fail"));
    }

    [Fact]
    public void AFactionWarFightsDamageLowersTheBossAndAddsToThePlayersTotal()
    {
        OpenWar();
        TestGame.Tap(War + "Attack");
        TestGame.Until(() => Data.vsMode == GlobalDefine.VSMode.CampBoss && FightController.Instance.monster != null);
        MonsterUnitor boss = FightController.Instance.monster;
        // Keeping the monster reference lets its HP be read after one tap. For example, 1000
        // before and 940 after gives 60 damage.
        ulong hp = boss.m_CurrentHP;
        TestGame.Tap("UI Root/BattleArea");
        TestGame.Until(() => boss.m_CurrentHP < hp);
        ulong damage = hp - boss.m_CurrentHP;
        TestGame.Tap("UI Root/GiveUpBoss");
        TestGame.Tap("UI Root/UIPopups/CampBossResultPopup(Clone)/OK");
        TestGame.Tap("UI Root/BottomUI/Tabs/Tab3");
        TestGame.Tap(Panel + "JoinWar");
        // The account is new, so after reopening the popup its accumulated damage must equal that
        // single tap's damage.
        TestGame.Until(() => TestGame.Active(War + "Player/Damage") && TestGame.Label(War + "Player/Damage") == "积累伤害：" + GameTools.FormatNum(damage));
        // The boss HP label shows the remaining HP over maxHP, both formatted by FormatNum.
        Assert.Equal(GameTools.FormatNum(hp - damage) + "/" + GameTools.FormatNum(boss.m_MonsterInfo.maxHP), TestGame.Label(War + "Boss/HP"));
    }

    [Fact]
    public void TheAttackCooldownIsClearedForDiamondsAndARefusalShowsTheServersReason()
    {
        // now % 3 + 1 picks the next boss in turn (1 → 2, 2 → 3, 3 → 1), so the chosen boss is
        // never the current one.
        int closed = OpenWar() % 3 + 1;
        TestGame.Tap(War + "Attack");
        TestGame.Until(() => Data.vsMode == GlobalDefine.VSMode.CampBoss);
        TestGame.Tap("UI Root/GiveUpBoss");
        TestGame.Tap("UI Root/UIPopups/CampBossResultPopup(Clone)/OK");
        TestGame.Tap("UI Root/BottomUI/Tabs/Tab3");
        TestGame.Tap(Panel + "JoinWar");
        TestGame.Until(() => TestGame.Label(War + "AttackCD").StartsWith("冷却："));
        TestGame.Tap(War + "Attack");
        // Attacking during the cooldown offers to clear it; confirming takes 20 diamonds, so 300
        // becomes 280.
        Confirm();
        TestGame.Until(() => TestGame.Label(War + "AttackCD") == "");
        Assert.Equal(280UL, Data.m_Gems);
        TestGame.Tap(War + "Close");

        // a boss outside its window: the server refuses and its code is shown
        TestGame.Tap(Panel + "Boss" + closed);
        // finishCD is called directly to end the popup's countdown before confirming.
        TestGame.Find("UI Root/UIPopups/FactionWarPopup(Clone)").GetComponent<FactionWarPopup>().finishCD();
        TestGame.Run(0.1f);
        Confirm();
        TestGame.Until(() => TestGame.Find("UI Root/UIDialogs").GetComponentInChildren<DialogPanel>() != null);
        Assert.Equal("阵营BOSS已关闭", TestGame.Find("UI Root/UIDialogs").GetComponentInChildren<DialogPanel>().infoLabel.text);
        // The refused request leaves the diamonds at 280.
        Assert.Equal(280UL, Data.m_Gems);
    }
}
