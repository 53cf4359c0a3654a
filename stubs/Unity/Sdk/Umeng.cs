// Stand-in for the Umeng analytics SDK's Unity wrapper (Umeng.Analytics, Umeng.GA) with the game's own
// additions to GA (the djId_diamond and xf_* item ids, the Chinese BonusSource members, PaySource
// taking the VerInfo.payType values, Pay with a double amount). The analytics service can't be had
// here: each call is logged in one line and otherwise does nothing.
using UnityEngine;

namespace Umeng
{
    public class Analytics
    {
        protected static void Report(string line) { Debug.Log("Umeng: " + line); }

        public static void StartWithAppKeyAndChannelId(string appKey, string channelId) { Report("start channel=" + channelId); }

        public static void SetLogEnabled(bool value) { Report("log enabled=" + value); }
    }

    public class GA : Analytics
    {
        public const string djId_diamond = "diamond";
        public const string xf_xiaohuoban = "xf_xiaohuoban";
        public const string xf_choujiang = "xf_choujiang";
        public const string xf_shangdian = "xf_shangdian";
        public const string xf_zhuangbeifenjie = "xf_zhuangbeifenjie";
        public const string xf_shengji = "xf_shengji";
        public const string xf_pvpcd = "xf_pvpcd";
        public const string xf_pvecd = "xf_pvecd";
        public const string xf_pveyifens = "xf_pveyifens";
        public const string xf_bag = "xf_bag";

        /// <summary>Where a bonus came from.</summary>
        public enum BonusSource
        {
            充值 = 1,
            飞艇,
            成就,
            邮箱,
            七日登入,
            充值双倍奖励,
            礼品兑换
        }

        /// <summary>The pay channel: BuyDiamondPlate casts VerInfo.payType (21..29, 50) to it, so it takes those values as they are.</summary>
        public enum PaySource { }

        public static void ProfileSignIn(string userId, string provider) { Report("sign in " + userId + " via " + provider); }

        public static void SetUserLevel(int level) { Report("user level " + level); }

        public static void StartLevel(string level) { Report("start level " + level); }

        public static void FinishLevel(string level) { Report("finish level " + level); }

        public static void FailLevel(string level) { Report("fail level " + level); }

        public static void Pay(double cash, PaySource source, string item, double amount, double price)
        {
            Report("pay " + cash + " via " + source + ": " + amount + " " + item + " at " + price);
        }

        public static void Bonus(string item, int amount, double price, BonusSource source)
        {
            Report("bonus " + amount + " " + item + " at " + price + " from " + source);
        }

        public static void Use(string item, int amount, double price) { Report("use " + amount + " " + item + " at " + price); }
    }
}
