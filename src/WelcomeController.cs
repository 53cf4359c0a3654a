/*
 * Drives the welcome scene from platform login to entering the game. Start asks the SDK to log in,
 * and HandleonLoginIn then runs _Launch. _Launch checks the package and signature, starts
 * analytics and schedules the daily panel; on a first launch it also checks the version and picks
 * a server before _LoginInServer posts the account login. _OnLoginCallback handles both login and
 * signup replies: it fills PlayerData and shows or skips the enter button, switches to the name
 * and activation-code inputs for a new account, or reloads the scene through ReStart. The
 * isLoading setter is the one place that switches the buttons and the loading indicator, and
 * m_IsSign decides which button it reveals.
 */
using Umeng;
using UnityEngine;
using System.Collections;
using LitJson;
using System;
using System.Collections.Generic;


/// <summary>
/// 欢迎界面消息控制器
/// </summary>
public class WelcomeController : MonoBehaviour
{
    /// <summary>
    /// 输入名称组件
    /// </summary>
    [SerializeField]
    UIInput m_NameInput;
    /// <summary>
    /// 激活码输入组件
    /// </summary>
    [SerializeField]
    UIInput m_JHMInput;

    [SerializeField]
    GameObject m_LoginButtonGO;
    [SerializeField]
    GameObject m_SignButtonGO;

    /// <summary>
    /// 按钮特效GO
    /// </summary>
    [SerializeField]
    GameObject m_ButtonEffectGO;
    /// <summary>
    /// 开始按钮的标签
    /// </summary>
    [SerializeField]
    UILabel m_LoginLabel;

    /// <summary>
    /// 信息标签
    /// </summary>
    [SerializeField]
    UILabel m_InfoLabel;

    /// <summary>
    /// 版本标签
    /// </summary>
    [SerializeField]
    UILabel m_VersionLabel;

    /// <summary>
    /// 漫画GO
    /// </summary>
    [SerializeField]
    GameObject m_ComicGO;

    /// <summary>
    /// 平台账号ID
    /// </summary>
    string m_PaltfromAccID;

    /// <summary>
    /// Set when PlayerData.m_IsCreated was false at Start; it chooses between the full
    /// version-check path and a direct login that goes straight into the game.
    /// </summary>
    bool m_IsFirstLaunch=false;
    /// <summary>
    /// 加载完成的时候消失
    /// </summary>
    [SerializeField]
    GameObject m_LoadingGO;
    [SerializeField]
    Transform m_UpdateUITF;

    /// <summary>
    /// 随机名称控制器
    /// </summary>
    [SerializeField]
    RandomName m_RandomName;

    /// <summary>
    /// 激活码输入控制器
    /// </summary>
    [SerializeField]
    UrlJhuoma m_UrlJhuoma;

    [SerializeField]
    Transform m_EverydayUITF;
    [SerializeField]
    Transform m_EveryDataUICloseButtonGO;

    /// <summary>
    /// 自定义Label
    /// </summary>
    [SerializeField]
    HtmlLable m_HtmlLable;

    /// <summary>
    /// 显示生死教
    /// </summary>
    [SerializeField]
    string m_HtmlUrl;
    /// <summary>
    /// 是否登录
    /// </summary>
    bool m_IsSign = false;
    /// <summary>
    /// 加载状态
    /// </summary>
    bool m_IsLoading = false;
    /// <summary>
    /// 是否在显示广告
    /// </summary>
    bool m_IsShowAD = false;

