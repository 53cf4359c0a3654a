// Stand-in for the Gotye IM/voice SDK's Unity wrapper (namespace gotye) and the chat service behind
// it, which can't be had here. The service runs in this process: its rooms (the ids ChatLogin names),
// each room's history and the members signed in. Every GotyeAPI is one member's session:
// GetInstance() is this device's, CreateMember(name) a second member for a test. Callbacks reach the
// session's listeners on the next engine frame, as the SDK dispatches them on the main thread. Media
// live under Application.persistentDataPath/gotye. The microphone is the device's, so a recording is a
// blank placeholder clip (an empty file) and no speech is recognised.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;

namespace gotye
{
    public enum GotyeStatusCode { CodeOK = 0, CodeInvalidArgument, CodeNotLoginYet, CodeReloginOK, CodeForceLogout }

    public enum GotyeChatTargetType { GotyeChatTargetTypeUser, GotyeChatTargetTypeRoom, GotyeChatTargetTypeGroup }

    public enum GotyeMessageType { Text, Image, Audio, UserData }

    public enum GotyeWhineMode { GotyeWhineModeDefault }

    public class GotyeChatTarget
    {
        public long ID { get; set; }
        public string Name { get; set; }
        public GotyeChatTargetType Type { get; set; }
    }

    public class GotyeUser : GotyeChatTarget
    {
        public GotyeUser(string name) { Name = name; Type = GotyeChatTargetType.GotyeChatTargetTypeUser; }
    }

    public class GotyeRoom : GotyeChatTarget
    {
        public GotyeRoom(long id) { ID = id; Name = id.ToString(); Type = GotyeChatTargetType.GotyeChatTargetTypeRoom; }
    }

    public class GotyeGroup : GotyeChatTarget
    {
        public GotyeGroup(long id) { ID = id; Name = id.ToString(); Type = GotyeChatTargetType.GotyeChatTargetTypeGroup; }
    }

    public class GotyeNotify { }

    public class GotyeMedia
    {
        /// <summary>The local file; for a received message it exists once downloaded.</summary>
        public string Path { get; set; }
        /// <summary>Milliseconds, for a voice clip.</summary>
        public int Duration { get; set; }
        /// <summary>The service's copy, which members download.</summary>
        internal string Stored;
    }

    public class GotyeMessage
    {
        byte[] m_ExtraData;

        public long DbId { get; set; }
        /// <summary>Seconds since 1970 (UTC).</summary>
        public long Date { get; set; }
        public GotyeChatTarget Sender { get; set; }
        public GotyeChatTarget Receiver { get; set; }
        public GotyeMessageType Type { get; set; }
        public string Text { get; set; }
        public GotyeMedia Media { get; set; }

        internal GotyeMessage(GotyeChatTarget receiver, GotyeMessageType type, string text, string mediaPath)
        {
            Receiver = receiver; Type = type; Text = text; Media = new GotyeMedia { Path = mediaPath };
        }

        public static GotyeMessage CreateTextMessage(GotyeChatTarget receiver, string text)
        {
            return new GotyeMessage(receiver, GotyeMessageType.Text, text, "");
        }

        public static GotyeMessage CreateImageMessage(GotyeChatTarget receiver, string imagePath)
        {
            return new GotyeMessage(receiver, GotyeMessageType.Image, "", imagePath);
        }

        public void PutExtraData(byte[] data) { m_ExtraData = data; }

        /// <summary>The message as another member gets it: its media not yet downloaded to mediaFolder.</summary>
        internal GotyeMessage CopyFor(string mediaFolder)
        {
            GotyeMessage copy = new GotyeMessage(Receiver, Type, Text, "");
            copy.DbId = DbId; copy.Date = Date; copy.Sender = Sender; copy.m_ExtraData = m_ExtraData;
            copy.Media.Duration = Media.Duration;
            copy.Media.Stored = Media.Stored;
            if (Media.Stored != null) copy.Media.Path = System.IO.Path.Combine(mediaFolder, System.IO.Path.GetFileName(Media.Stored));
            return copy;
        }
    }

    /// <summary>Anything that gets a session's callbacks.</summary>
    public interface GotyeListener { }

    public interface LoginListener : GotyeListener
    {
        void onLogin(GotyeStatusCode code, GotyeUser user);
        void onLogout(GotyeStatusCode code);
        void onReconnecting(GotyeStatusCode code, GotyeUser user);
    }

