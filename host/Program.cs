// The start: plays Unity's part. Loads the Welcome scene and runs frames at real-time pace, reading the
// player's commands from standard input (tap, hold, type, key, wait, screen, quit; see README).
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Globalization;
using System.Text;
using System.Threading;
using UnityEngine;

public static class Program
{
    /// <summary>
    /// Length of one simulated frame in seconds; every Engine.Step gets exactly this much game
    /// time, and both the idle loop and wait pace real time against it.
    /// </summary>
    const float FrameTime = 0.05f;

    public static int Main(string[] args)
    {
        string server = null, account = "player-1", data = "host-data", package = "com.idletap.qihoo";
        // Arguments are read in flag/value pairs, so a trailing flag with no value is ignored and
        // an unknown flag skips its value too; anything not given keeps the defaults above.
        for (int i = 0; i + 1 < args.Length; i += 2)
        {
            if (args[i] == "--server") server = args[i + 1];
            else if (args[i] == "--account") account = args[i + 1];
            else if (args[i] == "--data") data = args[i + 1];
            else if (args[i] == "--package") package = args[i + 1];
        }
        // UTF-8 output lets the game's Chinese label text print intact.
        Console.OutputEncoding = Encoding.UTF8;
        Engine.AccountId = account;
        Engine.PackageName = package;
        // The device id comes from the account, so each account appears as its own device.
        Engine.DeviceId = "device-" + account;
        if (server != null) gotye.GotyeAPI.ServiceUrl = server;
        Engine.Boot(data);
        Engine.LoadScene("Welcome");

        BlockingCollection<string> input = new BlockingCollection<string>();
        // Console.ReadLine blocks, so reading happens on a background thread and frames keep
        // running while no command arrives; CompleteAdding at end of input lets the loop see
        // IsCompleted once the queue is drained.
        Thread reader = new Thread(() =>
        {
            string line;
            while ((line = Console.ReadLine()) != null) input.Add(line);
            input.CompleteAdding();
        }) { IsBackground = true };
        reader.Start();

        // With no --server there is nothing to override, so the flag starts true and Frame never
        // touches ServerManager.
        bool serverSet = server == null;
        Stopwatch clock = Stopwatch.StartNew();
        double next = 0;
        while (!Engine.QuitRequested)
        {
            string cmd;
            // Queued commands take priority and run back to back with no idle frames between them.
            if (input.TryTake(out cmd))
            {
                if (!Run(cmd.Trim(), ref serverSet, server)) break;
                // The idle frames go on from now: a command's own frames (wait) already ran its time.
                next = clock.Elapsed.TotalSeconds;
                continue;
            }
            // End of input stops the run only after every queued command has been taken.
            if (input.IsCompleted) break;
            // Frames follow a fixed schedule rather than sleeping a fixed amount: if a frame runs
            // late, sleep comes out zero or negative and the following frames run without sleeping
            // until the clock catches up.
            next += FrameTime;
            Frame(ref serverSet, server);
            int sleep = (int)((next - clock.Elapsed.TotalSeconds) * 1000);
            if (sleep > 0) Thread.Sleep(sleep);
        }
        return 0;
    }

    static void Frame(ref bool serverSet, string server)
    {
        Engine.Step(FrameTime);
        // --server points the game at this machine's server instead of the address the Config view holds.
        if (!serverSet && ServerManager.Instance != null)
        {
            ServerManager.Instance.m_ServerRequestURL = server.TrimEnd('/');
            serverSet = true;
        }
    }