    /// <summary>
    /// 加载状态对象
    /// </summary>
    bool isLoading
    {
        get { return m_IsLoading; }
        // Setting true disables both buttons, and if m_LoadingGO is assigned it also hides them
        // and shows the indicator; setting false shows the sign-up button when m_IsSign is set and
        // the login button otherwise, so m_IsSign must be assigned before this is cleared.
        set
        {
            m_IsLoading = value;
            if (m_IsLoading)
            {
                m_ButtonEffectGO.SetActive(false);
                m_LoginLabel.text = "载入中...";
                m_LoginButtonGO.GetComponent<UIButton>().isEnabled = false;
                m_SignButtonGO.GetComponent<UIButton>().isEnabled = false;

                if (null != m_LoadingGO)
                {
                    m_LoginButtonGO.SetActive(false);
                    m_SignButtonGO.SetActive(false);
                    m_LoadingGO.SetActive(true);
                }
                // Returning here keeps the code below from re-enabling the buttons while loading.
                return;
            }

            m_ButtonEffectGO.SetActive(true);
            if (m_IsSign)
            {
                m_LoginButtonGO.SetActive(false);
                m_SignButtonGO.SetActive(true);
                m_SignButtonGO.GetComponent<UIButton>().isEnabled = true;
            }
            else
            {
                m_LoginButtonGO.SetActive(true);
                m_SignButtonGO.SetActive(false);
                m_LoginButtonGO.GetComponent<UIButton>().isEnabled = true;
                m_LoginLabel.text = "进入副本";
            }

            if (null != m_LoadingGO) m_LoadingGO.SetActive(false);
        }
    }
    void Awake()
    {
        #region 需求变更，需要输入激活码才能进入游戏
        // The update panel starts hidden; only _ShowForceUpdate shows it.
        m_UpdateUITF.gameObject.SetActive(false);
        
        //// 判断是否播放漫画
        _InitPlayComic();

        // _InitPlayComic turns a stored 0 into 10, so the very first run reads 10, shows the comic
        // and stores 100; later runs read 100 and destroy the comic, after which the null checks
        // in _Launch and _OnLoginCallback take their no-comic branches.
        if (PlayerPrefs.GetInt("ComicPlayed") == 10)
        {
            m_ComicGO.SetActive(true);
            PlayerPrefs.SetInt("ComicPlayed", 100);
        }
        else
        {
            Destroy(m_ComicGO);
        }
        // The code input, its controller and the random-name control stay hidden until a login
        // reply asks for a new account.
        m_InfoLabel.text = string.Empty;
        m_JHMInput.gameObject.SetActive(false);
        m_UrlJhuoma.gameObject.SetActive(false);
        m_RandomName.isVisible = false;
        #endregion   
    }
	
    void Start()
    {
        UIEventListener.Get(m_LoginButtonGO).onClick = _OnStartHandler;
        UIEventListener.Get(m_SignButtonGO).onClick = _OnSignHandler;
        m_NameInput.enabled = false;

        /// 没有获取到360登陆账户
        m_PaltfromAccID = null;

        // Config is loaded additively only while PlayerData is not yet created; when this scene is
        // reloaded, the existing data is kept and m_IsFirstLaunch stays false.
        if (!PlayerData.m_IsCreated)
        {
            m_IsFirstLaunch = true;
            Application.LoadLevelAdditive("Config");
        }
        else
        {
            m_IsFirstLaunch = false;
        }
        // The buttons stay disabled from here until a login reply clears isLoading.
        isLoading = true;
        /// do login , check user id and name 
        /// if user name and id exist, load player and person data and  sign of result to 0
        /// if error , show the name input and sign of result to 1

        SDK360Binding.InitAndroid();
        // 登录事件
        SDK360Listener.onLoginIn += HandleonLoginIn;

        // The onLoginIn handler is attached before DoLogin runs, so the reply reaches
        // HandleonLoginIn; LoginResult also leads into that handler.
        SDK360Binding.DoLogin();
    }

    /// <summary>
    /// 登陆之后，开始读档
    /// </summary>
    private void HandleonLoginIn(string usrinfo)
    {
        // An empty account string closes the application instead of retrying.
        if (string.IsNullOrEmpty(usrinfo))
        {
            Application.Quit();
            return;
        }

        // The handler is removed only after a non-empty reply, so a later login event cannot start
        // _Launch a second time.
        SDK360Listener.onLoginIn -= HandleonLoginIn;
        m_PaltfromAccID = usrinfo;
        ZMDebug.Log("dbg usrinfo received");
        StartCoroutine(_Launch());
    }

