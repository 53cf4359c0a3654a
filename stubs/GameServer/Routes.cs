// The game server's plain stand-in: the paths the client calls (gaps.md §9, with the progress save and the faction-war result), each answering
// the fields its caller reads and keeping what the client sends under the names login reads.
using System;
using System.Collections.Generic;
using System.Text.Json.Nodes;

namespace GameServer
{
    public partial class Server
    {
        static int I(JsonObject q, string k)
        {
            return (int)Player.L(q[k]);
        }

        static string S(JsonObject q, string k)
        {
            return q[k] == null ? string.Empty : q[k].ToString();
        }

        static JsonObject Ok()
        {
            return Ok(new JsonObject());
        }

        void AddRoutes()
        {
            #region - account / system -
            m_Routes["/server/list/"] = (p, q) => Ok(new JsonArray
            {
                new JsonObject { ["server_no"] = 1, ["server_name"] = "127.0.0.1", ["server_ip"] = "127.0.0.1", ["server_port"] = Port, ["server_status"] = 1 }
            });
            m_Routes["/account/login/"] = (p, q) =>
            {
                Player player = FindByUdid(S(q, "udid"));
                return player == null ? Fail(101, "user does not exist") : Login(player);
            };
            m_Routes["/account/signup/"] = (p, q) =>
            {
                string udid = S(q, "udid");
                string name = S(q, "name").Trim();
                Player player = FindByUdid(udid);
                if (player != null)
                {
                    return Login(player);
                }
                if (!m_ActivationCodes.Contains(S(q, "cdkey")))
                {
                    return Fail(107, "invalid activation code");
                }
                if (name.Length == 0 || name.Contains("\"") || name.Contains("\\"))
                {
                    return Fail(106, "invalid name");
                }
                if (m_Players.Exists(x => x.Name == name))
                {
                    return Fail(102, "name already used");
                }
                m_ActivationCodes.Remove(S(q, "cdkey"));
                return Login(AddPlayer(new JsonObject { ["udid"] = udid, ["name"] = name }));
            };
            m_Routes["/client/active/"] = (p, q) => Ok();
            m_Routes["/opevent/list/"] = (p, q) =>
            {
                JsonArray list = new JsonArray();
                foreach (JsonNode promotion in (JsonArray)m_Content["promotions"])
                {
                    JsonObject row = (JsonObject)promotion.DeepClone();
                    int count;
                    row["complete_count"] = p != null && p.Promotions.TryGetValue((int)Player.L(row["id"]), out count) ? count : 0;
                    list.Add(row);
                }
                return Ok(list);
            };
            m_Routes["/notice/get/"] = (p, q) => Ok(m_Content["notices"].DeepClone());
            #endregion

            #region - player / partners / skills -
            m_Routes["/config/partners/"] = (p, q) =>
            {
                p.Data["selected_partners"] = q["partner_ids"] is JsonArray ? q["partner_ids"].DeepClone() : new JsonArray();
                return Ok();
            };
            m_Routes["/partner/unlock/"] = (p, q) =>
            {
                JsonObject partner = p.Partner(I(q, "partner_id"));
                partner["partner_level"] = Math.Max(1, Player.L(partner["partner_level"]));
                partner["hadBeenUnlocked"] = 1;
                partner["order"] = I(q, "order_num");
                partner["hp"] = Player.L(m_Content["full_stamina"]);
                partner["sleep"] = 0;
                return Ok();
            };
            m_Routes["/upgrade/partner/"] = (p, q) =>
            {
                p.Partner(I(q, "partner_id"))["partner_level"] = I(q, "to_level");
                return Ok();
            };
            m_Routes["/upgrade/skill/"] = (p, q) =>
            {
                int id = I(q, "skill_id");
                p.Skill(id)["skillLevel"] = I(q, "to_level");
                if (id == 7)
                {
                    p.Add("revial", Level(Player.L(p.Data["game_level"]), "m_ReliveGold"));
                    Relive(p);
                }
                return Ok();
            };
            m_Routes["/use/skill/"] = (p, q) =>
            {
                p.Skill(I(q, "skillid"))["last_use_time"] = Now();
                return Ok();
            };
            m_Routes["/clean/skillCD/"] = (p, q) =>
            {
                p.Add("gems", -I(q, "costValue"));
                p.Skill(I(q, "skill_id"))["last_use_time"] = "2000-01-01 00:00:00";
                return Ok();
            };
            m_Routes["/partner/useskill/"] = (p, q) =>
            {
                if (q["use_card_auth"] != null && q["use_card_auth"].ToString() == "true")
                {
                    JsonObject card = (JsonObject)p.Data["cardInfo"];
                    card["useSkillCount"] = Player.L(card["useSkillCount"]) + 1;
                }
                else
                {
                    p.Add("gems", -Player.L(m_Content["prices"]["shadow_attack"]));
                }
                return Ok();
            };
            m_Routes["/partner/awake/"] = (p, q) =>
            {
                JsonObject partner = p.Partner(I(q, "partner_id"));
                partner["hp"] = Player.L(m_Content["full_stamina"]);
                partner["sleep"] = 0;
                p.Add("awake_spell_num", -Player.L(m_Content["prices"]["awake"]));
                return Ok();
            };
            m_Routes["/synchronization/partnershp/"] = (p, q) =>
            {
                JsonArray hp = q["partners_hp"] as JsonArray;
                JsonArray sleeps = q["sleeps"] as JsonArray;
                if (hp != null && sleeps != null)
                {
                    JsonArray partners = (JsonArray)p.Data["partners"];
                    for (int i = 0; i < partners.Count - 1; i++)
                    {
                        int index = (int)Player.L(partners[i]["partner_id"]) - 1;
                        if (index >= 0 && index < 20 && index < hp.Count)
                        {
                            partners[i]["hp"] = Player.L(hp[index]);
                            partners[i]["sleep"] = Player.L(sleeps[index]);
                        }
                    }
                    if (hp.Count > 20)
                    {
                        p.Hoster["hp"] = Player.L(hp[20]);
                        p.Hoster["sleep"] = Player.L(sleeps[20]);
                    }
                }
                return Ok();
            };
            m_Routes["/synchronization/progress/"] = (p, q) =>
            {
                p.Data["game_level"] = I(q, "game_level");
                p.Data["game_wave"] = I(q, "game_wave");
                p.Data["cash"] = Player.L(q["cash"]);
                p.LastSave = DateTime.Now;
                return Ok();
            };
            m_Routes["/player/buy_package/"] = (p, q) =>
            {
                int package = I(q, "package");
                p.Add("gems", package == 2 ? -300 : -50);
                p.Data["buy_package"] = package;
                return Ok();
            };
            m_Routes["/player/card/"] = (p, q) =>
            {
                JsonObject card = (JsonObject)p.Data["cardInfo"].DeepClone();
                card["chanllenge_num"] = Player.L(p.Data["chanllenge_num"]);
                return Ok(card);
            };
            m_Routes["/tutorial/finished/"] = (p, q) =>
            {
                string step = S(q, "step");
                if (step.StartsWith("Tutor") && step.EndsWith("Finished"))
                {
                    p.Data[step] = 1;
                }
                return Ok();
            };
            m_Routes["/achievement/synchronous/"] = (p, q) =>
            {
                JsonObject sync = q["syncData"] as JsonObject;
                JsonObject achievement = (JsonObject)p.Data["achievement"];
                if (sync != null)
                {
                    foreach (KeyValuePair<string, JsonNode> kv in sync)
                    {
                        if (achievement.ContainsKey(kv.Key))
                        {
                            achievement[kv.Key] = (ulong)Player.L(kv.Value);
                        }
                    }
                }
                return Ok();
            };
            m_Routes["/achievement/reward/"] = (p, q) =>
            {
                JsonObject complete = (JsonObject)p.Data["achievement_complete"];
                string tag = S(q, "achievement_tag");
                if (!complete.ContainsKey(tag))
                {
                    return Fail(1011, "achievement tag not found");
                }
                if (Player.L(complete[tag]) >= I(q, "level"))
                {
                    return Fail(1012, "achievement reward already collected");
                }
                complete[tag] = I(q, "level");
                p.Add("gems", Player.L(m_Content["achievement_diamonds"][Math.Min(4, Math.Max(0, I(q, "level") - 1))]));
                return Ok();
            };
            #endregion

            #region - equipment -
            m_Routes["/equip/loot_equipment/"] = (p, q) =>
            {
                JsonObject e = q["equipment"] as JsonObject;
                if (e == null)
                {
                    return Fail(1, "no equipment");
                }
                p.Data["equipments"][S(e, "pos")] = new JsonObject
                {
                    ["id"] = I(e, "id"),
                    ["equipmentid"] = I(e, "equipmentid"),
                    ["equipment_quality"] = I(e, "equipment_quality"),
                    ["equipment_level"] = I(e, "equipment_level"),
                    ["game_level"] = I(q, "level"),
                    ["upgradeCost"] = I(q, "upgradecost"),
                    ["bufList"] = e["bufList"] == null ? new JsonArray() : e["bufList"].DeepClone(),
                    ["bufBaseList"] = e["bufBaseList"] == null ? new JsonArray() : e["bufBaseList"].DeepClone(),
                };
                if (I(q, "isbuy") == 1)
                {
                    p.Add("revial", -Level(I(q, "level"), "m_DrawEquipCost"));
                }
                return Ok();
            };
            m_Routes["/equip/equip_equipment/"] = (p, q) =>
            {
                MoveItem(p, I(q, "id"), I(q, "pos").ToString());
                return Ok();
            };
            m_Routes["/equip/takeoff_equipment/"] = (p, q) =>
            {
                JsonObject equipments = (JsonObject)p.Data["equipments"];
                int capacity = Player.L(p.Data["buy_package"]) == 2 ? 12 : Player.L(p.Data["buy_package"]) == 1 ? 9 : 6;
                for (int slot = 6; slot < 6 + capacity; slot++)
                {
                    if (!equipments.ContainsKey(slot.ToString()))
                    {
                        MoveItem(p, I(q, "id"), slot.ToString());
                        break;
                    }
                }
                return Ok();
            };
            m_Routes["/equip/sale_equipment/"] = (p, q) =>
            {
                string slot = ItemSlot(p, I(q, "id"));
                if (slot != null)
                {
                    ((JsonObject)p.Data["equipments"]).Remove(slot);
                }
                p.Add("revial", I(q, "saleNum"));
                p.Add("gems", -I(q, "use_gem"));
                return Ok();
            };
            m_Routes["/upgrade/equipment/"] = (p, q) =>
            {
                string slot = ItemSlot(p, I(q, "id"));
                if (slot != null)
                {
                    JsonObject item = (JsonObject)p.Data["equipments"][slot];
                    item["equipment_quality"] = I(q, "to_quality");
                    item["equipment_level"] = I(q, "to_level");
                    item["upgradeCost"] = Player.L(item["upgradeCost"]) + I(q, "costValue");
                    if (q["bufList"] is JsonArray)
                    {
                        item["bufList"] = q["bufList"].DeepClone();
                    }
                }
                return Ok();
            };
            #endregion

            #region - mail / codes / events -
            m_Routes["/mail/get/"] = (p, q) =>
            {
                JsonArray letters = new JsonArray();
                foreach (JsonNode mail in p.Mail)
                {
                    if (!(bool)mail["is_accept"])
                    {
                        letters.Add(mail.DeepClone());
                    }
                }
                return Ok(letters);
            };
            m_Routes["/mail/accept/"] = (p, q) =>
            {
                foreach (JsonNode mail in p.Mail)
                {
                    if (Player.L(mail["id"]) == I(q, "mail_id") && !(bool)mail["is_accept"])
                    {
                        mail["is_accept"] = true;
                        JsonArray goods = mail["goods"] as JsonArray ?? new JsonArray();
                        p.AddGoods(goods);
                        return Ok(goods.DeepClone());
                    }
                }
                return Fail(1, "no such letter");
            };
            m_Routes["/cdkey/use/"] = (p, q) =>
            {
                string code = S(q, "cdkey");
                JsonArray goods;
                if (!m_GiftCodes.TryGetValue(code, out goods))
                {
                    return new JsonObject { ["result"] = 0, ["error"] = "Gift cdkey is not exists ", ["data"] = new JsonArray() };
                }
                if (m_UsedGiftCodes.Contains(code))
                {
                    return new JsonObject { ["result"] = 0, ["error"] = "Gift cdkey has been used ", ["data"] = new JsonArray() };
                }
                m_UsedGiftCodes.Add(code);
                p.AddGoods(goods);
                return Ok(goods.DeepClone());
            };
            m_Routes["/opevent/accept/"] = (p, q) =>
            {
                int id = I(q, "opevent_id");
                foreach (JsonNode promotion in (JsonArray)m_Content["promotions"])
                {
                    int count;
                    p.Promotions.TryGetValue(id, out count);
                    if (Player.L(promotion["id"]) == id && count < Player.L(promotion["max_count"]))
                    {
                        p.Add(Player.ResourceField((int)Player.L(promotion["type"])), -Player.L(promotion["condition"]));
                        p.AddGoods((JsonArray)promotion["goods"]);
                        p.Promotions[id] = count + 1;
                        JsonObject reply = Ok(promotion["goods"].DeepClone());
                        reply["opevent_id"] = id;
                        return reply;
                    }
                }
                return Fail(1, "promotion sold out");
            };
            m_Routes["/opevent/cumulative_Recharge_reward/"] = (p, q) =>
            {
                string gift = I(q, "gift_no").ToString();
                if (Player.L(p.Data["recharge_total_num"]) < Player.L(m_Content["recharge_tiers"][gift]) || Player.L(p.Data["recharge_get_gifts_status"][gift]) == 1)
                {
                    return Fail(1, "gift tier not reached or already taken");
                }
                p.Data["recharge_get_gifts_status"][gift] = 1;
                p.AddGoods(m_Content["gifts"][gift] as JsonArray ?? new JsonArray());
                return Ok();
            };
            m_Routes["/opevent/login_reward_accept/"] = (p, q) =>
            {
                p.Data["login_get_gifts_status"][(I(q, "gift_no") - 3).ToString()] = 1;
                p.AddGoods(m_Content["gifts"][I(q, "gift_no").ToString()] as JsonArray ?? new JsonArray());
                return Ok();
            };
            m_Routes["/reward/random_reward/"] = (p, q) =>
            {
                p.Add(I(q, "reward_type") % 2 == 1 ? "cash" : "gems", Player.L(q["add_value"]));
                p.Data["random_reward_num"] = Player.L(p.Data["random_reward_num"]) + 1;
                return Ok();
            };
            m_Routes["/reward/draw_reward/"] = (p, q) =>
            {
                JsonArray table = (JsonArray)m_Content["draws"];
                JsonArray rewards = new JsonArray();
                int times = Math.Max(1, I(q, "drawtimes"));
                for (int i = 0; i < times; i++)
                {
                    JsonObject draw = (JsonObject)table[m_Random.Next(table.Count)];
                    p.Add(Player.ResourceField((int)Player.L(draw["itemid"])), Player.L(draw["value"]));
                    rewards.Add(new JsonObject { ["itemid"] = draw["itemid"].DeepClone(), ["value"] = draw["value"].DeepClone() });
                    m_DrawHistory.Insert(0, new JsonObject { ["itemid"] = draw["itemid"].DeepClone(), ["name"] = p.Name, ["value"] = draw["value"].DeepClone() });
                }
                while (m_DrawHistory.Count > 5)
                {
                    m_DrawHistory.RemoveAt(m_DrawHistory.Count - 1);
                }
                // As Chou does locally: a free draw (the VIP card's, or the 24 h one, which restarts the
                // timer) counts as used; any other draw costs its price.
                bool card = q["use_card_auth"] != null && q["use_card_auth"].ToString() == "true";
                if (card || I(q, "free_draw") == 1)
                {
                    if (!card)
                    {
                        p.Data["last_free_draw_datetime"] = Now();
                    }
                    p.Data["cardInfo"]["useRewardCount"] = Player.L(p.Data["cardInfo"]["useRewardCount"]) + 1;
                }
                else
                {
                    p.Add("gems", -Player.L(m_Content["prices"][times == 10 ? "draw_10" : "draw_1"]));
                }
                return Ok(rewards);
            };
            m_Routes["/reward/better_draw_history/"] = (p, q) => Ok(m_DrawHistory.DeepClone());
            #endregion

            #region - shop / payment -
            m_Routes["/shop/gems2cash/"] = (p, q) =>
            {
                p.Add("gems", -100);
                p.Add("cash", Player.L(q["add_cash"]));
                return Ok();
            };
            m_Routes["/shop/buy/"] = (p, q) =>
            {
                int shop = I(q, "shop_id");
                p.Add(shop <= 2 ? "gems" : "pvp_medal", -Player.L(m_Content["shop_prices"][shop.ToString()]));
                p.Add(shop <= 4 ? "awake_spell_num" : shop <= 7 ? "cash" : "revial", Player.L(q["value"]));
                return Ok();
            };
            m_Routes["/shop/buy_avator/"] = (p, q) =>
            {
                if (q.ContainsKey("avatorid"))
                {
                    JsonArray price = (JsonArray)m_Content["avatar_prices"][S(q, "avatorid")];
                    p.Add((string)price[0], -Player.L(price[1]));
                    p.Data["avatorid"] = I(q, "avatorid");
                }
                return Ok();
            };
            m_Routes["/order/create/"] = (p, q) =>
            {
                string no = "order-" + m_NextOrder++;
                m_Orders[no] = new JsonObject { ["productid"] = S(q, "productid"), ["player"] = p.ID, ["paid"] = false, ["credited"] = false };
                LastOrderNo = no;
                return Ok(new JsonObject { ["order_no"] = no });
            };
            m_Routes["/order/status/"] = (p, q) =>
            {
                JsonObject order;
                if (!m_Orders.TryGetValue(S(q, "order"), out order) || !(bool)order["paid"])
                {
                    return Ok(new JsonObject { ["status"] = 0 });
                }
                if (!(bool)order["credited"])
                {
                    order["credited"] = true;
                    Credit(p, (string)order["productid"]);
                }
                return Ok(new JsonObject { ["status"] = 1 });
            };
            #endregion

            #region - PvP -
            m_Routes["/pvp/getTargetPlayers/"] = (p, q) =>
            {
                List<Player> others = m_Players.FindAll(x => x != p);
                others.Sort((a, b) => Math.Abs(a.Rank - p.Rank).CompareTo(Math.Abs(b.Rank - p.Rank)));
                JsonArray list = new JsonArray();
                for (int i = 0; i < others.Count && i < 5; i++)
                {
                    list.Add(others[i].Info());
                }
                return Ok(new JsonObject { ["rank_num"] = p.Rank, ["playerlevel"] = p.HeroLevel, ["rankList"] = list });
            };
            m_Routes["/pvp/getTopRank/"] = (p, q) =>
            {
                JsonArray list = new JsonArray();
                foreach (Player x in m_Players)
                {
                    if (x.Rank <= 10)
                    {
                        list.Add(x.Info());
                    }
                }
                return Ok(new JsonObject { ["rank_num"] = p.Rank, ["rankList"] = list });
            };
            m_Routes["/pvp/attack/"] = (p, q) =>
            {
                p.Data["chanllenge_num"] = Math.Max(0, Player.L(p.Data["chanllenge_num"]) - 1);
                return Ok();
            };
            m_Routes["/pvp/result/"] = (p, q) =>
            {
                Player target = m_Players.Find(x => x.ID == I(q, "target_id"));
                bool win = I(q, "result") == 1;
                if (win && target != null && target.Rank < p.Rank)
                {
                    int rank = target.Rank;
                    target.Rank = p.Rank;
                    p.Rank = rank;
                }
                p.Add("pvp_medal", win ? 100 : 50);
                p.Data["last_challenge_datetime"] = Now();
                JsonObject report = new JsonObject
                {
                    ["attack_id"] = p.ID,
                    ["target_id"] = I(q, "target_id"),
                    ["result"] = win ? 1 : 0,
                    ["attacker_num"] = p.Rank,
                    ["target_num"] = target == null ? 0 : target.Rank,
                    ["attack_name"] = p.Name,
                    ["target_name"] = target == null ? string.Empty : target.Name,
                };
                p.Reports.Insert(0, report);
                if (target != null && target != p)
                {
                    target.Reports.Insert(0, report.DeepClone());
                }
                return Ok(new JsonObject { ["rank_num"] = p.Rank });
            };
            m_Routes["/pvp/fight_result_list/"] = (p, q) => Ok(p.Reports.DeepClone());
            m_Routes["/pvp/clean_challenge_cd/"] = (p, q) =>
            {
                p.Add("gems", -10);
                p.Data["last_challenge_datetime"] = "2000-01-01 00:00:00";
                return Ok();
            };
            m_Routes["/pvp/add_challenge_num/"] = (p, q) =>
            {
                long bought = Player.L(p.Data["add_chanllenge_num"]);
                p.Add("gems", -(bought + 1) * 10);
                p.Data["add_chanllenge_num"] = bought + 1;
                p.Data["chanllenge_num"] = Player.L(p.Data["chanllenge_num"]) + 1;
                return Ok();
            };
            m_Routes["/pvp/accept_time_reward/"] = (p, q) =>
            {
                DateTime last = ParseTime(p.Data["last_timed_reward_datetime"]);
                long hours = Math.Min(24, (long)(DateTime.Now - last).TotalHours);
                long perHour = 0;
                foreach (JsonNode tier in (JsonArray)m_Content["hourly_medals"])
                {
                    if (perHour == 0 && p.Rank <= Player.L(tier["to_rank"]))
                    {
                        // the rate PVPPanel shows: the table value x2 per hour
                        perHour = Player.L(tier["count"]) * 2;
                    }
                }
                long count = Math.Max(0, hours) * perHour;
                if (count > 0)
                {
                    p.Add("pvp_medal", count);
                    p.Data["last_timed_reward_datetime"] = Now();
                }
                return Ok(new JsonObject { ["count"] = count });
            };
            #endregion

            #region - faction war -
            m_Routes["/campsboss/list/"] = (p, q) =>
            {
                JsonObject bosses = new JsonObject();
                foreach (JsonNode boss in (JsonArray)m_Content["bosses"])
                {
                    bosses[Player.L(boss["id"]).ToString()] = Boss((JsonObject)boss);
                }
                return Ok(new JsonObject { ["server_time"] = Now(), ["camps_player"] = p.Camp, ["server_time_init"] = Now(), ["camps_boss"] = bosses });
            };
            m_Routes["/campsboss/result/"] = (p, q) =>
            {
                int id = I(q, "boss_id");
                JsonObject boss = FindBoss(id);
                JsonObject state;
                if (boss == null || !p.Bosses.TryGetValue(id, out state) || S(q, "sign") != "boss-" + id + "-" + p.ID + "-" + state["count"] || S(q, "sign") == S(state, "sign"))
                {
                    return Fail(1206, "invalid sign");
                }
                state["sign"] = S(q, "sign");
                long hp = Player.L(Boss(boss)["boss_hp"]);
                long damage = Math.Min(hp, Player.L(q["hp"]));
                boss["boss_hp"] = hp - damage;
                state["hp"] = Player.L(state["hp"]) + damage;
                if (hp == damage)
                {
                    boss["boss_kill_camps"] = p.Camp;
                }
                return Ok();
            };
            m_Routes["/campsboss/info/"] = (p, q) =>
            {
                JsonObject boss = FindBoss(I(q, "boss_id"));
                if (boss == null)
                {
                    return Fail(1202, "boss closed");
                }
                JsonObject info = Boss(boss);
                JsonObject camps = new JsonObject { ["1"] = 0, ["2"] = 0 };
                JsonObject damage = new JsonObject { ["1"] = 0, ["2"] = 0 };
                JsonObject rank = new JsonObject { ["1"] = new JsonArray(), ["2"] = new JsonArray() };
                List<Player> fighters = m_Players.FindAll(x => x.Bosses.ContainsKey(I(q, "boss_id")));
                fighters.Sort((a, b) => Player.L(b.Bosses[I(q, "boss_id")]["hp"]).CompareTo(Player.L(a.Bosses[I(q, "boss_id")]["hp"])));
                foreach (Player x in fighters)
                {
                    string camp = x.Camp.ToString();
                    camps[camp] = Player.L(camps[camp]) + 1;
                    damage[camp] = Player.L(damage[camp]) + Player.L(x.Bosses[I(q, "boss_id")]["hp"]);
                    ((JsonArray)rank[camp]).Add(new JsonObject { ["player_name"] = x.Name });
                }
                info["boss_camps_num"] = camps;
                info["boss_camps_hp"] = damage;
                info["boss_order"] = info["id"].DeepClone();
                JsonObject own = new JsonObject();
                JsonObject state;
                if (p.Bosses.TryGetValue(I(q, "boss_id"), out state))
                {
                    own["skill_max_count"] = 10;
                    own["skill_count"] = state["skill_count"].DeepClone();
                    own["count"] = state["count"].DeepClone();
                    own["hp"] = state["hp"].DeepClone();
                    own["rank"] = fighters.IndexOf(p) + 1;
                    own["player_name"] = p.Name;
                    // Rounded up, plus the second FactionWarPopup takes off as the answer arrives, so its
                    // countdown ends no earlier than the cooldown /campsboss/attack/ enforces.
                    double wait = (ParseTime(state["next"]) - DateTime.Now).TotalSeconds;
                    own["nexttime"] = wait > 0 ? (int)Math.Ceiling(wait) + 1 : 0;
                    own["camps"] = p.Camp;
                }
                return Ok(new JsonObject { ["server_time"] = Now(), ["camps_boss_info"] = info, ["camps_boss_rank"] = rank, ["camps_boss_player"] = own });
            };
            m_Routes["/campsboss/attack/"] = (p, q) =>
            {
                int id = I(q, "boss_id");
                JsonObject boss = FindBoss(id);
                DateTime begin, end;
                Window(boss, out begin, out end);
                if (boss == null || DateTime.Now < begin || DateTime.Now >= end)
                {
                    return Ok(1202);
                }
                JsonObject state;
                if (!p.Bosses.TryGetValue(id, out state))
                {
                    state = new JsonObject { ["count"] = 0, ["hp"] = 0, ["skill_count"] = 0, ["next"] = Now() };
                    p.Bosses[id] = state;
                }
                if (ParseTime(state["next"]) > DateTime.Now)
                {
                    return Ok(1205);
                }
                p.Add("gems", -10 * Math.Max(0, I(q, "skill_count") - Player.L(state["skill_count"])));
                state["skill_count"] = I(q, "skill_count");
                state["count"] = Player.L(state["count"]) + 1;
                state["next"] = Time(DateTime.Now.AddSeconds(Player.L(m_Content["boss_cooldown"])));
                return Ok(new JsonObject { ["camps_boss_sign"] = "boss-" + id + "-" + p.ID + "-" + state["count"], ["camps_boss_info"] = Boss(boss) });
            };
            m_Routes["/campsboss/remove_cd/"] = (p, q) =>
            {
                DateTime begin, end;
                Window(FindBoss(I(q, "boss_id")), out begin, out end);
                if (FindBoss(I(q, "boss_id")) == null || DateTime.Now < begin || DateTime.Now >= end)
                {
                    return new JsonObject { ["result"] = 0, ["error"] = "boss closed", ["data"] = 1202 };
                }
                JsonObject state;
                if (p.Bosses.TryGetValue(I(q, "boss_id"), out state))
                {
                    state["next"] = Now();
                }
                p.Add("gems", -20);
                return Ok();
            };
            #endregion
        }

