/*
 * Singleton that sends JSON requests to the game server through WWW and hands the responses to
 * callbacks. Post and Get add the token and connection ID, build the request and start DoRequest,
 * which handles transport errors, optional decryption, JSON or Base64 parsing, server error codes
 * and token expiry before calling back. Update and the UI press hook drive a heartbeat timed by
 * m_HeartDuration. The now property keeps server time advancing with the local clock.
 */
using UnityEngine;
using System;
using System.Collections;
using System.IO;
using System.Collections.Generic;
using System.Text;
using System.Security.Cryptography;
using LitJson;
using System.Runtime.InteropServices;

public class ServerManager : SingletonMonoBehaviour<ServerManager>
{
    /// <summary>
    /// Shown for recognised connection failures; dismissing the dialog returns to login.
    /// </summary>
    private const string NETWORK_ERROR = "您的网络已断开，请重新登录！";
    
	public string 				m_Token;
	public string				m_ConnectID;
	public string 				m_ServerRequestURL;
	public int 					m_ServerID;
    [NonSerialized]
	public int					Server_id;//服务器(id)
	public bool					m_IsEncrypt;
	
	[DllImport("__Internal")]  
    private static extern string advertisingIdentifier();
	
	public static string 		m_PaltfromAccID="PLATFORM_ACCOUNT_ID";//平台id

	public string 				m_TestUDID;
	
	
	public string UDID
	{
		get{
			if(!string.IsNullOrEmpty(m_TestUDID))
			{
				return m_TestUDID;
			}
			return SystemInfo.deviceUniqueIdentifier;
		}
	}

    //服务器时间
	private DateTime 	m_CurrentDateTime;
	private DateTime 	m_CurrentLocalDateTime;
    /// <summary>
    /// The setter records the server time and the local moment it arrived; the getter adds the
    /// local time elapsed since, so server time T read 90 seconds later returns T plus 90 seconds.
    /// </summary>
    public DateTime now
    {
        get 
		{ 
			TimeSpan elapsed = DateTime.Now.Subtract(m_CurrentLocalDateTime);
            return m_CurrentDateTime.Add(elapsed);
		}
        set
		{ 
			m_CurrentLocalDateTime = DateTime.Now;
            m_CurrentDateTime = value; 
		}
    }
	
	
	
	/// <summary>
	/// Set by UICamera presses; while true, Update may send a heartbeat.
	/// </summary>
	private bool m_IsPressed;
	/// <summary>
	/// Heartbeat countdown in seconds, reset to m_HeartDurationMax after each heartbeat and each
	/// parsed response, and reduced every frame while above -10000.
	/// </summary>
	private float m_HeartDuration;
    private float m_HeartDurationMax = 60f;

    /// <summary>
    /// Counts DoRequest calls; the server error-code popups are skipped for the first request.
    /// </summary>
    private int m_Times = 0;

    /// <summary>
    /// Set when a transport error is handled, so later transport errors show no dialog; this class
    /// never clears it.
    /// </summary>
    public bool mIsShowDialog = false;

    private void OnApplicationFocus()
    {
    }

	/// <summary>
	/// Builds a JSON object from alternating key and value arguments; an odd count logs an error
	/// and returns null. Non-JsonData lists become JSON arrays with each element converted by a
	/// recursive call, and other values go through a JsonMapper round trip inside a one-element
	/// array so plain numbers and strings convert too, e.g. Hash("id", 5, "tags", list of 1 and 2)
	/// gives {"id":5,"tags":[1,2]}.
	/// </summary>
	public static JsonData Hash(params object[] args) {
        JsonData hashTable = new JsonData();
        if (args.Length % 2 != 0) {
            ZMDebug.LogError("Tween Error: Hash requires an even number of arguments!");
            return null;
        } else {
            for(int i = 0; i <= args.Length - 2; i += 2) {
                string s = args[i].ToString();
                object o = args[i + 1];
                if (o is IList && !(o is JsonData)) { JsonData a = new JsonData(); a.SetJsonType(JsonType.Array); foreach (object e in (IList)o) a.Add(Hash("v", e)["v"]); o = a; }
                hashTable[s] = (o is JsonData ? o as JsonData : JsonMapper.ToObject(JsonMapper.ToJson(new object[] { o }))[0]);
            }
        }
        return hashTable;
    }

