/*
 * Drives the prize draw, the shop tab, promotions, the PvP avatar and paid diamond purchases
 * through the running game. Enter makes a new account, sets its diamonds on the device and opens
 * the tab under test; effects are then read from PlayerData. Pay sets how AndroidJavaObject
 * answers a payment and, on request, marks the server's newest order paid, so a grant depends on
 * both answers. Dialog and CloseDialog read and dismiss the common dialog those purchases raise.
 */
using System;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>Prize draw, the shop tab, promotions and the paid purchases (Chou, ShopEx, BuyDiamondPlate, PurchaseBonus).</summary>
public class ShopTests
{
    const string Draw = "UI Root/UIPopups/choujiang(Clone)/";
    const string Shop = "UI Root/BottomUI/Panels/Panel4/";
    const string Gifts = "UI Root/UIPopups/shouchong(Clone)/";
    static PlayerData Data { get { return PlayerData.Instance; } }

    /// <summary>A new account (its daily free draw is due) with the given diamonds on this phone.</summary>
    static void Enter(ulong gems, string tab = null)
    {
        string udid = "shop-" + Guid.NewGuid().ToString("N").Substring(0, 8);
        TestGame.Server.AddAccount(udid, "商店测试", 45);
        TestGame.EnterGame(udid);
        // The diamonds are set after entering, so each test starts from exactly the amount it
        // names.
        Data.m_Gems = gems;
        if (tab != null) TestGame.Tap(tab);
        TestGame.Run(0.1f);
    }

    /// <summary>
    /// Returns null when no common dialog shows, so Until can wait for one to appear.
    /// </summary>
    static string Dialog() { return TestGame.Active("UI Root/UIDialogs/CommonDialog(Clone)/Info") ? TestGame.Label("UI Root/UIDialogs/CommonDialog(Clone)/Info") : null; }
    static ulong Potions { get { return Data.GetResourceNum(GlobalDefine.eResourceType.AwakeSpell); } }
    static ulong Relics { get { return Data.GetResourceNum(GlobalDefine.eResourceType.Revial); } }

    [Fact]
    public void TheFreeDrawIsFreeOnceThenSingleAndTenDrawsTakeTheirPriceAndGrantTheirRewards()
    {
        Enter(1000, "UI Root/TopLeft Menu/Buttons/Lottery");
        Assert.Equal("本次免费", TestGame.Label(Draw + "Draw1/Label"));
        // ten draws are never free, even while the daily free draw is due
        ulong coins = Data.ownCoins, potions = Potions, relics = Relics;
        TestGame.Tap(Draw + "Draw10");
        TestGame.Until(() => TestGame.Active(Draw + "Win10/Close"));
        // The ten draw costs 450 (1000 → 550), and afterwards the daily single draw is still free.
        Assert.Equal(550UL, Data.m_Gems);
        // Each summary label must equal the resource's change since before the draw.
        Assert.Equal(GameTools.FormatNum(Data.ownCoins - coins), TestGame.Label(Draw + "Win10/Gold"));
        Assert.Equal(GameTools.FormatNum(Potions - potions), TestGame.Label(Draw + "Win10/Potion"));
        Assert.Equal(GameTools.FormatNum(Relics - relics), TestGame.Label(Draw + "Win10/Revial"));
        Assert.True(Data.ownCoins + Potions + Relics > coins + potions + relics);
        TestGame.Tap(Draw + "Win10/Close");

        Assert.Equal("本次免费", TestGame.Label(Draw + "Draw1/Label"));
        TestGame.Tap(Draw + "Draw1");
        TestGame.Until(() => TestGame.Active(Draw + "Win1/Close"));
        Assert.Equal(550UL, Data.m_Gems);
        // Waits for the Draw1 button to be enabled again before its label and the next draw are
        // checked.
        TestGame.Until(() => TestGame.Find(Draw + "Draw1").GetComponent<UIButton>().isEnabled);
        TestGame.Tap(Draw + "Win1/Close");
        Assert.EndsWith("后免费", TestGame.Label(Draw + "Draw1/Label"));

        coins = Data.ownCoins; potions = Potions; relics = Relics;
        TestGame.Tap(Draw + "Draw1");
        TestGame.Until(() => TestGame.Active(Draw + "Win1/Close"));
        // A paid single draw costs 50, taking 550 to 500.
        Assert.Equal(500UL, Data.m_Gems);
        Assert.True(Data.ownCoins + Potions + Relics > coins + potions + relics);

        // too few diamonds: refused before anything is sent
        TestGame.Until(() => TestGame.Find(Draw + "Draw10").GetComponent<UIButton>().isEnabled);
        // 449 is one short of the ten draw's 450, so the dialog refuses it and the balance stays
        // 449.
        Data.m_Gems = 449;
        TestGame.Tap(Draw + "Draw10");
        Assert.Equal("你的钻石数量不足。", Dialog());
        Assert.Equal(449UL, Data.m_Gems);
    }

