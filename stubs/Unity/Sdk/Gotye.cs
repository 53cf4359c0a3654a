// Stand-in for the Gotye IM/voice SDK's Unity wrapper (namespace gotye). The chat service behind it is
// the game server stand-in's /gotye/ paths (stubs/GameServer/Chat.cs) at ServiceUrl: rooms, members and
// messages live there, so every phone on that server chats with the others. GetInstance() is this
// device's session; it sends and fetches through the service and, while in a room, polls it for new
// messages from the frame loop. Callbacks reach the session's listeners on an engine frame, as the SDK
// dispatches them on the main thread. A voice or image message carries its media file to the service;
// a device keeps received media under Application.persistentDataPath/gotye. The microphone is the
// device's, so a recording is a blank placeholder clip (an AMR header, no sound) and no speech is
// recognised. Only room messages are served.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.Json.Nodes;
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
        /// <summary>The local file.</summary>
        public string Path { get; set; }
        /// <summary>Milliseconds, for a voice clip.</summary>
        public int Duration { get; set; }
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
        /// <summary>Host setting: the chat service's address, the game server stand-in's (the host's --server).</summary>
        public static string ServiceUrl = "http://127.0.0.1:18080";
        const int RoomPageSize = 10;
        const int HistoryPageSize = 10;
        const float PollSeconds = 0.5f;
        static GotyeAPI s_Device;

        readonly List<GotyeListener> m_Listeners = new List<GotyeListener>();
        readonly Dictionary<string, List<GotyeMessage>> m_Local = new Dictionary<string, List<GotyeMessage>>();
        string m_AppKey, m_PackageName;
        bool m_SpeechRecognition;
        GotyeUser m_User;
        GotyeRoom m_Room;
        GotyeChatTarget m_Active, m_TalkTarget;
        bool m_TalkRealtime;
        float m_TalkStart;
        int m_TalkMax;
        GotyeMessage m_Playing;
        // The newest message of the room seen so far, and the count of sessions and rooms entered, which ends an earlier poll.
        long m_LastSeen;
        int m_Entered;

        /// <summary>This device's session.</summary>
        public static GotyeAPI GetInstance()
        {
            if (s_Device == null) s_Device = new GotyeAPI();
            return s_Device;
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
            m_Local.Clear();
            Post<LoginListener>(l => l.onLogin(GotyeStatusCode.CodeOK, user));
            return GotyeStatusCode.CodeOK;
        }

        public GotyeStatusCode Logout()
        {
            if (m_User == null) return GotyeStatusCode.CodeNotLoginYet;
            m_User = null; m_Room = null; m_TalkTarget = null; m_Entered++;
            Post<LoginListener>(l => l.onLogout(GotyeStatusCode.CodeOK));
            return GotyeStatusCode.CodeOK;
        }

        /// <summary>1 while signed in, 0 when not.</summary>
        public int IsOnLine() { return m_User != null ? 1 : 0; }

        public GotyeUser GetLoginUser() { return m_User; }

        public GotyeStatusCode ReqRoomList(int pageIndex)
        {
            if (m_User == null) return GotyeStatusCode.CodeNotLoginYet;
            Request("rooms", new JsonObject(), reply =>
            {
                List<GotyeRoom> all = reply["rooms"].AsArray().Select(id => new GotyeRoom((long)id)).ToList();
                List<GotyeRoom> page = all.Skip(pageIndex * RoomPageSize).Take(RoomPageSize).ToList();
                Post<GotyeMonoBehaviour>(l => l.onGetRoomList(Code(reply), pageIndex, page, all));
            });
            return GotyeStatusCode.CodeOK;
        }

        /// <summary>Enters the room at the service; from then on its new messages are polled from the frame loop.</summary>
        public GotyeStatusCode EnterRoom(GotyeRoom room)
        {
            if (m_User == null) return GotyeStatusCode.CodeNotLoginYet;
            if (room == null) return GotyeStatusCode.CodeInvalidArgument;
            int entered = ++m_Entered;
            Request("enter", Query(room), reply =>
            {
                if (Code(reply) == GotyeStatusCode.CodeOK && entered == m_Entered)
                {
                    m_Room = room;
                    m_LastSeen = (long)reply["last"];
                    Poll(entered);
                }
                Post<GotyeMonoBehaviour>(l => l.onEnterRoom(Code(reply), room));
            });
            return GotyeStatusCode.CodeOK;
        }

        public void ActiveSession(GotyeChatTarget target) { m_Active = target; }

        public void DeactiveSession(GotyeChatTarget target) { if (m_Active == target) m_Active = null; }

        /// <summary>
        /// The messages this session holds for target. more true: also asks the service for a room's
        /// earlier messages, which arrive in onGetMessageList.
        /// </summary>
        public List<GotyeMessage> GetMessageList(GotyeChatTarget target, bool more)
        {
            if (target == null) return null;
            List<GotyeMessage> local = Local(Key(target));
            if (!more) return local;
            JsonObject q = Query(target);
            q["before"] = Math.Min(m_LastSeen + 1, local.Count == 0 ? long.MaxValue : local.Min(m => m.DbId));
            Request("messages", q, reply =>
            {
                if (Code(reply) == GotyeStatusCode.CodeOK) local.InsertRange(0, reply["messages"].AsArray().TakeLast(HistoryPageSize).Select(Read));
                Post<GotyeMonoBehaviour>(l => l.onGetMessageList(Code(reply), local));
            });
            return local;
        }

        /// <summary>Sends to the room the session is in, with its media file; the sender gets onSendMessage once the service has it.</summary>
        public GotyeStatusCode SendMessage(GotyeMessage message)
        {
            if (m_User == null) return GotyeStatusCode.CodeNotLoginYet;
            if (message == null || message.Receiver == null) return GotyeStatusCode.CodeInvalidArgument;
            JsonObject q = Query(message.Receiver);
            q["type"] = (int)message.Type; q["text"] = message.Text; q["duration"] = message.Media.Duration;
            if (File.Exists(message.Media.Path))
            {
                q["media"] = Convert.ToBase64String(File.ReadAllBytes(message.Media.Path));
                q["ext"] = Path.GetExtension(message.Media.Path);
            }
            message.Sender = m_User;
            Request("send", q, reply =>
            {
                if (Code(reply) == GotyeStatusCode.CodeOK)
                {
                    message.DbId = (long)reply["message"]["id"];
                    message.Date = (long)reply["message"]["date"];
                    Local(Key(message.Receiver)).Add(message);
                }
                Post<GotyeMonoBehaviour>(l => l.onSendMessage(Code(reply), message));
            });
            return GotyeStatusCode.CodeOK;
        }

        /// <summary>A message's media come with it from the service, so they are already in the local file.</summary>
        public GotyeStatusCode DownloadMediaInMessage(GotyeMessage message)
        {
            if (message == null || !File.Exists(message.Media.Path)) return GotyeStatusCode.CodeInvalidArgument;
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
            File.WriteAllBytes(clip, Encoding.ASCII.GetBytes("#!AMR\n"));
            GotyeMessage message = new GotyeMessage(target, GotyeMessageType.Audio, "", clip);
            // Rounded: frame times add up in floats, so a 3 s hold measures 2999.99 ms.
            message.Media.Duration = Math.Min(m_TalkMax, (int)Math.Round((Time.time - m_TalkStart) * 1000));
            Post<GotyeMonoBehaviour>(l => l.onStopTalk(GotyeStatusCode.CodeOK, false, message));
        }

        /// <summary>Asks the service for the room's messages newer than the last seen, and again PollSeconds later, while the session stays in the room; a poll of an ended session does nothing.</summary>
        void Poll(int entered)
        {
            if (entered != m_Entered) return;
            JsonObject q = Query(m_Room);
            q["after"] = m_LastSeen;
            Request("messages", q, reply =>
            {
                if (entered != m_Entered || Code(reply) != GotyeStatusCode.CodeOK) return;
                foreach (JsonNode m in reply["messages"].AsArray())
                {
                    m_LastSeen = Math.Max(m_LastSeen, (long)m["id"]);
                    if ((string)m["user"] == m_User.Name) continue;
                    GotyeMessage message = Read(m);
                    Local(Key(message.Receiver)).Add(message);
                    Post<GotyeMonoBehaviour>(l => l.onReceiveMessage(message));
                }
                float at = Time.time + PollSeconds;
                When(() => Time.time >= at, () => Poll(entered));
            });
        }

        /// <summary>A message as the service keeps it; its media (a voice clip, a picture) go to a file of this device.</summary>
        GotyeMessage Read(JsonNode m)
        {
            GotyeMessage message = new GotyeMessage(new GotyeRoom((long)m["room"]), (GotyeMessageType)(int)m["type"], (string)m["text"], "");
            message.DbId = (long)m["id"]; message.Date = (long)m["date"]; message.Sender = new GotyeUser((string)m["user"]);
            message.Media.Duration = (int)m["duration"];
            if (m["media"] != null)
            {
                message.Media.Path = Path.Combine(MediaFolder(), message.DbId + (string)m["ext"]);
                File.WriteAllBytes(message.Media.Path, Convert.FromBase64String((string)m["media"]));
            }
            return message;
        }

        JsonObject Query(GotyeChatTarget room) { return new JsonObject { ["user"] = m_User.Name, ["room"] = room.ID }; }

        static GotyeStatusCode Code(JsonNode reply) { return (GotyeStatusCode)(int)reply["code"]; }

        /// <summary>Posts q to the service's path; done gets its reply in the frame it arrives.</summary>
        void Request(string path, JsonObject q, Action<JsonNode> done)
        {
            WWW www = new WWW(ServiceUrl.TrimEnd('/') + "/gotye/" + path + "/", Encoding.UTF8.GetBytes(q.ToJsonString()));
            When(() => www.isDone, () =>
            {
                if (www.error != null) Log(path + ": " + www.error);
                else done(JsonNode.Parse(www.text));
            });
        }

        static void When(Func<bool> ready, Action then)
        {
            if (ready()) then();
            else Engine.NextFrame(() => When(ready, then));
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

        static string MediaFolder()
        {
            string folder = Path.Combine(Application.persistentDataPath, "gotye");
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