    private string mLastPath;
	private static NetResponseDelegate im;
	// Use this for initialization
	void Start () {
		//for all instance on Press
		UICamera.onPress=_OnPressHandler;
		
		
	}

    /// <summary>
    /// Calling Update directly lets a press send a heartbeat at once, and also reduces the
    /// countdown once more by that frame's deltaTime.
    /// </summary>
    void _OnPressHandler(GameObject go, bool isDown)
    {
        m_IsPressed = isDown;
        Update();
    }
	
	// Update is called once per frame
	void Update () {

        // A heartbeat fires only while pressed or on the Welcome scene, and only while the
        // countdown lies between 0 and -60 seconds; once it falls past -m_HeartDurationMax no
        // heartbeat fires until a parsed response resets it.
        if (m_IsPressed || Application.loadedLevelName.Equals("Welcome"))
        {
            if (0f >= m_HeartDuration && m_HeartDuration > -m_HeartDurationMax)
            {
                heartBeat();
            }
        }
        if(-10000f < m_HeartDuration)
        {
			m_HeartDuration -= Time.deltaTime;
	    }
    }

    /// <summary>
    /// True only for a response object whose result is 103; DoRequest then skips the callback and,
    /// on the Game scene, offers a return to login.
    /// </summary>
    private bool _TokenOutDate(JsonData  data)
    {
        if (null != data && data.IsObject && data.Keys.Contains("result"))
        {
            int result = int.Parse(data["result"].ToString());
            if(result == 103)
            {
                return true;
            }
        }

        return false;
    }

    public delegate void NetResponseDelegate(JsonData paras);
	public delegate void StateDelegate(int status);
	public enum NetStatus { REQUEST_SUCCEED = 0, REQEUST_FAIL = 1 }

	/// <summary>
	/// Calls onResult with 2 for a null or empty response, 0 when the local version is at least the
	/// server's, and 1 otherwise. On a transport error DoRequest never calls back, so onResult is
	/// not invoked.
	/// </summary>
	public void CheckVersion(StateDelegate onResult)
    {

		ServerManager.Instance.Post(
			"/client/version/", 
			delegate(JsonData paras)
			{
				if(null ==paras || paras.ToString() == string.Empty)
				{
                    //没有连接网络
					onResult(2);
					return;
				}
				
				// ToJson keeps the quotes of a JSON string value, which _MakeNo removes.
				int server_version_no = _MakeNo(paras.ToJson());
				int local_version_no = _MakeNo(VerInfo.Instance.m_Version);
                if (local_version_no >= server_version_no)
                {
   					onResult((int)NetStatus.REQUEST_SUCCEED);
                }
                else
                {
                    onResult((int)NetStatus.REQEUST_FAIL);
                }
				return;
			}
		);
    }

    /// <summary>
    /// Does nothing without a token. The countdown is reset right after posting, before any reply,
    /// so Update sends nothing more for 60 seconds.
    /// </summary>
    public void heartBeat()
    {
		if(string.IsNullOrEmpty(m_Token))
		{
			return;
		}

        ServerManager.Instance.Post(
            "/client/active/", 
			delegate(JsonData paras)			
			{
				if(null !=paras)
				{
					ZMDebug.Log(paras.ToJson());
				}
				return;
			}
		);

        m_HeartDuration = m_HeartDurationMax;
		return;
    }

	/// <summary>
	/// Combines the first two dotted parts as major times 10000 plus minor times 100, e.g. "1.23.4"
	/// gives 12300. Later parts are ignored, empty input gives 0, and a string without a dot
	/// throws.
	/// </summary>
	private int _MakeNo(string str)
	{
		if(string.IsNullOrEmpty(str))
		{
			return 0;
		}

		str = str.Replace("\"",string.Empty);
		string[] list=str.Split(new string[]{"."},StringSplitOptions.None);

		return int.Parse(list[0]) * (int)Mathf.Pow(10, 4) + int.Parse(list[1]) * (int)Mathf.Pow(10, 2);
	}
    
