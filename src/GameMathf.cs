using System;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;

/// <summary>
/// 数学工具: permillage (千分比) values, random hits, lerp of big numbers and the protocol's DES.
/// </summary>
public static class GameMathf
{
    // 千分比 -> 小数, 如 250 -> 0.25
    public static float Permillage(int value)
    {
        return value / 1000f;
    }

    // 小数 -> 千分比, 如 0.25 -> 250
    public static int InversePermillage(float value)
    {
        return Mathf.RoundToInt(value * 1000f);
    }

    // 按概率命中, rate 0..1
    public static bool RandomOn(float rate)
    {
        return UnityEngine.Random.Range(0f, 1f) < rate;
    }

    public static double Lerp(ulong from, ulong to, float t)
    {
        return from + ((double)to - from) * Mathf.Clamp01(t);
    }

    /// <summary>
    /// Undoes the server's encryption: base64 text, DES-CBC with key and IV both the first 8
    /// bytes of the UTF-8 key, PKCS7 padding; the result is UTF-8.
    /// </summary>
    public static string DecryptDES(string text, string key)
    {
        byte[] keyBytes = new byte[8];
        Array.Copy(Encoding.UTF8.GetBytes(key), keyBytes, 8);
        using (DES des = DES.Create())
        {
            des.Key = keyBytes;
            byte[] plain = des.DecryptCbc(Convert.FromBase64String(text), keyBytes, PaddingMode.PKCS7);
            return Encoding.UTF8.GetString(plain);
        }
    }
}
