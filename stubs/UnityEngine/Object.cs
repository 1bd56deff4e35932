// Stand-in for the Unity engine: Object, GameObject, Component, Transform, Behaviour, MonoBehaviour.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Object
    {
        static int s_nextId;
        internal int m_id = ++s_nextId;
        internal bool m_destroyed;
        string m_name;
        public virtual string name { get => m_name; set => m_name = value; }
        public int GetInstanceID() => m_id;
        internal static bool Alive(Object o) => !ReferenceEquals(o, null) && !o.m_destroyed;
        public static bool operator ==(Object a, Object b) { bool la = Alive(a), lb = Alive(b); return la && lb ? ReferenceEquals(a, b) : la == lb; }
        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => Alive(o);
        public override bool Equals(object o) => o is Object u ? this == u : o == null && !Alive(this);
        public override int GetHashCode() => m_id;
        public override string ToString() => (name ?? "") + " (" + GetType().FullName + ")";
        internal Object ShallowClone() { Object o = (Object)MemberwiseClone(); o.m_id = ++s_nextId; return o; }

        public static void Destroy(Object obj) => Player.ScheduleDestroy(obj, 0f);
        public static void Destroy(Object obj, float t) => Player.ScheduleDestroy(obj, t);
        public static void DontDestroyOnLoad(Object target)
        {
            GameObject g = target as GameObject ?? (target as Component)?.gameObject;
            // DontDestroyOnLoad here marks the root of whatever hierarchy the target is in, so
            // passing a child keeps its whole hierarchy across scene loads. Unity honours
            // DontDestroyOnLoad only for root GameObjects, or components on them, and ignores it
            // with a warning for any other object.
            if (g) g.transform.root.gameObject.m_dontDestroy = true;
        }
        public static Object Instantiate(Object original) => Player.Clone(original, null, null);
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) => Player.Clone(original, position, rotation);
        public static T Instantiate<T>(T original) where T : Object => (T)Player.Clone(original, null, null);
        public static T FindObjectOfType<T>() => Player.LiveComponents().OfType<T>().FirstOrDefault();
        public static T[] FindObjectsOfType<T>() => Player.LiveComponents().OfType<T>().ToArray();
    }

    public enum SendMessageOptions { RequireReceiver, DontRequireReceiver }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> m_components = new List<Component>();
        internal bool m_active = true, m_dontDestroy, m_asset;
        public string tag { get; set; } = "Untagged";
        public int layer { get; set; }

        public GameObject() : this("New Game Object") { }
        public GameObject(string name)
        {
            this.name = name;
            Attach(new Transform());
            Player.s_objects.Add(this);
        }

        public Transform transform => (Transform)m_components[0];
        public GameObject gameObject => this;
        public bool activeSelf => m_active;
        public bool activeInHierarchy => m_active && (transform.m_parent == null || transform.m_parent.gameObject.activeInHierarchy);
        internal bool IsAsset => transform.root.gameObject.m_asset;
        public void SetActive(bool value)
        {
            if (m_active == value) return;
            m_active = value;
            Player.Refresh(this);
        }
        public GUIText guiText => GetComponent<GUIText>();

        internal Component Attach(Component c) { c.m_go = this; m_components.Add(c); return c; }
        public Component AddComponent(Type type)
        {
            if (type == typeof(Transform)) return transform;
            Component c = Attach((Component)Activator.CreateInstance(type, true));
            Player.Refresh(this);
            return c;
        }
        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        IEnumerable<Component> Live => m_components.Where(Alive);
        public T GetComponent<T>() => Live.OfType<T>().FirstOrDefault();
        public T[] GetComponents<T>() => Live.OfType<T>().ToArray();
        internal IEnumerable<GameObject> Tree(bool includeInactive)
        {
            if (!includeInactive && !activeInHierarchy) yield break;
            yield return this;
            foreach (Transform t in transform.m_children.ToArray())
                foreach (GameObject g in t.gameObject.Tree(includeInactive)) yield return g;
        }
        public T GetComponentInChildren<T>() => GetComponentInChildren<T>(false);
        public T GetComponentInChildren<T>(bool includeInactive) => Tree(includeInactive).SelectMany(g => g.Live).OfType<T>().FirstOrDefault();
        public Component GetComponentInChildren(Type type) => Tree(false).SelectMany(g => g.Live).FirstOrDefault(type.IsInstanceOfType);
        public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);
        public T[] GetComponentsInChildren<T>(bool includeInactive) => Tree(includeInactive).SelectMany(g => g.Live).OfType<T>().ToArray();
        public static GameObject Find(string name)
        {
            string[] parts = name.Split('/');
            IEnumerable<GameObject> starts = name.StartsWith("/")
                ? Player.s_objects.Where(g => g.transform.m_parent == null && !g.IsAsset && g.name == parts[1])
                : Player.s_objects.Where(g => g.name == parts[0] && !g.IsAsset);
            string rest = string.Join("/", parts.Skip(name.StartsWith("/") ? 2 : 1));
            foreach (GameObject g in starts.ToArray())
            {
                Transform t = rest.Length == 0 ? g.transform : g.transform.Find(rest);
                if (t != null && t.gameObject.activeInHierarchy) return t.gameObject;
            }
            return null;
        }

        public void SendMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
        {
            if (!Player.Send(this, methodName, value) && options == SendMessageOptions.RequireReceiver)
                Debug.LogError("SendMessage " + methodName + " has no receiver!");
        }
        public void BroadcastMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
        {
            bool any = false;
            foreach (GameObject g in Tree(false).ToArray()) any |= Player.Send(g, methodName, value);
            if (!any && options == SendMessageOptions.RequireReceiver) Debug.LogError("BroadcastMessage " + methodName + " has no receiver!");
        }
    }

    public class Component : Object
    {
        internal GameObject m_go;
        public GameObject gameObject => m_go;
        public Transform transform => m_go?.transform;
        public override string name { get => m_go?.name; set { if (m_go != null) m_go.name = value; } }
        public Renderer renderer => m_go.GetComponent<Renderer>();
        public GUIText guiText => m_go.GetComponent<GUIText>();
        public T GetComponent<T>() => m_go.GetComponent<T>();
        public T GetComponentInChildren<T>() => m_go.GetComponentInChildren<T>();
        public T GetComponentInChildren<T>(bool includeInactive) => m_go.GetComponentInChildren<T>(includeInactive);
        public Component GetComponentInChildren(Type type) => m_go.GetComponentInChildren(type);
        public T[] GetComponentsInChildren<T>() => m_go.GetComponentsInChildren<T>();
        public T[] GetComponentsInChildren<T>(bool includeInactive) => m_go.GetComponentsInChildren<T>(includeInactive);
        public void SendMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver) => m_go.SendMessage(methodName, value, options);
        public void BroadcastMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver) => m_go.BroadcastMessage(methodName, value, options);
    }

    public enum Space { World, Self }

    public class Transform : Component, IEnumerable
    {
        internal Transform m_parent;
        internal readonly List<Transform> m_children = new List<Transform>();
        Vector3 m_pos, m_scale = Vector3.one;
        Quaternion m_rot = Quaternion.identity;

        public Vector3 localPosition { get => m_pos; set => m_pos = value; }
        public Quaternion localRotation { get => m_rot; set => m_rot = value; }
        public Vector3 localScale { get => m_scale; set => m_scale = value; }
        public Vector3 localEulerAngles { get => m_rot.eulerAngles; set => m_rot = Quaternion.Euler(value); }
        public Vector3 position
        {
            get => m_parent == null ? m_pos : m_parent.TransformPoint(m_pos);
            set => m_pos = m_parent == null ? value : m_parent.InverseTransformPoint(value);
        }
        public Quaternion rotation
        {
            get => m_parent == null ? m_rot : m_parent.rotation * m_rot;
            set => m_rot = m_parent == null ? value : Quaternion.Inverse(m_parent.rotation) * value;
        }
        public Vector3 eulerAngles { get => rotation.eulerAngles; set => rotation = Quaternion.Euler(value); }
        public Vector3 lossyScale => m_parent == null ? m_scale : Vector3.Scale(m_parent.lossyScale, m_scale);
        /// <summary>
        /// This applies the accumulated per-axis scale and then the world rotation. It matches
        /// Unity's matrix-based TransformPoint only while ancestor scales are uniform or their axes
        /// stay aligned. With a non-uniformly scaled parent and a rotated child, Unity gets a
        /// skewed result that this stub does not reproduce.
        /// </summary>
        public Vector3 TransformPoint(Vector3 p) => position + rotation * Vector3.Scale(lossyScale, p);
        public Vector3 InverseTransformPoint(Vector3 p)
        {
            Vector3 v = Quaternion.Inverse(rotation) * (p - position), s = lossyScale;
            return new Vector3(s.x == 0 ? 0 : v.x / s.x, s.y == 0 ? 0 : v.y / s.y, s.z == 0 ? 0 : v.z / s.z);
        }
        public void Translate(Vector3 translation) => Translate(translation, Space.Self);
        public void Translate(Vector3 translation, Space relativeTo) => position += relativeTo == Space.World ? translation : rotation * translation;
        public void Rotate(Vector3 axis, float angle) => Rotate(axis, angle, Space.Self);
        public void Rotate(Vector3 axis, float angle, Space relativeTo)
        {
            if (relativeTo == Space.Self) m_rot = m_rot * Quaternion.AngleAxis(angle, axis);
            else rotation = Quaternion.AngleAxis(angle, axis) * rotation;
        }

        public Transform parent { get => m_parent; set => SetParent(value, true); }
        public void SetParent(Transform p) => SetParent(p, true);
        public void SetParent(Transform p, bool worldPositionStays)
        {
            if (p == m_parent) return;
            Vector3 wp = position, ws = lossyScale;
            Quaternion wr = rotation;
            m_parent?.m_children.Remove(this);
            m_parent = p;
            p?.m_children.Add(this);
            if (worldPositionStays)
            {
                position = wp; rotation = wr;
                Vector3 ps = p == null ? Vector3.one : p.lossyScale;
                m_scale = new Vector3(ps.x == 0 ? 0 : ws.x / ps.x, ps.y == 0 ? 0 : ws.y / ps.y, ps.z == 0 ? 0 : ws.z / ps.z);
            }
            Player.Refresh(gameObject);
        }
        public Transform root { get { Transform t = this; while (t.m_parent != null) t = t.m_parent; return t; } }
        public Transform GetChild(int index) => m_children[index];
        public Transform Find(string name)
        {
            Transform t = this;
            foreach (string part in name.Split('/'))
            {
                t = t.m_children.FirstOrDefault(c => Alive(c) && c.name == part);
                if (t == null) return null;
            }
            return t;
        }
        public IEnumerator GetEnumerator() => m_children.ToList().GetEnumerator();
    }

    public class Behaviour : Component
    {
        internal bool m_enabled = true;
        public bool enabled
        {
            get => m_enabled;
            set { if (m_enabled == value) return; m_enabled = value; Player.Refresh(this); }
        }
        public bool isActiveAndEnabled => m_enabled && m_go != null && m_go.activeInHierarchy;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool m_awoken, m_started, m_onEnableCalled;
        public Coroutine StartCoroutine(IEnumerator routine) => Player.StartCoroutine(this, routine);
        public void StopCoroutine(Coroutine routine) => routine?.Stop();
        public void StopCoroutine(IEnumerator routine) => Player.StopCoroutines(this, routine);
    }
}
