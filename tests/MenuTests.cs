/*
 * Exercises the menu-side screens of a logged-in account through TestGame: each test makes a fresh
 * account with Enter, opens a screen from the top-left menu or its own button, taps UI paths and
 * checks PlayerData, Calculator, AudioManager, local storage or the mail manager. Results that
 * need the server's answer are awaited with TestGame.Until, and tests of persistence run
 * Engine.RunFor before re-entering the same account with TestGame.EnterGame(Engine.AccountId). The
 * menu folds itself after a while, which is why Open unfolds it on demand instead of assuming its
 * buttons are visible.
 */
using System;
using UnityEngine;
using Xunit;

/// <summary>Mail, achievements, seven-day gifts, settings and gift codes, the top-left menu, the tutorial,
/// announcements and exit (MailPopup, AchievementsPopup, SevenDayLogin, SettingController, MenuController,
/// GamePlayUI, BroadcastController, ExitConfirmDialog).</summary>
public class MenuTests
{
    /// <summary>
    /// Popup clones are found under this root, so every popup path below is built on it.
    /// </summary>
    const string Popups = "UI Root/UIPopups/";
    const string Mail = Popups + "MailPopup(Clone)/";
    /// <summary>
    /// The letter view that opens when a list item is tapped; its Accept button and Icons row hang
    /// off this path.
    /// </summary>
    const string Letter = Mail + "ContentRoot/MailContent(Clone)/";
    /// <summary>
    /// Root of the top-left menu: Buttons holds the entries, Fold toggles them and NewStuff holds
    /// the badges.
    /// </summary>
    const string Menu = "UI Root/TopLeft Menu/";
    const string Settings = Popups + "SettingsPopup(Clone)/";
    static PlayerData Data { get { return PlayerData.Instance; } }

    /// <summary>A new account (its three welcome letters, its first login day) at the given hero level.</summary>
    static void Enter(int level = 45)
    {
        // An eight hex character suffix gives every test its own account, with its own letters,
        // statistics and login gifts.
        string udid = "menu-" + Guid.NewGuid().ToString("N").Substring(0, 8);
        // The level lets the tutorial tests start from 1 or 30 instead of the default 45.
        TestGame.Server.AddAccount(udid, "菜单测试", level);
        TestGame.EnterGame(udid);
    }

    /// <summary>Opens a menu entry, unfolding the menu first when it has folded itself.</summary>
    static void Open(string button)
    {
        // The menu folds itself on a timer, so an entry may be hidden; Fold brings it back and
        // Until waits until the entry is active again.
        if (!TestGame.Active(Menu + "Buttons/" + button))
        {
            TestGame.Tap(Menu + "Fold");
            TestGame.Until(() => TestGame.Active(Menu + "Buttons/" + button));
        }
        TestGame.Tap(Menu + "Buttons/" + button);
        // A short run lets the popup be created before callers look it up under Popups.
        TestGame.Run(0.2f);
    }

    /// <summary>
    /// Each key press is followed by a tenth of a second so the escape handling runs before the
    /// next assertion.
    /// </summary>
    static void Press(KeyCode key) { Engine.PressKey(key); TestGame.Run(0.1f); }

