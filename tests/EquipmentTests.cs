/*
 * Tests the equipment tab as the "veteran" account plays it. xUnit builds a new instance for each
 * test, so every test gets its own GameServer.Server, started in the constructor and stopped in
 * Dispose, and changes to the account never reach another test. EnterTab logs in and opens tab 2;
 * calling it again mid-test is a fresh login that shows what the server kept. Tests read slot icon
 * sprite names, which are the equipment ids, the DPS labels and PlayerData fields. Run and RunFor
 * waits let pending requests reach the server before that re-login.
 */
using System;
using UnityEngine;
using Xunit;

/// <summary>The equipment tab (EquipmentPanel, EquipItem) and its popups, as the veteran plays them.</summary>
public class EquipmentTests : IDisposable
{
    const string P = "UI Root/BottomUI/Panels/Panel2/";
    // Each test gets its own server: these jobs change the account.
    readonly GameServer.Server m_Server = new GameServer.Server(0);

    public EquipmentTests()
    {
        m_Server.Start();
        EnterTab();
    }

    public void Dispose() { m_Server.Stop(); }

    void EnterTab()
    {
        // EnterGame is given this test's own server, not the shared TestGame.Server.
        TestGame.EnterGame("veteran", m_Server);
        TestGame.Tap("UI Root/BottomUI/Tabs/Tab2");
    }

    static EquipmentLogic Logic { get { return PlayerData.Instance.m_EquipmentLogic; } }
    /// <summary>
    /// A slot with no icon object gives "", so the icons of empty slots vanish when several are
    /// joined: three empty slots join to "".
    /// </summary>
    static string Icon(string slot) { GameObject go = TestGame.Find(P + slot + "/iconSprite"); return go == null ? "" : go.GetComponent<UISprite>().spriteName; }
    static string Tap { get { return TestGame.Label(P + "TapDPS"); } }
    static string Companion { get { return TestGame.Label(P + "CompanionDPS"); } }

    static void Select(string slot)
    {
        TestGame.Tap(P + slot);
        Assert.True(TestGame.Active(P + "CurItemWindow"));
    }

    static int SolidStars(string root)
    {
        int n = 0;
        // Counts the active Solid0 to Solid9 star objects, so the result is between 0 and 10.
        for (int i = 0; i < 10; i++) if (TestGame.Active(root + "Stars/Solid" + i)) n++;
        return n;
    }

    [Fact]
    public void LoginItemsShowInTheirSlotsAndSelectingOneShowsItsInfo()
    {
        // Slots 0 to 2 hold 101, 102 and 103 and slots 3 to 5 give "", so the six icons join to
        // "101102103".
        Assert.Equal("101102103", Icon("Worn/Slot0") + Icon("Worn/Slot1") + Icon("Worn/Slot2") + Icon("Worn/Slot3") + Icon("Worn/Slot4") + Icon("Worn/Slot5"));
        Assert.Equal("110", Icon("BackPackWindow/Slot6"));
        // 101 all DPS 10% + 102 hero DPS 10% (+ 103 companion DPS 10%) + the 3-piece set 0 bonus 7.5% all DPS
        Assert.Equal("+27.5%", Tap);
        // Companion DPS adds up the same way: 101's 10% + 103's 10% + the 7.5% set bonus = 27.5%.
        Assert.Equal("+27.5%", Companion);

        Select("Worn/Slot0");
        Assert.Contains("青铜之剑", TestGame.Label(P + "CurItemWindow/Name"));
        Assert.Equal("title_13_02", TestGame.Find(P + "CurItemWindow/Frame").GetComponent<UISprite>().spriteName);
        Assert.Equal(10, SolidStars(P + "CurItemWindow/"));
        Assert.Equal("全体伤害提升", TestGame.Label(P + "CurItemWindow/Buffs/Buff0"));
        Assert.Equal("+10%", TestGame.Label(P + "CurItemWindow/Buffs/Buff0/Value"));
        // quality 2 reveals buffs 0..2 only
        Assert.Equal("???", TestGame.Label(P + "CurItemWindow/Buffs/Buff3/Value"));
        // The button label differs for a worn item, a bag item with its body slot free, and a bag
        // item whose body slot is taken.
        Assert.Equal("卸 下", TestGame.Label(P + "CurItemWindow/Replace/Label"));
    }

