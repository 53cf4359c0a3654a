// The game server's plain stand-in: one player's record. Data is the login payload as it stands
// (the names PlayerData.InitData reads); what the client sends later is written into it.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace GameServer
{
    public class Player
    {
        public string Udid;
        public string Token;
        public string ConnectID;
        public JsonObject Data;
        public int Rank;
        public int Camp;
        public DateTime LastLogin;
        public DateTime LastSave;
        public JsonArray Mail = new JsonArray();
        public JsonArray Reports = new JsonArray();
        public Dictionary<int, int> Promotions = new Dictionary<int, int>();
        // Per faction-war boss: count, hp (damage), skill_count, next (cooldown end).
        public Dictionary<int, JsonObject> Bosses = new Dictionary<int, JsonObject>();

        public int ID
        {
            get { return (int)L(Data["player_id"]); }
        }

        public string Name
        {
            get { return Data["name"].ToString(); }
        }

        public int HeroLevel
        {
            get { return (int)L(Skill(0)["skillLevel"]); }
        }

        /// <summary>A number of any JSON form (number or numeric string) as a long.</summary>
        public static long L(JsonNode n)
        {
            if (n == null)
            {
                return 0;
            }
            return n.GetValueKind() == JsonValueKind.String ? long.Parse((string)n) : (long)decimal.Parse(n.ToJsonString(), CultureInfo.InvariantCulture);
        }

        /// <summary>The login field holding a resource of GlobalDefine.eResourceType (the mail and goods item codes).</summary>
        public static string ResourceField(int item)
        {
            switch (item)
            {
                case 1: return "pvp_medal";
                case 2: return "gems";
                case 3: return "revial";
                case 4: return "cash";
                case 7: return "awake_spell_num";
            }
            return null;
        }

        /// <summary>Adds delta to a resource field, never below 0.</summary>
        public void Add(string field, decimal delta)
        {
            if (field == null)
            {
                return;
            }
            decimal v = (decimal)L(Data[field]) + delta;
            Data[field] = (ulong)Math.Max(0m, v);
        }

        public void AddGoods(JsonArray goods)
        {
            foreach (JsonNode g in goods)
            {
                Add(ResourceField((int)L(g["item"])), L(g["count"]));
            }
        }

        /// <summary>The skills row with that id; id 0 (the hoster's level) is always skills[0].</summary>
        public JsonObject Skill(int id)
        {
            JsonArray skills = (JsonArray)Data["skills"];
            foreach (JsonNode s in skills)
            {
                if (L(s["skillID"]) == id)
                {
                    return (JsonObject)s;
                }
            }
            JsonObject row = new JsonObject { ["skillID"] = id, ["skillLevel"] = 0, ["last_use_time"] = "2000-01-01 00:00:00" };
            skills.Add(row);
            return row;
        }

        /// <summary>The partners row with that type id; the last element stays the hoster's (type 50000).</summary>
        public JsonObject Partner(int id)
        {
            if (id == 50000)
            {
                return Hoster;
            }
            JsonArray partners = (JsonArray)Data["partners"];
            for (int i = 0; i < partners.Count - 1; i++)
            {
                if (L(partners[i]["partner_id"]) == id)
                {
                    return (JsonObject)partners[i];
                }
            }
            JsonObject row = new JsonObject { ["partner_id"] = id, ["partner_level"] = 0, ["hp"] = 0, ["sleep"] = 0, ["hadBeenUnlocked"] = 0, ["order"] = 0 };
            partners.Insert(partners.Count - 1, row);
            return row;
        }

        public JsonObject Hoster
        {
            get
            {
                JsonArray partners = (JsonArray)Data["partners"];
                return (JsonObject)partners[partners.Count - 1];
            }
        }

        /// <summary>The row /pvp/getTargetPlayers/ and /pvp/getTopRank/ send (PlayerInfo.Parse).</summary>
        public JsonObject Info()
        {
            JsonObject equipments = new JsonObject();
            JsonObject owned = (JsonObject)Data["equipments"];
            for (int slot = 0; slot < 6; slot++)
            {
                JsonNode e = owned[slot.ToString()];
                if (e != null)
                {
                    equipments[slot.ToString()] = new JsonObject { ["equipmentid"] = L(e["equipmentid"]), ["equipment_quality"] = L(e["equipment_quality"]) };
                }
            }
            return new JsonObject
            {
                ["player_id"] = ID,
                ["name"] = Name,
                ["game_level"] = L(Data["game_level"]),
                ["playerLevel"] = HeroLevel,
                ["rankNum"] = Rank,
                ["avatorid"] = L(Data["avatorid"]),
                ["defenseBuffs"] = Data["defenseBuffs"] == null ? new JsonArray() : Data["defenseBuffs"].DeepClone(),
                ["equipments"] = equipments,
            };
        }
    }
}