    [Fact]
    public void LettersAreAcceptedOneByOneWithTheirGoodsAndTheButtonHidesWhenNoneIsLeft()
    {
        Enter();
        // The mail button becomes active once the welcome letters have loaded.
        TestGame.Until(() => TestGame.Active("UI Root/MailButton"));
        TestGame.Tap("UI Root/MailButton");
        // Opening the mailbox hides its button.
        Assert.False(TestGame.Active("UI Root/MailButton"));
        Assert.Equal("欢迎来到游戏", TestGame.Label(Mail + "List/MailListItem(Clone)/Title"));

        // All balances are taken before the first accept so each grant can be checked as an exact
        // difference.
        ulong gems = Data.m_Gems, coins = Data.ownCoins, potions = Data.GetResourceNum(GlobalDefine.eResourceType.AwakeSpell);
        int equipment = Data.m_EquipmentLogic.m_EquipmentList.Count;
        TestGame.Tap(Mail + "List/MailListItem(Clone)");
        // The first letter grants 100 gems and 5000 gold once the server answers, and the header
        // shows the new gem count.
        Assert.Equal("100", TestGame.Label(Letter + "Icons/MailContentIcon(Clone)/Count"));
        TestGame.Tap(Letter + "Accept");
        TestGame.Until(() => !TestGame.Active(Letter + "Accept"));
        Assert.Equal(gems + 100, Data.m_Gems);
        Assert.Equal(coins + 5000, Data.ownCoins);
        Assert.Equal((gems + 100).ToString(), TestGame.Label("UI Root/BottomUI/Header/Diamond/Value"));
        // With letters still left the mail button is active again.
        Assert.True(TestGame.Active("UI Root/MailButton"));

        // the equipment letter: potions and one piece through EquipmentLogic.DropEquip
        Assert.Equal("装备补给", TestGame.Label(Mail + "List/MailListItem(Clone)/Title"));
        TestGame.Tap(Mail + "List/MailListItem(Clone)");
        Assert.Equal("title_13_02", TestGame.Find(Letter + "Icons").transform.GetChild(1).Find("Frame").GetComponent<UISprite>().spriteName);
        TestGame.Tap(Letter + "Accept");
        TestGame.Until(() => !TestGame.Active(Letter + "Accept"));
        // Five potions and exactly one piece of equipment.
        Assert.Equal(potions + 5, Data.GetResourceNum(GlobalDefine.eResourceType.AwakeSpell));
        Assert.Equal(equipment + 1, Data.m_EquipmentLogic.m_EquipmentList.Count);

        // The third and last letter: after it the popup closes, the button stays hidden and the
        // manager's list is empty.
        TestGame.Tap(Mail + "List/MailListItem(Clone)");
        TestGame.Tap(Letter + "Accept");
        TestGame.Until(() => !TestGame.Active(Mail + "Close"));
        Assert.False(TestGame.Active("UI Root/MailButton"));
        Assert.Empty(GamePlayUI.Instance.mMailManager.mMailList);
    }

    [Fact]
    public void ALetterTakenAlreadyOrWithoutBackpackRoomGrantsNothing()
    {
        Enter();
        TestGame.Until(() => TestGame.Active("UI Root/MailButton"));
        TestGame.Tap("UI Root/MailButton");
        // two views of the same letter: the second accept is refused by the server and adds nothing
        TestGame.Tap(Mail + "List/MailListItem(Clone)");
        TestGame.Tap(Mail + "List/MailListItem(Clone)");
        // Both views of the letter live under ContentRoot; the first accept succeeds, and the
        // second is made from the stale view.
        MailContent[] views = TestGame.Find(Mail + "ContentRoot").GetComponentsInChildren<MailContent>();
        ulong gems = Data.m_Gems;
        views[0].OnAcceptBtn(null);
        TestGame.Until(() => Data.m_Gems == gems + 100);
        views[1].OnAcceptBtn(null);
        // A full second gives the refused request time to be answered; the gems must not rise a
        // second time.
        TestGame.Run(1f);
        Assert.Equal(gems + 100, Data.m_Gems);
        // Cancel closes the stale view so the next tap reaches the list.
        UICamera.Tap(views[1].mCancelButtonGO);

        // the equipment letter needs a free backpack slot: none, so a dialog and no request
        Data.m_BackPackCapacity = 0;
        TestGame.Tap(Mail + "List/MailListItem(Clone)");
        TestGame.Tap(Letter + "Accept");
        TestGame.Run(1f);
        // Letter 2 stays in the manager's list and its Accept button stays visible.
        Assert.True(GamePlayUI.Instance.mMailManager.mMailList.ContainsKey(2));
        Assert.True(TestGame.Active(Letter + "Accept"));
    }

