/*
 * Static helpers shared across the game. They format big numbers with unit suffixes and
 * countdowns, convert between Unix seconds and DateTime, do ulong subtraction and division that
 * never go below zero or divide by zero, and copy fields by reflection. They also spawn effects
 * that destroy themselves after a fixed or given life, and create floating labels under the
 * battle's effect container or the gameplay UI.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Text;
using UnityEngine;

/// <summary>
/// 通用工具: number and time formatting, server dates, safe ulong maths, effects and fly labels.
/// </summary>
public static class GameTools
{
    /// <summary>
    /// The last unit caps the scale: any value of 1000E or more keeps dividing by 1E.
    /// </summary>
    private static readonly string[] NUM_UNITS = { "", "K", "M", "B", "T", "P", "E" };
    private static readonly DateTime EPOCH = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
    // 特效默认存在的时间
    private const float VFX_LIFE_TIME = 1f;

    #region - 格式化 -
    /// <summary>
    /// Below 1000 the plain number; above, two decimals and a unit, e.g. 12345 gives "12.34K".
    /// </summary>
    public static string FormatNum(ulong num)
    {
        if (num < 1000)
        {
            return num.ToString();
        }
        int unit = 0;
        ulong div = 1;
        // Divides by 1000 until fewer than four whole digits remain, or the last unit is reached.
        while (num / div >= 1000 && unit < NUM_UNITS.Length - 1)
        {
            div *= 1000;
            unit++;
        }
        // 保留两位小数, 不四舍五入
        ulong frac = num % div / (div / 100);
        string str = (num / div).ToString();
        if (frac > 0)
        {
            str += "." + frac.ToString("D2").TrimEnd('0');
        }
        return str + NUM_UNITS[unit];
    }

    public static string FormatNum(int num)
    {
        // Negation goes through long so int.MinValue doesn't overflow.
        return num < 0 ? "-" + FormatNum((ulong)(-(long)num)) : FormatNum((ulong)num);
    }

    /// <summary>
    /// "mm:ss", or "h:mm:ss" from one hour up; negative counts as 0.
    /// </summary>
    public static string Format2TimeStr(int seconds)
    {
        seconds = Mathf.Max(0, seconds);
        int h = seconds / 3600;
        int m = seconds % 3600 / 60;
        int s = seconds % 60;
        if (h > 0)
        {
            // 3725 seconds gives "1:02:05"; 125 gives "02:05".
            return string.Format("{0}:{1:D2}:{2:D2}", h, m, s);
        }
        return string.Format("{0:D2}:{1:D2}", m, s);
    }

    public static string Format2TimeStr(TimeSpan span)
    {
        return Format2TimeStr((int)span.TotalSeconds);
    }

    // 挑战boss的倒计时, 如"29s"
    public static string FormatSecTime(int seconds)
    {
        return Mathf.Max(0, seconds) + "s";
    }
    #endregion

    #region - 时间 -
    // 服务器时间格式 "yyyy-MM-dd HH:mm:ss"
    public static DateTime Parse2DateTime(string s)
    {
        return DateTime.Parse(s, CultureInfo.InvariantCulture);
    }

    // 秒级时间戳
    public static long GetTimeStamp(DateTime dt)
    {
        // Local times are converted to UTC first; fractional seconds are truncated.
        return (long)(dt.ToUniversalTime() - EPOCH).TotalSeconds;
    }

    public static DateTime GetDateTimeBySeconds(long seconds)
    {
        // The result is in local time, the inverse of GetTimeStamp.
        return EPOCH.AddSeconds(seconds).ToLocalTime();
    }

    public static TimeSpan second2Timespan(float seconds)
    {
        return TimeSpan.FromSeconds(seconds);
    }
    #endregion

    #region - 数值 -
    // 不会小于0
    public static ulong SubNum(ulong a, ulong b)
    {
        return a > b ? a - b : 0;
    }

    public static float DivNum(ulong a, ulong b)
    {
        // Zero divisor gives 0 instead of infinity or NaN.
        return b == 0 ? 0f : (float)((double)a / b);
    }

    public static string MD5(string s)
    {
        using (System.Security.Cryptography.MD5 md5 = System.Security.Cryptography.MD5.Create())
        {
            byte[] hash = md5.ComputeHash(Encoding.UTF8.GetBytes(s));
            StringBuilder sb = new StringBuilder();
            foreach (byte b in hash)
            {
                // Lowercase hex, two characters per byte, 32 in all.
                sb.Append(b.ToString("x2"));
            }
            return sb.ToString();
        }
    }

    // "3, 7" -> 3, 7; empty parts are skipped
    public static List<int> SplitString(string s, string sep)
    {
        List<int> list = new List<int>();
        // Whitespace-only parts like the middle of "3, ,7" are skipped as well; a part that isn't
        // an integer makes int.Parse throw.
        foreach (string part in s.Split(new string[] { sep }, StringSplitOptions.RemoveEmptyEntries))
        {
            if (part.Trim().Length > 0)
            {
                list.Add(int.Parse(part.Trim()));
            }
        }
        return list;
    }

    /// <summary>
    /// Copies every instance field, private ones included, from one object to another of its type.
    /// </summary>
    public static void CopyObjectValue(object from, object to)
    {
        // DeclaredOnly with a walk up the base chain reads every private field at each level
        // exactly once; the target must be of the source's type or derived from it, and reference
        // fields end up pointing at the same objects.
        for (Type t = from.GetType(); t != null && t != typeof(object); t = t.BaseType)
        {
            foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
            {
                f.SetValue(to, f.GetValue(from));
            }
        }
    }
    #endregion

    #region - 图集与特效 -
    // 在ConfManager的图集列表里找到含有该图片的图集
    public static UIAtlas FindAtlas(string spriteName)
    {
        // Returns the first atlas in list order that holds the sprite, or null if none does.
        foreach (UIAtlas atlas in SingletonMonoBehaviour<ConfManager>.Instance.m_AtlasList)
        {
            if (atlas != null && atlas.GetSprite(spriteName) != null)
            {
                return atlas;
            }
        }
        return null;
    }

    /// <summary>
    /// Plays an effect at a world position; it is removed after VFX_LIFE_TIME, which is returned.
    /// </summary>
    public static float PlayVfx(GameObject prefab, Vector3 pos)
    {
        return PlayVfx(prefab, pos, Quaternion.identity);
    }

    public static float PlayVfx(GameObject prefab, Vector3 pos, Quaternion rot)
    {
        if (null == prefab)
        {
            return 0f;
        }
        GameObject go = UnityEngine.Object.Instantiate(prefab);
        go.transform.position = pos;
        go.transform.rotation = rot;
        UnityEngine.Object.Destroy(go, VFX_LIFE_TIME);
        return VFX_LIFE_TIME;
    }

    // flag非0时放在界面上
    public static float PlayVfx(GameObject prefab, Vector3 pos, byte flag)
    {
        if (null == prefab)
        {
            return 0f;
        }
        GameObject go = UnityEngine.Object.Instantiate(prefab);
        if (0 != flag)
        {
            // The position is set after parenting, so it stays a world position even under the UI.
            go.transform.parent = GamePlayUI.Instance.transform;
            go.transform.localScale = Vector3.one;
        }
        go.transform.position = pos;
        UnityEngine.Object.Destroy(go, VFX_LIFE_TIME);
        return VFX_LIFE_TIME;
    }

    public static float PlayVfx(string prefabPath, Vector3 pos)
    {
        if (string.IsNullOrEmpty(prefabPath))
        {
            return 0f;
        }
        // A missing resource loads as null, which the prefab overload turns into a 0 return.
        return PlayVfx(Resources.Load<GameObject>(prefabPath), pos);
    }

    public static void PlayUIvfx(GameObject prefab, Transform parent, float lifeTime)
    {
        PlayUIvfx(prefab, parent, lifeTime, Vector3.zero);
    }

    public static void PlayUIvfx(GameObject prefab, Transform parent, float lifeTime, Vector3 offset)
    {
        if (null == prefab)
        {
            return;
        }
        GameObject go = UnityEngine.Object.Instantiate(prefab);
        go.transform.parent = parent;
        go.transform.localScale = Vector3.one;
        go.transform.localPosition = offset;
        go.SetActive(true);
        // Unlike PlayVfx, the caller chooses the lifetime and the position is local to the parent.
        UnityEngine.Object.Destroy(go, lifeTime);
    }
    #endregion

    #region - 飘字 -
    /// <summary>
    /// Damage number over the battle: scale enlarges it, offsetY lifts it; a key (e.g. "闪避")
    /// is shown instead of the number.
    /// </summary>
    public static void AddFlyLabel(ulong num, float scale, float offsetY, string key = null)
    {
        FlushLabel label = createFlyLabel(ConfManager.Instance.m_EffectLabelPrefabGO, FightController.Instance.effectContainerTF, num, key);
        label.transform.localScale = Vector3.one * scale;
        // Placed on the effect container's vertical axis, offsetY above its origin.
        label.transform.localPosition = new Vector3(0f, offsetY, 0f);
    }

    public static void AddCoinFlyLabel(GameObject prefab, Vector3 pos, ulong num)
    {
        FlushLabel label = createFlyLabel(prefab, FightController.Instance.effectContainerTF, num, null);
        label.transform.position = pos;
    }

    // PVP奖励的荣誉
    public static void AddRewardFlyLabel(ulong num)
    {
        // The info text is the formatted amount with a plus sign, and the label sits under the
        // gameplay UI rather than the battle.
        createFlyLabel(ConfManager.Instance.m_EffectLabelPrefabGO, GamePlayUI.Instance.transform, num, "+" + FormatNum(num));
    }

    // 飘字由FlushLabel自己上飘并销毁
    private static FlushLabel createFlyLabel(GameObject prefab, Transform parent, ulong num, string info)
    {
        GameObject go = UnityEngine.Object.Instantiate(prefab);
        go.transform.parent = parent;
        go.transform.localScale = Vector3.one;
        go.transform.localPosition = Vector3.zero;
        // The prefab must carry a FlushLabel.
        FlushLabel label = go.GetComponent<FlushLabel>();
        label.number = num;
        label.info = info;
        return label;
    }
    #endregion
}