    [Fact]
    public void TheHeaderDiamondsFollowAPaidDrawWithoutATabSwitch()
    {
        Enter(1000, "UI Root/TopLeft Menu/Buttons/Lottery");
        TestGame.Tap(Draw + "Draw10");
        TestGame.Until(() => TestGame.Active(Draw + "Win10/Close"));
        Assert.Equal("550", TestGame.Label("UI Root/BottomUI/Header/Diamond/Value"));
    }

    [Fact]
    public void ATapOnTheBackgroundDuringATenDrawLeavesItToGrantItsRewards()
    {
        Enter(1000, "UI Root/TopLeft Menu/Buttons/Lottery");
        ulong coins = Data.ownCoins, potions = Potions, relics = Relics;
        TestGame.Tap(Draw + "Draw10");
        TestGame.Until(() => Data.m_Gems == 550UL);
        // The background is tapped only after the 450 has been taken, that is, while the draw is
        // under way.
        TestGame.Tap(Draw + "BG");
        TestGame.Until(() => TestGame.Active(Draw + "Win10/Close"));
        Assert.True(Data.ownCoins + Potions + Relics > coins + potions + relics);
    }

    [Fact]
    public void TheTenDrawSummaryCountsThatDrawAloneNotTheSingleDrawsBeforeIt()
    {
        Enter(5000, "UI Root/TopLeft Menu/Buttons/Lottery");
        // Repeats single draws until one has paid out gold, so any gold counted from them would
        // show in the ten draw's summary below.
        for (ulong before = Data.ownCoins; Data.ownCoins == before; )
        {
            TestGame.Until(() => TestGame.Find(Draw + "Draw1").GetComponent<UIButton>().isEnabled);
            TestGame.Tap(Draw + "Draw1");
            TestGame.Until(() => TestGame.Active(Draw + "Win1/Close"));
            TestGame.Tap(Draw + "Win1/Close");
        }
        ulong coins = Data.ownCoins;
        TestGame.Until(() => TestGame.Find(Draw + "Draw10").GetComponent<UIButton>().isEnabled);
        TestGame.Tap(Draw + "Draw10");
        TestGame.Until(() => TestGame.Active(Draw + "Win10/Close"));
        Assert.Equal(GameTools.FormatNum(Data.ownCoins - coins), TestGame.Label(Draw + "Win10/Gold"));
    }

    [Fact]
    public void GoldAndPotionsAreBoughtForDiamondsAndRefusedWithoutThem()
    {
        Enter(150, "UI Root/BottomUI/Tabs/Tab4");
        ulong coins = Data.ownCoins, potions = Potions;
        // m_ZsBuyGodRate is the gold a single purchase gives at the current level.
        ulong rate = TablesManager.Instance.GetTableByID<LevelTable>(Data.currentLevelID).m_ZsBuyGodRate;
        TestGame.Tap(Shop + "Items/Gold/Buy");
        Assert.Equal(coins + rate, Data.ownCoins);
        Assert.Equal(50UL, Data.m_Gems);

        TestGame.Tap(Shop + "Items/Potion5/Buy");
        Assert.Equal(potions + 5, Potions);
        // The gold costs 100 (150 → 50) and five potions cost 50 (→ 0), so the twelve-potion buy
        // is refused and no potions are added.
        Assert.Equal(0UL, Data.m_Gems);

        TestGame.Tap(Shop + "Items/Potion12/Buy");
        Assert.Equal(potions + 5, Potions);
        Assert.True(TestGame.Active("UI Root/UIPopups/NoEnoughGem(Clone)"));
    }