    [Fact]
    public void ALettersEquipmentNeedsAFreeSlotWhereverItIsListedAndIsCountedOnceAView()
    {
        Enter();
        TestGame.Until(() => TestGame.Active("UI Root/MailButton"));
        TestGame.Tap("UI Root/MailButton");
        // the equipment letter with its piece listed before its potions, and no free slot
        System.Collections.Generic.Dictionary<int, int> goods = GamePlayUI.Instance.mMailManager.mMailList[2].mGoodsDictionary;
        // The goods are copied, cleared and added back in reverse, so they are enumerated the
        // other way round.
        System.Collections.Generic.KeyValuePair<int, int>[] listed = System.Linq.Enumerable.ToArray(goods);
        goods.Clear();
        for (int i = listed.Length - 1; i >= 0; i--) goods.Add(listed[i].Key, listed[i].Value);
        Data.m_BackPackCapacity = 0;
        // Letter 2 is opened by its id, not by its place in the list.
        foreach (MailItem item in TestGame.Find(Mail + "List").GetComponentsInChildren<MailItem>())
            if (item.mID == 2) UICamera.Tap(item.gameObject);
        TestGame.Run(0.1f);
        TestGame.Tap(Letter + "Accept");
        TestGame.Run(1f);
        // With no free slot the letter stays and its Accept button stays visible.
        Assert.True(GamePlayUI.Instance.mMailManager.mMailList.ContainsKey(2));
        Assert.True(TestGame.Active(Letter + "Accept"));

        // the same view drawn again still asks for one slot, which one free slot covers
        Data.m_BackPackCapacity = 1;
        int equipment = Data.m_EquipmentLogic.m_EquipmentList.Count;
        MailContent view = TestGame.Find(Letter.TrimEnd('/')).GetComponent<MailContent>();
        // Drawing the icons a second time must not count the piece twice, or one free slot would
        // not be enough.
        view.CreateIcons();
        UICamera.Tap(view.mAcceptButtonGO);
        // Acceptance removes letter 2 from the manager and adds exactly one piece.
        TestGame.Until(() => !GamePlayUI.Instance.mMailManager.mMailList.ContainsKey(2));
        Assert.Equal(equipment + 1, Data.m_EquipmentLogic.m_EquipmentList.Count);
    }

    [Fact]
    public void AReachedAchievementLevelPaysItsDiamondsOnceAndTheStatisticsReachTheServer()
    {
        Enter();
        // One boss kill recorded before the popup opens reaches the first level of that
        // achievement.
        Calculator.DoStatistics(false, GlobalDefine.Statistics.TotalBossKills, 1);
        Open("Achievements");
        string plate = Popups + "Achievements Popup(Clone)/Grid/Plate1/";
        Assert.Equal("首领克星", TestGame.Label(plate + "Name"));
        Assert.Equal("1/1", TestGame.Label(plate + "Progress"));
        Assert.Equal("5", TestGame.Label(plate + "Reward/Diamonds"));
        // Plate0 shows no reward button since it has nothing to claim.
        Assert.False(TestGame.Active(Popups + "Achievements Popup(Clone)/Grid/Plate0/Reward"));
        // The menu badge marks the claimable level.
        Assert.True(TestGame.Active(Menu + "NewStuff/NewAchieve"));

        ulong gems = Data.m_Gems;
        TestGame.Tap(plate + "Reward");
        // Claiming pays 5 diamonds once answered; progress moves to level 1 and the plate shows
        // the next threshold, 10.
        TestGame.Until(() => Data.m_Gems == gems + 5);
        Assert.Equal(1, Calculator.GetAchievementProgress(GlobalDefine.Statistics.TotalBossKills));
        Assert.Equal("1/10", TestGame.Label(plate + "Progress"));
        Assert.False(TestGame.Active(plate + "Reward"));
        TestGame.Tap(Popups + "Achievements Popup(Clone)/Close");
        // Closing the popup clears the badge since nothing is left to claim.
        Assert.False(TestGame.Active(Menu + "NewStuff/NewAchieve"));

        // the popup synchronised the statistics: the next login reads them back with the claimed level
        Calculator.InitializeStatistics(GlobalDefine.Statistics.TotalBossKills, 0, 0);
        TestGame.EnterGame(Engine.AccountId);
        Assert.Equal(1UL, Calculator.DoStatistics(true, GlobalDefine.Statistics.TotalBossKills));
        Assert.Equal(1, Calculator.GetAchievementProgress(GlobalDefine.Statistics.TotalBossKills));
    }