        readonly Random m_Random = new Random(1);

        JsonObject Login(Player p)
        {
            if (p.Token != null)
            {
                m_ByToken.Remove(p.Token);
                m_ReplacedTokens.Add(p.Token);
            }
            p.Token = "token-" + p.ID + "-" + m_NextToken;
            p.ConnectID = "connect-" + m_NextToken++;
            m_ByToken[p.Token] = p;
            if (p.LastLogin.Date != DateTime.Today)
            {
                p.Data["login_num"] = Player.L(p.Data["login_num"]) + 1;
                NewDay(p);
            }
            p.LastLogin = DateTime.Now;
            // Offline cash since the last save or login, paid into cash; InitData takes it out again for CollectCash.
            long offline = p.LastSave == DateTime.MinValue ? 0 : (long)(DateTime.Now - p.LastSave).TotalSeconds * Level(Player.L(p.Data["game_level"]), "m_OfflineGold");
            p.Data["offlineCash"] = offline;
            p.Add("cash", offline);
            // The main hero never recovers in the client: an hour offline fills it again (WakeUpButton: "离线一小时后可恢复满").
            if (p.LastSave != DateTime.MinValue && DateTime.Now - p.LastSave >= TimeSpan.FromHours(1))
            {
                p.Hoster["hp"] = Player.L(m_Content["hoster_stamina"]);
                p.Hoster["sleep"] = 0;
            }
            p.LastSave = DateTime.Now;
            JsonObject data = (JsonObject)p.Data.DeepClone();
            data["server_date_time"] = Now();
            data["token"] = p.Token;
            data["connect_id"] = p.ConnectID;
            return Ok(data);
        }

