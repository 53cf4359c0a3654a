// Stand-in for the Unity player loop: the live scene, the life cycle messages (Awake, OnEnable, Start, FixedUpdate,
// Update, LateUpdate, OnDisable, OnDestroy, OnApplicationQuit), coroutines, Invoke, Destroy at the end
// of the frame, Instantiate as a deep copy and scene loading. The host and the tests drive it one frame
// at a time with Step.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Threading;

namespace UnityEngine
{
    public static class Engine
    {
        /// <summary>Lines a player would see outside the game's views: toasts, opened URLs, the quit, exceptions.</summary>
        public static TextWriter Out = Console.Out;
        /// <summary>The game's own logs.</summary>
        public static TextWriter Log = Console.Error;
        /// <summary>Host settings: the package the host installs, the 360 account id, the device id.</summary>
        public static string PackageName = "";
        public static string AccountId = "";
        public static string DeviceId = "device-0";
        public static string DataFolder = Path.Combine(Path.GetTempPath(), "unity-data");
        public static bool QuitRequested;

        internal static bool s_BuildingView;
        static readonly List<GameObject> s_Roots = new List<GameObject>();
        static readonly List<Coroutine> s_Coroutines = new List<Coroutine>();
        static readonly List<Action> s_NextFrame = new List<Action>();
        static readonly List<KeyValuePair<Object, float>> s_DestroyQueue = new List<KeyValuePair<Object, float>>();
        static readonly List<InvokeEntry> s_Invokes = new List<InvokeEntry>();
        static readonly List<KeyValuePair<string, bool>> s_Loads = new List<KeyValuePair<string, bool>>();
        static bool s_InFrame, s_QuitSent;
        const float FixedDeltaTime = 0.02f;
        static float s_FixedTime;

        class InvokeEntry { public MonoBehaviour owner; public string method; public float at; }

        public static void Print(string line) { lock (Out) Out.WriteLine(line); }
        public static void NextFrame(Action action) { lock (s_NextFrame) s_NextFrame.Add(action); }

        /// <summary>Starts a fresh player over the given data folder; everything live before is destroyed.</summary>
        public static void Boot(string dataFolder)
        {
            foreach (GameObject go in s_Roots.ToArray()) DestroyNow(go);
            s_Roots.Clear(); s_Coroutines.Clear(); s_DestroyQueue.Clear(); s_Invokes.Clear(); s_Loads.Clear();
            lock (s_NextFrame) s_NextFrame.Clear();
            Input.s_Down.Clear();
            QuitRequested = false; s_QuitSent = false;
            Time.time = 0f; Time.frameCount = 0; Time.deltaTime = 0f; s_FixedTime = 0f;
            Application.loadedLevelName = "";
            DataFolder = Path.GetFullPath(dataFolder);
            Directory.CreateDirectory(DataFolder);
            PlayerPrefs.Load();
        }

        public static void LoadScene(string name) { RequestLoad(name, false); }