    public static class StringUtil
    {
        public static bool isEmpty(string s) { return string.IsNullOrEmpty(s); }
    }

    /// <summary>A MonoBehaviour that gets the chat callbacks of this device's session from Start to OnDestroy.</summary>
    public class GotyeMonoBehaviour : MonoBehaviour, GotyeListener
    {
        protected GotyeAPI api = GotyeAPI.GetInstance();
        protected string logStr = "";

        public virtual void Start() { api.AddListener(this); }

        public virtual void OnDestroy() { api.RemoveListener(this); }

        public virtual void onGetRoomList(GotyeStatusCode code, int pageIndex, List<GotyeRoom> curPageRoomList, List<GotyeRoom> allRoomList) { }
        public virtual void onEnterRoom(GotyeStatusCode code, GotyeRoom room) { }
        public virtual void onGetMessageList(GotyeStatusCode code, List<GotyeMessage> list) { }
        public virtual void onSendMessage(GotyeStatusCode code, GotyeMessage message) { }
        public virtual void onReceiveMessage(GotyeMessage message) { }
        public virtual void onDownloadMediaInMessage(GotyeStatusCode code, GotyeMessage message) { }
        public virtual void onStopTalk(GotyeStatusCode code, bool isVoiceReal, GotyeMessage message) { }
        public virtual void onPlayStart(GotyeStatusCode code, GotyeMessage message) { }
        public virtual void onPlayStartReal(GotyeStatusCode code, GotyeRoom room, GotyeUser who) { }
        public virtual void onPlayStop() { }
    }

    public class GotyeAPI
    {
        // The service: its rooms, each room's history and every member's session.
        static readonly long[] s_RoomIds = { 31024384, 31024120, 31023421, 31021850, 31020352 };
        static readonly Dictionary<long, List<GotyeMessage>> s_History = new Dictionary<long, List<GotyeMessage>>();
        static readonly List<GotyeAPI> s_Sessions = new List<GotyeAPI>();
        static GotyeAPI s_Device;
        static long s_LastId;
        const int RoomPageSize = 10;
        const int HistoryPageSize = 10;

        readonly List<GotyeListener> m_Listeners = new List<GotyeListener>();
        readonly Dictionary<string, List<GotyeMessage>> m_Local = new Dictionary<string, List<GotyeMessage>>();
        readonly int m_Serial;
        string m_AppKey, m_PackageName;
        bool m_SpeechRecognition;
        GotyeUser m_User;
        GotyeRoom m_Room;
        GotyeChatTarget m_Active, m_TalkTarget;
        bool m_TalkRealtime;
        float m_TalkStart;
        int m_TalkMax;
        GotyeMessage m_Playing;

        GotyeAPI() { s_Sessions.Add(this); m_Serial = s_Sessions.Count; }

        /// <summary>This device's session.</summary>
        public static GotyeAPI GetInstance()
        {
            if (s_Device == null) s_Device = new GotyeAPI();
            return s_Device;
        }

        /// <summary>Test hook: another member of the service, signed in as name.</summary>
        public static GotyeAPI CreateMember(string name)
        {
            GotyeAPI member = new GotyeAPI();
            member.Login(name, null);
            return member;
        }

        public void Init(string appKey, string packageName) { m_AppKey = appKey; m_PackageName = packageName; }

        public void InitIflySpeechRecognition() { m_SpeechRecognition = true; }

        public void Log(string msg) { Debug.Log("Gotye: " + msg); }

        public void AddListener(GotyeListener listener) { if (!m_Listeners.Contains(listener)) m_Listeners.Add(listener); }

        public void RemoveListener(GotyeListener listener) { m_Listeners.Remove(listener); }

        public GotyeStatusCode Login(string username, string password)
        {
            if (StringUtil.isEmpty(username)) return GotyeStatusCode.CodeInvalidArgument;
            GotyeUser user = m_User = new GotyeUser(username);
            Post<LoginListener>(l => l.onLogin(GotyeStatusCode.CodeOK, user));
            return GotyeStatusCode.CodeOK;
        }

        public GotyeStatusCode Logout()
        {
            if (m_User == null) return GotyeStatusCode.CodeNotLoginYet;
            m_User = null; m_Room = null; m_TalkTarget = null;
            Post<LoginListener>(l => l.onLogout(GotyeStatusCode.CodeOK));
            return GotyeStatusCode.CodeOK;
        }