        /// <summary>The first login of a day: the month card's daily counts and the everyday promotions start
        /// again, and each card's remaining days count down by the days since the last login.</summary>
        void NewDay(Player p)
        {
            JsonObject card = (JsonObject)p.Data["cardInfo"];
            card["useRewardCount"] = 0;
            card["useSkillCount"] = 0;
            for (int level = 1; level <= 3; level++)
            {
                string key = "card" + level + "_count";
                card[key] = Math.Max(0, Player.L(card[key]) - (DateTime.Today - p.LastLogin.Date).Days);
            }
            foreach (JsonNode promotion in (JsonArray)m_Content["promotions"])
            {
                if (S((JsonObject)promotion, "everyday") == "1")
                {
                    p.Promotions.Remove((int)Player.L(promotion["id"]));
                }
            }
        }

        /// <summary>What the client's OnReliveNotice resets locally, so the next login agrees.</summary>
        static void Relive(Player p)
        {
            p.Data["game_level"] = 1;
            p.Data["game_wave"] = 0;
            p.Data["cash"] = 0;
            p.Data["selected_partners"] = new JsonArray();
            p.Skill(0)["skillLevel"] = 1;
            JsonArray skills = (JsonArray)p.Data["skills"];
            for (int i = skills.Count - 1; i > 0; i--)
            {
                long id = Player.L(skills[i]["skillID"]);
                if (id != 0 && id != 7)
                {
                    skills.RemoveAt(i);
                }
            }
            JsonArray partners = (JsonArray)p.Data["partners"];
            for (int i = 0; i < partners.Count - 1; i++)
            {
                partners[i]["partner_level"] = 0;
            }
        }