    private IEnumerator _Launch()
    {
        yield return null;
        string channel = VerInfo.Instance.m_ChannelID;
        string package = VerInfo.Instance.m_PackageName;
        string sign = VerInfo.Instance.m_SignNature;

        // A package name that differs from VerInfo shows an error toast and quits.
        if (!SDK360Binding.PackageName().Equals(package))
        {
            SDK360Binding.ShowToast("游戏出错1");
            Application.Quit();
        }

        // 电信 和 小米 打包时为空会出问题
        if (!sign.Equals(SDK360Binding.SigNature())&&VerInfo.Instance.m_payType != VerInfo.payType.dangle&& VerInfo.Instance.m_payType != VerInfo.payType.mi && VerInfo.Instance.m_payType != VerInfo.payType.baidu)
        {
            // The signature check is skipped for the dangle, mi and baidu pay types; otherwise a
            // configured sign of "0" only shows the device's actual signature in a toast, and any
            // other mismatch quits.
            if (sign.Equals("0"))
            {          
                SDK360Binding.ShowToast("当前签名：" + SDK360Binding.SigNature());
            }
            else
            {
                SDK360Binding.ShowToast("游戏出错2");
                Application.Quit();
            }
        }

        //渠道号
        if (string.IsNullOrEmpty(channel))
        {
            // An empty channel falls back to a fixed default before it is passed to Umeng.
            channel = "ixnoza";
        }
        Umeng.Analytics.StartWithAppKeyAndChannelId("YOUR_UMENG_APP_KEY", channel);
        Umeng.Analytics.SetLogEnabled(false);
        ZMDebug.Log("dbg AndChannelId=" + channel);

        /// 等待进度条和漫画 处理完之后，再显示广告
        if (null != m_ComicGO)
        {
            // The daily panel is scheduled 1 s ahead when there is no comic, or when it is
            // inactive or already finished, and 2 s ahead while it is still playing.
            if (!m_ComicGO.activeSelf || m_ComicGO.GetComponent<ComicController>().m_IfComicEnd)
            {
                Invoke("_ShowAD", 1f);
            }
            else
            {
                Invoke("_ShowAD", 2f);
            }
        }
        else
        {
            Invoke("_ShowAD", 1f);
        }

        // Token and connection ID are cleared and encryption is switched off, so the version check
        // and server list go out without a session; _LoginInServer turns encryption back on, and a
        // successful login reply stores new values.
        SingletonMonoBehaviour<ServerManager>.Instance.m_Token = null;
        SingletonMonoBehaviour<ServerManager>.Instance.m_ConnectID = null;
        SingletonMonoBehaviour<ServerManager>.Instance.m_IsEncrypt = false;

        // 选择服务器
        m_VersionLabel.text = VerInfo.Instance.m_Version;
        // Only a first launch checks the version and fetches the server list; otherwise the server
        // URL ServerManager already holds is reused and the login is sent at once.
        if (m_IsFirstLaunch)
        {
            SingletonMonoBehaviour<ServerManager>.Instance.CheckVersion((status) =>
                {
                    // A failed request shows the forced-update panel, success moves on to the
                    // server list, and any other status reloads the scene after 10 s.
                    if (status == (int)ServerManager.NetStatus.REQEUST_FAIL)
                    {
                        _ShowForceUpdate();
                    }
                    else if (status == (int)ServerManager.NetStatus.REQUEST_SUCCEED)
                    {
                        _SelectGameServer();
                    }
                    else
                    {
                        Invoke("ReStart", 10f);
                    }
                });
            // While the comic plays it is told the account is not new; otherwise the login button
            // is shown, still disabled by isLoading.
            if (null != m_ComicGO && m_ComicGO.activeSelf)
            {
                m_ComicGO.GetComponent<ComicController>().m_IfNewAccount = false;
            }
            else
            {
                m_LoginButtonGO.SetActive(true);
                m_SignButtonGO.SetActive(false);
            }
        }
        else
        {
            m_LoginButtonGO.GetComponent<Collider>().enabled = true;
            _LoginInServer();
        }
    }



    /// <summary>
    /// 显示强制更新
    /// </summary>
    private void _ShowForceUpdate()
    {
        m_UpdateUITF.gameObject.SetActive(true);
    }

    /// <summary>
    /// 选择游戏服务器
    /// </summary>
    private void _SelectGameServer()
    {
        SingletonMonoBehaviour<ServerManager>.Instance.Post("/server/list/",_ResponseServerList,null,false);
    }