    [Fact]
    public void EveryTotalAddsUpAndTheLevelsFollowTheThresholds()
    {
        Enter();
        foreach (GlobalDefine.Statistics s in new[] { GlobalDefine.Statistics.TotalMonsterKills, GlobalDefine.Statistics.TotalPrestiges, GlobalDefine.Statistics.TotalTapTimes })
        {
            // DoStatistics with true reads a total, with false adds to it, 1 when no amount is
            // given; 1 + 2 gives the expected +3.
            ulong before = Calculator.DoStatistics(true, s);
            Calculator.DoStatistics(false, s);
            Calculator.DoStatistics(false, s, 2);
            Assert.Equal(before + 3, Calculator.DoStatistics(true, s));
        }
        // the highest levels keep the maximum
        Calculator.DoStatistics(false, GlobalDefine.Statistics.TotalGameHighestLevel, 30);
        // Adding 20 after 30 leaves 30.
        Calculator.DoStatistics(false, GlobalDefine.Statistics.TotalGameHighestLevel, 20);
        Assert.Equal(30UL, Calculator.DoStatistics(true, GlobalDefine.Statistics.TotalGameHighestLevel));
        // monster kills: 10, 100, 1000, 10000, 100000
        int kills = (int)GlobalDefine.Statistics.TotalMonsterKills;
        // CheckCurrentAchievementProgress counts the thresholds reached: 9 reaches none, 10 the
        // first, 150 passes 10 and 100 but not 1000, giving 2, and 100000 reaches all five.
        Assert.Equal(0, Calculator.CheckCurrentAchievementProgress(null, 9, kills));
        Assert.Equal(1, Calculator.CheckCurrentAchievementProgress(null, 10, kills));
        Assert.Equal(2, Calculator.CheckCurrentAchievementProgress(null, 150, kills));
        Assert.Equal(5, Calculator.CheckCurrentAchievementProgress(null, 100000, kills));
    }

    [Fact]
    public void OnlyTheFirstUnclaimedReachedDayCanBeClaimedAndItsGiftIsKept()
    {
        Enter();
        // A new account's first day can be claimed at once, so the event badge shows.
        Assert.True(TestGame.Active(Menu + "NewStuff/NewEvent"));
        Open("SevenDay");
        string gifts = Popups + "7riqiandao(Clone)/Days/";
        Assert.Equal("金币x1000", TestGame.Label(gifts + "Day1/Name"));
        // Day 2 is not reached yet, so its collider is disabled.
        Assert.False(TestGame.Find(gifts + "Day2/Collect").GetComponent<Collider>().enabled);

        ulong coins = Data.ownCoins;
        // Tapping the disabled day anyway grants nothing.
        TestGame.Tap(gifts + "Day2/Collect");
        Assert.Equal(coins, Data.ownCoins);
        TestGame.Tap(gifts + "Day1/Collect");
        Assert.Equal(coins + 1000, Data.ownCoins);
        // The claimed day's Collect button is hidden and day 2 is still closed.
        Assert.False(TestGame.Active(gifts + "Day1/Collect"));
        Assert.False(TestGame.Find(gifts + "Day2/Collect").GetComponent<Collider>().enabled);
        TestGame.Tap(Popups + "7riqiandao(Clone)/Close");
        Assert.False(TestGame.Active(Menu + "NewStuff/NewEvent"));

        // The run lets the claim reach the server; after the re-login the first day's status reads
        // 1.
        UnityEngine.Engine.RunFor(2.5f, 0.05f, true);
        TestGame.EnterGame(Engine.AccountId);
        Assert.Equal(1, Data.m_LoginGiftStatuList[0]);
    }