    [Fact]
    public void APromotionRowShowsItsIconsBuysItsGoodsAndGoesWhenSoldOut()
    {
        Enter(1000, "UI Root/BottomUI/Tabs/Tab4");
        PromotionItem[] rows = TestGame.Find(Shop + "Items").GetComponentsInChildren<PromotionItem>();
        Assert.Equal(Data.mPromotionDataList.Count, rows.Length);
        // Every promotion row uses purchase type 6 and the same two sprites.
        Assert.All(rows, r => Assert.Equal(6, r.GetComponent<BuyDiamondPlate>().PurchaseType));
        Assert.All(rows, r => Assert.Equal("libao", r.mSpriteGoodsIcon.spriteName));
        Assert.All(rows, r => Assert.Equal("diamond", r.mSpriteCurrencyIcon.spriteName));

        // promotion 2: 100 diamonds for 10 potions, once
        PromotionItem potions = rows.Single(r => r.mID == 2);
        ulong before = Potions;
        // The tap goes through UICamera.Tap on the row's BuyBtn, since the row has no fixed path.
        UICamera.Tap(potions.GetComponent<BuyDiamondPlate>().BuyBtn);
        TestGame.Until(() => Potions == before + 10);
        TestGame.Run(0.2f);
        Assert.Equal(900UL, Data.m_Gems);
        // Unity's == reports a destroyed component as null, so a sold-out row has been removed,
        // leaving one row.
        Assert.True(potions == null);
        Assert.Single(TestGame.Find(Shop + "Items").GetComponentsInChildren<PromotionItem>());
    }

    [Fact]
    public void ThePvpAvatarIsBoughtForDiamondsOrHonorAndItsBuffSwapped()
    {
        Enter(1000, "UI Root/BottomUI/Tabs/Tab4");
        Data.AddResource(GlobalDefine.eResourceType.Honor, 300, GlobalDefine.UmengStatistics.uNull);
        TestGame.Tap(Shop + "Items/AvatarByDiamond/Buy");
        TestGame.Tap("UI Root/UIPopups/BuyPvpAvatarPopup(Clone)/Confirm");
        Assert.Equal(PlayerData.PVP_AVATAR_MEIMO, Data.m_PVPAvatar);
        Assert.Equal(500UL, Data.m_Gems);
        // The diamond avatar costs 500 (1000 → 500) and adds a 30 CritalRate buff.
        Assert.Equal(30, Data.m_BuffLogic.GetBuffValue(GlobalDefine.eBuffType.CritalRate));

        TestGame.Tap(Shop + "Items/AvatarByHonor/Buy");
        TestGame.Tap("UI Root/UIPopups/BuyPvpAvatarPopup(Clone)/Confirm");
        Assert.Equal(PlayerData.PVP_AVATAR_WUYAOWANG, Data.m_PVPAvatar);
        Assert.Equal(0UL, Data.GetResourceNum(GlobalDefine.eResourceType.Honor));
        Assert.Equal(0, Data.m_BuffLogic.GetBuffValue(GlobalDefine.eBuffType.CritalRate));
        // The honor avatar uses all 300 honor and replaces that buff: CritalRate falls to 0, and
        // AvoidRate 30 appears only in the self total.
        Assert.Equal(30, Data.m_BuffLogic.GetSelfBuffValue(GlobalDefine.eBuffType.AvoidRate));
        Assert.False(TestGame.Active(Shop + "Items/AvatarByHonor/Buy"));
        // the plates' fixed-step check offers the other avatar again
        TestGame.Until(() => TestGame.Active(Shop + "Items/AvatarByDiamond/Buy"));
    }

    /// <summary>Taps a paid offer and waits for the billing's and the server's answers (paid only when the test says so).</summary>
    static void Pay(string buy, bool billingPaid, bool serverPaid)
    {
        // The newest order number is noted first, so the wait below sees the order this tap
        // creates.
        string last = TestGame.Server.LastOrderNo;
        AndroidJavaObject.PayAnswersPaid = billingPaid;
        try
        {
            TestGame.Tap(buy);
            TestGame.Until(() => TestGame.Server.LastOrderNo != last);
            if (serverPaid) TestGame.Server.MarkOrderPaid(TestGame.Server.LastOrderNo);
            TestGame.Until(() => Dialog() != null);
        }
        finally { AndroidJavaObject.PayAnswersPaid = false; }
    }

    static void CloseDialog() { TestGame.Run(0.1f); TestGame.Tap("UI Root/UIDialogs/CommonDialog(Clone)/OK"); }