    static bool Run(string cmd, ref bool serverSet, string server)
    {
        // Blank lines and lines starting with # are skipped, so a command script can carry
        // comments.
        if (cmd.Length == 0 || cmd.StartsWith("#")) return true;
        // Splitting into at most two parts keeps the argument whole, spaces included.
        string[] parts = cmd.Split(new[] { ' ' }, 2);
        string verb = parts[0];
        switch (verb)
        {
            case "quit":
                return false;
            case "wait":
                double seconds = double.Parse(parts[1], CultureInfo.InvariantCulture);
                Stopwatch sw = Stopwatch.StartNew();
                // One frame per FrameTime, rounded up: "wait 1" runs 20 frames, "wait 0.12" runs
                // 3; it stops early if the game asks to quit, and it is paced by its own
                // stopwatch.
                for (int n = 0; n < seconds / FrameTime && !Engine.QuitRequested; n++)
                {
                    Frame(ref serverSet, server);
                    int sleep = (int)(((n + 1) * FrameTime - sw.Elapsed.TotalSeconds) * 1000);
                    if (sleep > 0) Thread.Sleep(sleep);
                }
                return true;
            case "screen":
                Screen();
                return true;
            case "key":
                // Key names are matched case-insensitively against KeyCode, and one frame runs so
                // the press is seen.
                Engine.PressKey((KeyCode)Enum.Parse(typeof(KeyCode), parts[1], true));
                Frame(ref serverSet, server);
                return true;
            case "hold":
                // A press held for SECONDS: OnPress(true), that much time, then the touch ends: OnPress(false) and OnClick.
                int at = parts[1].LastIndexOf(' ');
                GameObject held = Engine.Find(parts[1].Substring(0, at), true);
                if (held == null) { Engine.Print("No active object at " + parts[1].Substring(0, at)); return true; }
                UICamera.Press(held, true);
                // Reusing wait runs real frames while the press is held.
                Run("wait " + parts[1].Substring(at + 1), ref serverSet, server);
                UICamera.Press(held, false);
                held.SendMessage("OnClick", null, SendMessageOptions.DontRequireReceiver);
                Frame(ref serverSet, server);
                return true;
            case "tap":
            case "type":
                // Object names may hold spaces: tap takes the rest of the line, type the longest prefix that names an object.
                string rest = cmd.Substring(verb.Length).Trim(), path = rest, text = "";
                GameObject go = Engine.Find(path, true);
                for (int cut = rest.LastIndexOf(' '); verb == "type" && go == null && cut > 0; cut = rest.LastIndexOf(' ', cut - 1))
                {
                    go = Engine.Find(rest.Substring(0, cut), true);
                    if (go != null) { path = rest.Substring(0, cut); text = rest.Substring(cut + 1); break; }
                }
                if (go == null) { Engine.Print("No active object at " + path); return true; }
                if (verb == "tap") UICamera.Tap(go);
                else
                {
                    UIInput field = go.GetComponent<UIInput>();
                    if (field == null) { Engine.Print("No input at " + path); return true; }
                    field.Submit(text);
                }
                Frame(ref serverSet, server);
                return true;
        }
        Engine.Print("Unknown command: " + cmd);
        return true;
    }

    /// <summary>Prints each active object that shows something: its path and its widgets' state.</summary>
    static void Screen()
    {
        // Each object that shows something prints on one line: newlines in label text are escaped,
        // disabled or empty labels and sprites are left out, an input field always shows its value
        // even when empty, a slider shows up to two decimals, a texture shows its byte count, and
        // objects with nothing to show are skipped.
        Engine.Print("--- screen: " + Application.loadedLevelName + " ---");
        foreach (GameObject go in Engine.AllLiveObjects())
        {
            if (!go.activeInHierarchy) continue;
            StringBuilder sb = new StringBuilder();
            UILabel label = go.GetComponent<UILabel>();
            if (label != null && label.enabled && !string.IsNullOrEmpty(label.text)) sb.Append(" label=\"" + label.text.Replace("\n", "\\n") + "\"");
            UIInput field = go.GetComponent<UIInput>();
            if (field != null) sb.Append(" input=\"" + field.value + "\"");
            UISprite sprite = go.GetComponent<UISprite>();
            if (sprite != null && sprite.enabled && !string.IsNullOrEmpty(sprite.spriteName)) sb.Append(" sprite=" + sprite.spriteName);
            UIToggle toggle = go.GetComponent<UIToggle>();
            if (toggle != null) sb.Append(" toggle=" + toggle.value);
            UISlider slider = go.GetComponent<UISlider>();
            if (slider != null) sb.Append(" slider=" + slider.value.ToString("0.##", CultureInfo.InvariantCulture));
            UITexture texture = go.GetComponent<UITexture>();
            Texture2D picture = texture == null ? null : texture.mainTexture as Texture2D;
            if (picture != null && picture.m_Data != null) sb.Append(" texture=" + picture.m_Data.Length + " bytes");
            if (sb.Length > 0) Engine.Print(Engine.PathOf(go) + sb);
        }
    }
}
