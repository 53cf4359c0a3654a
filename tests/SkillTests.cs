/*
 * Exercises the main hero's level-up, skill unlocks and use, the paid cooldown clear and rebirth.
 * It works both by tapping skill-tab rows and HUD icons and by calling SkillLogic directly. Open
 * enters a new account at a chosen hero level with a million gold, then calls CoinsUpNotice so the
 * rows reflect that gold before anything is read.
 */
using System;
using UnityEngine;
using Xunit;

/// <summary>The main hero and its skills (skill tab: AbilityItem rows; HUD: SkillIcon; rebirth).</summary>
public class SkillTests
{
    const string Rows = "UI Root/BottomUI/Panels/Panel0/PlayerSkillScrollView/Grid/";
    static PlayerData Data { get { return PlayerData.Instance; } }

    /// <summary>A new account whose main hero has the given level, with gold, on the skill tab.</summary>
    static void Open(int heroLevel, ulong gold = 1000000)
    {
        string udid = "skill-" + Guid.NewGuid().ToString("N").Substring(0, 8);
        TestGame.Server.AddAccount(udid, "技能测试", heroLevel);
        TestGame.EnterGame(udid);
        Data.ownCoins = gold;
        // Coins are assigned directly, so the notice is what lets the skill rows see the new gold.
        Data.CoinsUpNotice();
        TestGame.Run(0.1f);
    }

    [Fact]
    public void MainHeroLevelUpTakesGoldRaisesTapDamageAndReachesTheServer()
    {
        Open(45);
        // The level-45 cost is read before the tap so both the label and the gold taken can be
        // checked against it.
        ulong cost = Data.GetUnitorLevelUpCost(PlayerData.HOSTER_ID, 45, true);
        Assert.Equal(GameTools.FormatNum(cost), TestGame.Label(Rows + "Hero/upNextLvCostLabel"));
        TestGame.Tap(Rows + "Hero/LevelUp");
        Assert.Equal(46, (int)Data.mainHeroInfo.m_Level);
        Assert.Equal(1000000 - cost, Data.ownCoins);
        // Tap damage for level 46 must appear both on the row and in the HUD's DPS label.
        string tap = GameTools.FormatNum((ulong)Calculator.CalculateRealTapAtk(46));
        Assert.Equal("Lv.[0EF000]46[-]", TestGame.Label(Rows + "Hero/levelLabel"));
        Assert.Equal("点击：" + tap, TestGame.Label(Rows + "Hero/effectLabel"));
        Assert.Equal("点击：" + tap, GamePlayUI.Instance.allDpsLabel.text);
        // Waits for the server's record of the player's level to reach 46.
        TestGame.Until(() => Data.m_LatestPlayerLevel == 46);

        Data.ownCoins = 0;
        // With no gold, SkillLevelUp(0) is refused and the hero stays at 46.
        Assert.False(Data.m_SkillLogic.SkillLevelUp(0));
        Assert.Equal(46, (int)Data.mainHeroInfo.m_Level);
    }

    [Fact]
    public void ASkillUnlocksAtItsTableLevelAndShowsItsHudIcon()
    {
        Open(45);
        Assert.False(TestGame.Active("UI Root/SkillPanel/SkillIcon0"));
        TestGame.Tap(Rows + "Skill1/LevelUp");
        Assert.Equal(1, Data.m_SkillLogic.GetSkillInfoByID(1).m_Level);
        // Skill 1's first level costs 100 gold, and its HUD icon is slot 0.
        Assert.Equal(1000000UL - 100, Data.ownCoins);
        Assert.True(TestGame.Active("UI Root/SkillPanel/SkillIcon0"));
        Assert.Equal("升  级", TestGame.Label(Rows + "Skill1/buttonLabel"));

        // skill 6 unlocks at hero level 50: its button stays off and SkillLevelUp is not reached
        Assert.Equal(-1, Data.m_SkillLogic.CheckSkillStatus(6));
        Assert.False(TestGame.Active(Rows + "Skill6/LevelUp/Active"));
        Data.ownCoins = 0;
        // With no gold, skill 1 reports status 0 and its level-up returns false.
        Assert.Equal(0, Data.m_SkillLogic.CheckSkillStatus(1));
        Assert.False(Data.m_SkillLogic.SkillLevelUp(1));
    }

