// Stand-in for Unity's Android Java bridge (AndroidJavaObject, AndroidJavaClass) and the phone's side
// of it: UnityPlayer.currentActivity, the game's activity with the 360 channel SDK. The host is the
// phone: it installs the package Engine.PackageName, signs nothing, signs in the account
// Engine.AccountId, and its billing answers unpaid unless a test's own call sets PayAnswersPaid.
using System;
using LitJson;

namespace UnityEngine
{
    public class AndroidJavaObject : IDisposable
    {
        /// <summary>Test hook: the billing stand-in answers paid only when a test sets this.</summary>
        public static bool PayAnswersPaid;

        const string Activity = "com.unity3d.player.UnityActivity";
        readonly string m_ClassName;

        internal AndroidJavaObject(string className) { m_ClassName = className; }

        public void Dispose() { }

        public FieldType GetStatic<FieldType>(string fieldName)
        {
            if (m_ClassName == "com.unity3d.player.UnityPlayer" && fieldName == "currentActivity")
                return (FieldType)(object)new AndroidJavaObject(Activity);
            throw new Exception("java.lang.NoSuchFieldError: " + m_ClassName + "." + fieldName);
        }

        public ReturnType Call<ReturnType>(string methodName, params object[] args)
        {
            object ret;
            switch (m_ClassName == Activity ? methodName : "")
            {
                case "getPackageName": ret = Engine.PackageName; break;
                case "getSignature": ret = "unsigned"; break;
                case "isNosafe": ret = false; break;
                default: throw new Exception("java.lang.NoSuchMethodError: " + m_ClassName + "." + methodName);
            }
            return (ReturnType)ret;
        }

        public void Call(string methodName, params object[] args)
        {
            switch (m_ClassName == Activity ? methodName : "")
            {
                case "showToast": Engine.Print("Toast: " + args[0]); break;
                case "init":
                case "moreGame": Engine.Print("360 SDK: " + methodName); break;
                case "exit": Engine.Print("360 SDK: exit, confirmed"); Application.Quit(); break;
                case "login":
                    string account = Engine.AccountId;
                    Engine.NextFrame(() => SendToListener("LoginResult", account));
                    break;
                case "pay":
                    JsonData result = new JsonData();
                    result["productID"] = args[0].ToString();
                    result["error"] = PayAnswersPaid ? "0" : "1";
                    string answer = result.ToJson();
                    Engine.NextFrame(() => SendToListener("OnPayResult", answer));
                    break;
                default: throw new Exception("java.lang.NoSuchMethodError: " + m_ClassName + "." + methodName);
            }
        }

        /// <summary>As the SDK's UnitySendMessage: to the object named SDK360Listener, logged if there is none.</summary>
        static void SendToListener(string method, string value)
        {
            GameObject listener = GameObject.Find("SDK360Listener");
            if (listener == null) Debug.LogError("SendMessage: object SDK360Listener not found");
            else listener.SendMessage(method, value);
        }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(className) { }
    }
}