        /// <summary>Runs one frame of dt seconds.</summary>
        public static void Step(float dt)
        {
            s_InFrame = true;
            Time.frameCount++;
            Time.deltaTime = dt;
            Time.time += dt;
            Action[] actions;
            lock (s_NextFrame) { actions = s_NextFrame.ToArray(); s_NextFrame.Clear(); }
            foreach (Action a in actions) Guard(a);

            // Unity leaves the order between objects open; here later and deeper objects start first, so a
            // tab panel of the Game scene starts before UI Root's GamePlayUI.Start hides it.
            List<MonoBehaviour> starting = Behaviours();
            starting.Reverse();
            foreach (MonoBehaviour mb in starting)
                if (!mb.m_Started && Runnable(mb))
                {
                    mb.m_Started = true;
                    object r = Invoke(mb, "Start", null);
                    if (r is IEnumerator) StartCoroutine(mb, (IEnumerator)r, "Start");
                }
            // Fixed steps of 0.02 s (Unity's default fixedDeltaTime) catch up with the frame's time.
            List<MonoBehaviour> fixedSteps = Behaviours();
            // This stub has no cap on catch-up: a single Step(1f) runs 50 FixedUpdate rounds,
            // while Unity limits catch-up with its maximum allowed timestep.
            for (; s_FixedTime + FixedDeltaTime <= Time.time + 1e-4f; s_FixedTime += FixedDeltaTime)
                foreach (MonoBehaviour mb in fixedSteps) if (mb.m_Started && Runnable(mb)) Call(mb, "FixedUpdate", null, false);
            foreach (MonoBehaviour mb in Behaviours()) if (mb.m_Started && Runnable(mb)) Call(mb, "Update", null, false);
            RunInvokes();
            RunCoroutines(false);
            foreach (MonoBehaviour mb in Behaviours()) if (mb.m_Started && Runnable(mb)) Call(mb, "LateUpdate", null, false);
            RunCoroutines(true);
            Input.s_Down.Clear();
            RunDestroyQueue();
            s_InFrame = false;
            RunLoads();
            if (QuitRequested && !s_QuitSent)
            {
                s_QuitSent = true;
                foreach (MonoBehaviour mb in Behaviours()) Call(mb, "OnApplicationQuit", null, false);
            }
        }

        /// <summary>Runs frames of dt seconds for the given time, at real pace when realTime is set.</summary>
        public static void RunFor(float seconds, float dt = 0.05f, bool realTime = false)
        {
            for (float t = 0f; t < seconds - 1e-4f && !QuitRequested; t += dt)
            {
                Step(dt);
                if (realTime) Thread.Sleep((int)(dt * 1000));
            }
        }

        /// <summary>Runs frames until the condition holds; network replies need real time, so each frame sleeps a little.</summary>
        public static bool RunUntil(Func<bool> condition, float timeoutSeconds = 20f, float dt = 0.05f)
        {
            DateTime end = DateTime.Now.AddSeconds(timeoutSeconds);
            while (DateTime.Now < end)
            {
                if (condition()) return true;
                Step(dt);
                Thread.Sleep(5);
            }
            return condition();
        }

        public static void PressKey(KeyCode key) { Input.s_Down.Add(key); }

        // ---- the live scene ----

        internal static void AddRoot(GameObject go)
        {
            go.m_Live = true;
            if (!s_Roots.Contains(go)) s_Roots.Add(go);
        }
        internal static void RemoveRoot(GameObject go) { s_Roots.Remove(go); }

        public static IEnumerable<GameObject> AllLiveObjects()
        {
            List<GameObject> list = new List<GameObject>();
            foreach (GameObject root in s_Roots.ToArray()) Collect(root.transform, list);
            return list;
        }
        static void Collect(Transform t, List<GameObject> list)
        {
            list.Add(t.gameObject);
            foreach (Transform c in t.m_Children) Collect(c, list);
        }

        /// <summary>Finds an active object by name, or by a path of names joined by '/' (from a root or from any object).</summary>
        public static GameObject Find(string path, bool activeOnly)
        {
            // Trimming removes a leading '/', so "/A/B" also matches an A with child B anywhere in
            // the tree, while in Unity a leading '/' requires A to be a root object.
            string[] parts = path.Trim('/').Split('/');
            foreach (GameObject go in AllLiveObjects())
            {
                if (activeOnly && !go.activeInHierarchy) continue;
                Transform t = go.transform;
                bool match = true;
                for (int i = parts.Length - 1; i >= 0; i--, t = t.parent)
                    if (t == null || t.gameObject.name != parts[i]) { match = false; break; }
                if (match) return go;
            }
            return null;
        }

        public static string PathOf(GameObject go)
        {
            string p = go.name;
            for (Transform t = go.transform.parent; t != null; t = t.parent) p = t.gameObject.name + "/" + p;
            return p;
        }

