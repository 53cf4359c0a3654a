/*
 * Receives callback strings by method name on an object that persists across scene loads, and
 * relays login, payment and logout results to static events that game code subscribes to.
 */
using UnityEngine;
using System;

public class SDK360Listener : MonoBehaviour
{
    void Start ()
    {
        //不销毁
        DontDestroyOnLoad(gameObject);
    }

    public delegate void LoginInHandler(string accessToken);

    //登陆
    public static event LoginInHandler onLoginIn;

    public delegate void ProductPurchasedResultHandler(string result);
    //支付
    public static event ProductPurchasedResultHandler onPurchased;

    public delegate void LogOutHandler(String result);
    //登出
    public static event LogOutHandler onLogOut;

    //提供给游戏层的登陆调用
    public void LoginResult(string accessToken)
    {
        // An event with no subscribers is null, so each relay checks before invoking it.
        if(onLoginIn != null)
        {
            onLoginIn(accessToken);
        }
    }

    /**
     * 支付回调
     */ 
    public void OnPayResult(string result)
    {
        if(onPurchased != null)
        {
            onPurchased(result);
        }
    }

    /**
     * 登出回调
     */
    public void LogOut(string result)
    {
        // Unlike the other relays, this one drops a null logout result without raising the event.
        if(result != null && onLogOut != null)
        {
            onLogOut(result);
        }
    }
}
