/*
 * Reads and writes on/off flags in Unity PlayerPrefs; a missing key or any stored integer but 1
 * reads as false, and ExistLocal tells unset from false.
 */
using UnityEngine;

/// <summary>
/// 本地存储 (PlayerPrefs), 开关保存为 0/1
/// </summary>
public static class Utils
{
    public static bool ExistLocal(string key)
    {
        return PlayerPrefs.HasKey(key);
    }

    public static bool ReadBooolFromLocal(string key)
    {
        return PlayerPrefs.GetInt(key, 0) == 1;
    }

    public static void WriteToLocal(string key, bool value)
    {
        PlayerPrefs.SetInt(key, value ? 1 : 0);
    }
}