    private void _ResponseServerList(JsonData data)
    {
        // A missing reply or any result other than "0" reloads the scene after 10 s.
        if (null == data || !data["result"].ToString().Equals("0"))
        {
            Invoke("ReStart", 10f);
            return;
        }

        JsonData json = data["data"][SingletonMonoBehaviour<ServerManager>.Instance.m_ServerID];
        SingletonMonoBehaviour<ServerManager>.Instance.m_ServerRequestURL = 
            "http://" + json["server_ip"].ToString() + ":" + json["server_port"].ToString();

        ZMDebug.Log("dbg :" + json["server_status"].ToString());
        // server_no must be integer text, since int.Parse throws on anything else.
        SingletonMonoBehaviour<ServerManager>.Instance.Server_id = int.Parse(json["server_no"].ToString());


        // When this server's status is "0" and no panel is showing, the daily panel is fetched
        // again after 1 s through _ShowAD2, which bypasses the once-per-day check in _ShowAD.
        if (json["server_status"].ToString().Equals("0")&&!m_IsShowAD)
        {
            Invoke("_ShowAD2", 1f);
        }
        _LoginInServer();
    }
    /// <summary>
    /// 登录服务器
    /// </summary>
    private void _LoginInServer()
    {
        
        string param = string.Empty;
        // The platform account ID is preferred and also stored statically on ServerManager; the
        // device UDID is the fallback.
        if (!string.IsNullOrEmpty(m_PaltfromAccID))
        {
            /// 获取的平台ID
            ServerManager.m_PaltfromAccID = m_PaltfromAccID;
            param = m_PaltfromAccID;            
        }
        else
        {
            param = SingletonMonoBehaviour<ServerManager>.Instance.UDID;            
        }

        ///e点游戏根据IMEI上传udid
        if (VerInfo.Instance.m_payType == VerInfo.payType.egame)
        {
            // For the egame pay type, the UDID always replaces the platform ID, both for analytics
            // and for the login request.
            param = SingletonMonoBehaviour<ServerManager>.Instance.UDID;
        }
        ///自定义事件 /// 玩家的ID号当做自定义事件，平台的账户ID做为登录类型
        Umeng.GA.ProfileSignIn(param, VerInfo.Instance.m_loginType);
        SingletonMonoBehaviour<ServerManager>.Instance.m_IsEncrypt = true;
        // param is spliced into the JSON text directly, so it must not contain quotes or
        // backslashes if the request body is to stay valid JSON.
        SingletonMonoBehaviour<ServerManager>.Instance.Post("/account/login/", _OnLoginCallback, LitJson.JsonMapper.ToObject("{\"udid\":\"" + param + "\"}"), false);
        ZMDebug.Log("udid:" + param);
    }

