// Stand-in for the Unity engine: Application, Debug, PlayerPrefs, Resources, WWW, AssetBundle, Input, Screen and device settings.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public enum RuntimePlatform { OSXEditor = 0, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11 }
    public enum DeviceType { Handheld = 1, Desktop = 3 }
    public enum ScreenOrientation { Landscape = 3, AutoRotation = 5 }

    public static class Application
    {
        /// <summary>
        /// Always false in this stub, whereas Unity's isEditor is true when the code runs inside
        /// the Editor.
        /// </summary>
        public static bool isEditor => false;
        /// <summary>
        /// Fixed at Android in this stub, so platform checks always take the Android branch; Unity
        /// reports the platform the player actually runs on.
        /// </summary>
        public static RuntimePlatform platform => RuntimePlatform.Android;
        public static string persistentDataPath => Player.PersistentDataPath;
        public static string streamingAssetsPath => Player.StreamingAssetsPath;
        public static string loadedLevelName => Player.LoadedLevelName;
        public static void LoadLevel(string name) => Player.RequestLoad(name, false, false);
        public static void LoadLevel(int index) => LoadLevel(Player.SceneName(index));
        public static AsyncOperation LoadLevelAsync(string name) => Player.RequestLoad(name, false, true);
        public static AsyncOperation LoadLevelAdditiveAsync(string name) => Player.RequestLoad(name, true, true);
        /// <summary>
        /// Only stores the address in Player.LastURL and prints it, whereas Unity hands the URL to
        /// the system browser or handler.
        /// </summary>
        public static void OpenURL(string url) { Player.LastURL = url; Console.WriteLine("[OpenURL] " + url); }
        /// <summary>
        /// Only sets Player.QuitRequested and prints, whereas Unity shuts the running player down.
        /// </summary>
        public static void Quit() { Player.QuitRequested = true; Console.WriteLine("[Application.Quit]"); }
    }

    public static class Debug
    {
        public static bool isDebugBuild => Player.DevelopmentBuild;
        public static void Log(object message) => Console.WriteLine("[Log] " + message);
        public static void LogWarning(object message) => Console.WriteLine("[Warning] " + message);
        public static void LogError(object message) => Console.WriteLine("[Error] " + message);
        public static void LogException(Exception exception) => Console.WriteLine("[Exception] " + exception);
        /// <summary>
        /// Draws nothing, unlike Unity, which shows the line in the Scene view.
        /// </summary>
        public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration = 0f, bool depthTest = true) { }
    }

    public static class PlayerPrefs
    {
        static Dictionary<string, object> s_prefs;
        static string FilePath => Path.Combine(Player.PersistentDataPath, "PlayerPrefs.txt");
        static Dictionary<string, object> Prefs
        {
            get
            {
                if (s_prefs != null) return s_prefs;
                s_prefs = new Dictionary<string, object>();
                if (File.Exists(FilePath))
                    foreach (string line in File.ReadAllLines(FilePath))
                    {
                        string[] p = line.Split('\t');
                        if (p.Length < 3) continue;
                        string key = Uri.UnescapeDataString(p[0]), v = Uri.UnescapeDataString(p[2]);
                        s_prefs[key] = p[1] == "i" ? int.Parse(v) : (object)v;
                    }
                return s_prefs;
            }
        }
        /// <summary>Forgets the in-memory prefs so they are read again from persistentDataPath.</summary>
        public static void Reload() => s_prefs = null;
        /// <summary>
        /// Writes a tab-separated text file under persistentDataPath with one escaped key, type
        /// letter and value per line, whereas Unity keeps PlayerPrefs in a platform store such as
        /// the registry, a plist or an XML file.
        /// </summary>
        public static void Save()
        {
            Directory.CreateDirectory(Player.PersistentDataPath);
            File.WriteAllLines(FilePath, Prefs.Select(kv => Uri.EscapeDataString(kv.Key) + "\t" + (kv.Value is int ? "i" : "s") + "\t"
                + Uri.EscapeDataString(Convert.ToString(kv.Value, System.Globalization.CultureInfo.InvariantCulture))));
        }
        public static bool HasKey(string key) => Prefs.ContainsKey(key);
        public static void DeleteKey(string key) => Prefs.Remove(key);
        public static void DeleteAll() => Prefs.Clear();
        public static int GetInt(string key, int defaultValue = 0) => Prefs.TryGetValue(key, out object v) && v is int i ? i : defaultValue;
        public static string GetString(string key, string defaultValue = "") => Prefs.TryGetValue(key, out object v) && v is string s ? s : defaultValue;
        public static void SetInt(string key, int value) => Prefs[key] = value;
        public static void SetString(string key, string value) => Prefs[key] = value;
    }

    public static class Resources
    {
        static readonly string[] s_textExt = { "", ".txt", ".json", ".bytes", ".xml", ".csv" };
        static readonly Dictionary<(string, Type), Object> s_cache = new Dictionary<(string, Type), Object>();
        internal static TextAsset ReadText(string file) => new TextAsset(File.ReadAllBytes(file)) { name = Path.GetFileNameWithoutExtension(file) };
        public static T Load<T>(string path) where T : Object => Load(path, typeof(T)) as T;
        public static Object Load(string path, Type systemTypeInstance)
        {
            if (s_cache.TryGetValue((path, systemTypeInstance), out Object hit) && Object.Alive(hit)) return hit;
            string name = Path.GetFileName(path);
            Object result = null;
            if (systemTypeInstance == typeof(Object) || systemTypeInstance == typeof(TextAsset))
            {
                string file = s_textExt.Select(e => Path.Combine(Player.ResourcesPath, path + e)).FirstOrDefault(File.Exists);
                if (file != null) result = ReadText(file);
                else if (systemTypeInstance == typeof(TextAsset)) return null;
            }
            // A path with no matching file still yields a placeholder for every requested type
            // except TextAsset, whereas Unity's Resources.Load returns null when nothing exists at
            // the path.
            if (result == null) result = Placeholder(systemTypeInstance, name);
            return s_cache[(path, systemTypeInstance)] = result;
        }
        /// <summary>Art is not shipped: art types load as blank placeholders.</summary>
        internal static Object Placeholder(Type type, string name)
        {
            if (type == typeof(GameObject) || type == typeof(Object)) { GameObject g = Player.Prefab(name); return g; }
            if (type == typeof(Sprite)) return Sprite.Create(new Texture2D(4, 4) { name = name }, new Rect(0, 0, 4, 4), new Vector2(0.5f, 0.5f), 100f);
            if (type == typeof(Texture2D) || type == typeof(Texture)) return new Texture2D(4, 4) { name = name };
            if (type == typeof(Material)) return new Material((Shader)null) { name = name };
            if (typeof(Component).IsAssignableFrom(type) && !type.IsAbstract) return Player.Prefab(name).AddComponent(type);
            if (typeof(Object).IsAssignableFrom(type) && !type.IsAbstract && type.GetConstructor(Type.EmptyTypes) != null)
            {
                Object o = (Object)Activator.CreateInstance(type);
                o.name = name;
                return o;
            }
            return null;
        }
        public static T[] LoadAll<T>(string path) where T : Object => LoadAll(path, typeof(T)).OfType<T>().ToArray();
        public static Object[] LoadAll(string path, Type systemTypeInstance)
        {
            string dir = Path.Combine(Player.ResourcesPath, path);
            if (!Directory.Exists(dir) || !(systemTypeInstance == typeof(TextAsset) || systemTypeInstance == typeof(Object))) return new Object[0];
            return Directory.GetFiles(dir).OrderBy(f => f, StringComparer.Ordinal).Select(f => (Object)ReadText(f)).ToArray();
        }
        public static Object[] FindObjectsOfTypeAll(Type type) =>
            s_cache.Values.Where(o => Object.Alive(o) && type.IsInstanceOfType(o)).Concat(Player.s_objects.SelectMany(g => g.m_components).Where(type.IsInstanceOfType)).ToArray();
        /// <summary>
        /// Empty in this stub, whereas Unity frees the asset's memory.
        /// </summary>
        public static void UnloadAsset(Object assetToUnload) { }
        public static AsyncOperation UnloadUnusedAssets() { AsyncOperation op = new AsyncOperation(); op.Finish(); return op; }
    }

    public sealed class WWW : CustomYieldInstruction, IDisposable
    {
        static readonly System.Net.Http.HttpClient s_http = new System.Net.Http.HttpClient();
        readonly System.Threading.Tasks.Task<byte[]> m_task;
        readonly string m_url;
        AssetBundle m_bundle;
        public WWW(string url)
        {
            m_url = url;
            Uri uri = Uri.TryCreate(url, UriKind.Absolute, out Uri u) ? u : null;
            // Non-http addresses are read synchronously in the constructor, so isDone is already
            // true when it returns; Unity's WWW loads them asynchronously.
            if (uri != null && (uri.Scheme == "http" || uri.Scheme == "https")) m_task = s_http.GetByteArrayAsync(uri);
            else
                try { m_task = System.Threading.Tasks.Task.FromResult(File.ReadAllBytes(LocalPath)); }
                catch (Exception ex) { m_task = System.Threading.Tasks.Task.FromException<byte[]>(ex); }
        }
        string LocalPath => m_url.StartsWith("file://") ? Uri.UnescapeDataString(m_url.Substring(7)) : m_url;
        public string url => m_url;
        public override bool keepWaiting => !isDone;
        public bool isDone => m_task.IsCompleted;
        /// <summary>
        /// Jumps straight from 0 to 1, whereas Unity reports fractional download progress.
        /// </summary>
        public float progress => isDone ? 1f : 0f;
        public string error => !isDone || !m_task.IsFaulted ? null : m_task.Exception.GetBaseException().Message;
        public byte[] bytes => isDone && !m_task.IsFaulted ? m_task.Result : new byte[0];
        public string text => System.Text.Encoding.UTF8.GetString(bytes);
        /// <summary>A bundle is read from a folder of the same path (files as assets); otherwise it is empty.</summary>
        public AssetBundle assetBundle => m_bundle ??= new AssetBundle(Directory.Exists(LocalPath) ? LocalPath : null);
        /// <summary>Takes the image size from a PNG header; pixels are not decoded.</summary>
        public void LoadImageIntoTexture(Texture2D tex)
        {
            byte[] b = bytes;
            // Only a PNG header sets a size, and JPEG data leaves the texture unchanged, whereas
            // Unity decodes JPEG as well as PNG.
            if (b.Length < 24 || b[1] != 'P' || b[2] != 'N' || b[3] != 'G') return;
            tex.width = b[16] << 24 | b[17] << 16 | b[18] << 8 | b[19];
            tex.height = b[20] << 24 | b[21] << 16 | b[22] << 8 | b[23];
        }
        public void Dispose() { }
    }

    public sealed class AssetBundle : Object
    {
        readonly string m_dir;
        internal AssetBundle(string dir) { m_dir = dir; }
        IEnumerable<string> Files => m_dir == null ? Enumerable.Empty<string>() : Directory.GetFiles(m_dir).OrderBy(f => f, StringComparer.Ordinal);
        static Object Asset(string file, Type type) =>
            type == typeof(TextAsset) ? Resources.ReadText(file) : Resources.Placeholder(type, Path.GetFileNameWithoutExtension(file));
        public Object Load(string name, Type type)
        {
            string f = Files.FirstOrDefault(x => Path.GetFileNameWithoutExtension(x) == name);
            return f == null ? null : Asset(f, type);
        }
        public Object[] LoadAll(Type type) =>
            Files.Where(f => type != typeof(TextAsset) || !f.EndsWith(".png")).Select(f => Asset(f, type)).ToArray();
        /// <summary>
        /// Empty in this stub, whereas Unity unloads the bundle's data and, when asked, its loaded
        /// objects.
        /// </summary>
        public void Unload(bool unloadAllLoadedObjects) { }
    }

    public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

    public struct Touch
    {
        public Vector2 position { get; set; }
        public TouchPhase phase { get; set; }
    }

    public enum KeyCode { None = 0, Escape = 27 }

    public static class Input
    {
        internal static Vector3 s_mouse;
        internal static bool[] s_buttons = new bool[3], s_prevButtons = new bool[3];
        internal static List<Touch> s_touches = new List<Touch>();
        internal static HashSet<KeyCode> s_keys = new HashSet<KeyCode>(), s_prevKeys = new HashSet<KeyCode>();
        internal static Dictionary<string, float> s_axes = new Dictionary<string, float>();
        internal static void EndFrame() { s_prevButtons = (bool[])s_buttons.Clone(); s_prevKeys = new HashSet<KeyCode>(s_keys); }
        public static Vector3 mousePosition => s_mouse;
        public static bool GetMouseButton(int button) => s_buttons[button];
        public static bool GetMouseButtonDown(int button) => s_buttons[button] && !s_prevButtons[button];
        public static bool GetMouseButtonUp(int button) => !s_buttons[button] && s_prevButtons[button];
        public static int touchCount => s_touches.Count;
        public static Touch GetTouch(int index) => s_touches[index];
        public static bool GetKeyDown(KeyCode key) => s_keys.Contains(key) && !s_prevKeys.Contains(key);
        public static float GetAxis(string axisName) => s_axes.TryGetValue(axisName, out float v) ? v : 0f;
    }

    public static class Screen
    {
        /// <summary>
        /// Settable here with fixed defaults, whereas in Unity width and height are read-only and
        /// give the real screen size.
        /// </summary>
        public static int width { get; set; } = 1280;
        public static int height { get; set; } = 720;
        public static float dpi { get; set; } = 320f;
        public static ScreenOrientation orientation { get; set; } = ScreenOrientation.Landscape;
        public static bool autorotateToPortrait { get; set; }
        public static bool autorotateToPortraitUpsideDown { get; set; }
        public static int sleepTimeout { get; set; } = SleepTimeout.SystemSetting;
    }

    public static class SleepTimeout
    {
        public const int SystemSetting = -2;
    }

    public static class SystemInfo
    {
        public static DeviceType deviceType => DeviceType.Handheld;
        /// <summary>
        /// Taken from the .NET GC's available memory in megabytes, not from the device RAM that
        /// Unity reports.
        /// </summary>
        public static int systemMemorySize => (int)(GC.GetGCMemoryInfo().TotalAvailableMemoryBytes / (1024 * 1024));
    }

    public static class QualitySettings
    {
        static int s_level;
        public static int GetQualityLevel() => s_level;
        public static void SetQualityLevel(int index, bool applyExpensiveChanges = true) => s_level = index;
    }

    public class AndroidJavaObject : IDisposable
    {
        protected readonly string m_className;
        readonly object[] m_args;
        public AndroidJavaObject(string className, params object[] args) { m_className = className; m_args = args; }
        /// <summary>android.os.StatFs answers from this machine's drive holding the path; other calls answer defaults.</summary>
        public T Call<T>(string methodName, params object[] args)
        {
            if (m_className == "android.os.StatFs" && m_args.Length > 0)
            {
                string full = Path.GetFullPath(m_args[0].ToString());
                DriveInfo d = DriveInfo.GetDrives().Where(x => full.StartsWith(x.Name)).OrderByDescending(x => x.Name.Length).FirstOrDefault() ?? new DriveInfo(Path.GetPathRoot(full));
                long v = methodName == "getAvailableBytes" ? d.AvailableFreeSpace : methodName == "getBlockSize" ? 4096 : methodName == "getAvailableBlocks" ? d.AvailableFreeSpace / 4096 : 0;
                if (typeof(T) == typeof(long) || typeof(T) == typeof(int)) return (T)Convert.ChangeType(Math.Min(v, typeof(T) == typeof(int) ? int.MaxValue : long.MaxValue), typeof(T));
            }
            return Default<T>(methodName);
        }
        /// <summary>
        /// Does nothing, unlike Unity, which invokes the Java method through JNI. The void
        /// CallStatic below is the same.
        /// </summary>
        public void Call(string methodName, params object[] args) { }
        public T CallStatic<T>(string methodName, params object[] args) => Default<T>(methodName);
        public void CallStatic(string methodName, params object[] args) { }
        public T GetStatic<T>(string fieldName)
        {
            // Always reports API level 19 whatever the machine, whereas Unity reads the device's
            // real Build.VERSION.SDK_INT.
            if (m_className == "android.os.Build$VERSION" && fieldName == "SDK_INT" && typeof(T) == typeof(int)) return (T)(object)19;
            return Default<T>(fieldName);
        }
        T Default<T>(string member) => typeof(T) == typeof(AndroidJavaObject) ? (T)(object)new AndroidJavaObject(m_className + "." + member) : default;
        public void Dispose() { }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(className) { }
    }
}