    [Fact]
    public void UnequipEquipAndSwapMoveItemsChangeDpsAndReachTheServer()
    {
        Select("Worn/Slot0");
        TestGame.Tap(P + "CurItemWindow/Replace");
        Assert.Equal("", Icon("Worn/Slot0"));
        // Unequipped 101 goes to Slot7, the first free bag slot after 110 in Slot6. Bag slot n is
        // m_BagEquipmentList[n - 6].
        Assert.Equal("101", Icon("BackPackWindow/Slot7"));
        // Losing 101's 10% leaves 102's 10% + 7.5% set = 17.5% tap DPS. Companion DPS is 103's 10%
        // + 7.5% = 17.5%.
        Assert.Equal("+17.5%", Tap);
        Assert.Equal("+17.5%", Companion);
        // Runs the engine for 2.5 s in 0.05 s steps so the unequip and re-equip requests go out
        // before the next change.
        UnityEngine.Engine.RunFor(2.5f, 0.05f, true);

        Select("BackPackWindow/Slot7");
        Assert.Equal("使 用", TestGame.Label(P + "CurItemWindow/Replace/Label"));
        TestGame.Tap(P + "CurItemWindow/Replace");
        Assert.Equal("101", Icon("Worn/Slot0"));
        Assert.Equal("+27.5%", Tap);

        // a body-0 item of another set drops into the bag, then replaces 101 (delayed request)
        Logic.DropEquip(false, 60, 107);
        Select("BackPackWindow/Slot7");
        Assert.Equal("替 换", TestGame.Label(P + "CurItemWindow/Replace/Label"));
        TestGame.Tap(P + "CurItemWindow/Replace");
        Assert.Equal("107", Icon("Worn/Slot0"));
        Assert.Equal("101", Icon("BackPackWindow/Slot7"));
        // tap DPS: 107's all/hero DPS buffs + 102's 10% + the set 0 bonus, now of two pieces
        EquipInfo worn = Logic.m_EquipmentList.Find(e => e.m_BodyID == 0);
        int added = 0;
        // Values are in tenths of a percent: 175 stands for 102's 10% plus the 7.5% set bonus.
        // Only buff types up to 2 and indices up to m_Quality count; for example, added = 100
        // gives (100 + 175) / 10 = 27.5, shown as "+27.5%".
        for (int i = 0; i <= worn.m_Quality; i++) if ((int)worn.m_UpgradedBuffList[i].m_BuffType <= 2) added += worn.m_UpgradedBuffList[i].m_Value;
        Assert.Equal("+" + Math.Round((added + 175) / 10f, 2) + "%", Tap);
        UnityEngine.Engine.RunFor(2.5f, 0.05f, true);

        // The fresh login must show the swap as the server stored it.
        EnterTab();
        Assert.Equal("107", Icon("Worn/Slot0"));
        Assert.Equal("101", Icon("BackPackWindow/Slot7"));
    }

    [Fact]
    public void DrawAddsABagItemForTheLevelsRelicCost()
    {
        Assert.Equal("70", TestGame.Label(P + "GambleWindow/Gamble/Price"));
        TestGame.Tap(P + "GambleWindow/Gamble");
        // The account starts with 200 relics; the draw costs 70 and leaves 130.
        Assert.Equal(130UL, PlayerData.Instance.revialValue);
        TestGame.Until(() => Icon("BackPackWindow/Slot7") != "");
        // Index 1 is Slot7, where the drawn item lands.
        EquipInfo drawn = Logic.m_BagEquipmentList[1];
        Assert.Equal(60, drawn.m_DropLevel);
        TestGame.Run(2f);

        EnterTab();
        Assert.Equal(drawn.m_ID.ToString(), Icon("BackPackWindow/Slot7"));
        // The base buff value read after the re-login equals the one drawn, so the server kept the
        // rolled value.
        Assert.Equal(drawn.m_BaseBuffList[1].m_Value, Logic.m_BagEquipmentList[1].m_BaseBuffList[1].m_Value);
    }