        static List<MonoBehaviour> Behaviours()
        {
            List<MonoBehaviour> list = new List<MonoBehaviour>();
            foreach (GameObject go in AllLiveObjects())
                if (go.activeInHierarchy)
                    foreach (Component c in go.m_Components)
                        if (c is MonoBehaviour && ((MonoBehaviour)c).m_Enabled) list.Add((MonoBehaviour)c);
            return list;
        }
        static bool Runnable(MonoBehaviour mb) { return !mb.m_Destroyed && mb.m_Enabled && mb.gameObject.activeInHierarchy; }

        // ---- life cycle ----

        internal static Component CreateComponent(Type type, GameObject go)
        {
            Component c = (Component)Activator.CreateInstance(type, true);
            c.m_GameObject = go;
            go.m_Components.Add(c);
            return c;
        }

        internal static void Activate(GameObject go)
        {
            if (!go.activeInHierarchy) return;
            foreach (Component c in go.m_Components.ToArray()) Activate(c);
            foreach (Transform child in go.transform.Children())
                if (child.gameObject.m_ActiveSelf) Activate(child.gameObject);
        }
        internal static void Activate(Component c)
        {
            MonoBehaviour mb = c as MonoBehaviour;
            if (mb == null || mb.m_Destroyed || !mb.gameObject.activeInHierarchy) return;
            if (!mb.m_Awoken) { mb.m_Awoken = true; Call(mb, "Awake", null, false); }
            if (mb.m_Enabled && !mb.m_OnEnableCalled && !mb.m_Destroyed && mb.gameObject.activeInHierarchy)
            {
                mb.m_OnEnableCalled = true;
                Call(mb, "OnEnable", null, false);
            }
        }
        internal static void Deactivate(GameObject go)
        {
            foreach (Component c in go.m_Components.ToArray()) Disable(c as MonoBehaviour, true);
            foreach (Transform child in go.transform.Children()) Deactivate(child.gameObject);
        }
        static void Disable(MonoBehaviour mb, bool stopCoroutines)
        {
            if (mb == null) return;
            if (mb.m_OnEnableCalled) { mb.m_OnEnableCalled = false; Call(mb, "OnDisable", null, false); }
            if (stopCoroutines) StopCoroutines(mb, null);
        }
        internal static void EnabledChanged(Behaviour b)
        {
            MonoBehaviour mb = b as MonoBehaviour;
            if (mb == null) return;
            if (mb.m_Enabled) Activate(mb); else Disable(mb, false);
        }

        internal static void QueueDestroy(Object obj, float delay)
        {
            s_DestroyQueue.Add(new KeyValuePair<Object, float>(obj, Time.time + delay));
        }
        static void RunDestroyQueue()
        {
            foreach (KeyValuePair<Object, float> e in s_DestroyQueue.ToArray())
                if (e.Value <= Time.time + 1e-4f)
                {
                    s_DestroyQueue.Remove(e);
                    if (e.Key != null) DestroyNow(e.Key);
                }
        }
        internal static void DestroyNow(Object obj)
        {
            GameObject go = obj as GameObject;
            if (go != null)
            {
                if (go.activeInHierarchy) Deactivate(go);
                SendDestroy(go);
                Transform p = go.transform.m_Parent;
                if (p != null) p.m_Children.Remove(go.transform); else RemoveRoot(go);
                return;
            }
            Component c = obj as Component;
            // Destroying a Transform is silently ignored here, while Unity logs an error for it.
            if (c is Transform) return;
            if (c != null)
            {
                MonoBehaviour mb = c as MonoBehaviour;
                Disable(mb, true);
                if (mb != null && mb.m_Awoken) Call(mb, "OnDestroy", null, false);
                c.gameObject.m_Components.Remove(c);
            }
            obj.m_Destroyed = true;
        }
        static void SendDestroy(GameObject go)
        {
            foreach (Component c in go.m_Components.ToArray())
            {
                MonoBehaviour mb = c as MonoBehaviour;
                if (mb != null && mb.m_Awoken && !mb.m_Destroyed) Call(mb, "OnDestroy", null, false);
                StopCoroutines(mb, null);
                c.m_Destroyed = true;
            }
            foreach (Transform child in go.transform.Children()) SendDestroy(child.gameObject);
            go.m_Destroyed = true;
        }