    /// <summary>
    /// 登陆服务器之后
    /// </summary>
    /// <param name="data"></param>
    private void _OnLoginCallback(JsonData data)
    {
        ZMDebug.Log("dbg data received:" + (null != data));
        // A missing reply reloads the scene after 10 s.
        if (null == data)
        {
            Invoke("ReStart", 10f);
            return;
        }

        // This handler serves both /account/login/ and /account/signup/, so a successful sign-up
        // also ends up here.
        if (data["result"].ToString().Equals("0"))
        {
            /// 登陆成功
            m_IsSign = false;

            /// 接受到时间之后，更新本地服务器时间
            string date = data["data"]["server_date_time"].ToString();

            // The server time is stored in ServerManager.now before PlayerData.InitData receives
            // the data block.
            SingletonMonoBehaviour<ServerManager>.Instance.now = GameTools.Parse2DateTime(date);
            SingletonMonoBehaviour<PlayerData>.Instance.InitData(data["data"]);
            SingletonMonoBehaviour<ServerManager>.Instance.m_Token = data["data"]["token"].ToString();
            SingletonMonoBehaviour<ServerManager>.Instance.m_ConnectID = data["data"]["connect_id"].ToString();
            m_NameInput.defaultText = data["data"]["name"].ToString();

            if (null != m_ComicGO && m_ComicGO.activeSelf)
            {
                m_ComicGO.GetComponent<ComicController>().m_IfNewAccount = false;
            }
            else
            {
                m_LoginButtonGO.SetActive(true);
                m_SignButtonGO.SetActive(false);
            }

            // On a first launch, loading is just cleared so the player can tap the enter button;
            // on a reload, the Game scene is loaded at once.
            if (m_IsFirstLaunch)
            {
                isLoading = false;
            }
            else
            {
                _OnStartHandler(null);
            }
            
            // The activation-code fields are hidden after any success, including a successful
            // sign-up.
            m_JHMInput.gameObject.SetActive(false);
            m_UrlJhuoma.gameObject.SetActive(false);
        }
        else if (data["result"].ToString().Equals("101") || data["result"].ToString().Equals("102"))
        {
            // 新用户注册
            m_IsSign = true;
            
                // For 101 or 102, m_IsSign is set before isLoading is cleared so the setter
                // reveals the sign-up button, and the name input is filled with a random name.
                _ShowCreateUser();
           
            if (null != m_ComicGO && m_ComicGO.activeSelf)
            {
                m_ComicGO.GetComponent<ComicController>().m_IfNewAccount = true;
            }
            isLoading = false;

            m_JHMInput.gameObject.SetActive(true);
            m_UrlJhuoma.gameObject.SetActive(true);
        }// 激活码验证
        else if (data["result"].ToString().Equals("107") || data["result"].ToString().Equals("108"))
        {
            // Results 107 and 108 only show a message, leaving the sign-up form in place for
            // another try; isLoading is not changed.
            m_InfoLabel.text = "无效的激活码~";
            m_InfoLabel.gameObject.SetActive(true); 
        }   
        else
        {
            ZMDebug.Log("onLoginCallback::" + data["result"].ToString());
            Invoke("ReStart", 10f);
        }

        // Every reply that reaches this point, success included, is passed to DisplayErrorCode,
        // and its result must be integer text.
        int status = int.Parse(data["result"].ToString());
        SingletonMonoBehaviour<ConfManager>.Instance.DisplayErrorCode(status);

        //注销回掉 电信SDK在登录时注册的监听
        if (VerInfo.Instance.m_payType == VerInfo.payType.dangle || VerInfo.Instance.m_payType == VerInfo.payType.cc || VerInfo.Instance.m_payType == VerInfo.payType.huawei)
        {
            // Removing the handler before adding it leaves exactly one subscription, even when
            // this callback runs more than once.
            SDK360Listener.onLogOut -= HandleonLogOut;
            SDK360Listener.onLogOut += HandleonLogOut;
        }

        /// 获取促销
        SingletonMonoBehaviour<ServerManager>.Instance.Get("/opevent/list/", _OnGetPromotionCallback, null, true);
    }

    /// <summary>
    /// Promotions are requested after every login reply; only a "0" result is passed on to
    /// PlayerData, and failures are ignored.
    /// </summary>
    private void _OnGetPromotionCallback(JsonData data)
    {
        if (null != data && data["result"].ToString().Equals("0"))
        {
            SingletonMonoBehaviour<PlayerData>.Instance.OnInitPromotionDataList(data);
        }
    }

    /// <summary>
    /// 点击注册按钮的处理
    /// </summary>
    /// <param name="button"></param>
    private void _OnSignHandler(GameObject button)
    {
        // Any earlier error message is hidden before the new request goes out.
        m_InfoLabel.gameObject.SetActive(false);
        // The ID is chosen the same way as in _LoginInServer but without the egame override, and
        // the reply goes to _OnLoginCallback.
        string accID = string.IsNullOrEmpty(m_PaltfromAccID) ? SingletonMonoBehaviour<ServerManager>.Instance.UDID : m_PaltfromAccID;
        string name = m_NameInput.value;
        JsonData data = new JsonData();
        data["udid"] = accID;
        data["name"] = name;
        data["cdkey"] = m_JHMInput.value;
        data["source"] = VerInfo.Instance.m_loginType;
        SingletonMonoBehaviour<ServerManager>.Instance.Post("/account/signup/",_OnLoginCallback,data,true);
    }

    private void _OnStartHandler(GameObject button)
    {
        StartCoroutine(_Start());
    }