    [Fact]
    public void MusicAndSoundSwitchOffAndOnAndAreKeptOnThePhone()
    {
        Enter();
        Open("Settings");
        Assert.Equal("音乐：开", TestGame.Label(Settings + "Music/Label"));
        // Both switches are turned off; the labels, the Off marker and the AudioManager flags
        // follow at once.
        TestGame.Tap(Settings + "Music");
        TestGame.Tap(Settings + "Sound");
        Assert.Equal("音乐：关", TestGame.Label(Settings + "Music/Label"));
        Assert.Equal("音效：关", TestGame.Label(Settings + "Sound/Label"));
        Assert.True(TestGame.Active(Settings + "Music/Off"));
        Assert.False(AudioManager.Instance.isEnabledMusic);
        Assert.False(AudioManager.Instance.isEnabled);
        // Both switches are stored on the phone under BGMONOFF and SOUNDONOFF, and the music key
        // exists after its first toggle.
        Assert.True(Utils.ExistLocal("BGMONOFF"));
        Assert.False(Utils.ReadBooolFromLocal("BGMONOFF"));
        Assert.False(Utils.ReadBooolFromLocal("SOUNDONOFF"));

        // Sound back on flips its label and its stored value.
        TestGame.Tap(Settings + "Sound");
        Assert.Equal("音效：开", TestGame.Label(Settings + "Sound/Label"));
        Assert.True(Utils.ReadBooolFromLocal("SOUNDONOFF"));
        // music switched back on plays the music again
        TestGame.Tap(Settings + "Music");
        Assert.Equal("音乐：开", TestGame.Label(Settings + "Music/Label"));
        Assert.Contains(AudioManager.Instance.GetComponents<AudioSource>(), x => x.enabled && x.isPlaying && x.clip == AudioManager.Instance.m_GlobaBGM);
        TestGame.Tap(Settings + "Close");
        // Close removes the settings popup.
        Assert.False(TestGame.Active(Settings + "Close"));
    }

    [Fact]
    public void GiftCodesAreRefusedUnlessIssuedAndAnIssuedOneGrantsItsGoodsOnce()
    {
        Enter();
        Open("Settings");
        UIInput code = TestGame.Find(Settings + "Code").GetComponent<UIInput>();
        // Exchange with an empty field is refused on the client with a prompt.
        TestGame.Tap(Settings + "Exchange");
        Assert.Equal("请输入兑换码", TestGame.Label(Settings + "Info"));
        // An unknown code reaches the server and is refused.
        code.Submit("NO-SUCH-CODE");
        TestGame.Tap(Settings + "Exchange");
        TestGame.Until(() => TestGame.Label(Settings + "Info") == "礼包码不存在");

        string issued = "GIFT-" + Guid.NewGuid().ToString("N").Substring(0, 6);
        // The server issues a fresh code; among its arguments, 50 gems and 1000 gold are what the
        // balances below check.
        TestGame.Server.IssueGiftCode(issued, 2, 50, 4, 1000);
        ulong gems = Data.m_Gems, coins = Data.ownCoins;
        code.Submit(issued);
        TestGame.Tap(Settings + "Exchange");
        TestGame.Until(() => TestGame.Active("UI Root/ExchangeRoot/ExchangeSuccessInfo(Clone)/Info"));
        // On success the settings popup is gone and a success panel lists the goods, its first
        // icon a diamond.
        Assert.False(TestGame.Active(Settings + "Code"));
        Assert.Equal(gems + 50, Data.m_Gems);
        Assert.Equal(coins + 1000, Data.ownCoins);
        Assert.Equal("diamond", TestGame.Find("UI Root/ExchangeRoot/ExchangeSuccessInfo(Clone)/Icons").transform.GetChild(0).Find("Icon").GetComponent<UISprite>().spriteName);
        // The success panel hides itself within ten seconds.
        TestGame.Until(() => !TestGame.Active("UI Root/ExchangeRoot/ExchangeSuccessInfo(Clone)/Info"), 10f);

        // Reopening the settings and using the same code again is refused as used, and the gems
        // stay at +50.
        Open("Settings");
        TestGame.Find(Settings + "Code").GetComponent<UIInput>().Submit(issued);
        TestGame.Tap(Settings + "Exchange");
        TestGame.Until(() => TestGame.Label(Settings + "Info") == "礼包码已被使用");
        Assert.Equal(gems + 50, Data.m_Gems);
    }

