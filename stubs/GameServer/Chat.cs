// The Gotye chat service's replacement, served by the game server stand-in's process under /gotye/: its
// rooms (the ids ChatLogin names), the members in each room (by name, as they entered), and each room's
// messages with their media, kept in memory for as long as the process runs. The Gotye stand-in
// (stubs/Unity/Sdk/Gotye.cs) of every phone sends, fetches and polls here. Every reply is plain JSON
// with "code", a GotyeStatusCode (0 OK, 1 invalid argument, 2 CodeNotLoginYet: not in that room).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;

namespace GameServer
{
    public partial class Server
    {
        public const string ChatPaths = "/gotye/";

        static readonly long[] ChatRooms = { 31024384, 31024120, 31023421, 31021850, 31020352 };

        readonly Dictionary<string, long> m_ChatMembers = new Dictionary<string, long>();
        readonly List<JsonObject> m_ChatMessages = new List<JsonObject>();

        string Chat(string path, string body)
        {
            JsonObject q = JsonNode.Parse(body) as JsonObject ?? new JsonObject();
            string user = S(q, "user");
            long room = Player.L(q["room"]);
            JsonObject reply = new JsonObject { ["code"] = 0 };
            if (path == ChatPaths + "rooms/")
            {
                reply["rooms"] = new JsonArray(ChatRooms.Select(id => (JsonNode)id).ToArray());
            }
            else if (path == ChatPaths + "enter/")
            {
                if (!ChatRooms.Contains(room))
                {
                    return new JsonObject { ["code"] = 1 }.ToJsonString(Options);
                }
                m_ChatMembers[user] = room;
                reply["last"] = m_ChatMessages.Count;
            }
            else if (!m_ChatMembers.TryGetValue(user, out long entered) || entered != room)
            {
                return new JsonObject { ["code"] = 2 }.ToJsonString(Options);
            }
            else if (path == ChatPaths + "send/")
            {
                // The message as sent (type, text, voice duration, media as base64 and its file extension), numbered and dated here.
                JsonObject message = (JsonObject)q.DeepClone();
                message["id"] = m_ChatMessages.Count + 1;
                message["date"] = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
                m_ChatMessages.Add(message);
                reply["message"] = message.DeepClone();
            }
            else if (path == ChatPaths + "messages/")
            {
                // The room's messages numbered after "after" and before "before" (if given).
                long after = Player.L(q["after"]), before = q["before"] == null ? long.MaxValue : Player.L(q["before"]);
                reply["messages"] = new JsonArray(m_ChatMessages.Where(m => Player.L(m["room"]) == room && Player.L(m["id"]) > after && Player.L(m["id"]) < before)
                    .Select(m => m.DeepClone()).ToArray());
            }
            return reply.ToJsonString(Options);
        }
    }
}