        static string ItemSlot(Player p, int id)
        {
            foreach (KeyValuePair<string, JsonNode> kv in (JsonObject)p.Data["equipments"])
            {
                if (Player.L(kv.Value["id"]) == id)
                {
                    return kv.Key;
                }
            }
            return null;
        }

        /// <summary>Moves item id to slot; an item already there goes to the slot the moved one left.</summary>
        static void MoveItem(Player p, int id, string slot)
        {
            JsonObject equipments = (JsonObject)p.Data["equipments"];
            string from = ItemSlot(p, id);
            if (from == null || from == slot)
            {
                return;
            }
            JsonNode item = equipments[from];
            JsonNode occupant = equipments[slot];
            equipments.Remove(from);
            equipments.Remove(slot);
            equipments[slot] = item;
            if (occupant != null)
            {
                equipments[from] = occupant;
            }
        }

        /// <summary>A paid order's goods: diamonds (doubled on a price's first purchase) or a month card's days.</summary>
        void Credit(Player p, string productID)
        {
            JsonObject product = m_Content["products"][productID] as JsonObject;
            if (product == null)
            {
                return;
            }
            string price = Player.L(product["price"]).ToString();
            p.Data["recharge_total_num"] = Player.L(p.Data["recharge_total_num"]) + Player.L(product["price"]);
            if (product.ContainsKey("card"))
            {
                JsonObject card = (JsonObject)p.Data["cardInfo"];
                long level = Player.L(product["card"]);
                string key = "card" + level + "_count";
                card[key] = Player.L(card[key]) + Player.L(product["days"]);
                card["card_level"] = Math.Max(level, Player.L(card["card_level"]));
                p.Add("gems", Player.L(product["gems"]));
                return;
            }
            JsonObject each = (JsonObject)p.Data["recharge_each_status"];
            bool first = Player.L(each[price]) == 0;
            p.Add("gems", Player.L(product["gems"]) * (first ? 2 : 1));
            each[price] = 1;
        }