        // ---- messages ----

        static readonly Dictionary<string, MethodInfo> s_Methods = new Dictionary<string, MethodInfo>();
        static MethodInfo FindMethod(Type type, string name)
        {
            string key = type.FullName + "::" + name;
            MethodInfo found;
            if (s_Methods.TryGetValue(key, out found)) return found;
            for (Type t = type; t != null && found == null; t = t.BaseType)
                foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (m.Name == name && m.GetParameters().Length <= 1 && !m.IsGenericMethodDefinition) { found = m; if (m.GetParameters().Length == 0) break; }
            s_Methods[key] = found;
            return found;
        }

        /// <summary>Calls a message method by name (private ones too); returns whether the target has it.</summary>
        internal static bool Call(Component target, string name, object arg, bool withArg)
        {
            MethodInfo m = FindMethod(target.GetType(), name);
            if (m == null) return false;
            Run(target, m, arg);
            return true;
        }
        internal static object Invoke(Component target, string name, object arg)
        {
            MethodInfo m = FindMethod(target.GetType(), name);
            return m == null ? null : Run(target, m, arg);
        }
        static object Run(Component target, MethodInfo m, object arg)
        {
            try
            {
                ParameterInfo[] ps = m.GetParameters();
                object[] args = ps.Length == 0 ? null : new object[] { arg ?? (ps[0].ParameterType.IsValueType ? Activator.CreateInstance(ps[0].ParameterType) : null) };
                return m.Invoke(target, args);
            }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
            catch (ArgumentException e) { Debug.LogException(e); }
            return null;
        }
        static void Guard(Action a)
        {
            try { a(); } catch (Exception e) { Debug.LogException(e); }
        }

        // ---- coroutines and invokes ----

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine, string method)
        {
            // An inactive owner makes this return null with nothing logged, while Unity logs an
            // error that the coroutine couldn't be started.
            if (routine == null || owner == null || !owner.gameObject.activeInHierarchy) return null;
            Coroutine co = new Coroutine { m_Owner = owner, m_Routine = routine, m_Method = method };
            s_Coroutines.Add(co);
            Advance(co);
            return co;
        }
        static void Advance(Coroutine co)
        {
            try
            {
                if (!co.m_Routine.MoveNext()) { co.m_Done = true; return; }
            }
            catch (Exception e) { co.m_Done = true; Debug.LogException(e); return; }
            object y = co.m_Routine.Current;
            co.m_Wait = y;
            co.m_ReadyFrame = Time.frameCount + 1;
            if (y is WaitForSeconds) co.m_ReadyTime = Time.time + ((WaitForSeconds)y).m_Seconds;
            else if (y is IEnumerator) co.m_Wait = StartCoroutine(co.m_Owner, (IEnumerator)y, null);
        }
        static bool Ready(Coroutine co, bool endOfFrame)
        {
            object w = co.m_Wait;
            if (w is WaitForEndOfFrame) return endOfFrame;
            if (endOfFrame) return false;
            if (w is WaitForSeconds) return Time.time + 1e-4f >= co.m_ReadyTime;
            if (w is WWW) return ((WWW)w).isDone;
            if (w is Coroutine) return ((Coroutine)w).m_Done;
            return Time.frameCount >= co.m_ReadyFrame;
        }
        static void RunCoroutines(bool endOfFrame)
        {
            foreach (Coroutine co in s_Coroutines.ToArray())
            {
                if (co.m_Done || co.m_Owner == null) { co.m_Done = true; s_Coroutines.Remove(co); continue; }
                if (Ready(co, endOfFrame)) Advance(co);
                if (co.m_Done) s_Coroutines.Remove(co);
            }
        }
        internal static void StopCoroutines(MonoBehaviour owner, string method)
        {
            if (owner == null) return;
            foreach (Coroutine co in s_Coroutines.ToArray())
                if (co.m_Owner == (object)owner && (method == null || co.m_Method == method))
                {
                    co.m_Done = true;
                    s_Coroutines.Remove(co);
                }
        }