    [Fact]
    public void DrawIsRefusedWithTooFewRelicsOrAFullBag()
    {
        // One relic below the price of 70: the draw is refused and nothing changes.
        PlayerData.Instance.revialValue = 69;
        TestGame.Tap(P + "GambleWindow/Gamble");
        TestGame.Run(2f);
        Assert.Equal(69UL, PlayerData.Instance.revialValue);
        Assert.Equal("", Icon("BackPackWindow/Slot7"));

        PlayerData.Instance.revialValue = 200;
        // Index 0 already holds 110, so filling indices 1 to 5 fills all six places of the
        // starting capacity.
        for (int i = 1; i < 6; i++) Logic.m_BagEquipmentList[i] = TablesManager.Instance.GetEquipInfoByID(104);
        Assert.Equal(-1, Logic.GetFirstBackPackEmptySlot());
        TestGame.Tap(P + "GambleWindow/Gamble");
        TestGame.Run(2f);
        Assert.Equal(200UL, PlayerData.Instance.revialValue);
        // A draw with a full bag adds nothing past the last place and spends no relics.
        Assert.Null(Logic.m_BagEquipmentList[6]);
    }

    [Fact]
    public void SalvageRemovesTheItemAddsRelicsAndRecountsTheSet()
    {
        // bag item 110 from level 40: 5 + 40/2 = 25 relics, half of them for free
        Select("BackPackWindow/Slot6");
        TestGame.Tap(P + "CurItemWindow/Salvage");
        const string S = "UI Root/UIPopups/EquipmentSalvagePopup(Clone)/";
        // The partial salvage gives 25 / 2 = 12 relics by integer division; the full one gives 25
        // relics for 12 diamonds.
        Assert.Contains("12重生币", TestGame.Label(S + "Partial/Description"));
        Assert.Contains("25重生币", TestGame.Label(S + "Full/Description"));
        Assert.Equal("完全分解需消耗12钻石。", TestGame.Label(S + "Full/Cost"));
        TestGame.Tap(S + "Partial");
        Assert.Equal("", Icon("BackPackWindow/Slot6"));
        TestGame.Run(2f);
        // 200 + 12 = 212 relics.
        Assert.Equal(212UL, PlayerData.Instance.revialValue);

        // worn 101 (level 50, 30 relics for 15 diamonds), then 102: set 0 falls to one piece
        Select("Worn/Slot0");
        TestGame.Tap(P + "CurItemWindow/Salvage");
        TestGame.Tap(S + "Full");
        // The account starts with 5000 diamonds; 5000 - 15 = 4985.
        Assert.Equal(4985UL, PlayerData.Instance.m_Gems);
        // Tap DPS loses 101's 10%, while 102 and 103 still keep the set bonus: 17.5%.
        Assert.Equal("+17.5%", Tap);
        Select("Worn/Slot1");
        TestGame.Tap(P + "CurItemWindow/Salvage");
        TestGame.Tap(S + "Full");
        Assert.Equal("", Icon("Worn/Slot1"));
        // With only 103 left, the set bonus is gone: tap DPS 0% and companion DPS 103's own 10%.
        Assert.Equal("+0%", Tap);
        Assert.Equal("+10%", Companion);
        TestGame.Run(2f);
        // 102 also pays 30 relics for 15 diamonds: 212 + 30 + 30 = 272.
        Assert.Equal(272UL, PlayerData.Instance.revialValue);

        // too few diamonds: the full salvage button is greyed
        PlayerData.Instance.m_Gems = 10;
        Select("Worn/Slot2");
        TestGame.Tap(P + "CurItemWindow/Salvage");
        Assert.True(TestGame.Active(S + "Full/Gray"));

        EnterTab();
        // The two full salvages and the partial one all reached the server.
        Assert.Equal("", Icon("Worn/Slot0") + Icon("Worn/Slot1") + Icon("BackPackWindow/Slot6"));
        Assert.Equal(4970UL, PlayerData.Instance.m_Gems);
    }

    [Fact]
    public void DetailShowsTheSelectedItem()
    {
        Select("BackPackWindow/Slot6");
        TestGame.Tap(P + "CurItemWindow/Detail");
        const string D = "UI Root/UIPopups/EquipmentDetailPopup(Clone)/";
        EquipmentDetailPopup popup = TestGame.Find(D.TrimEnd('/')).GetComponent<EquipmentDetailPopup>();
        // Opened from Slot6, so the popup shows bag index 0, the same EquipInfo object.
        Assert.Equal(6, popup.ItemSlotNum);
        Assert.Same(Logic.m_BagEquipmentList[0], popup.eInfo);
        // Gives the popup a moment to fill its icon, text, stars and buffs before they are read.
        TestGame.Run(0.1f);
        Assert.Equal("110", TestGame.Find(D + "Icon").GetComponent<UISprite>().spriteName);
        Assert.Equal(popup.eInfo.m_Description, TestGame.Label(D + "Description"));
        Assert.Equal(5, SolidStars(D));
        Assert.Equal("+5%", TestGame.Label(D + "Buffs/Buff0/Value"));
        TestGame.Tap(D + "Close");
        Assert.False(TestGame.Active(D.TrimEnd('/')));
    }

