// Stand-in for the Unity engine: the player loop (lifecycle messages, coroutines, destroys, scenes, cloning), Time, yield instructions.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>The plain Unity player the start drives: set the folders, register scenes, feed input, call Frame().</summary>
    public static class Player
    {
        public static string PersistentDataPath = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "player");
        public static string ResourcesPath = "Resources";
        public static string StreamingAssetsPath = "StreamingAssets";
        public static float FrameTime = 1f / 30f;
        public static bool QuitRequested;
        /// <summary>The player was built as a development build (Debug.isDebugBuild).</summary>
        public static bool DevelopmentBuild;
        public static string LastURL;
        public static string LoadedLevelName = "";

        internal static readonly List<GameObject> s_objects = new List<GameObject>();
        static readonly List<MonoBehaviour> s_behaviours = new List<MonoBehaviour>();
        static readonly List<Coroutine> s_coroutines = new List<Coroutine>();
        static readonly List<(Object obj, float time)> s_destroys = new List<(Object, float)>();
        static readonly Dictionary<string, Action> s_scenes = new Dictionary<string, Action>();
        static readonly Dictionary<int, string> s_sceneNames = new Dictionary<int, string>();
        static readonly List<AsyncOperation> s_loads = new List<AsyncOperation>();
        static int s_building;
        static bool s_inFrame;
        internal static float s_levelLoadTime;

        // ---- the start's API ----
        public static void RegisterScene(string name, int buildIndex, Action builder) { s_scenes[name] = builder; if (buildIndex >= 0) s_sceneNames[buildIndex] = name; }
        /// <summary>Runs a builder: Awake/OnEnable of what it creates run when it returns (inspector fields set first).</summary>
        public static void Build(Action builder)
        {
            s_building++;
            try { builder(); }
            finally { s_building--; }
            if (s_building == 0) foreach (GameObject g in s_objects.ToArray()) if (g.transform.m_parent == null) Refresh(g);
        }
        /// <summary>A prefab/asset GameObject: not in the scene (no messages, not found), cloned by Instantiate.</summary>
        public static GameObject Prefab(string name) { GameObject g = new GameObject(name); g.m_asset = true; return g; }
        public static void SetMouse(Vector3 position, bool button0, bool button1 = false, bool button2 = false) { Input.s_mouse = position; Input.s_buttons = new[] { button0, button1, button2 }; }
        public static void SetTouches(params Touch[] touches) => Input.s_touches = touches.ToList();
        public static void Pause(bool paused) { foreach (MonoBehaviour b in Snapshot()) Call(b, "OnApplicationPause", paused, true); }
        /// <summary>Sends OnApplicationQuit to every behaviour and saves PlayerPrefs (call once at the end of a run).</summary>
        public static void Shutdown() { foreach (MonoBehaviour b in Snapshot()) Call(b, "OnApplicationQuit", null); PlayerPrefs.Save(); }
        /// <summary>Runs up to n frames; stops early when Application.Quit was called. Returns the frames run.</summary>
        public static int Run(int n) { int i = 0; for (; i < n && !QuitRequested; i++) Frame(); return i; }
        /// <summary>Starts over (a second run in one process): destroys every object, kept ones and prefabs too, drops scenes, pending work, input and prefs, and sets time to 0.</summary>
        public static void Reset()
        {
            foreach (GameObject g in s_objects.ToArray()) if (g.transform.m_parent == null) DestroyNow(g);
            s_objects.Clear(); s_behaviours.Clear(); s_coroutines.Clear(); s_destroys.Clear(); s_loads.Clear(); s_scenes.Clear(); s_sceneNames.Clear();
            QuitRequested = DevelopmentBuild = false; LastURL = null; LoadedLevelName = "";
            Time.s_frame = 0; Time.s_time = Time.s_delta = Time.s_real = s_levelLoadTime = 0;
            SetMouse(Vector3.zero, false); SetTouches(); Input.s_keys.Clear(); Input.s_axes.Clear(); Input.EndFrame();
            PlayerPrefs.Reload();
        }

        public static void Frame()
        {
            ProcessLoads(false);
            s_inFrame = true;
            Time.s_frame++;
            Time.s_delta = FrameTime;
            Time.s_time += Time.s_delta;
            // realtimeSinceStartup advances by the fixed FrameTime each frame, as Time.time does,
            // instead of following the wall clock as in Unity. It moves only while Frame runs.
            Time.s_real += FrameTime;
            foreach (MonoBehaviour b in Snapshot())
                if (!b.m_started && b.isActiveAndEnabled) { b.m_started = true; Call(b, "Start", null); }
            // The loop sends no FixedUpdate, whereas Unity runs its fixed-step updates before
            // Update. A FixedUpdate method on a behaviour is never called by this loop.
            foreach (MonoBehaviour b in Snapshot()) if (b.m_started && b.isActiveAndEnabled) Call(b, "Update", null);
            StepCoroutines(false);
            foreach (AsyncOperation op in s_loads.ToArray()) op.Advance();
            foreach (MonoBehaviour b in Snapshot()) if (b.m_started && b.isActiveAndEnabled) Call(b, "LateUpdate", null);
            // OnGUI is sent once per frame with no event context. Unity calls it several times a
            // frame: at least once for layout and once for repaint, plus once per input event.
            foreach (MonoBehaviour b in Snapshot()) if (b.m_started && b.isActiveAndEnabled) Call(b, "OnGUI", null);
            StepCoroutines(true);
            foreach (var d in s_destroys.ToArray()) if (d.time <= Time.s_time) { s_destroys.Remove(d); DestroyNow(d.obj); }
            ProcessLoads(true);
            Input.EndFrame();
            s_inFrame = false;
        }

        static MonoBehaviour[] Snapshot() => s_behaviours.Where(b => !b.m_destroyed && !b.m_go.IsAsset).ToArray();
        internal static IEnumerable<Component> LiveComponents() =>
            s_objects.ToArray().Where(g => !g.m_destroyed && !g.IsAsset && g.activeInHierarchy).SelectMany(g => g.m_components.Where(Object.Alive));

        // ---- messages by reflection ----
        static readonly Dictionary<(Type, string, int), MethodInfo> s_methods = new Dictionary<(Type, string, int), MethodInfo>();
        static MethodInfo FindMethod(Type type, string name, int args)
        {
            if (s_methods.TryGetValue((type, name, args), out MethodInfo m)) return m;
            for (Type t = type; m == null && t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(x => x.Name == name && x.GetParameters().Length == args);
            return s_methods[(type, name, args)] = m;
        }
        /// <summary>Calls a Unity message: lifecycle messages take no argument; sent messages take one argument or none.</summary>
        internal static bool Call(MonoBehaviour b, string name, object arg, bool sent = false)
        {
            MethodInfo m = !sent ? FindMethod(b.GetType(), name, 0)
                : arg != null ? FindMethod(b.GetType(), name, 1) ?? FindMethod(b.GetType(), name, 0)
                : FindMethod(b.GetType(), name, 0) ?? FindMethod(b.GetType(), name, 1);
            if (m == null) return false;
            try
            {
                object r = m.Invoke(b, m.GetParameters().Length == 1 ? new[] { arg } : null);
                // Any invoked message that returns an IEnumerator starts a coroutine here, Awake
                // and Update included. Unity runs Start and some event messages as coroutines, but
                // not Awake or Update.
                if (r is IEnumerator e) b.StartCoroutine(e);
            }
            catch (TargetInvocationException ex) { Debug.LogException(ex.InnerException ?? ex); }
            catch (ArgumentException ex) { Debug.LogException(ex); }
            return true;
        }
        internal static bool Send(GameObject g, string name, object arg)
        {
            bool any = false;
            foreach (MonoBehaviour b in g.m_components.OfType<MonoBehaviour>().Where(Object.Alive).ToArray()) any |= Call(b, name, arg, true);
            return any;
        }

        // ---- Awake / OnEnable / OnDisable ----
        internal static void Refresh(Component c) { if (c.m_go != null) Refresh(c.m_go); }
        internal static void Refresh(GameObject root)
        {
            if (s_building > 0 || root.m_destroyed) return;
            bool asset = root.IsAsset;
            foreach (GameObject g in Subtree(root))
                foreach (MonoBehaviour b in g.m_components.OfType<MonoBehaviour>().ToArray())
                {
                    if (b.m_destroyed || asset) continue;
                    bool active = g.activeInHierarchy;
                    if (active && !b.m_awoken) { b.m_awoken = true; s_behaviours.Add(b); Call(b, "Awake", null); }
                    if (b.m_destroyed || !b.m_awoken) continue;
                    bool on = active && b.m_enabled;
                    if (on && !b.m_onEnableCalled) { b.m_onEnableCalled = true; Call(b, "OnEnable", null); }
                    else if (!on && b.m_onEnableCalled) { b.m_onEnableCalled = false; Call(b, "OnDisable", null); }
                    if (!active) StopCoroutines(b, null);
                }
        }
        static List<GameObject> Subtree(GameObject g)
        {
            List<GameObject> list = new List<GameObject> { g };
            for (int i = 0; i < list.Count; i++) foreach (Transform t in list[i].transform.m_children) list.Add(t.gameObject);
            return list;
        }

        // ---- Destroy ----
        internal static void ScheduleDestroy(Object o, float t) { if (Object.Alive(o)) s_destroys.Add((o, Time.s_time + t)); }
        internal static void DestroyNow(Object o)
        {
            if (!Object.Alive(o)) return;
            if (o is GameObject g)
            {
                List<GameObject> all = Subtree(g);
                foreach (GameObject x in all)
                    foreach (MonoBehaviour b in x.m_components.OfType<MonoBehaviour>().ToArray())
                        if (b.m_onEnableCalled) { b.m_onEnableCalled = false; Call(b, "OnDisable", null); }
                foreach (GameObject x in all)
                    foreach (MonoBehaviour b in x.m_components.OfType<MonoBehaviour>().ToArray())
                        if (b.m_awoken && !b.m_destroyed) Call(b, "OnDestroy", null);
                g.transform.m_parent?.m_children.Remove(g.transform);
                g.transform.m_parent = null;
                foreach (GameObject x in all)
                {
                    foreach (Component c in x.m_components) { c.m_destroyed = true; if (c is MonoBehaviour b) Forget(b); }
                    x.m_destroyed = true;
                    s_objects.Remove(x);
                }
            }
            else if (o is Component c)
            {
                if (c is Transform) { Debug.LogError("Can't destroy Transform component of '" + c.name + "'."); return; }
                if (c is MonoBehaviour b)
                {
                    if (b.m_onEnableCalled) { b.m_onEnableCalled = false; Call(b, "OnDisable", null); }
                    if (b.m_awoken) Call(b, "OnDestroy", null);
                    Forget(b);
                }
                c.m_destroyed = true;
                c.m_go.m_components.Remove(c);
            }
            else o.m_destroyed = true;
        }
        static void Forget(MonoBehaviour b) { StopCoroutines(b, null); s_behaviours.Remove(b); }

        // ---- Instantiate ----
        internal static Object Clone(Object original, Vector3? position, Quaternion? rotation)
        {
            if (!Object.Alive(original)) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject src = original as GameObject ?? (original as Component)?.gameObject;
            // An Object that is neither a GameObject nor a Component is copied memberwise, so
            // every field, private and unserialized ones included, is carried over and reference
            // fields stay shared. Unity instead duplicates such an object through its serializer.
            if (src == null) return original.ShallowClone();
            Dictionary<object, object> map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            List<(Component, Component)> pairs = new List<(Component, Component)>();
            s_building++;
            GameObject copy;
            try
            {
                copy = CloneTree(src, null, map, pairs);
                copy.name = src.name + "(Clone)";
                copy.transform.position = position ?? src.transform.position;
                copy.transform.rotation = rotation ?? src.transform.rotation;
                copy.transform.localScale = src.transform.localScale;
                foreach (var (a, b) in pairs) CopyFields(a, b, map);
            }
            finally { s_building--; }
            Refresh(copy);
            return (Object)map[original];
        }
        static GameObject CloneTree(GameObject src, Transform parent, Dictionary<object, object> map, List<(Component, Component)> pairs)
        {
            GameObject g = new GameObject(src.name) { tag = src.tag, layer = src.layer };
            g.m_active = src.m_active;
            map[src] = g;
            map[src.transform] = g.transform;
            if (parent != null) { g.transform.m_parent = parent; parent.m_children.Add(g.transform); }
            g.transform.localPosition = src.transform.localPosition;
            g.transform.localRotation = src.transform.localRotation;
            g.transform.localScale = src.transform.localScale;
            foreach (Component c in src.m_components.Skip(1).Where(Object.Alive))
            {
                Component n = g.Attach((Component)Activator.CreateInstance(c.GetType(), true));
                if (c is Behaviour cb) ((Behaviour)n).m_enabled = cb.m_enabled;
                map[c] = n;
                pairs.Add((c, n));
            }
            foreach (Transform t in src.transform.m_children.ToArray()) CloneTree(t.gameObject, g.transform, map, pairs);
            return g;
        }
        static readonly Type[] s_engineBases = { typeof(Object), typeof(Component), typeof(Behaviour), typeof(MonoBehaviour), typeof(object) };
        /// <summary>Copies what Unity serializes: for game types public serializable fields; for stand-in types every field but
        /// delegates, dictionaries and [NonSerialized] ones (runtime caches).</summary>
        static void CopyFields(object src, object dst, Dictionary<object, object> map)
        {
            for (Type t = src.GetType(); !s_engineBases.Contains(t); t = t.BaseType)
            {
                bool stub = t.Assembly == typeof(Player).Assembly;
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    Type ft = f.FieldType;
                    if (typeof(Delegate).IsAssignableFrom(ft) || typeof(IDictionary).IsAssignableFrom(ft) || f.IsDefined(typeof(NonSerializedAttribute))) continue;
                    // For game types only public, non-readonly fields are copied. Unity also
                    // copies private fields marked [SerializeField], which this stub leaves at
                    // whatever the new instance's constructor set.
                    if (!stub && (f.IsInitOnly || !f.IsPublic || !Serializable(ft))) continue;
                    f.SetValue(dst, CopyValue(f.GetValue(src), map));
                }
            }
        }
        static bool Plain(Type t) => t.IsClass && (t.IsDefined(typeof(SerializableAttribute), false) || t.Assembly == typeof(Player).Assembly)
            && !typeof(Delegate).IsAssignableFrom(t) && !typeof(IEnumerable).IsAssignableFrom(t);
        static bool Serializable(Type t) =>
            t.IsValueType || t == typeof(string) || typeof(Object).IsAssignableFrom(t) || Plain(t)
            || (t.IsArray && Serializable(t.GetElementType()))
            || (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>) && Serializable(t.GetGenericArguments()[0]));
        static object CopyValue(object v, Dictionary<object, object> map)
        {
            // A null reference field stays null in the clone, while Unity's serializer fills null
            // fields of a serializable class type with new instances.
            if (v == null || v is string || v.GetType().IsValueType) return v;
            // Objects already copied in this Instantiate call are reused, so a plain object
            // referenced from two fields stays one shared instance in the clone. Unity's default
            // serializer writes such objects inline and gives each field its own copy.
            if (map.TryGetValue(v, out object done)) return done;
            if (v is Object) return v;
            Type t = v.GetType();
            if (v is Array a)
            {
                Array n = Array.CreateInstance(t.GetElementType(), a.Length);
                map[v] = n;
                for (int i = 0; i < a.Length; i++) n.SetValue(CopyValue(a.GetValue(i), map), i);
                return n;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                IList n = (IList)Activator.CreateInstance(t);
                map[v] = n;
                foreach (object x in (IList)v) n.Add(CopyValue(x, map));
                return n;
            }
            if (!Plain(t) || t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes) == null) return v;
            object o = Activator.CreateInstance(t, true);
            map[v] = o;
            CopyFields(v, o, map);
            return o;
        }

        // ---- coroutines ----
        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            if (routine == null) return null;
            if (!owner.m_go.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
                return null;
            }
            Coroutine co = new Coroutine(owner, routine);
            s_coroutines.Add(co);
            Step(co);
            return co;
        }
        internal static void StopCoroutines(MonoBehaviour owner, IEnumerator routine)
        {
            foreach (Coroutine co in s_coroutines.ToArray())
                if (co.m_owner == owner && (routine == null || co.m_stack.Contains(routine))) co.Stop();
        }
        internal static void Unlist(Coroutine co) => s_coroutines.Remove(co);
        static void StepCoroutines(bool endOfFrame)
        {
            foreach (Coroutine co in s_coroutines.ToArray())
            {
                if (co.m_done || co.m_endOfFrame != endOfFrame) continue;
                if (co.m_frame >= Time.s_frame && !endOfFrame) continue;
                if (co.m_until > Time.s_time) continue;
                if (co.m_wait is Coroutine c && !c.m_done) continue;
                if (co.m_wait is AsyncOperation op && !op.isDone) continue;
                Step(co);
            }
        }
        static void Step(Coroutine co)
        {
            co.m_wait = null; co.m_until = 0; co.m_endOfFrame = false;
            while (!co.m_done)
            {
                IEnumerator top = co.m_stack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception ex) { Debug.LogException(ex); co.Stop(); return; }
                if (co.m_done) return;
                if (!more)
                {
                    co.m_stack.Pop();
                    if (co.m_stack.Count == 0) co.Stop();
                    continue;
                }
                object cur = top.Current;
                co.m_frame = Time.s_frame;
                switch (cur)
                {
                    case WaitForSeconds w: co.m_until = Time.s_time + w.m_seconds; return;
                    case WaitForEndOfFrame _: co.m_endOfFrame = true; return;
                    case Coroutine c: co.m_wait = c; return;
                    case AsyncOperation op: co.m_wait = op; return;
                    case IEnumerator e: co.m_stack.Push(e); continue;
                    default: return;
                }
            }
        }

        // ---- scenes ----
        internal static AsyncOperation RequestLoad(string name, bool additive, bool async)
        {
            AsyncOperation op = new AsyncOperation { m_scene = name, m_additive = additive, m_async = async, m_requestedInFrame = s_inFrame };
            s_loads.Add(op);
            return op;
        }
        internal static string SceneName(int index) => s_sceneNames.TryGetValue(index, out string n) ? n : index.ToString();
        static void ProcessLoads(bool endOfFrame)
        {
            foreach (AsyncOperation op in s_loads.ToArray())
            {
                if (!(op.m_async ? endOfFrame && op.Ready : endOfFrame || !op.m_requestedInFrame)) continue;
                s_loads.Remove(op);
                DoLoad(op);
            }
        }
        static void DoLoad(AsyncOperation op)
        {
            if (!s_scenes.TryGetValue(op.m_scene, out Action builder))
            {
                Debug.LogError("Level '" + op.m_scene + "' (-1) couldn't be loaded because it has not been added to the build settings.");
                op.Finish();
                return;
            }
            if (!op.m_additive)
                foreach (GameObject g in s_objects.ToArray())
                    if (!g.m_destroyed && g.transform.m_parent == null && !g.m_dontDestroy && !g.m_asset) DestroyNow(g);
            LoadedLevelName = op.m_scene;
            s_levelLoadTime = Time.s_time;
            Build(builder);
            op.Finish();
        }
    }

    public static class Time
    {
        internal static int s_frame;
        internal static float s_time, s_delta, s_real;
        public static float time => s_time;
        public static float deltaTime => s_delta;
        public static float realtimeSinceStartup => s_real;
        public static float timeSinceLevelLoad => s_time - Player.s_levelLoadTime;
        public static int frameCount => s_frame;
    }

    public class YieldInstruction { }

    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour m_owner;
        internal readonly Stack<IEnumerator> m_stack = new Stack<IEnumerator>();
        internal bool m_done, m_endOfFrame;
        internal int m_frame;
        internal float m_until;
        internal object m_wait;
        internal Coroutine(MonoBehaviour owner, IEnumerator routine) { m_owner = owner; m_stack.Push(routine); }
        internal void Stop() { m_done = true; Player.Unlist(this); }
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float m_seconds;
        public WaitForSeconds(float seconds) { m_seconds = seconds; }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction { }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public virtual void Reset() { }
    }

    public class AsyncOperation : YieldInstruction
    {
        internal string m_scene;
        internal bool m_additive, m_async, m_requestedInFrame;
        bool m_done;
        float m_progress;
        public bool allowSceneActivation { get; set; } = true;
        public bool isDone => m_done;
        public float progress => m_progress;
        internal bool Ready => m_progress >= 0.9f && allowSceneActivation;
        /// <summary>
        /// Progress grows by 0.3 per frame, capped at 0.9, instead of following real loading. An
        /// async load requested before a frame reaches 0.3, 0.6 and 0.9 over its first three
        /// frames. With allowSceneActivation true, ProcessLoads carries it out at the end of the
        /// third frame.
        /// </summary>
        internal void Advance() { if (m_async && !m_done) m_progress = Math.Min(0.9f, m_progress + 0.3f); }
        internal void Finish() { m_progress = 1f; m_done = true; }
    }
}
