// What a scene file holds besides its objects: the inspector values (the public fields) and the components
// that sit together on one object. A scene is built from named objects with the game's components; Fill then
// gives every inspector field still empty what Unity's serializer and the scene would: "" for strings, empty
// arrays and lists, new [Serializable] objects, and for references the component on the same object, the one
// scene object of that type (or the one named as the field), a blank art placeholder, a prefab for
// *Prefab/*Template fields, or else (unless an object of another scene has that component) a child object
// named after the field carrying the field's component. A component comes with the components its own code
// takes from its object (GetComponent<T>() in its class); tweens come switched off, as prefabs keep them.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Host
{
    sealed class Scene
    {
        static readonly Assembly Game = typeof(World).Assembly;
        static readonly Dictionary<Type, List<Type>> sNeeds = new Dictionary<Type, List<Type>>();
        readonly List<Component> mShared = new List<Component>();
        readonly Dictionary<string, Type[]> mKinds;
        static readonly System.Runtime.CompilerServices.ConditionalWeakTable<GameObject, string> sPrefabs = new();  // the prefabs made, with the scene they were made for
        readonly string mLevel = Player.LoadedLevelName;
        // (A scene loaded again doesn't count the prefabs its first load made as another scene's.)
        readonly Component[] mElsewhere = Resources.FindObjectsOfTypeAll(typeof(Component)).Cast<Component>().Where(c => c.GetType().Assembly == Game
            && !(sPrefabs.TryGetValue(c.transform.root.gameObject, out string level) && level == Player.LoadedLevelName)).ToArray();
        bool mSharing;

        /// <param name="kinds">Components for GameObject fields, by "OwnerObject.Field", "OwnerType.Field" or "Field".</param>
        public Scene(Dictionary<string, Type[]> kinds) { mKinds = kinds; }

        /// <summary>Reads, from the game's source, which components each class takes from its own object.</summary>
        public static void ReadNeeds(string srcDir)
        {
            if (sNeeds.Count > 0) return;
            Dictionary<string, Type[]> byName = new[] { Game, typeof(Object).Assembly }.SelectMany(a => a.GetTypes())
                .Where(t => typeof(Component).IsAssignableFrom(t) && !t.IsAbstract).GroupBy(t => t.Name).ToDictionary(g => g.Key, g => g.ToArray());
            Regex cls = new Regex(@"(?m)^[ \t]*(?:(?:public|internal|abstract|sealed|partial)\s+)*class\s+(\w+)");
            Regex get = new Regex(@"(?<![\w.])(?:(?:this|base)\.)?(?:gameObject\.)?GetComponent<\s*(?:\w+\.)*(\w+)\s*>\s*\(\s*\)");
            foreach (string file in Directory.GetFiles(srcDir, "*.cs", SearchOption.AllDirectories))
            {
                string text = File.ReadAllText(file);
                MatchCollection classes = cls.Matches(text);
                for (int i = 0; i < classes.Count; i++)
                {
                    if (!byName.TryGetValue(classes[i].Groups[1].Value, out Type[] owner) || owner.Length != 1) continue;
                    int end = i + 1 < classes.Count ? classes[i + 1].Index : text.Length;
                    foreach (Match m in get.Matches(text, classes[i].Index).TakeWhile(m => m.Index < end))
                        if (byName.TryGetValue(m.Groups[1].Value, out Type[] need) && need.Length == 1 && !need[0].IsAssignableFrom(owner[0]))
                            (sNeeds.TryGetValue(owner[0], out List<Type> list) ? list : sNeeds[owner[0]] = new List<Type>()).Add(need[0]);
                }
            }
        }

        /// <summary>Adds a component and those its code takes from the same object (tweens switched off).</summary>
        static List<Component> Add(GameObject g, Type type)
        {
            List<Component> added = new List<Component>();
            if (g.GetComponent(type) != null && type != typeof(Transform)) return added;
            added.Add(g.AddComponent(type));
            if (added[0] is UITweener tween) tween.enabled = false;
            for (Type t = type; t != null && t.Assembly == Game; t = t.BaseType)
                if (sNeeds.TryGetValue(t, out List<Type> needs))
                    foreach (Type n in needs.Where(n => g.GetComponent(n) == null)) added.AddRange(Add(g, n));
            return added;
        }

        /// <summary>A scene object others may point at (its components are what fields of their type get).</summary>
        public GameObject Obj(string name, Transform parent = null, bool active = true, params Type[] components)
        {
            GameObject g = new GameObject(name);
            if (parent != null) g.transform.parent = parent;
            foreach (Type t in components) mShared.AddRange(Add(g, t));
            if (!active) g.SetActive(false);
            return g;
        }

        /// <summary>A child object of a prefab or scene object, with its fields filled.</summary>
        public GameObject Child(Transform parent, string name, params Type[] components)
        {
            GameObject g = new GameObject(name);
            g.transform.parent = parent;
            foreach (Component c in components.SelectMany(t => Add(g, t)).ToArray()) Fill(c, 5);
            return g;
        }

        /// <summary>Fills the empty inspector fields of every scene object's game components, and of what that creates, depth levels down.</summary>
        public void Fill(int depth = 5)
        {
            for (int i = 0; i < mShared.Count; i++) Fill(mShared[i], depth);
        }

        /// <summary>Fills a hub's fields first (World's managers, a mode's helpers): what it gets becomes scene objects others may point at.</summary>
        public void Share(Component hub)
        {
            mSharing = true;
            Fill(hub, 1);
            mSharing = false;
        }

        void Fill(Component c, int depth)
        {
            if (c.GetType().Assembly != Game || depth <= 0) return;
            for (Type t = c.GetType(); t != null && t.Assembly == Game; t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.DeclaredOnly))
                {
                    if (f.IsInitOnly || f.IsDefined(typeof(NonSerializedAttribute)) || f.GetValue(c) != null) continue;
                    object v = Make(c, f.Name, f.FieldType, depth);
                    if (v != null) f.SetValue(c, v);
                }
        }

        object Make(Component owner, string name, Type type, int depth)
        {
            if (type == typeof(string)) return "";
            if (type.IsArray) return Array.CreateInstance(type.GetElementType(), 0);
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>)) return Activator.CreateInstance(type);
            if (!typeof(Object).IsAssignableFrom(type))
                return type.IsClass && type.IsDefined(typeof(SerializableAttribute), false) && !typeof(Delegate).IsAssignableFrom(type) && !typeof(IEnumerable).IsAssignableFrom(type)
                    && type.GetConstructor(Type.EmptyTypes) != null ? Activator.CreateInstance(type) : null;
            bool component = typeof(Component).IsAssignableFrom(type);
            Type[] kinds = mKinds.TryGetValue(owner.name + "." + name, out Type[] k) || mKinds.TryGetValue(owner.GetType().Name + "." + name, out k) || mKinds.TryGetValue(name, out k) ? k
                : component && !type.IsAbstract ? new[] { type } : new Type[0];
            if (type != typeof(GameObject) && !component) return type.IsAbstract ? null : Resources.Load(name, type);
            if (component && owner.gameObject.GetComponent(type) is Component mine) return mine;
            if (name.Contains("Prefab") || name.Contains("Template"))
            {
                GameObject p = Player.Prefab(name);
                sPrefabs.AddOrUpdate(p, mLevel);
                bool sharing = mSharing;  // what a prefab holds is no scene object others may point at
                mSharing = false;
                foreach (Component pc in kinds.SelectMany(t => Add(p, t)).ToArray()) Fill(pc, 5);
                mSharing = sharing;
                return component ? p.GetComponent(type) : p;
            }
            // A pool or a delayed-action manager belongs to the prefab holding the field: never shared.
            if (component && type != typeof(PrefabGameObjectPool) && type != typeof(UiTimeDelayedActionManager))
            {
                Component[] found = mShared.Where(type.IsInstanceOfType).ToArray();
                Component hit = found.FirstOrDefault(x => x.name == name) ?? (found.Length == 1 && type.Assembly == Game ? found[0] : null);  // a widget is no scene's only one
                if (hit != null) return hit;
                // A scene can't point at objects of other scenes: the code finds those itself.
                if (mElsewhere.Any(type.IsInstanceOfType) || kinds.Length == 0) return null;
            }
            GameObject g = new GameObject(name);
            g.transform.parent = owner.transform;
            foreach (Component added in kinds.SelectMany(t => Add(g, t)).ToArray())
            {
                if (mSharing) mShared.Add(added);
                Fill(added, depth - 1);
            }
            return component ? g.GetComponent(type) : g;
        }
    }

    static class ComponentExtensions
    {
        public static Component GetComponent(this GameObject g, Type type) => g.GetComponents<Component>().FirstOrDefault(type.IsInstanceOfType);
    }
}