    [Fact]
    public void DiamondsAreGrantedOnlyWhenBillingAndServerBothAnswerPaidTheFirstPurchaseDoubled()
    {
        Enter(0, "UI Root/BottomUI/Tabs/Tab4");
        Pay(Shop + "Items/Diamond12/Buy", false, false);
        Assert.Equal("取消充值!", Dialog());
        CloseDialog();
        Pay(Shop + "Items/Diamond12/Buy", true, false);
        Assert.Equal("充值失败！", Dialog());
        CloseDialog();
        Assert.Equal(0UL, Data.m_Gems);
        // Whether billing cancels or the server leaves the order unpaid, neither grants diamonds
        // or counts spent cash.
        Assert.Equal(0, Data.SpentCash);

        Pay(Shop + "Items/Diamond12/Buy", true, true);
        Assert.Equal("充值成功!您获得了 256个钻石！", Dialog());
        Assert.Equal(256UL, Data.m_Gems);
        Assert.Equal(12, Data.SpentCash);
        CloseDialog();
        Pay(Shop + "Items/Diamond12/Buy", true, true);
        // The first 12 purchase grants 256 and the next one 128 (256 → 384), so the first is
        // doubled.
        Assert.Equal(384UL, Data.m_Gems);
        CloseDialog();

        // the month card: its diamonds, its days and its daily free draw
        TestGame.Tap(Shop + "MonthCard");
        Pay("UI Root/UIPopups/BuyMonthCard(Clone)/Card1/Buy", true, true);
        Assert.Equal(384UL + 328, Data.m_Gems);
        Assert.Equal(30, Data.card1_count);
        // The month card adds 328 diamonds, 30 days and one free draw.
        Assert.Equal(1, Data.GetRestFreeLotteryTimes(true));
    }

    [Fact]
    public void TheFirstRechargeGiftOpensAtItsSpentCashTierAndIsClaimedOnce()
    {
        Enter(0, "UI Root/BottomUI/Tabs/Tab4");
        Pay(Shop + "Items/Diamond12/Buy", true, true);
        CloseDialog();
        // Waits up to 30 for the first-recharge marker that follows the paid order.
        TestGame.Until(() => TestGame.Active(Shop + "FirstRecharge/New"), 30f);

        TestGame.Tap(Shop + "FirstRecharge");
        Assert.Equal("累计充值：12", TestGame.Label(Gifts + "Spent"));
        Assert.False(TestGame.Active(Gifts + "Gift1/Collect/Gray"));
        // With 12 spent, gift 1 is open while gift 2 keeps its gray cover.
        Assert.True(TestGame.Active(Gifts + "Gift2/Collect/Gray"));
        ulong gems = Data.m_Gems, potions = Potions;
        TestGame.Tap(Gifts + "Gift1/Collect");
        Assert.Equal(gems + 100, Data.m_Gems);
        Assert.Equal(potions + 5, Potions);
        Assert.False(TestGame.Active(Gifts + "Gift1/Collect"));
        // Gift 1 grants 100 diamonds and 5 potions, records its claim at index 0, and hides its
        // button.
        Assert.True(Data.m_PurchaseBonusCollectedList[0]);
    }

    [Fact]
    public void AnUnpaidPlayersTapOnAGiftUnderItsGrayCoverGrantsNothing()
    {
        Enter(0, "UI Root/BottomUI/Tabs/Tab4");
        TestGame.Tap(Shop + "FirstRecharge");
        Assert.Equal("累计充值：0", TestGame.Label(Gifts + "Spent"));
        ulong potions = Potions;
        TestGame.Tap(Gifts + "Gift1/Collect");
        // The one-second run leaves time for any grant before the totals are checked.
        TestGame.Run(1f);
        Assert.Equal(0UL, Data.m_Gems);
        Assert.Equal(potions, Potions);
        Assert.False(Data.m_PurchaseBonusCollectedList[0]);
    }

    [Fact]
    public void TheSecondFirstRechargeGiftGrantsItsHero()
    {
        Enter(0, "UI Root/BottomUI/Tabs/Tab4");
        Pay(Shop + "Items/Diamond68/Buy", true, true);
        CloseDialog();
        TestGame.Tap(Shop + "FirstRecharge");
        TestGame.Tap(Gifts + "Gift2/Collect");
        TestGame.Until(() => Data.GetUnlockHeroIDList().Contains(20));
        // A 68 purchase opens gift 2, which unlocks hero 20; the log must hold no exception.
        Assert.DoesNotContain("Exception", TestGame.Out.ToString());
    }
}
