using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using gotye;
using UnityEngine;
using Xunit;

/// <summary>The chat on the Game HUD: ChatLogin, ChatShow, MsgItem rows, VoiceSelector and the overlay.</summary>
public class ChatTests
{
    // The room of VerInfo.m_chatRoomId 0 (Config scene).
    const long RoomId = 31024384;

    static GotyeAPI Member(string name)
    {
        GotyeAPI member = GotyeAPI.CreateMember(name);
        member.EnterRoom(new GotyeRoom(RoomId));
        return member;
    }

    static void OpenChat()
    {
        TestGame.EnterGame("veteran");
        TestGame.Until(() => TestGame.Active("UI Root/ChatButton"));
        TestGame.Tap("UI Root/ChatButton");
        TestGame.Run(0.5f);
    }

    static string ChatText { get { return TestGame.Label("UI Root/Chat/List/Label"); } }

    static bool Overlay(string line)
    {
        return Enumerable.Range(0, 5).Any(i => TestGame.Active("UI Root/BroadcastChat/Line" + i) && TestGame.Label("UI Root/BroadcastChat/Line" + i) == line);
    }

    // The newest row of that type, or null; rows of earlier messages may come from the history.
    static Transform Row(GotyeMessageType type)
    {
        return TestGame.Find("UI Root/Chat/Msgs").transform.Cast<Transform>().LastOrDefault(t => t.name.EndsWith("_" + (int)type));
    }

    static long Id(Transform row) { return long.Parse(row.name.Split('_')[1]); }

    [Fact]
    public void TypedLineShowsAndAnotherMembersLineArrivesInListAndOverlay()
    {
        OpenChat();
        Assert.Equal(RoomId, AppContent.room.ID);
        Assert.Contains("欢迎进入聊天室...", ChatText);

        TestGame.Find("UI Root/Chat/Input").GetComponent<UIInput>().Submit("hi [ff0000]all");
        Assert.Contains("[00FF00]老兵[-]:hi all", ChatText);
        Assert.Equal("", TestGame.Find("UI Root/Chat/Input").GetComponent<UIInput>().value);
        TestGame.Until(() => Overlay("老兵:hi all"));

        GotyeAPI friend = Member("friend");
        friend.SendMessage(GotyeMessage.CreateTextMessage(new GotyeRoom(RoomId), "hello"));
        TestGame.Until(() => ChatText.Contains("[00FFFF]friend[-]:hello"));
        TestGame.Until(() => Overlay("friend:hello"));
    }

    [Fact]
    public void PushToTalkSendsAVoiceRowThatPlaysWhenTapped()
    {
        OpenChat();
        GotyeAPI listener = Member("listener");
        Transform last = Row(GotyeMessageType.Audio);
        TestGame.Tap("UI Root/Chat/Voice");
        TestGame.Until(() => Row(GotyeMessageType.Audio) != last);
        Transform row = Row(GotyeMessageType.Audio);
        Assert.Equal("1\"", row.Find("Seconds").GetComponent<UILabel>().text);
        long id = Id(row);
        Assert.Contains(listener.GetMessageList(new GotyeRoom(RoomId), false), m => m.DbId == id && m.Type == GotyeMessageType.Audio);

        string played = "Gotye: playing voice message " + id + " ";
        TestGame.Until(() => AppContent.playingID == 0);
        int before = Regex.Matches(TestGame.Out.ToString(), played).Count;
        TestGame.Tap(row.name);
        Assert.Equal(before + 1, Regex.Matches(TestGame.Out.ToString(), played).Count);
        Assert.Equal(id, AppContent.playingID);
    }

    [Fact]
    public void HistoryShowsWhatWasSaidMeanwhileAndAnImageRowOpensTheBigImage()
    {
        GotyeAPI elder = Member("elder");
        TestGame.Start("veteran");
        string image = Path.Combine(Application.persistentDataPath, "u.jpg");
        File.WriteAllBytes(image, new byte[] { 1, 2, 3 });
        elder.SendMessage(GotyeMessage.CreateTextMessage(new GotyeRoom(RoomId), "earlier"));
        elder.SendMessage(GotyeMessage.CreateImageMessage(new GotyeRoom(RoomId), image));

        OpenChat();
        TestGame.Until(() => ChatText.Contains("以上历史聊天消息"));
        Assert.Contains("[00FFFF]elder[-]:earlier", ChatText);
        Transform row = Row(GotyeMessageType.Image);
        Assert.Equal("elder", row.Find("Sender").GetComponent<UILabel>().text);
        long id = Id(row);

        TestGame.Tap(row.name);
        TestGame.Until(() => Application.loadedLevelName == "ShowBigImage");
        Assert.Equal(id, AppContent.showImage.DbId);
    }

    [Fact]
    public void OverlaySwitchClearAndClose()
    {
        OpenChat();
        TestGame.Tap("UI Root/Chat/Danmu");
        Assert.False(GamePlayUI.Instance.GetComponent<ChatLogin>().mIsdanmuClose);
        GotyeAPI quiet = Member("quiet");
        quiet.SendMessage(GotyeMessage.CreateTextMessage(new GotyeRoom(RoomId), "no overlay"));
        TestGame.Until(() => ChatText.Contains("quiet[-]:no overlay"));
        TestGame.Run(1f);
        Assert.False(Overlay("quiet:no overlay"));

        TestGame.Find("UI Root/Chat/Input").GetComponent<UIInput>().Submit("[ff0000]");
        Assert.DoesNotContain("老兵[-]:", ChatText);

        Transform last = Row(GotyeMessageType.Audio);
        TestGame.Tap("UI Root/Chat/Voice");
        TestGame.Until(() => Row(GotyeMessageType.Audio) != last);
        TestGame.Tap("UI Root/Chat/Clean");
        Assert.Equal("", ChatText);
        Assert.Null(Row(GotyeMessageType.Audio));
        TestGame.Tap("UI Root/Chat/Close");
        Assert.False(TestGame.Active("UI Root/Chat"));
    }
}