    [Fact]
    public void TheMenuFoldsAndUnfoldsFoldsItselfAndShowsTheFreeDrawBadge()
    {
        Enter();
        // The free-draw badge is active from login.
        Assert.True(TestGame.Active(Menu + "NewStuff/FreeLottery"));
        // The menu folds itself within 15 seconds, after which its background sprite is off.
        TestGame.Until(() => !TestGame.Active(Menu + "Buttons/Settings"), 15f);
        TestGame.Run(1f);
        Assert.False(TestGame.Find(Menu + "BG").GetComponent<UISprite>().enabled);
        // Fold toggles: the first tap unfolds and enables the background, the second folds again.
        TestGame.Tap(Menu + "Fold");
        TestGame.Run(0.5f);
        Assert.True(TestGame.Active(Menu + "Buttons/Achievements"));
        Assert.True(TestGame.Find(Menu + "BG").GetComponent<UISprite>().enabled);
        TestGame.Tap(Menu + "Fold");
        TestGame.Run(0.5f);
        Assert.False(TestGame.Active(Menu + "Buttons/Achievements"));
    }

    [Fact]
    public void TheBottomPanelFoldsFifteenSecondsAfterTheLastTab()
    {
        Enter();
        // The timer counts from the last tab tap, not from login: 14 seconds after the tap the
        // panel is still up, 22 seconds after it it has moved below -1000.
        TestGame.Run(5f);
        TestGame.Tap("UI Root/BottomUI/Tabs/Tab1");
        TestGame.Run(14f);
        Assert.True(TestGame.Find("UI Root/BottomUI").transform.localPosition.y > -1000);
        TestGame.Run(8f);
        Assert.True(TestGame.Find("UI Root/BottomUI").transform.localPosition.y < -1000);
    }

    [Fact]
    public void TheFirstTapOfANewPlayerShowsTheFirstStepAndClosingItReportsIt()
    {
        // An account at level 1, for which the first tap on the battle area opens the first
        // tutorial step.
        Enter(1);
        Assert.False(TestGame.Active("UI Root/Tutorials/FirstTouchTutor"));
        TestGame.Tap("UI Root/BattleArea");
        Assert.True(TestGame.Active("UI Root/Tutorials/FirstTouchTutor"));
        TestGame.Tap("UI Root/Tutorials/TutorClsBtn");
        Assert.False(TestGame.Active("UI Root/Tutorials/FirstTouchTutor"));
        // Closing marks step 0 finished, and the re-login shows it was kept while step 1 is still
        // open.
        Assert.True(Data.m_TutorFinishedArray[0]);
        UnityEngine.Engine.RunFor(2.5f, 0.05f, true);
        TestGame.EnterGame(Engine.AccountId);
        Assert.True(Data.m_TutorFinishedArray[0]);
        Assert.False(Data.m_TutorFinishedArray[1]);
    }

