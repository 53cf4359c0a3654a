// Stand-in for the Unity engine's built-in components and assets (Animator, AudioSource, Camera,
// colliders, renderers, particles, textures, text assets) and its attributes: plain state that the
// code sets and reads back. Nothing is drawn or played: art and sound are blank placeholders.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    [AttributeUsage(AttributeTargets.Field)] public sealed class SerializeField : Attribute { }
    [AttributeUsage(AttributeTargets.Field)] public sealed class RangeAttribute : Attribute { public RangeAttribute(float min, float max) { } }
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)] public sealed class RequireComponent : Attribute { public RequireComponent(Type requiredComponent) { } }
    [AttributeUsage(AttributeTargets.Class)] public sealed class ExecuteInEditMode : Attribute { }
    [AttributeUsage(AttributeTargets.Class)] public sealed class AddComponentMenu : Attribute { public AddComponentMenu(string menuName) { } }

    public enum DepthTextureMode { None = 0, Depth = 1 }
    public enum ScaleMode { StretchToFill, ScaleAndCrop, ScaleToFit }

    public class Texture : Object { public int width, height; }
    public class Texture2D : Texture
    {
        public byte[] m_Data;
        public Texture2D(int width, int height) { this.width = width; this.height = height; }
        /// <summary>
        /// Unity decodes PNG or JPG data, resizes the texture and gives false for bad data, but
        /// here the bytes are only stored, width and height stay as they were, and any non-null
        /// array gives true.
        /// </summary>
        public bool LoadImage(byte[] data) { m_Data = data; return data != null; }
    }
    public class AudioClip : Object { }
    public class Material : Object
    {
        /// <summary>Nothing is drawn, so a shader colour has nowhere to go.</summary>
        public void SetColor(string propertyName, Color color) { }
    }
    public class TextAsset : Object
    {
        readonly string m_Text;
        public TextAsset(string text) { m_Text = text; }
        public string text { get { return m_Text; } }
    }
    [Serializable]
    public class AnimationCurve
    {
        /// <summary>
        /// This returns t unchanged, whereas Unity evaluates the curve's keys.
        /// </summary>
        public float Evaluate(float t) { return t; }
    }

    public struct AnimatorStateInfo
    {
        internal string m_Name;
        internal float m_Time;
        public bool IsName(string name) { return m_Name == name; }
        /// <summary>
        /// The value is fixed at 1, where Unity gives the length of the state's clip.
        /// </summary>
        public float length { get { return 1f; } }
        public float normalizedTime { get { return m_Time; } }
    }

    /// <summary>Keeps its state and parameters; a state runs one second per loop at speed 1.</summary>
    public class Animator : Behaviour
    {
        string m_State = "idle";
        float m_StateStart;
        readonly Dictionary<string, int> m_Ints = new Dictionary<string, int>();
        readonly HashSet<string> m_Triggers = new HashSet<string>();
        public float speed = 1f;

        public void Play(string stateName) { Play(stateName, 0, 0f); }
        public void Play(string stateName, int layer, float normalizedTime)
        {
            m_State = stateName;
            m_StateStart = Time.time - normalizedTime;
        }
        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            return new AnimatorStateInfo { m_Name = m_State, m_Time = (Time.time - m_StateStart) * speed };
        }
        public int GetInteger(string name) { int v; return m_Ints.TryGetValue(name, out v) ? v : 0; }
        public void SetInteger(string name, int value) { m_Ints[name] = value; }
        public void SetTrigger(string name) { m_Triggers.Add(name); }
    }

    public class AudioListener : Behaviour { }
    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public bool loop;
        public float volume = 1f;
        bool m_Playing;
        /// <summary>
        /// This stays true until Stop, even for a clip that does not loop, while Unity reports
        /// false once such a clip ends.
        /// </summary>
        public bool isPlaying { get { return m_Playing && clip != null; } }
        public void Play() { m_Playing = true; }
        public void Stop() { m_Playing = false; }
    }

    /// <summary>Maps screen and world points with a plain orthographic mapping.</summary>
    public class Camera : Behaviour
    {
        public float orthographicSize = 1f;
        public Rect rect = new Rect(0f, 0f, 1f, 1f);
        public DepthTextureMode depthTextureMode;

        public static Camera main
        {
            get
            {
                GameObject go = GameObject.FindWithTag("MainCamera");
                if (go != null && go.GetComponent<Camera>() != null) return go.GetComponent<Camera>();
                // With no camera tagged MainCamera, this falls back to any Camera, while Unity
                // gives null.
                return (Camera)FindObjectOfType(typeof(Camera));
            }
        }
        float UnitsPerPixel { get { return orthographicSize * 2f / Screen.height; } }
        public Vector3 ScreenToWorldPoint(Vector3 p)
        {
            Vector3 c = transform.position;
            return new Vector3(c.x + (p.x - Screen.width / 2f) * UnitsPerPixel, c.y + (p.y - Screen.height / 2f) * UnitsPerPixel, c.z + p.z);
        }
        public Vector3 WorldToScreenPoint(Vector3 p)
        {
            Vector3 c = transform.position;
            return new Vector3((p.x - c.x) / UnitsPerPixel + Screen.width / 2f, (p.y - c.y) / UnitsPerPixel + Screen.height / 2f, p.z - c.z);
        }
    }

    public class Collider : Component
    {
        public bool enabled = true;
        public Bounds bounds { get { return new Bounds(transform.position, transform.lossyScale); } }
    }
    public class BoxCollider : Collider { }
    public class Rigidbody : Component { }

    public class Renderer : Component
    {
        public bool enabled = true;
        public int sortingOrder;
        Material m_Material;
        public Material material { get { return m_Material ?? (m_Material = new Material()); } set { m_Material = value; } }
    }
    public class MeshRenderer : Renderer { }
    public class SkinnedMeshRenderer : Renderer { }
    public class SpriteRenderer : Renderer { }

    public class ParticleSystem : Component
    {
        public float duration = 1f;
        public void Play() { }
    }

    public enum KeyCode { None = 0, Escape = 27 }
    public enum RuntimePlatform { WindowsEditor = 7, IPhonePlayer = 8, Android = 11 }

    public static class Input
    {
        internal static readonly HashSet<KeyCode> s_Down = new HashSet<KeyCode>();
        public static Vector3 mousePosition;
        public static bool GetKeyDown(KeyCode key) { return s_Down.Contains(key); }
    }

    public static class Screen
    {
        /// <summary>
        /// These are fixed at 720 by 1280 portrait, unlike Unity, which reports the real screen.
        /// </summary>
        public static int width = 720;
        public static int height = 1280;
    }

    public static class SystemInfo
    {
        public static string deviceUniqueIdentifier { get { return Engine.DeviceId; } }
    }

    public static class RenderSettings
    {
        public static Color fogColor;
        public static float fogDensity;
        public static float fogEndDistance;
    }

    public static class GUI
    {
        public static void DrawTexture(Rect position, Texture image, ScaleMode scaleMode, bool alphaBlend, float imageAspect) { }
    }

    public static class Debug
    {
        public static void Log(object message) { Engine.Log.WriteLine(message); }
        public static void LogWarning(object message) { Engine.Log.WriteLine("Warning: " + message); }
        public static void LogError(object message) { Engine.Log.WriteLine("Error: " + message); }
        public static void LogException(Exception e) { Engine.Print("Exception: " + e.GetType().Name + ": " + e.Message + " " + FirstFrame(e)); Engine.Log.WriteLine(e); }
        static string FirstFrame(Exception e)
        {
            string st = e.StackTrace ?? "";
            int i = st.IndexOf('\n');
            return (i < 0 ? st : st.Substring(0, i)).Trim();
        }
    }
}
