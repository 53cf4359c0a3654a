/*
 * Drives the game from launch through the Welcome and Config scenes with the TestGame harness,
 * checking sign-in, version gating, login, registration and loaded tables. Each test starts a
 * fresh game under an account name, waits with Until for a UI or data condition, then taps or
 * submits input and asserts on scene, PlayerData, labels or captured output. Registration needs
 * the server to hold an activation code before Start.
 */
using Xunit;
using UnityEngine;

/// <summary>The start: sign-in, version, server list, login, register, tables (Welcome and Config scenes).</summary>
public class StartTests
{
    [Fact]
    public void SignInReachesWelcomeAndANetworkErrorLeavesTheWelcomeScreen()
    {
        TestGame.Start("player-1");
        // Points server requests at local port 1 so the launch request fails with a network error.
        ServerManager.Instance.m_ServerRequestURL = "http://127.0.0.1:1";
        // _Launch runs only once the 360 sign-in stand-in's answer has reached WelcomeController.
        TestGame.Until(() => TestGame.Out.ToString().Contains("当前签名：unsigned"));
        // Runs three more seconds so the failed request is handled before the scene and token are
        // checked.
        TestGame.Run(3f);
        Assert.Equal("Welcome", Application.loadedLevelName);
        Assert.Null(ServerManager.Instance.m_Token);
        Assert.DoesNotContain("Exception", TestGame.Out.ToString());
    }

    [Fact]
    public void AnOlderVersionShowsTheUpdateScreenAndItsLink()
    {
        TestGame.Start("player-1");
        TestGame.Until(() => VerInfo.Instance != null);
        // Set once VerInfo exists but before the update screen shows, so the version check sees an
        // older build.
        VerInfo.Instance.m_Version = "0.9.0";
        TestGame.Until(() => TestGame.Active("UI Root/UpdateUI/UpdateButton"));
        TestGame.Run(0.1f);
        TestGame.Tap("UI Root/UpdateUI/UpdateButton");
        // The update link is only observed through the captured output.
        Assert.Contains("http://127.0.0.1:18080/download/", TestGame.Out.ToString());
        Assert.Null(ServerManager.Instance.m_Token);
    }

    [Fact]
    public void LoginEntersTheGameWithThePlayersData()
    {
        TestGame.EnterGame("veteran");
        Assert.Equal("老兵", PlayerData.Instance.m_PlayerName);
        Assert.Equal(45, (int)PlayerData.Instance.mainHeroInfo.m_Level);
        Assert.Equal(5000UL, PlayerData.Instance.m_Gems);
        Assert.Equal("5000", TestGame.Label("UI Root/BottomUI/Header/Diamond/Value"));
    }

    [Fact]
    public void AnUnknownAccountGetsTheRegisterScreenAndItsCodeIsRefused()
    {
        TestGame.Start("newcomer");
        // A non-empty name field marks the register screen as ready, and with no code issued,
        // signing is refused.
        TestGame.Until(() => TestGame.Active("UI Root/SignButton") && TestGame.Find("UI Root/NameInput").GetComponent<UIInput>().value != "");
        TestGame.Tap("UI Root/SignButton");
        TestGame.Until(() => TestGame.Active("UI Root/InfoLabel") && TestGame.Label("UI Root/InfoLabel") == "无效的激活码~");
        Assert.Equal("Welcome", Application.loadedLevelName);
    }

    [Fact]
    public void WithAnIssuedCodeATakenNameShowsTheServersMessageAndAFreeNameEntersTheGame()
    {
        // Issued before Start so the registration below can pass the code check.
        TestGame.Server.IssueActivationCode("CODE-1");
        TestGame.Start("newcomer-2");
        TestGame.Until(() => TestGame.Active("UI Root/SignButton") && TestGame.Find("UI Root/NameInput").GetComponent<UIInput>().value != "");
        TestGame.Find("UI Root/CodeInput").GetComponent<UIInput>().Submit("CODE-1");
        // This is the veteran account's name, so the server rejects it as taken.
        TestGame.Find("UI Root/NameInput").GetComponent<UIInput>().Submit("老兵");
        TestGame.Tap("UI Root/SignButton");
        TestGame.Until(() => TestGame.Active("UI Root/ServerMessagePopup(Clone)/Info"));
        Assert.Equal("此用户名已被使用\n\n请重新输入", TestGame.Label("UI Root/ServerMessagePopup(Clone)/Info"));

        // Retries on the same screen, and success shows as PlayerData taking the new name and the
        // start button appearing.
        TestGame.Find("UI Root/NameInput").GetComponent<UIInput>().Submit("新人");
        TestGame.Tap("UI Root/SignButton");
        TestGame.Until(() => PlayerData.Instance.m_PlayerName == "新人" && TestGame.Active("UI Root/StartButton"));
    }

    [Fact]
    public void ConfigLoadsTheTablesTheBuildersRead()
    {
        // Tables are read only after entering the game, once Config has loaded them.
        TestGame.EnterGame("player-1");
        UnitInfo hero = TablesManager.Instance.GetUnitInfoByID(50000);
        Assert.NotNull(hero);
        Assert.Equal(7, hero.m_SkillArray.Length);
        Assert.NotNull(TablesManager.Instance.GetEquipInfoByID(101));
        LevelInfo level = ConfManager.Instance.GetLevelInfoByID(1);
        Assert.NotEmpty(level.m_MonsterInfoArray);
        Assert.NotNull(level.m_MonsterInfoBoss);
    }
}
