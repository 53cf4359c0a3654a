/*
 * Keeps one persistent VerInfo holding build channel, package, version, signature, chat room and
 * payment settings, and derives m_loginType from m_payType.
 */
using UnityEngine;
using System.Collections;		//引用库

public class VerInfo : MonoBehaviour
{
	//---------外部使用变量-------------------
	public  string m_ChannelID;			//渠道号
	public  string m_PackageName;		//包名
	public  string m_Version;			//版本
	public  string m_SignNature;		//签名
	
	public  int      m_chatRoomId;		//聊天室ID
	
	public payType m_payType;   		//支付类型
	public string m_loginType;  		//登入类型
	
	void Awake ()
	{
		// The first Awake stores whatever FindObjectOfType returns and sets the login type; any
		// later copy destroys itself before DontDestroyOnLoad is reached.
		if (_instance == null) 
		{
			_instance = FindObjectOfType(typeof(VerInfo)) as VerInfo;
			getLoginIn();													//获取登录方式
		}
		else if (_instance != this)
		{
			Destroy (gameObject);
			return;
		}
		DontDestroyOnLoad (gameObject);
	}
	
	void Start () 
	{}
	void Update ()
	{}

	public enum payType	//游戏支付枚举
	{
		支付360 = 21,
		mi = 22,
		huawei = 23,
		dangle = 24,
		jifeng = 25,
		baidu = 26,
		xcs = 27,
		cc=28,
		ios = 50,
		egame = 29,
	}


	private static VerInfo _instance;
	public static VerInfo Instance
	{
			get { return _instance; }
	}
	
	//获取登录方式方法
	public void getLoginIn()
	{
		// Each enum member maps to its own string, and a value outside the enum leaves m_loginType
		// as it was serialized.
		switch (m_payType)
		{
		case payType.支付360:
			m_loginType = "360";
			break;
			
		case payType.mi:
			m_loginType = "mi";
			break;
			
		case payType.huawei:
			m_loginType = "huawei";
			break;
		case payType.dangle:
			m_loginType = "dangle";
			break;
			
		case payType.jifeng:
			m_loginType = "jifeng";
			break;

		case payType.baidu:
			m_loginType = "baidu";
			break;
		case payType.xcs:
			m_loginType = "xcs";
			break;
		case payType.cc:
			m_loginType = "cc";
			break;
		case payType.ios:
			m_loginType = "ios";
			break;
		case payType.egame:
			m_loginType = "egame";
			break;
		}
	}
}
