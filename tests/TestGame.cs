using System;
using System.IO;
using UnityEngine;

/// <summary>
/// Drives the game as the host does: a fresh phone (data folder) booting the Welcome scene against the
/// game server stand-in, which runs in the test process on a free loopback port.
/// </summary>
public static class TestGame
{
    static GameServer.Server s_Server;
    public static StringWriter Out;

    public static GameServer.Server Server
    {
        get
        {
            if (s_Server == null) { s_Server = new GameServer.Server(0); s_Server.Start(); }
            return s_Server;
        }
    }

    /// <summary>Starts the program on a new phone signed in to the given 360 account (against the shared server, or the given one).</summary>
    public static void Start(string account, GameServer.Server server = null)
    {
        // What the last phone sent lands before the next login reads the account.
        System.Threading.Thread.Sleep(300);
        Engine.AccountId = account;
        Engine.PackageName = "com.idletap.qihoo";
        Engine.DeviceId = "device-" + account;
        Out = new StringWriter();
        Engine.Out = Out;
        Engine.Log = TextWriter.Null;
        PlayerData.m_IsCreated = false;
        Engine.Boot(Path.Combine(Path.GetTempPath(), "game-tests", Guid.NewGuid().ToString("N")));
        Engine.LoadScene("Welcome");
        Engine.Step(0.05f);
        ServerManager.Instance.m_ServerRequestURL = "http://127.0.0.1:" + (server ?? Server).Port;
        gotye.GotyeAPI.ServiceUrl = ServerManager.Instance.m_ServerRequestURL;
    }

    /// <summary>Starts, logs in and taps the start button: the Game scene with the player's data.</summary>
    public static void EnterGame(string account, GameServer.Server server = null)
    {
        Start(account, server);
        Until(() => Active("UI Root/StartButton") && !string.IsNullOrEmpty(ServerManager.Instance.m_Token));
        Tap("UI Root/StartButton");
        Until(() => Application.loadedLevelName == "Game" && GamePlayUI.Instance != null);
        Run(1f);
    }

    public static void Until(Func<bool> condition, float timeout = 20f)
    {
        if (!Engine.RunUntil(condition, timeout)) throw new TimeoutException("condition not reached; output:\n" + Out);
    }
    public static void Run(float seconds) { Engine.RunFor(seconds); }

    public static GameObject Find(string path) { return Engine.Find(path, true); }
    public static bool Active(string path) { return Find(path) != null; }
    public static string Label(string path) { return Find(path).GetComponent<UILabel>().text; }

    public static void Tap(string path)
    {
        GameObject go = Find(path);
        if (go == null) throw new ArgumentException("no active object at " + path + "; output:\n" + Out);
        UICamera.Tap(go);
        Engine.Step(0.05f);
    }
}