        internal static void AddInvoke(MonoBehaviour owner, string method, float time)
        {
            s_Invokes.Add(new InvokeEntry { owner = owner, method = method, at = Time.time + time });
        }
        internal static void CancelInvoke(MonoBehaviour owner, string method)
        {
            s_Invokes.RemoveAll(e => e.owner == (object)owner && e.method == method);
        }
        static void RunInvokes()
        {
            foreach (InvokeEntry e in s_Invokes.ToArray())
            {
                if (e.owner == null) { s_Invokes.Remove(e); continue; }
                if (e.at > Time.time + 1e-4f) continue;
                s_Invokes.Remove(e);
                if (e.owner.gameObject.activeInHierarchy) Call(e.owner, e.method, null, false);
            }
        }

        // ---- scenes ----

        internal static void RequestLoad(string name, bool additive)
        {
            s_Loads.Add(new KeyValuePair<string, bool>(name, additive));
            // Outside Step the load runs at once, and inside a frame it runs right after the
            // destroy queue at the end of Step; Unity's LoadScene does not load immediately and
            // the scene appears in the next frame.
            if (!s_InFrame) RunLoads();
        }
        static void RunLoads()
        {
            while (s_Loads.Count > 0)
            {
                KeyValuePair<string, bool> load = s_Loads[0];
                s_Loads.RemoveAt(0);
                if (!load.Value)
                {
                    foreach (GameObject go in s_Roots.ToArray()) if (!go.m_DontDestroy) DestroyNow(go);
                    Application.loadedLevelName = load.Key;
                }
                Views.LoadScene(load.Key);
            }
        }

        // ---- Instantiate ----

        internal static Object Clone(Object original)
        {
            if (original == null) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject srcGo = original as GameObject ?? (original is Component ? ((Component)original).gameObject : null);
            if (srcGo == null)
            {
                // Non-GameObject objects get a shallow MemberwiseClone, so reference fields such
                // as lists stay shared with the original; Unity's Instantiate copies the
                // serialized data instead.
                Object copy = (Object)typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(original, null);
                copy.m_Destroyed = false;
                return copy;
            }
            Dictionary<object, object> map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            bool building = s_BuildingView;
            s_BuildingView = true;
            GameObject root = CopyTree(srcGo, null, map);
            foreach (KeyValuePair<object, object> pair in new List<KeyValuePair<object, object>>(map))
                if (pair.Key is Component && !(pair.Key is Transform)) Serializer.CopyFields((Component)pair.Key, (Component)pair.Value, map);
            s_BuildingView = building;
            root.name = srcGo.name + "(Clone)";
            AddRoot(root);
            Activate(root);
            return (Object)map[original];
        }
        static GameObject CopyTree(GameObject src, Transform parent, Dictionary<object, object> map)
        {
            GameObject go = new GameObject(src.name);
            go.m_ActiveSelf = src.m_ActiveSelf;
            go.tag = src.tag;
            go.layer = src.layer;
            Transform t = go.transform, st = src.transform;
            t.localPosition = st.localPosition; t.localRotation = st.localRotation; t.localScale = st.localScale;
            map[src] = go;
            map[st] = t;
            foreach (Component c in src.m_Components)
            {
                if (c is Transform || c.m_Destroyed) continue;
                Component copy = CreateComponent(c.GetType(), go);
                if (c is Behaviour) ((Behaviour)copy).m_Enabled = ((Behaviour)c).m_Enabled;
                map[c] = copy;
            }
            if (parent != null) { t.m_Parent = parent; parent.m_Children.Add(t); }
            foreach (Transform child in st.m_Children) CopyTree(child.gameObject, t, map);
            return go;
        }
    }
}