    [Fact]
    public void TheItemTutorialPointsFromTheFirstWornItemToItsDetailAndThenToClosingIt()
    {
        // an account on level 5 past the first four steps, below the arena's level, whose first item drops
        Enter(30);
        // Progress and the first four tutorial steps are posted straight to the server, and the
        // re-login loads them.
        ServerManager.Instance.Post("/synchronization/progress/", null, ServerManager.Hash("game_level", 5, "game_wave", 0, "cash", 0));
        for (int i = 1; i <= 4; i++) ServerManager.Instance.Post("/tutorial/finished/", null, ServerManager.Hash("step", "Tutor" + i + "Finished"));
        TestGame.EnterGame(Engine.AccountId);
        // Drops one item; its body id picks the worn slot tapped below.
        EquipInfo item = Data.m_EquipmentLogic.DropEquip(false, 10, 107, 2, 0);
        const string Tutor = "UI Root/Tutorials/";
        // Each pointer waits for the previous step: FirstItem1 on the field, 2 after the item tab,
        // 3 after the slot, 5 after Detail, and 6 after closing the detail popup, which also hides
        // 5.
        TestGame.Until(() => TestGame.Active(Tutor + "FirstItem1"));
        TestGame.Tap("UI Root/BottomUI/Tabs/Tab2");
        TestGame.Until(() => TestGame.Active(Tutor + "FirstItem2"));
        TestGame.Tap("UI Root/BottomUI/Panels/Panel2/Worn/Slot" + item.m_BodyID);
        Assert.True(TestGame.Active(Tutor + "FirstItem3"));
        TestGame.Tap("UI Root/BottomUI/Panels/Panel2/CurItemWindow/Detail");
        TestGame.Until(() => TestGame.Active(Tutor + "FirstItem5"), 5f);
        TestGame.Tap("UI Root/UIPopups/EquipmentDetailPopup(Clone)/Close");
        TestGame.Until(() => TestGame.Active(Tutor + "FirstItem6"), 5f);
        Assert.False(TestGame.Active(Tutor + "FirstItem5"));
    }

    [Fact]
    public void AnnouncementsPlayInTurnAndChatLinesCrossTheScreen()
    {
        Enter();
        // The login announcement is shown, then hidden within 25 seconds.
        TestGame.Until(() => TestGame.Active("UI Root/Broadcast/Body/Label"));
        Assert.Equal("欢迎来到游戏！每天登录可领取七日礼包。", TestGame.Label("UI Root/Broadcast/Body/Label"));
        TestGame.Until(() => !TestGame.Active("UI Root/Broadcast/Body"), 25f);

        GamePlayUI.Instance.AddChatMessage("你好");
        TestGame.Run(0.1f);
        BroadcastChat chat = GamePlayUI.Instance.broadcastChat;
        // The chat line's label is found by its text, and must be active and broadcasting.
        int line = Array.FindIndex(chat.ChatLabel, x => x.text == "你好");
        Assert.True(line >= 0 && chat.IfBroadcasting[line] && chat.ChatLabel[line].gameObject.activeSelf);
        // Once the line has crossed, IfBroadcasting clears and its label is deactivated, within 10
        // seconds.
        TestGame.Until(() => !chat.IfBroadcasting[line], 10f);
        Assert.False(chat.ChatLabel[line].gameObject.activeSelf);
    }

    [Fact]
    public void EscapeClosesPopupsThenAsksBeforeQuitting()
    {
        Enter();
        // the 360 channel leaves the exit to the SDK, which asks and ends the app
        Open("Settings");
        // The first escape closes the open popup; the second, with no popup open, goes to the SDK
        // exit and requests a quit.
        Press(KeyCode.Escape);
        Assert.False(TestGame.Active(Settings + "Close"));
        Press(KeyCode.Escape);
        Assert.Contains("360 SDK: exit", TestGame.Out.ToString());
        Assert.True(Engine.QuitRequested);

        // A second account with a different pay type, for which escape opens the game's own
        // confirmation: Cancel closes it without quitting, OK quits.
        Enter();
        VerInfo.Instance.m_payType = VerInfo.payType.mi;
        Press(KeyCode.Escape);
        Assert.Equal("确定要退出游戏吗？", TestGame.Label("UI Root/UIDialogs/ExitConfirmPanel(Clone)/Info"));
        TestGame.Tap("UI Root/UIDialogs/ExitConfirmPanel(Clone)/Cancel");
        Assert.False(TestGame.Active("UI Root/UIDialogs/ExitConfirmPanel(Clone)"));
        Assert.False(Engine.QuitRequested);
        Press(KeyCode.Escape);
        TestGame.Tap("UI Root/UIDialogs/ExitConfirmPanel(Clone)/OK");
        Assert.True(Engine.QuitRequested);
    }
}
