using UnityEngine;

/// <summary>
/// 调试日志
/// </summary>
public static class BridaVio
{
    public static void Log(string msg)
    {
        Debug.Log(msg);
    }
}
