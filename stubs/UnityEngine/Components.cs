// Stand-in for the Unity engine: renderers, camera, animator, particles, GUI, and the asset types (plain classes that keep their values).
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class AddComponentMenu : Attribute { public AddComponentMenu(string menuName) { } }

    public class Renderer : Component
    {
        public bool enabled { get; set; } = true;
        public Material material { get; set; }
        public Material sharedMaterial { get => material; set => material = value; }
        public int sortingLayerID { get; set; }
        public string sortingLayerName { get; set; } = "Default";
        public int sortingOrder { get; set; }
        /// <summary>
        /// Gives a zero-size box at the transform position, whereas Unity computes a renderer's
        /// world bounds from its mesh or sprite.
        /// </summary>
        public virtual Bounds bounds => new Bounds(transform.position, Vector3.zero);
    }

    public sealed class SpriteRenderer : Renderer
    {
        public Sprite sprite { get; set; }
        public Color color { get; set; } = Color.white;
        public override Bounds bounds
        {
            get
            {
                if (sprite == null) return base.bounds;
                Vector3 s = transform.lossyScale;
                return new Bounds(transform.position, new Vector3(sprite.rect.width / sprite.pixelsPerUnit * s.x, sprite.rect.height / sprite.pixelsPerUnit * s.y, 0));
            }
        }
    }

    public sealed class LineRenderer : Renderer
    {
        readonly List<Vector3> m_points = new List<Vector3>();
        /// <summary>
        /// Only stores the points and draws nothing, unlike Unity's LineRenderer.
        /// </summary>
        public void SetPosition(int index, Vector3 position) { while (m_points.Count <= index) m_points.Add(Vector3.zero); m_points[index] = position; }
    }

    public sealed class ParticleSystem : Component
    {
        bool m_playing = true;
        public new Renderer renderer => GetComponent<Renderer>() ?? gameObject.AddComponent<Renderer>();
        /// <summary>
        /// Nothing here ever clears m_playing, so isStopped stays false, whereas in Unity it turns
        /// true once the system is stopped or finishes.
        /// </summary>
        public bool isStopped => !m_playing;
        public void Play() => m_playing = true;
    }

    public sealed class TextMesh : Component
    {
        public new Renderer renderer => GetComponent<Renderer>() ?? gameObject.AddComponent<Renderer>();
    }

    public class RuntimeAnimatorController : Object { }

    public sealed class Animator : Behaviour
    {
        readonly Dictionary<string, object> m_params = new Dictionary<string, object>();
        public RuntimeAnimatorController runtimeAnimatorController { get; set; }
        public void SetBool(string name, bool value) => m_params[name] = value;
        public void SetFloat(string name, float value) => m_params[name] = value;
        public void SetInteger(string name, int value) => m_params[name] = value;
        /// <summary>
        /// Only stores true, and nothing consumes it, whereas Unity resets a trigger once a
        /// transition uses it.
        /// </summary>
        public void SetTrigger(string name) => m_params[name] = true;
        public float GetFloat(string name) => m_params.TryGetValue(name, out object v) && v is float f ? f : 0f;
    }

    public class Collider : Component { }

    public sealed class BoxCollider : Collider
    {
        public Vector3 center { get; set; }
        public Vector3 size { get; set; } = Vector3.one;
    }

    /// <summary>An orthographic camera: screen/viewport/world mappings from orthographicSize, aspect and the transform.</summary>
    public sealed class Camera : Behaviour
    {
        static readonly List<Camera> s_all = new List<Camera>();
        float? m_aspect;
        public Camera() { s_all.Add(this); }
        public float orthographicSize { get; set; } = 5f;
        public float aspect { get => m_aspect ?? (float)Screen.width / Screen.height; set => m_aspect = value; }
        static IEnumerable<Camera> Live
        {
            get { s_all.RemoveAll(c => c.m_destroyed); return s_all.Where(c => c.m_go != null && !c.m_go.IsAsset && c.isActiveAndEnabled); }
        }
        /// <summary>
        /// Falls back to the first live camera when none is tagged MainCamera, whereas Unity's
        /// Camera.main returns null in that case.
        /// </summary>
        public static Camera main => Live.FirstOrDefault(c => c.m_go.tag == "MainCamera") ?? Live.FirstOrDefault();
        public Vector3 ScreenToViewportPoint(Vector3 p) => new Vector3(p.x / Screen.width, p.y / Screen.height, p.z);
        public Vector3 ViewportToWorldPoint(Vector3 v) =>
            transform.position + transform.rotation * new Vector3((v.x * 2f - 1f) * orthographicSize * aspect, (v.y * 2f - 1f) * orthographicSize, v.z);
        public Vector3 WorldToViewportPoint(Vector3 w)
        {
            Vector3 l = Quaternion.Inverse(transform.rotation) * (w - transform.position);
            return new Vector3(l.x / (orthographicSize * aspect) * 0.5f + 0.5f, l.y / orthographicSize * 0.5f + 0.5f, l.z);
        }
        public Vector3 ScreenToWorldPoint(Vector3 p) => ViewportToWorldPoint(ScreenToViewportPoint(p));
    }

    public class GUIElement : Behaviour { }

    public sealed class GUIText : GUIElement
    {
        public string text { get; set; } = "";
        public Color color { get; set; } = Color.white;
    }

    public class GUIStyle { }

    /// <summary>Immediate-mode GUI: draws nothing; a mouse release inside a control's rect clicks it (GUI y runs down from the top).</summary>
    public static class GUI
    {
        static bool Clicked(Rect r) => Input.GetMouseButtonUp(0) && r.Contains(new Vector2(Input.mousePosition.x, Screen.height - Input.mousePosition.y));
        public static void Label(Rect position, string text, GUIStyle style) { }
        public static bool Button(Rect position, string text) => Clicked(position);
        public static bool Button(Rect position, string text, GUIStyle style) => Clicked(position);
        public static bool Toggle(Rect position, bool value, string text, GUIStyle style) => Clicked(position) ? !value : value;
        public static float HorizontalSlider(Rect position, float value, float leftValue, float rightValue, GUIStyle slider, GUIStyle thumb) =>
            Clicked(position) ? Mathf.Lerp(leftValue, rightValue, (Input.mousePosition.x - position.x) / position.width) : value;
    }

    public static class GUIUtility
    {
        public static int hotControl { get; set; }
    }

    public sealed class Shader : Object { }

    public class Material : Object
    {
        readonly HashSet<string> m_keywords = new HashSet<string>();
        readonly Dictionary<string, Texture> m_textures = new Dictionary<string, Texture>();
        public Material(Shader shader) { this.shader = shader; name = shader?.name; }
        public Material(Material source)
        {
            shader = source.shader; name = source.name; renderQueue = source.renderQueue;
            m_keywords = new HashSet<string>(source.m_keywords);
            m_textures = new Dictionary<string, Texture>(source.m_textures);
        }
        public Shader shader { get; set; }
        public int renderQueue { get; set; } = 2000;
        public string[] shaderKeywords { get => m_keywords.ToArray(); set { m_keywords.Clear(); m_keywords.UnionWith(value); } }
        public void EnableKeyword(string keyword) => m_keywords.Add(keyword);
        public void DisableKeyword(string keyword) => m_keywords.Remove(keyword);
        public void SetTexture(string propertyName, Texture texture) => m_textures[propertyName] = texture;
    }

    public enum TextureFormat { Alpha8 = 1, RGB24 = 3, RGBA32 = 4, ETC_RGB4 = 34 }

    public class Texture : Object
    {
        public int width { get; internal set; }
        public int height { get; internal set; }
    }

    public sealed class Texture2D : Texture
    {
        static Texture2D s_white;
        internal Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }
        public Texture2D(int width, int height, TextureFormat format, bool mipmap) { this.width = width; this.height = height; this.format = format; }
        public TextureFormat format { get; }
        public static Texture2D whiteTexture => s_white ??= new Texture2D(4, 4) { name = "UnityWhite" };
    }

    public sealed class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public Vector2 pivot { get; private set; }
        public float pixelsPerUnit { get; private set; } = 100f;
        public Bounds bounds => new Bounds(new Vector3((rect.width / 2 - pivot.x) / pixelsPerUnit, (rect.height / 2 - pivot.y) / pixelsPerUnit, 0), new Vector3(rect.width / pixelsPerUnit, rect.height / pixelsPerUnit, 0));
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100f) =>
            new Sprite { texture = texture, rect = rect, pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height), pixelsPerUnit = pixelsPerUnit, name = texture?.name };
    }

    public sealed class TextAsset : Object
    {
        readonly byte[] m_bytes;
        internal TextAsset(byte[] bytes) { m_bytes = bytes; }
        public string text => System.Text.Encoding.UTF8.GetString(m_bytes);
    }

    public struct Keyframe
    {
        public float time, value, inTangent, outTangent;
        public Keyframe(float time, float value, float inTangent, float outTangent) { this.time = time; this.value = value; this.inTangent = inTangent; this.outTangent = outTangent; }
    }

    /// <summary>Keys with linear interpolation between them.</summary>
    public sealed class AnimationCurve
    {
        readonly List<Keyframe> m_keys = new List<Keyframe>();
        public int AddKey(Keyframe key)
        {
            int i = m_keys.FindIndex(k => k.time > key.time);
            if (i < 0) i = m_keys.Count;
            m_keys.Insert(i, key);
            return i;
        }
        public float Evaluate(float time)
        {
            if (m_keys.Count == 0) return 0f;
            if (time <= m_keys[0].time) return m_keys[0].value;
            for (int i = 1; i < m_keys.Count; i++)
                if (time <= m_keys[i].time)
                {
                    Keyframe a = m_keys[i - 1], b = m_keys[i];
                    return b.time == a.time ? b.value : a.value + (b.value - a.value) * (time - a.time) / (b.time - a.time);
                }
            return m_keys[m_keys.Count - 1].value;
        }
    }
}