        JsonObject FindBoss(int id)
        {
            foreach (JsonNode boss in (JsonArray)m_Content["bosses"])
            {
                if (Player.L(boss["id"]) == id)
                {
                    return (JsonObject)boss;
                }
            }
            return null;
        }

        /// <summary>The plain schedule: the day in three windows, boss 1 from 0:00, boss 2 from 8:00, boss 3 from 16:00.</summary>
        static void Window(JsonObject boss, out DateTime begin, out DateTime end)
        {
            long order = boss == null ? 1 : Player.L(boss["id"]);
            begin = DateTime.Today.AddHours(8 * (order - 1));
            end = begin.AddHours(8).AddSeconds(-1);
        }

        static JsonObject Boss(JsonObject boss)
        {
            DateTime begin, end;
            Window(boss, out begin, out end);
            return new JsonObject
            {
                ["id"] = boss["id"].DeepClone(),
                ["boss_name"] = boss["boss_name"].DeepClone(),
                ["begintime"] = Time(begin),
                ["endtime"] = Time(end),
                ["boss_status"] = boss["boss_kill_camps"] == null ? 1 : 2,
                ["boss_hp"] = (boss["boss_hp"] ?? boss["boss_maxhp"]).DeepClone(),
                ["boss_maxhp"] = boss["boss_maxhp"].DeepClone(),
                ["boss_avatorid"] = boss["boss_avatorid"].DeepClone(),
                ["boss_kill_camps"] = Player.L(boss["boss_kill_camps"]),
            };
        }
    }
}