	/// <summary>
	/// Records the path in mLastPath and writes token and connect_id into the payload, creating one
	/// when null and overwriting those keys in the caller's object.
	/// </summary>
	public void Post(string path, NetResponseDelegate onResult, JsonData data=null,bool isErrAlert = true)
    {
        mLastPath = path;

        data = null == data ? new JsonData () : data;
        data["token"] = m_Token;
		data["connect_id"] = m_ConnectID;
		WWW request = _Pack2Post(path, data.ToJson());
		
		ZMDebug.Log("Path = "+path);
		StartCoroutine(DoRequest(request, onResult, path, isErrAlert));
	}

	/// <summary>
	/// Unlike Post, adds token and connect_id only when they are non-empty.
	/// </summary>
	public void Get(string path, NetResponseDelegate onResult, JsonData args=null, bool isErrAlert = true)
    {
		args = null != args ? args : new JsonData ();
		if(!string.IsNullOrEmpty(m_Token))
		{
        	args["token"] = m_Token;    		
		}
		if(!string.IsNullOrEmpty(m_ConnectID))
		{
        	args["connect_id"] = m_ConnectID;		
		}
		WWW request = _Pack2Get(path,args.ToJson());
		
		ZMDebug.Log("Path = "+path);
		StartCoroutine(DoRequest(request, onResult, path, isErrAlert));
	}

	private IEnumerator DoRequest(WWW www, NetResponseDelegate onResult, string path, bool isErrAlert = true)
	{
        ZMDebug.Log("Path = " + path);
		m_Times ++;
        yield return www;
        if (false == string.IsNullOrEmpty(www.error))
        {
            // A failed PVP result request notifies the PVP logic instead of showing a dialog and
            // clears mLastPath.
            if ("/pvp/result/" == path)
            {
                if (null != PlayerData.Instance && null != PlayerData.Instance.m_PVPLogic)
                {
                    PlayerData.Instance.m_PVPLogic.OnPVPResultBack();
                    mLastPath = "";
                }
            }
            else if(!this.mIsShowDialog)
            {
                mIsShowDialog = true;

                if (null != GamePlayUI.Instance)
                {
                    string strInfo = "您的网络链接不稳定！";
                    // Only these connection failure texts show the disconnect dialog; other
                    // transport errors show nothing, and no callback runs for any transport error.
                    if (www.error.Contains("couldn't connect to host")
                        || www.error.Contains("java.net.ConnectException: failed to connect to")
                        || www.error.Contains("Could not connect to the server.")
                        || www.error.Contains("Failed to connect to")
                        || www.error.Contains("appears to be offline"))     //read Response error.	java.net.UnknownHostException: Unable to resolve host
                    {
                        //网络异常
                        strInfo = NETWORK_ERROR;

                        GamePlayUI.Instance.showDialog(true, strInfo, delegate()
                        {
                            PlayerData.BackLogin();
                        });
                    }
                }
            }
        }
        else
        {
            string responsestr = www.text;
            if (string.IsNullOrEmpty(responsestr)) 
            {
				// An empty body reaches the callback as null, which CheckVersion reports as no
				// connection.
				if(null !=onResult)
				{
					onResult(null);
				}
                yield break;
            }
			
			if(m_IsEncrypt)
			{
	            // In encrypted mode the first four characters are a header that is always removed;
	            // only the header "1111" means the rest is DES-decrypted through GameMathf. A body
	            // shorter than four characters throws here.
	            string head = responsestr.Substring(0, 4);
				responsestr = responsestr.Substring(4);
				if (head.Equals("1111"))
				{
					//解密
					responsestr = GameMathf.DecryptDES(responsestr, "CHANGEME");
				}

			}

			//方便测试模拟数据用
            bool isJsonStr = responsestr.IndexOf("{") >= 0;
            // Text with a brace is parsed as JSON directly; anything else is treated as Base64 of
            // a JSON value.
            JsonData data = isJsonStr ? JsonMapper.ToObject(responsestr) : _UnpackFromJson(responsestr);
            ZMDebug.Log(">>>" + data.ToJson());

            // From the second request on, results 102, 106 and 109 each open a ServerMessagePopup
            // under UI Root with its own message, and 109 also sets QuitApp; handling then
            // continues, so the callback still runs.
            if (1 < m_Times && data.Keys.Contains("result"))
            {
                int errorCode = int.Parse(data["result"].ToString());
                if (errorCode == 102 || errorCode == 106 || errorCode == 109)
                {
                    string str = "此用户名已被使用\n\n请重新输入";
                    string prefabid = "Prefabs/ui/ServerMessagePopup";
                    GameObject prefab = Resources.Load(prefabid) as GameObject;
                    GameObject go = Instantiate(prefab);
                    go.transform.parent = GameObject.Find("UI Root").transform;
                    go.transform.localScale = Vector3.one;
                    go.transform.localPosition = Vector3.zero;

                    if (errorCode == 102 || errorCode == 106)
                    {
                        if (errorCode == 106)
                        {
                            str = "此用户名错误或含有非法字符\n\n请重新输入";
                        }
                    }
                    else if (errorCode == 109)
                    {
                        str = "您的账号在其他设备上登录";
                        go.GetComponent<ServerMessagePopup>().QuitApp = true;
                    }

                    go.GetComponent<ServerMessagePopup>().infoLabel.text = str;
                }
            }

			m_HeartDuration = m_HeartDurationMax;
			// On result 103 the callback is skipped; a re-login dialog appears only on the Game
			// scene.
			if (_TokenOutDate(data))
			{
                string levelName = Application.loadedLevelName;
                if (levelName.Equals("Game"))
                {
                    GamePlayUI.Instance.showDialog(false, "你睡着了吧？\n请重新登录。\n可能有离线金币拿哦！", 
                         delegate()
                         {
                             PlayerData.BackLogin();
                         }, true);
                }
			}
			else
			{
                if (data.IsObject && data.Keys.Contains("result"))
                {
                    // Any result other than 0 or 109 shows a back-to-login dialog when isErrAlert
                    // is set, and logs the error field, which must be present or the lookup
                    // throws.
                    if (!data["result"].ToString().Equals("0") && !data["result"].ToString().Equals("109"))
                    {
                        if(isErrAlert && null != GamePlayUI.Instance)
                        {
                            GamePlayUI.Instance.showDialog(true, "响应时间超时，请重新登录~\n欢迎你来提供反馈：", 
                                delegate()
                                { 
                                    PlayerData.BackLogin();
                                });
                        }
                        ZMDebug.LogError("path:[" + path + "] ----->" + data["error"].ToString());
                    }
                }

                // Error results also reach the callback, so callers check result themselves.
                if(null !=onResult)
				{
					onResult(data);
				}
			}
        }
    }