    [Fact]
    public void BagSpaceIsBoughtWithDiamondsAndRefusedWithoutThem()
    {
        TestGame.Tap(P + "BackPack");
        PlayerData.Instance.m_Gems = 49;
        TestGame.Tap(P + "BackPackWindow/Buy1");
        // 49 diamonds are one short of the 50 the first purchase costs, so only the not-enough
        // popup opens.
        Assert.True(TestGame.Active("UI Root/UIPopups/NoEnoughGem(Clone)"));
        Assert.False(TestGame.Active("UI Root/UIPopups/BuyBackPackCapacityPopup(Clone)"));

        PlayerData.Instance.m_Gems = 5000;
        TestGame.Tap(P + "BackPackWindow/Buy1");
        Assert.Contains("50", TestGame.Label("UI Root/UIPopups/BuyBackPackCapacityPopup(Clone)/Label"));
        TestGame.Tap("UI Root/UIPopups/BuyBackPackCapacityPopup(Clone)/Confirm");
        // The first purchase raises capacity from 6 to 9 for 50 diamonds; the second raises it to
        // 12 for 300 (4950 - 4650).
        TestGame.Until(() => PlayerData.Instance.m_BackPackCapacity == 9);
        Assert.Equal(4950UL, PlayerData.Instance.m_Gems);
        Assert.False(TestGame.Active(P + "BackPackWindow/Buy1"));
        TestGame.Tap(P + "BackPackWindow/Buy2");
        TestGame.Tap("UI Root/UIPopups/BuyBackPackCapacityPopup(Clone)/Confirm");
        TestGame.Until(() => PlayerData.Instance.m_BackPackCapacity == 12);
        Assert.Equal(4650UL, PlayerData.Instance.m_Gems);

        EnterTab();
        // Capacity and diamonds both survive a fresh login.
        Assert.Equal(12, PlayerData.Instance.m_BackPackCapacity);
        Assert.Equal(4650UL, PlayerData.Instance.m_Gems);
    }

    /// <summary>Puts an item into the account's record at pos, as a loot request does.</summary>
    static void Loot(int pos, int equipmentID, int bufType)
    {
        // One buff with value 100 serves as both the upgraded and the base buff list.
        object[] buffs = { ServerManager.Hash("bufType", bufType, "bufValue", 100) };
        // Positions 0 to 5 are worn slots and 6 onwards bag slots. The record id is 5 + pos, and
        // the level sent is 60.
        ServerManager.Instance.Post("/equip/loot_equipment/", null, ServerManager.Hash("level", 60, "equipment", ServerManager.Hash("id", 5 + pos, "pos", pos, "equipmentid", equipmentID, "equipment_quality", 1, "equipment_level", 0, "bufList", buffs, "bufBaseList", buffs)), true);
        // One second lets the loot request finish before the next loot or the re-login.
        TestGame.Run(1f);
    }

    [Fact]
    public void ItemsMissingFromTheTablesAreSkippedAndAPartnerBuffKeepsItsType()
    {
        // Id 999 is not in the tables, at worn position 5 and bag position 7. Both are skipped at
        // login: the worn icons and tap DPS stay as before, and bag index 1 stays null.
        Loot(5, 999, 1);
        Loot(7, 999, 1);
        // Position 8 is bag index 2, where item 104 with buff type 31 lands.
        Loot(8, 104, 31);
        EnterTab();
        Assert.Equal("101102103", Icon("Worn/Slot0") + Icon("Worn/Slot1") + Icon("Worn/Slot2"));
        Assert.Equal("110", Icon("BackPackWindow/Slot6"));
        Assert.Null(Logic.m_BagEquipmentList[1]);
        Assert.Equal("+27.5%", Tap);

        // buff row 31 is partner 1's own DPS, sent back to the server as 31
        EquipInfo item = Logic.m_BagEquipmentList[2];
        Assert.Equal(GlobalDefine.eBuffType.PartnerSelfDPSRate, item.m_BaseBuffList[0].m_BuffType);
        Assert.Equal(31, Logic.GetBuffType((int)item.m_BaseBuffList[0].m_BuffType, item, 0));
    }
}
