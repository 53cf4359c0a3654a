/*
 * Logs the player into chat under their player name, enters a chat room picked from the room list,
 * and relays room traffic to the ChatShow panel and the game overlay. Control moves through
 * callbacks. Start logs in, onLogin requests the room list, onGetRoomList enters a room and
 * activates its session, onEnterRoom loads history, and onGetMessageList fills the history view.
 * Sent and received messages are passed to ChatShow.AddMsgItem, and mIsdanmuOpen decides whether
 * each one is posted to the overlay or the overlay is cleared. Every call reads its target from
 * AppContent's chatPageNowType and the matching user, room or group.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.IO;
using gotye;

public class ChatLogin : GotyeMonoBehaviour ,GotyeListener, LoginListener
{
    /// <summary>
    /// Shared client instance, fetched in Awake so it exists before Start logs in.
    /// </summary>
    private GotyeAPI api;
    private List<GotyeRoom> rooms;

    private GotyeUser loginUser;

    public GameObject chatShow;

    private List<GotyeMessage> localMessages;

    /// <summary>
    /// Set from the player's name in Start and used as the login name.
    /// </summary>
    private string name;

    /// <summary>
    /// Written by ChatShow's toggle and read on each sent and received message.
    /// </summary>
    public bool mIsdanmuOpen = true;

    /// <summary>
    /// Server-side room IDs indexed by VerInfo.m_chatRoomId; an id of 5 or more enters no room.
    /// </summary>
    long[] roomSerId = { 31024384, 31024120, 31023421, 31021850, 31020352 };

    /// <summary>
    /// Awake runs before Start, so the API is set up before the login. On Android no Init call is
    /// made here; every other platform calls Init with an app key and package name.
    /// </summary>
    void Awake()
	{
        api = GotyeAPI.GetInstance();
        Debug.Log("evtevan api="+api);

		if (Application.platform != RuntimePlatform.Android) {
				api.Init ("YOUR_GOTYE_APP_KEY", "com.gotye.unityeTest");
		}
        api.InitIflySpeechRecognition();
    }
    void Start()
	{
        base.Start();
        // Logs out first and registers this object for callbacks before logging in, so the onLogin
        // reply reaches this listener.
        api.Logout();
        api.AddListener(this);
		
		// A nonzero state means a session is still online; it is logged out again before the new
		// login.
		int state = api.IsOnLine();
        ZMDebug.Log("evtevan 在线状态 （0 为离线）state="+state);
        if (state !=0)
        {
            GotyeUser user= api.GetLoginUser();
            api.Logout();

        }

        name = SingletonMonoBehaviour<PlayerData>.Instance.m_PlayerName;
            

       
        // The second argument is null; the outcome is reported through onLogin, not through this
        // return value.
        GotyeStatusCode code = api.Login(name, null);
    }


    /// <summary>
    /// Logs in under a fixed name instead of the player's name and appends the status code to
    /// logStr; it returns early only if that name is empty.
    /// </summary>
    void LoginInit()
    {
        string userName = "evtevan";
        string desc = null;
        if (StringUtil.isEmpty(userName))
        {

            return;
        }
        if (desc != null)
        {
            desc = desc.Trim();
            if (string.Empty.Equals(desc))
            {
                desc = null;
            }
        }
        GotyeStatusCode code = api.Login(userName, null);
        logStr += "login=" + code;
    }
	
	#region Gotye listener

    public void onLogin(GotyeStatusCode code, GotyeUser loginUser)
    {

        // CodeReloginOK counts as success too. Only on success is page 0 of the room list
        // requested, which leads to onGetRoomList.
        if (code == GotyeStatusCode.CodeOK || code == GotyeStatusCode.CodeReloginOK)
        {
            ZMDebug.Log("evtevan login 登入成功");

            GotyeUser user = api.GetLoginUser();
            ZMDebug.Log("evtevan 玩家姓名=" + user.Name);
            api.ReqRoomList(0);

        }
        else
        {
            ZMDebug.Log("evtevan login 登入失败");
        }

    }

    /// <summary>
    /// The panel's text list is cleared on every logout, forced or not.
    /// </summary>
    public void onLogout(GotyeStatusCode code)
    {
        ZMDebug.Log("evtevan 退出登陆=" + code);
        if (code == GotyeStatusCode.CodeForceLogout)
        {
        }
        chatShow.GetComponent<ChatShow>().textList.Clear();
    }

	public void onReconnecting(GotyeStatusCode code, GotyeUser loginUser)
    {
		ZMDebug.Log("evtevan login onReconnecting="+code);
	}
	

    /// <summary>
    /// Removes the listener first so no further callbacks reach this object, then deactivates the
    /// session only when the current target type is room.
    /// </summary>
    void OnDestroy()
    {
        api.RemoveListener(this);
        base.OnDestroy();
        ZMDebug.Log("evtevan ChatLogin OnDestroy ");
        if (AppContent.chatPageNowType != GotyeChatTargetType.GotyeChatTargetTypeRoom)
        {
            return;
        }
        if (AppContent.chatPageNowType == GotyeChatTargetType.GotyeChatTargetTypeUser)
        {
            api.DeactiveSession(AppContent.user);
        }
        else if (AppContent.chatPageNowType == GotyeChatTargetType.GotyeChatTargetTypeRoom)
        {
            api.DeactiveSession(AppContent.room);
        }
        else
        {
            api.DeactiveSession(AppContent.group);
        }
    }

    /// <summary>
    /// Only the current page of rooms is searched for the configured room.
    /// </summary>
    public override void onGetRoomList(GotyeStatusCode code, int pageIndex, List<GotyeRoom> curPageRoomList, List<GotyeRoom> allRoomList)
    {
        rooms = curPageRoomList;
        ZMDebug.Log("evtevan onGetRoomList rooms="+rooms.Count);
        // An empty page enters no room and leaves AppContent.room unchanged.
        if (rooms.Count == 0)
        {
            return;
        }

        int roomid = VerInfo.Instance.m_chatRoomId;
        ZMDebug.Log("evtevan roomid=" + roomid);
        // The configured index picks a server ID from roomSerId; the room is chosen by ID below.
        if (roomid >= roomSerId.Length)
        {
            return;
        }
        long serid = roomSerId[roomid];


       

        // The first room on the page is the default, so when no room carries the configured ID
        // that room is entered. For example, m_chatRoomId 2 looks for the third ID in roomSerId
        // and enters that room if it is on the page.
        GotyeRoom mroom = rooms[0];
        foreach (GotyeRoom mr in curPageRoomList)
        {
            if (mr.ID == serid)
            {
                mroom = mr;
                ZMDebug.Log("evtevan roomid111=" + mr.ID);
                break;
            }
         
        }

        // The choice is stored in AppContent before EnterRoom, so every later send, talk and
        // receive call targets this room.
        AppContent.room = mroom;
        AppContent.chatPageNowType = GotyeChatTargetType.GotyeChatTargetTypeRoom;
        
        // Entering the room triggers onEnterRoom, which loads history; the chat panel is shown and
        // the session activated right away, without waiting for that callback.
        api.EnterRoom(AppContent.room);
        GamePlayUI.Instance.mChat.gameObject.SetActive(true);
        api.ActiveSession(AppContent.room);

        chatShow.GetComponent<ChatShow>().textList.Add("欢迎进入聊天室...");
      
    }

    /// <summary>
    /// Does nothing unless the current target is a room.
    /// </summary>
    public void loadHistoryMsg()
    {
        if (AppContent.chatPageNowType != GotyeChatTargetType.GotyeChatTargetTypeRoom)
        {
            return;
        }
        if (AppContent.chatPageNowType == GotyeChatTargetType.GotyeChatTargetTypeUser)
        {

            localMessages = api.GetMessageList(AppContent.user, false);

        }
        else if (AppContent.chatPageNowType == GotyeChatTargetType.GotyeChatTargetTypeRoom)
        {

            // The true argument asks for more messages; the result is delivered through
            // onGetMessageList, which sets localMessages.
            api.GetMessageList(AppContent.room, true);

        }
        else
        {
            localMessages = api.GetMessageList(AppContent.group, false);
        }
        // For a room this logs localMessages as it stands, which can still be null because the
        // room reply arrives later.
        ZMDebug.Log("evtevan loadHistoryMsg localMessages=" + localMessages);
    }

    /// <summary>
    /// Empty or whitespace-only text is dropped, but accepted text is sent untrimmed; the result
    /// comes back in onSendMessage.
    /// </summary>
    public void sendTextMessage(string msg)
    {
        if (msg == null || msg.Trim() == string.Empty)
        {
            return;
        }
        GotyeMessage message = null;
        if (AppContent.chatPageNowType == GotyeChatTargetType.GotyeChatTargetTypeUser)
        {
            message = GotyeMessage.CreateTextMessage(AppContent.user, msg);
        }
        else if (AppContent.chatPageNowType == GotyeChatTargetType.GotyeChatTargetTypeRoom)
        {
            message = GotyeMessage.CreateTextMessage(AppContent.room, msg);
        }
        else
        {
            message = GotyeMessage.CreateTextMessage(AppContent.group, msg);
        }
        ZMDebug.Log("evtevan msg text="+msg);
        api.SendMessage(message);
    }

    /// <summary>
    /// Sends a fixed file named u.jpg, read from the app's Documents folder on iOS and from the SD
    /// card path on Android. Other platforms, or a missing file, send nothing.
    /// </summary>
    public void sendImageMessage()
    {
        GotyeMessage message = null;
        string path;
        if (Application.platform == RuntimePlatform.IPhonePlayer)
        {
            // Drops the last five characters of the data path (the length of "/Data") and then
            // cuts at the last slash. ".../X/App.app/Data" therefore becomes
            // ".../X/Documents/u.jpg".
            path = Application.dataPath.Substring(0, Application.dataPath.Length - 5);
            path = path.Substring(0, path.LastIndexOf('/')) + "/Documents/u.jpg";
        }
        else if (Application.platform == RuntimePlatform.Android)
        {
            path = "mnt/sdcard/u.jpg";
            if (!File.Exists(path))
            {
            }
        }
        else
        {
            return;
        }
        if (!File.Exists(path))
        {
            return;
        }
        if (AppContent.chatPageNowType == GotyeChatTargetType.GotyeChatTargetTypeUser)
        {
            message = GotyeMessage.CreateImageMessage(AppContent.user, path);
        }
        else if (AppContent.chatPageNowType == GotyeChatTargetType.GotyeChatTargetTypeRoom)
        {
            message = GotyeMessage.CreateImageMessage(AppContent.room, path);
        }
        else
        {
            message = GotyeMessage.CreateImageMessage(AppContent.group, path);
        }
        api.SendMessage(message);
    }
    public override void onEnterRoom(GotyeStatusCode code, GotyeRoom room)
    {
        ZMDebug.Log("evtevan onEnterRoom code=" + code);
        loadHistoryMsg();
    }
    /// <summary>
    /// Plays the sent message and hands it to ChatShow.AddMsgItem as a live item rather than
    /// history; ChatShow.OnSubmit has already added the sender's text line.
    /// </summary>
    public override void onSendMessage(GotyeStatusCode code, GotyeMessage message)
    {
       
        ZMDebug.Log("evtevan onSendMessage=" + message.Text);
        api.PlayMessage(message);
        chatShow.GetComponent<ChatShow>().AddMsgItem(message, false);
        ZMDebug.Log("evtevan chatListen.mIsdanmuOpen=111" + mIsdanmuOpen);
        // mIsdanmuOpen mirrors the toggle value, so false clears the overlay and true posts the
        // line to it.
        if (mIsdanmuOpen == false)
        {
            GamePlayUI.Instance.CleanChatMessage();
           
        }
        else
        {
            GamePlayUI.Instance.AddChatMessage(message.Sender.Name + ":" + message.Text, 1);
        }

    }
   
    /// <summary>
    /// For a recording that is not realtime, any Text the message carries is attached as UTF-8
    /// extra data and the message is then sent; realtime talk sends nothing here.
    /// </summary>
    public override void onStopTalk(GotyeStatusCode code, bool isVoiceReal, GotyeMessage message)
    {
        ZMDebug.Log("evtevan onstoptalk");

        if (!isVoiceReal && message != null)
        {
            if (message.Text != null && message.Text.Length > 0)
            {
                byte[] bytes = System.Text.Encoding.UTF8.GetBytes(message.Text);
                message.PutExtraData(bytes);
            }
            api.SendMessage(message);
        }
        if (isVoiceReal)
        {

         
        }


    }

    /// <summary>
    /// While this flag is set, MsgItem.OnClick refuses to start voice playback; onPlayStop clears
    /// it.
    /// </summary>
    public override void onPlayStartReal(GotyeStatusCode code, GotyeRoom room, GotyeUser who)
    {
        AppContent.isRealPlaying = true;
    }

    public override void onPlayStop()
    {
      
        AppContent.isRealPlaying = false;

    }
    /// <summary>
    /// Ignores every message unless the current target is a room, and within a room accepts only
    /// messages whose receiver ID matches the current room's ID.
    /// </summary>
    public override void onReceiveMessage(GotyeMessage message)
    {

        if (AppContent.chatPageNowType != GotyeChatTargetType.GotyeChatTargetTypeRoom)
        {
            return;
        }
        // Only a message to the current room is added to the list.
        bool canAdd = true;
        if (AppContent.chatPageNowType == GotyeChatTargetType.GotyeChatTargetTypeUser)
        {
            if (message.Receiver.Name.Equals(loginUser.Name))
            {
                canAdd = true;
            }
            else
            {
                canAdd = false;
            }
        }
        else if (AppContent.chatPageNowType == GotyeChatTargetType.GotyeChatTargetTypeRoom)
        {
            if (message.Receiver.ID == AppContent.room.ID)
            {
                canAdd = true;
            }
            else
            {
                canAdd = false;
            }
        }
        else
        {
            if (message.Receiver.ID == AppContent.group.ID)
            {
                canAdd = true;
            }
            else
            {
                canAdd = false;
            }
        }
        if (!canAdd)
        {
            return;
        }
        ZMDebug.Log("evtevan canAdd="+ canAdd);
        
        // Scrolls the list to the bottom before adding the sender's line, so the new message stays
        // in view.
        chatShow.GetComponent<ChatShow>().textList.scrollValue = 1;
          chatShow.GetComponent<ChatShow>().textList.Add("[00FFFF]" + message.Sender.Name + "[-]:" + message.Text);
        chatShow.GetComponent<ChatShow>().AddMsgItem(message, false);
        
       
    // Media download is requested for every accepted message, and onDownloadMediaInMessage then
    // plays it.
    api.DownloadMediaInMessage(message);
        if (mIsdanmuOpen == false)
        {
          
            GamePlayUI.Instance.CleanChatMessage();
        }
        else
        {
            GamePlayUI.Instance.AddChatMessage(message.Sender.Name + ":" + message.Text, 1);
        }
        ZMDebug.Log("evtevan onReceiveMessage=" + message.Text);

    }

    /// 媒体文件下载回调接口 此接口在执行api.DownloadMedia(message);函数之后 会自动执行 如果图片已经下载完毕not been download.会直接调用此函数
    public override void onDownloadMediaInMessage(GotyeStatusCode code, GotyeMessage message)
    {
        // Plays the message as soon as its media arrives, whatever the status code.
        api.PlayMessage(message);
    }


    //获取用户最近聊天列表的回调接口
    public override void onGetMessageList(GotyeStatusCode code, List<GotyeMessage> list)
    {
        // Acts only for a room target and only while localMessages is still null, so history is
        // shown once per ChatLogin. The list passed in is not used; the stored messages are
        // fetched again with false.
        if (AppContent.chatPageNowType != GotyeChatTargetType.GotyeChatTargetTypeRoom)
        {
            return;
        }
        if (localMessages != null)
        {
            return;
        }
        if (AppContent.chatPageNowType == GotyeChatTargetType.GotyeChatTargetTypeUser)
        {

            localMessages = api.GetMessageList(AppContent.user, false);

        }
        else if (AppContent.chatPageNowType == GotyeChatTargetType.GotyeChatTargetTypeRoom)
        {

            localMessages = api.GetMessageList(AppContent.room, false);

        }
        else
        {
            localMessages = api.GetMessageList(AppContent.group, false);
        }
    
        showInHistoryView(localMessages);
        ZMDebug.Log("evtevan onGetMessageList=" + localMessages.Count);
    }

    /// <summary>
    /// Adds one line per message, green for the player's own name and cyan for everyone else, and
    /// passes each message to AddMsgItem as history. It then adds a closing line with the time of
    /// the last message.
    /// </summary>
    public void showInHistoryView(List<GotyeMessage> messageList)
    {
        if (messageList == null || messageList.Count == 0)
        {
            return;
        }
        foreach (GotyeMessage mesg in messageList)
        {
            if (mesg.Sender.Name.Equals(SingletonMonoBehaviour<PlayerData>.Instance.m_PlayerName))
            {
                chatShow.GetComponent<ChatShow>().textList.Add("[00FF00]"+SingletonMonoBehaviour<PlayerData>.Instance.m_PlayerName+"[-]:"+mesg.Text);
               
            }
            else
            {
                chatShow.GetComponent<ChatShow>().textList.Add("[00FFFF]" + mesg.Sender.Name + "[-]:" + mesg.Text);
                
            }
            chatShow.GetComponent<ChatShow>().AddMsgItem(mesg, true);
        }

        // The empty check above guarantees this index exists; Date is treated as seconds by
        // GameTools.GetDateTimeBySeconds.
        long  lastMegTime = messageList[(messageList.Count - 1)].Date;
        DateTime mytime = GameTools.GetDateTimeBySeconds(lastMegTime);
        ZMDebug.Log("evtevan lastMegTime=" + lastMegTime);
       
        chatShow.GetComponent<ChatShow>().textList.Add("以上历史聊天消息["+ "[BBFF11]" + mytime.ToString() + "[-]]");
        chatShow.GetComponent<ChatShow>().textList.scrollValue = 1;
    }
	#endregion
}
