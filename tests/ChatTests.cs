/*
 * Tests the in-game chat against the test server's chat endpoints. Say posts as another member
 * over HTTP, and OpenChat logs an account in and opens the chat panel. The tests then read the
 * chat label, the rows under Chat/Msgs and the five BroadcastChat overlay lines. Row names carry
 * the message id and type after underscores, which Row and Id parse, and voice playback is checked
 * by counting lines in TestGame.Out.
 */
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text.RegularExpressions;
using gotye;
using UnityEngine;
using Xunit;

/// <summary>The chat on the Game HUD: ChatLogin, ChatShow, MsgItem rows, VoiceSelector, the overlay and ShowBigImage.</summary>
public class ChatTests
{
    // The room of VerInfo.m_chatRoomId 0 (Config scene).
    const long RoomId = 31024384;

    // Another phone's line: it enters the room at the chat service and sends there, as its Gotye stand-in does.
    static void Say(string name, string text)
    {
        HttpClient http = new HttpClient();
        // The JSON is joined by hand, so name and text are inserted raw and must not hold quotes
        // or backslashes. member is left without its closing brace so that enter can close it at
        // once, while send first appends the type, duration and text fields.
        string url = "http://127.0.0.1:" + TestGame.Server.Port + GameServer.Server.ChatPaths, member = "{\"user\":\"" + name + "\",\"room\":" + RoomId;
        // .Result blocks until each response arrives, so the member has entered the room before it
        // sends.
        http.PostAsync(url + "enter/", new StringContent(member + "}")).Result.Dispose();
        http.PostAsync(url + "send/", new StringContent(member + ",\"type\":0,\"duration\":0,\"text\":\"" + text + "\"}")).Result.Dispose();
    }

    // The account's phone in the game with the chat open, once its history (elder's line at least) has come.
    static void OpenChat(string account = "veteran")
    {
        Say("elder", "earlier");
        TestGame.EnterGame(account);
        TestGame.Until(() => TestGame.Active("UI Root/ChatButton"));
        TestGame.Tap("UI Root/ChatButton");
        TestGame.Until(() => ChatText.Contains("以上历史聊天消息"));
    }

    static string ChatText { get { return TestGame.Label("UI Root/Chat/List/Label"); } }

    static bool Overlay(string line)
    {
        // The overlay has five line slots, Line0 to Line4; a match needs an active slot whose
        // label equals the text exactly.
        return Enumerable.Range(0, 5).Any(i => TestGame.Active("UI Root/BroadcastChat/Line" + i) && TestGame.Label("UI Root/BroadcastChat/Line" + i) == line);
    }

    // The newest row of that type, or null; rows of earlier messages may come from the history.
    static Transform Row(GotyeMessageType type)
    {
        // LastOrDefault takes the newest row by child order. The suffix is the numeric message
        // type, so Audio and Image rows are told apart by name alone.
        return TestGame.Find("UI Root/Chat/Msgs").transform.Cast<Transform>().LastOrDefault(t => t.name.EndsWith("_" + (int)type));
    }

    /// <summary>
    /// The id is the second underscore-separated segment; a name with no underscore makes the index
    /// throw.
    /// </summary>
    static long Id(Transform row) { return long.Parse(row.name.Split('_')[1]); }

    [Fact]
    public void TypedLineShowsAndAnotherMembersLineArrivesInListAndOverlay()
    {
        OpenChat();
        Assert.Equal(RoomId, AppContent.room.ID);
        Assert.Contains("欢迎进入聊天室...", ChatText);
        Assert.Contains("[00FFFF]elder[-]:earlier", ChatText);

        TestGame.Find("UI Root/Chat/Input").GetComponent<UIInput>().Submit("hi [ff0000]all");
        // The colour tag typed by the user is stripped from the sent text. The account's own name
        // is shown in green and other members' names in cyan.
        Assert.Contains("[00FF00]老兵[-]:hi all", ChatText);
        // The input field is cleared once a line is sent.
        Assert.Equal("", TestGame.Find("UI Root/Chat/Input").GetComponent<UIInput>().value);
        // Overlay lines show name:text without colour markup.
        TestGame.Until(() => Overlay("老兵:hi all"));

        Say("friend", "hello");
        TestGame.Until(() => ChatText.Contains("[00FFFF]friend[-]:hello"));
        TestGame.Until(() => Overlay("friend:hello"));
    }