        /// <summary>1 while signed in, 0 when not.</summary>
        public int IsOnLine() { return m_User != null ? 1 : 0; }

        public GotyeUser GetLoginUser() { return m_User; }

        public GotyeStatusCode ReqRoomList(int pageIndex)
        {
            if (m_User == null) return GotyeStatusCode.CodeNotLoginYet;
            List<GotyeRoom> all = s_RoomIds.Select(id => new GotyeRoom(id)).ToList();
            List<GotyeRoom> page = all.Skip(pageIndex * RoomPageSize).Take(RoomPageSize).ToList();
            Post<GotyeMonoBehaviour>(l => l.onGetRoomList(GotyeStatusCode.CodeOK, pageIndex, page, all));
            return GotyeStatusCode.CodeOK;
        }

        public GotyeStatusCode EnterRoom(GotyeRoom room)
        {
            if (m_User == null) return GotyeStatusCode.CodeNotLoginYet;
            if (room == null || !s_RoomIds.Contains(room.ID)) return GotyeStatusCode.CodeInvalidArgument;
            m_Room = room;
            Post<GotyeMonoBehaviour>(l => l.onEnterRoom(GotyeStatusCode.CodeOK, room));
            return GotyeStatusCode.CodeOK;
        }

        public void ActiveSession(GotyeChatTarget target) { m_Active = target; }

        public void DeactiveSession(GotyeChatTarget target) { if (m_Active == target) m_Active = null; }

        /// <summary>
        /// more false: the messages this session holds for target. more true: asks the service for a
        /// room's earlier messages, which arrive in onGetMessageList; returns null meanwhile.
        /// </summary>
        public List<GotyeMessage> GetMessageList(GotyeChatTarget target, bool more)
        {
            if (target == null) return null;
            List<GotyeMessage> local = Local(Key(target));
            if (!more) return local;
            if (target.Type == GotyeChatTargetType.GotyeChatTargetTypeRoom)
            {
                long oldest = local.Count == 0 ? long.MaxValue : local.Min(m => m.DbId);
                string folder = MediaFolder();
                local.InsertRange(0, History(target.ID).Where(m => m.DbId < oldest).TakeLast(HistoryPageSize).Select(m => m.CopyFor(folder)));
            }
            Post<GotyeMonoBehaviour>(l => l.onGetMessageList(GotyeStatusCode.CodeOK, local));
            return null;
        }

        /// <summary>Sends to a room (every member in it) or a user; the sender gets onSendMessage.</summary>
        public GotyeStatusCode SendMessage(GotyeMessage message)
        {
            if (m_User == null) return GotyeStatusCode.CodeNotLoginYet;
            if (message == null || message.Receiver == null) return GotyeStatusCode.CodeInvalidArgument;
            message.DbId = ++s_LastId;
            message.Date = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
            message.Sender = m_User;
            if (File.Exists(message.Media.Path))
            {
                message.Media.Stored = Path.Combine(Folder("service"), message.DbId + Path.GetExtension(message.Media.Path));
                File.Copy(message.Media.Path, message.Media.Stored, true);
            }
            Local(Key(message.Receiver)).Add(message);
            if (message.Receiver.Type == GotyeChatTargetType.GotyeChatTargetTypeRoom) History(message.Receiver.ID).Add(message);
            foreach (GotyeAPI member in s_Sessions.ToArray())
                if (member != this && member.IsReceiverOf(message)) member.Receive(message);
            Post<GotyeMonoBehaviour>(l => l.onSendMessage(GotyeStatusCode.CodeOK, message));
            return GotyeStatusCode.CodeOK;
        }

        public GotyeStatusCode DownloadMediaInMessage(GotyeMessage message)
        {
            if (message == null || message.Media.Stored == null) return GotyeStatusCode.CodeInvalidArgument;
            if (!File.Exists(message.Media.Path)) File.Copy(message.Media.Stored, message.Media.Path, true);
            Post<GotyeMonoBehaviour>(l => l.onDownloadMediaInMessage(GotyeStatusCode.CodeOK, message));
            return GotyeStatusCode.CodeOK;
        }

