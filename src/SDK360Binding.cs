/*
 * Static bridge from Unity to methods on the current Android activity. Each public method forwards
 * a fixed Java method name through a private helper, which fetches the activity from UnityPlayer
 * on first use and caches it. Query methods use the typed helper, which logs the returned value
 * before returning it; action methods use the void helper.
 */
using UnityEngine;

public class SDK360Binding : SingletonMonoBehaviour<SDK360Binding>
{
    /// <summary>
    /// Cached activity; it stays null until InitAndroid runs, and either helper triggers that on
    /// demand.
    /// </summary>
    private static AndroidJavaObject JavaContext = null;

	public static void InitAndroid()
	{
		// The using block disposes only the class handle; the activity object taken from it stays
		// cached.
		using (AndroidJavaClass actClass = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
		{
			JavaContext = actClass.GetStatic<AndroidJavaObject>("currentActivity");
		}
	}

    public static bool IsNosafe()
    {
		return _CallAndroidJava<bool>("isNosafe");
    }
	public static string PackageName()
	{
        return _CallAndroidJava<string>("getPackageName");
	}

	public static string SigNature()
	{
        return _CallAndroidJava<string>("getSignature");
	}

	public static void ShowToast(string str)
	{
		_CallAndroidJava("showToast", str);
	}

	public static void MoreGame()
	{
		_CallAndroidJava("moreGame");
	}

	public static void Exit()
	{
		_CallAndroidJava("exit");
	}
	
	public static void Init()
	{
		_CallAndroidJava("init");
	}
	
	public static void DoLogin()
	{
		_CallAndroidJava("login");
	}

    public static void Buy(string productid, string orderID)
	{
        _CallAndroidJava("pay", productid, orderID);
	}

	private static void _CallAndroidJava(string methodName, params object[] args)
	{
		if (JavaContext == null)
		{
			InitAndroid();
		}
        // Passes the caller's arguments to the named Java method.
        JavaContext.Call(methodName, args);
	}

    private static T _CallAndroidJava<T>(string methodName, params object[] args)
    {
        if (JavaContext == null)
        {
            InitAndroid();
        }
        T ret = JavaContext.Call<T>(methodName, JavaContext);
        ZMDebug.Log("dbg callandroid" + methodName + "=" + ret.ToString());

        return ret;
    }
}