    private IEnumerator _Start()
    {
        yield return null;
        Application.LoadLevel("Game");
    }

    private void _ShowCreateUser()
    {
        m_RandomName.isVisible = true;
        m_RandomName.rndName();
        // Start disabled the name input, so a name can only be typed on the new-account path.
        m_NameInput.enabled = true;
    }

    /// <summary>
    /// 是否播放漫画
    /// </summary>
    private void _InitPlayComic()
    {
        // Only an unset value of 0 is changed, which lets Awake tell the first run (10) from later
        // runs (100).
        if (PlayerPrefs.GetInt("ComicPlayed") == 0)
        {
            PlayerPrefs.SetInt("ComicPlayed", 10);
        }
    }

    /// <summary>
    /// 每日生死经: 加上HTML之后，协成异常。需要添加判断
    /// </summary>
    /// <returns></returns>
    public IEnumerator _ShowEveryData()
    {
        WWW www = new WWW(m_HtmlUrl);
        yield return www;

        ZMDebug.Log("dbg text=" + www.text);
        // If the download comes back with empty text, the panel is hidden.
        if (!string.IsNullOrEmpty(www.text))
        {
            StartCoroutine(m_HtmlLable.setHtml(www.text));
            m_EverydayUITF.gameObject.SetActive(true);
            // Closing the panel clears m_IsShowAD, which lets _ResponseServerList schedule the
            // panel again.
            UIEventListener.Get(m_EveryDataUICloseButtonGO.gameObject).onClick =
                (go) =>
                {
                    m_EverydayUITF.gameObject.SetActive(false);
                    m_IsShowAD = false;
                };
        }
        else
        {
            m_EverydayUITF.gameObject.SetActive(false);
        }
    }

    private void _ShowAD2()
    {
        StartCoroutine(_ShowEveryData());
    }

    /// <summary>
    /// 显示广告内容
    /// </summary>
    private void _ShowAD() 
    {
        string lastDateTimeStr = PlayerPrefs.GetString("lastdatetimestampt", string.Empty);
        DateTime lastDateTime;
        lastDateTime = new DateTime();
        try
        {
            // If parsing throws, lastDateTime keeps the default DateTime, whose date never equals
            // today's, so the panel is shown and a fresh timestamp is stored.
            lastDateTime = GameTools.Parse2DateTime(lastDateTimeStr);
        }
        catch (Exception ex)
        {
            ZMDebug.Log(ex.Message);
        }

        // The panel is shown at most once per calendar day through this path; the stored time is
        // rewritten before the download starts.
        if (DateTime.Now.Date != lastDateTime.Date)
        {
            PlayerPrefs.SetString("lastdatetimestampt", DateTime.Now.ToString("yyyy-MM-d HH:mm:ss"));
            m_IsShowAD = true;
            StartCoroutine(_ShowEveryData());
        }
        else
        {
            m_EverydayUITF.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// 注销回掉 电信SDK注册 
    /// </summary>
    /// <param name="result"></param>
    private void HandleonLogOut(string result)
    {
        // Only the exact string "true" counts as a logout; any other value is ignored and the
        // handler stays subscribed.
        if ("true".Equals(result))
        {
            SDK360Listener.onLogOut -= HandleonLogOut;
            // 注销之后切换场景,并且回到账户登随界面，防止断线之后断开连接
            Application.LoadLevel("Welcome");
        }
    }
    
    /// <summary>
    /// dengle回掉
    /// </summary>
    /// <param name="accessToken"></param>
    public void LoginResult(string accessToken)
    {
        ZMDebug.Log("dbg LoginResult received");
        // The token takes the same path as the SDK login event, including the quit on empty input.
        HandleonLoginIn(accessToken);
    }

    void OnDestroy()
    {
        // Removing the handler stops the static event from calling this destroyed instance after
        // the scene reloads.
        SDK360Listener.onLogOut -= HandleonLogOut;
    }

    private void ReStart()
    {
        // Reloading Welcome runs Awake and Start again, so the whole login flow starts over; every
        // failure path reaches this through a 10 s Invoke.
        SDK360Binding.ShowToast("连接失败,正在重新进入。。。");
        Application.LoadLevel("Welcome");
    }
}