    [Fact]
    public void PushToTalkSendsAVoiceRowThatPlaysWhenTapped()
    {
        OpenChat();
        // The history may already hold audio rows, so the newest one is kept and the test waits
        // for a different one to appear.
        Transform last = Row(GotyeMessageType.Audio);
        TestGame.Tap("UI Root/Chat/Voice");
        TestGame.Until(() => Row(GotyeMessageType.Audio) != last);
        Transform row = Row(GotyeMessageType.Audio);
        Assert.Equal("1\"", row.Find("Seconds").GetComponent<UILabel>().text);
        long id = Id(row);

        string played = "Gotye: playing voice message " + id + " ";
        // Waits until nothing is playing, so the count of log lines taken next is a stable
        // baseline.
        TestGame.Until(() => AppContent.playingID == 0);
        // The pattern ends with a space, so an id such as 12 never matches a log line for id 123.
        int before = Regex.Matches(TestGame.Out.ToString(), played).Count;
        TestGame.Tap(row.name);
        Assert.Equal(before + 1, Regex.Matches(TestGame.Out.ToString(), played).Count);
        Assert.Equal(id, AppContent.playingID);
    }

    [Fact]
    public void AnImageFromAnotherPhoneOpensAsTheBigPictureAndATapReturnsToTheGame()
    {
        // The picture sendImageMessage sends on Android: mnt/sdcard/u.jpg under the working folder.
        Directory.CreateDirectory("mnt/sdcard");
        File.WriteAllBytes("mnt/sdcard/u.jpg", new byte[] { 1, 2, 3 });
        // player-1 sends the picture, and the later OpenChat as veteran receives it as a row from
        // another member with the same id.
        OpenChat("player-1");
        Transform last = Row(GotyeMessageType.Image);
        TestGame.Tap("UI Root/Chat/Image");
        TestGame.Until(() => Row(GotyeMessageType.Image) != last);
        long id = Id(Row(GotyeMessageType.Image));

        OpenChat();
        Transform row = Row(GotyeMessageType.Image);
        Assert.Equal(id, Id(row));
        Assert.Equal("新手", row.Find("Sender").GetComponent<UILabel>().text);
        TestGame.Tap(row.name);
        TestGame.Until(() => Application.loadedLevelName == "ShowBigImage");
        // The big image holds exactly the three bytes written to the file, so the picture arrives
        // unchanged.
        Assert.Equal(new byte[] { 1, 2, 3 }, ((Texture2D)TestGame.Find("UI Root/BigImage").GetComponent<UITexture>().mainTexture).m_Data);
        TestGame.Tap("UI Root/BigImage");
        TestGame.Until(() => Application.loadedLevelName == "Game");
    }

    [Fact]
    public void OverlaySwitchClearAndClose()
    {
        OpenChat();
        TestGame.Tap("UI Root/Chat/Danmu");
        // The Danmu tap turns the overlay off, so later messages reach the list but not the
        // overlay lines.
        Assert.False(GamePlayUI.Instance.GetComponent<ChatLogin>().mIsdanmuOpen);
        Say("quiet", "no overlay");
        TestGame.Until(() => ChatText.Contains("quiet[-]:no overlay"));
        // One second gives the overlay time in which it would have shown the line, before its
        // absence is asserted.
        TestGame.Run(1f);
        Assert.False(Overlay("quiet:no overlay"));

        TestGame.Find("UI Root/Chat/Input").GetComponent<UIInput>().Submit("[ff0000]");
        // A line that is only a colour tag is empty after stripping, and nothing from the account
        // is added to the list.
        Assert.DoesNotContain("老兵[-]:", ChatText);

        Transform last = Row(GotyeMessageType.Audio);
        TestGame.Tap("UI Root/Chat/Voice");
        TestGame.Until(() => Row(GotyeMessageType.Audio) != last);
        TestGame.Tap("UI Root/Chat/Clean");
        Assert.Equal("", ChatText);
        // Clean empties the label and also removes the message rows, including the voice row just
        // sent.
        Assert.Null(Row(GotyeMessageType.Audio));
        TestGame.Tap("UI Root/Chat/Close");
        Assert.False(TestGame.Active("UI Root/Chat"));
    }
}