    /// <summary>
    /// Wrapping the decoded text in brackets and taking element 0 lets a bare number or string
    /// parse as well as an object.
    /// </summary>
    public static JsonData _UnpackFromJson(string base64str)
    {
        return JsonMapper.ToObject("[" + Encoding.UTF8.GetString(Convert.FromBase64String(base64str)) + "]")[0];
    }
	

	private WWW _Pack2Post(string path, string data, bool base64 = true)
    {

		bool ishttp=path.IndexOf("http://")>=0;
		string outpath=ishttp?path:m_ServerRequestURL + path;
		
		ZMDebug.Log("pack2Post:[" + path + "]");
		
		byte[] pdata = System.Text.Encoding.UTF8.GetBytes(data);
        pdata = (pdata.Length <= 0) ? new Byte[1] : pdata;

        WWW www = new WWW(outpath, pdata);
        return www;
    }
	

    private WWW _Pack2Get(string path, string jsData)
    {
        // Token and connect_id always lead the query even when empty, and JSON keys with those
        // names are skipped; other values are URL-escaped, e.g. {"page":2} adds &page=2.
        string data = "token=" + m_Token + "&connect_id="+m_ConnectID;
        JsonData args = JsonMapper.ToObject(jsData);
        foreach (string key in args.Keys)
        {
            if (key != "token" && key != "connect_id")
            {
                data += "&" + key + "=" + Uri.EscapeDataString(args[key].ToString());
            }
        }
        WWW www = new WWW(ServerManager.Instance.m_ServerRequestURL + path + "?" + data);
        return www;
    }
}