    [Fact]
    public void UsingASkillRunsItsBuffThenItsCooldownAndThePaidResetTakesDiamonds()
    {
        Open(45);
        Assert.True(Data.m_SkillLogic.SkillLevelUp(3));
        // Skill 3 uses HUD slot 2, and its buff adds buffValue0 to the AllDPSRate total.
        Assert.True(Data.m_SkillLogic.SkillLevelUp(1));
        int before = Data.m_BuffLogic.GetBuffValue(GlobalDefine.eBuffType.AllDPSRate);
        SkillInfo skill = Data.m_SkillLogic.GetSkillInfoByID(3);
        TestGame.Tap("UI Root/SkillPanel/SkillIcon2");
        TestGame.Run(0.1f);
        Assert.Equal(before + skill.buffValue0, Data.m_BuffLogic.GetBuffValue(GlobalDefine.eBuffType.AllDPSRate));
        Assert.True(TestGame.Active("UI Root/SkillPanel/SkillIcon2/Active"));

        // Running one second past the duration ends the buff and starts the cooldown.
        TestGame.Run(skill.duration + 1);
        Assert.Equal(before, Data.m_BuffLogic.GetBuffValue(GlobalDefine.eBuffType.AllDPSRate));
        Assert.True(skill.m_CurrentTimeCD > 0);
        Assert.True(TestGame.Active("UI Root/SkillPanel/SkillIcon2/CD"));
        Assert.NotEqual("", TestGame.Label("UI Root/SkillPanel/SkillIcon2/CDLabel"));

        // The cost is computed from the cooldown left before the dialog, and the confirm takes
        // exactly that many diamonds.
        int cost = Calculator.CalculateClearSkillCDCost(skill.m_CurrentTimeCD);
        ulong gems = Data.m_Gems;
        TestGame.Tap("UI Root/SkillPanel/SkillIcon2");
        TestGame.Tap("UI Root/UIDialogs/BuyConfirmPanel(Clone)/Cancel");
        Assert.Equal(gems, Data.m_Gems);
        TestGame.Tap("UI Root/SkillPanel/SkillIcon2");
        TestGame.Tap("UI Root/UIDialogs/BuyConfirmPanel(Clone)/OK");
        TestGame.Until(() => skill.m_CurrentTimeCD <= 0);
        Assert.Equal(gems - (ulong)cost, Data.m_Gems);

        // ThunderChop strikes once, when the hero's shader passes halfway, then cools down
        SkillInfo chop = Data.m_SkillLogic.GetSkillInfoByID(1);
        TestGame.Tap("UI Root/SkillPanel/SkillIcon0");
        TestGame.Until(() => chop.m_CurrentTimeCD > 0 && chop.m_Duration < 0);
    }

    [Fact]
    public void RebirthResetsTheRunAndAddsTheLevelsRelics()
    {
        Open(85);
        UnitInfo u;
        Data.HeroLevelUp(1, out u);
        Data.m_SkillLogic.SkillLevelUp(1);
        // The expected relics are the current ones plus the current level's m_ReliveGold.
        ulong relics = Data.revialValue + TablesManager.Instance.GetTableByID<LevelTable>(Data.currentLevelID).m_ReliveGold;
        TestGame.Tap(Rows + "Rebirth/LevelUp");
        TestGame.Tap("UI Root/UIDialogs/BuyConfirmPanel(Clone)/OK");
        Assert.Equal(1, (int)Data.mainHeroInfo.m_Level);
        Assert.Equal(1U, Data.currentLevelID);
        Assert.Equal(0UL, Data.ownCoins);
        Assert.Equal(relics, Data.revialValue);
        Assert.Equal(new[] { PlayerData.HOSTER_ID }, Data.GetUnlockHeroIDList());
        Assert.Equal(1, Data.reliveCount);
        Assert.Equal(0, Data.m_SkillLogic.GetSkillInfoByID(1).m_Level);
        Assert.False(TestGame.Active("UI Root/SkillPanel/SkillIcon0"));
        // After rebirth the rebirth button's collider is off, so it cannot be tapped again.
        Assert.False(TestGame.Find(Rows + "Rebirth/LevelUp").GetComponent<Collider>().enabled);
    }
}