        /// <summary>Plays a voice message (printed, as the phone's speaker); the blank clip ends at once: onPlayStart, then onPlayStop a frame later.</summary>
        public GotyeStatusCode PlayMessage(GotyeMessage message)
        {
            if (message == null || message.Type != GotyeMessageType.Audio || !File.Exists(message.Media.Path))
                return GotyeStatusCode.CodeInvalidArgument;
            m_Playing = message;
            Engine.Print("Gotye: playing voice message " + message.DbId + " from " + message.Sender.Name + " (" + message.Media.Duration + " ms)");
            Post<GotyeMonoBehaviour>(l => l.onPlayStart(GotyeStatusCode.CodeOK, message));
            Engine.NextFrame(() => { if (m_Playing == message) StopPlay(); });
            return GotyeStatusCode.CodeOK;
        }

        public void StopPlay()
        {
            if (m_Playing == null) return;
            m_Playing = null;
            Post<GotyeMonoBehaviour>(l => l.onPlayStop());
        }

        public GotyeStatusCode StartTalk(GotyeChatTarget target, GotyeWhineMode mode, bool realtime, int maxDuration)
        {
            if (m_User == null) return GotyeStatusCode.CodeNotLoginYet;
            if (target == null) return GotyeStatusCode.CodeInvalidArgument;
            m_TalkTarget = target; m_TalkRealtime = realtime; m_TalkMax = maxDuration; m_TalkStart = Time.time;
            return GotyeStatusCode.CodeOK;
        }

        /// <summary>Ends the recording: onStopTalk with the voice message (a blank clip), which the caller sends.</summary>
        public void StopTalk()
        {
            if (m_TalkTarget == null) return;
            GotyeChatTarget target = m_TalkTarget;
            m_TalkTarget = null;
            if (m_TalkRealtime)
            {
                Post<GotyeMonoBehaviour>(l => l.onStopTalk(GotyeStatusCode.CodeOK, true, null));
                return;
            }
            string clip = Path.Combine(MediaFolder(), "voice" + DateTime.UtcNow.Ticks + ".amr");
            File.WriteAllBytes(clip, new byte[0]);
            GotyeMessage message = new GotyeMessage(target, GotyeMessageType.Audio, "", clip);
            message.Media.Duration = Math.Min(m_TalkMax, (int)((Time.time - m_TalkStart) * 1000));
            Post<GotyeMonoBehaviour>(l => l.onStopTalk(GotyeStatusCode.CodeOK, false, message));
        }

        bool IsReceiverOf(GotyeMessage message)
        {
            if (m_User == null) return false;
            if (message.Receiver.Type == GotyeChatTargetType.GotyeChatTargetTypeRoom)
                return m_Room != null && m_Room.ID == message.Receiver.ID;
            return message.Receiver.Type == GotyeChatTargetType.GotyeChatTargetTypeUser && message.Receiver.Name == m_User.Name;
        }

        void Receive(GotyeMessage sent)
        {
            GotyeMessage message = sent.CopyFor(MediaFolder());
            bool toUser = message.Receiver.Type == GotyeChatTargetType.GotyeChatTargetTypeUser;
            Local(toUser ? Key(message.Sender) : Key(message.Receiver)).Add(message);
            Post<GotyeMonoBehaviour>(l => l.onReceiveMessage(message));
        }

        static string Key(GotyeChatTarget target)
        {
            return target.Type == GotyeChatTargetType.GotyeChatTargetTypeUser ? "user:" + target.Name : target.Type + ":" + target.ID;
        }

        List<GotyeMessage> Local(string key)
        {
            List<GotyeMessage> list;
            if (!m_Local.TryGetValue(key, out list)) m_Local[key] = list = new List<GotyeMessage>();
            return list;
        }

        static List<GotyeMessage> History(long roomId)
        {
            List<GotyeMessage> list;
            if (!s_History.TryGetValue(roomId, out list)) s_History[roomId] = list = new List<GotyeMessage>();
            return list;
        }

        string MediaFolder() { return Folder("member" + m_Serial); }

        static string Folder(string name)
        {
            string folder = Path.Combine(Application.persistentDataPath, "gotye", name);
            Directory.CreateDirectory(folder);
            return folder;
        }

        /// <summary>Delivers a callback next frame to each listener of kind T that is not destroyed.</summary>
        void Post<T>(Action<T> callback) where T : class
        {
            Engine.NextFrame(() =>
            {
                foreach (GotyeListener listener in m_Listeners.ToArray())
                    if (listener is T && !(listener is UnityEngine.Object && (UnityEngine.Object)listener == null))
                        callback((T)listener);
            });
        }
    }
}
