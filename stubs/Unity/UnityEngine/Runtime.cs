// Stand-in for the Unity engine's runtime services: Time, Application, PlayerPrefs (kept in a file under
// the host's data folder, as a phone keeps them), Resources (views, text files and blank art from the
// build's Resources folder) and WWW (real HTTP).
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using LitJson;

namespace UnityEngine
{
    public static class Time
    {
        public static float deltaTime { get; internal set; }
        public static float time { get; internal set; }
        public static int frameCount { get; internal set; }
        public static float timeScale = 1f;
    }

    public static class Application
    {
        public static string loadedLevelName { get; internal set; } = "";
        /// <summary>
        /// Fixed to Android and settable here, while Unity's read-only property reports the
        /// platform the player actually runs on.
        /// </summary>
        public static RuntimePlatform platform = RuntimePlatform.Android;
        public static string persistentDataPath { get { return Engine.DataFolder; } }
        public static string dataPath { get { return Path.Combine(Engine.DataFolder, "Data"); } }
        public static void LoadLevel(string name) { Engine.RequestLoad(name, false); }
        public static void LoadLevelAdditive(string name) { Engine.RequestLoad(name, true); }
        public static void Quit() { Engine.Print("Application.Quit"); Engine.QuitRequested = true; }
        /// <summary>
        /// Only prints the address, where Unity opens it in the device's browser.
        /// </summary>
        public static void OpenURL(string url) { Engine.Print("OpenURL: " + url); }
    }

    public static class PlayerPrefs
    {
        static JsonData s_Data = new JsonData();
        static string File { get { return Path.Combine(Engine.DataFolder, "PlayerPrefs.json"); } }

        internal static void Load()
        {
            s_Data = new JsonData();
            s_Data.SetJsonType(JsonType.Object);
            if (System.IO.File.Exists(File)) s_Data = JsonMapper.ToObject(System.IO.File.ReadAllText(File));
        }
        static void Save() { System.IO.File.WriteAllText(File, s_Data.ToJson()); }

        public static bool HasKey(string key) { return s_Data.Keys.Contains(key); }
        public static int GetInt(string key) { return GetInt(key, 0); }
        public static int GetInt(string key, int defaultValue) { return HasKey(key) && s_Data[key].IsInt ? (int)s_Data[key] : defaultValue; }
        public static string GetString(string key) { return GetString(key, ""); }
        public static string GetString(string key, string defaultValue) { return HasKey(key) && s_Data[key].IsString ? (string)s_Data[key] : defaultValue; }
        /// <summary>
        /// Each set rewrites the whole file at once, while Unity keeps changes in memory until
        /// PlayerPrefs.Save or quit.
        /// </summary>
        public static void SetInt(string key, int value) { s_Data[key] = value; Save(); }
        public static void SetString(string key, string value) { s_Data[key] = value ?? ""; Save(); }
    }

    public static class Resources
    {
        public static Object Load(string path) { return Load(path, typeof(Object)); }
        public static Object Load(string path, Type systemTypeInstance) { return Views.LoadResource(path, systemTypeInstance); }
        public static T Load<T>(string path) where T : Object { return Load(path, typeof(T)) as T; }
        /// <summary>
        /// Unloads nothing here, where Unity frees the assets no longer referenced.
        /// </summary>
        public static AsyncOperation UnloadUnusedAssets() { return new AsyncOperation(); }
    }

    /// <summary>Real HTTP: GET, or POST of the given bytes as Unity sends them (form content type).</summary>
    public class WWW : IDisposable
    {
        static readonly HttpClient s_Http = new HttpClient { Timeout = TimeSpan.FromSeconds(15) };
        readonly Task m_Task;
        string m_Error;
        byte[] m_Bytes;

        public WWW(string url) : this(url, null) { }
        public WWW(string url, byte[] postData)
        {
            m_Task = Run(url, postData);
        }

        async Task Run(string address, byte[] postData)
        {
            try
            {
                HttpResponseMessage r;
                if (postData == null) r = await s_Http.GetAsync(address).ConfigureAwait(false);
                else
                {
                    ByteArrayContent body = new ByteArrayContent(postData);
                    body.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("application/x-www-form-urlencoded");
                    r = await s_Http.PostAsync(address, body).ConfigureAwait(false);
                }
                m_Bytes = await r.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
                if (!r.IsSuccessStatusCode) m_Error = (int)r.StatusCode + " " + r.ReasonPhrase;
            }
            catch (HttpRequestException e)
            {
                Uri u;
                bool refused = e.InnerException is SocketException || e.HttpRequestError == HttpRequestError.ConnectionError;
                m_Error = refused && Uri.TryCreate(address, UriKind.Absolute, out u)
                    ? "Failed to connect to " + u.Host + " port " + u.Port + ": Connection refused" : e.Message;
            }
            catch (Exception e)
            {
                m_Error = e is TaskCanceledException ? "Request timeout" : e.Message;
            }
        }

        public bool isDone { get { return m_Task.IsCompleted; } }
        public string error { get { return isDone ? m_Error : null; } }
        public byte[] bytes { get { return isDone ? (m_Bytes ?? new byte[0]) : new byte[0]; } }
        public string text { get { return Encoding.UTF8.GetString(bytes); } }
        public Texture2D texture { get { Texture2D t = new Texture2D(2, 2); t.LoadImage(bytes); return t; } }
        /// <summary>
        /// Leaves the request running, where Unity's Dispose aborts a download still in progress.
        /// </summary>
        public void Dispose() { }
    }
}
