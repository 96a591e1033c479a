/*
 * Stand-in for the Unity engine's object model, written from how the plug-in and its host call
 * it: objects that can be destroyed (== null afterwards), game objects with components and a
 * transform hierarchy, Instantiate's deep copy, and the scene/asset split that FindObjectsByType
 * and the frame loop (Engine.cs) see.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    [Flags]
    public enum HideFlags
    {
        None = 0,
        HideInHierarchy = 1,
        HideInInspector = 2,
        DontSaveInEditor = 4,
        NotEditable = 8,
        DontSaveInBuild = 16,
        DontUnloadUnusedAsset = 32,
        DontSave = 52,
        HideAndDontSave = 61
    }

    public enum FindObjectsSortMode
    {
        None,
        InstanceID
    }

    public class Object
    {
        static int _nextId;
        readonly int _id = ++_nextId;
        internal bool _destroyed;

        public virtual string name { get; set; }
        public HideFlags hideFlags { get; set; }

        public int GetInstanceID() => _id;

        static bool IsNull(Object o) => ReferenceEquals(o, null) || o._destroyed;

        public static bool operator ==(Object a, Object b)
        {
            bool an = IsNull(a), bn = IsNull(b);
            return an || bn ? an && bn : ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);
        public override bool Equals(object other) => other is Object o ? this == o : other == null && IsNull(this);
        public override int GetHashCode() => _id;
        public override string ToString() => name + " (" + GetType().FullName + ")";

        // No scene is ever unloaded here, so there is nothing to keep alive.
        public static void DontDestroyOnLoad(Object target) { }

        /// <summary>Destroys at once: children first, each MonoBehaviour gets OnDestroy.</summary>
        public static void Destroy(Object obj)
        {
            // Unlike Unity, which defers Destroy to the end of the frame, the children and
            // components are gone and the object equals null before this returns.
            if (IsNull(obj)) return;
            if (obj is GameObject go)
            {
                foreach (var child in go.transform._children.ToArray()) Destroy(child.gameObject);
                foreach (var c in go._components.ToArray()) DestroyComponent(c);
                GameObject.Scene.Remove(go);
                go.transform.SetParent(null);
            }
            else if (obj is Component comp)
            {
                if (comp is Transform) return;
                comp._go._components.Remove(comp);
                DestroyComponent(comp);
            }
            obj._destroyed = true;
        }

        static void DestroyComponent(Component c)
        {
            // Unity sends OnDestroy only to components whose object was once active, after
            // OnDisable; here every MonoBehaviour gets OnDestroy and none gets OnDisable.
            if (c is MonoBehaviour) Engine.Send(c, "OnDestroy");
            c._destroyed = true;
        }

        /// <summary>
        /// Copies a game object's hierarchy and its components' fields; references that point into
        /// the copied hierarchy are pointed at their copies, all others (meshes, materials, items)
        /// are shared. The copy is a scene object named "name(Clone)" and its Awakes run.
        /// </summary>
        public static T Instantiate<T>(T original) where T : Object
        {
            // Unity also clones components and assets such as meshes or ScriptableObjects; this
            // stub throws for anything but a GameObject.
            if (!(original is GameObject source)) throw new NotSupportedException("Instantiate takes a GameObject here");
            var map = new Dictionary<Object, Object>();
            var pairs = new List<KeyValuePair<Component, Component>>();
            GameObject copy = CopyTree(source, null, map, pairs);
            foreach (var pair in pairs) CopyFields(pair.Key, pair.Value, map);
            copy.name = source.name + "(Clone)";
            foreach (var pair in pairs)
                if (pair.Value.gameObject.activeInHierarchy) Engine.Send(pair.Value, "Awake");
            return (T)(Object)copy;
        }

        static GameObject CopyTree(GameObject src, Transform parent, Dictionary<Object, Object> map,
                                   List<KeyValuePair<Component, Component>> pairs)
        {
            var go = new GameObject(src.name);
            go._active = src._active;
            Transform st = src.transform, dt = go.transform;
            dt.localPosition = st.localPosition;
            dt.localRotation = st.localRotation;
            dt.localScale = st.localScale;
            dt.SetParent(parent);
            map[src] = go;
            map[st] = dt;
            foreach (var c in src._components)
            {
                if (c is Transform) continue;
                var n = (Component)Activator.CreateInstance(c.GetType(), true);
                go.Attach(n);
                map[c] = n;
                pairs.Add(new KeyValuePair<Component, Component>(c, n));
            }
            foreach (var child in st._children) CopyTree(child.gameObject, dt, map, pairs);
            return go;
        }

        static void CopyFields(Component from, Component to, Dictionary<Object, Object> map)
        {
            // Every instance field is copied, private unserialized ones too, whereas Unity's clone
            // copies only serialized fields.
            for (Type t = from.GetType(); t != typeof(Component); t = t.BaseType)
            {
                if (t == typeof(MonoBehaviour)) continue;
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    f.SetValue(to, Map(f.GetValue(from), map));
            }
        }

        static object Map(object value, Dictionary<Object, Object> map)
        {
            if (value is Object o) return map.TryGetValue(o, out var mapped) ? mapped : o;
            // Only arrays are copied; a List or plain object stays shared, whereas Unity's clone
            // serializes such values into new instances.
            if (!(value is Array a)) return value;
            var copy = (Array)a.Clone();
            if (!a.GetType().GetElementType().IsValueType)
                for (int i = 0; i < a.Length; i++) copy.SetValue(Map(a.GetValue(i), map), i);
            return copy;
        }

        /// <summary>Components on active scene objects; assets and DontSave objects are left out.</summary>
        public static T[] FindObjectsByType<T>(FindObjectsSortMode sortMode) where T : Object
        {
            // sortMode is ignored and only components match; Unity sorts by instance ID when asked
            // and can return GameObjects too.
            var found = new List<T>();
            foreach (var go in GameObject.Scene)
            {
                if (!go.activeInHierarchy || (go.hideFlags & HideFlags.DontSave) == HideFlags.DontSave) continue;
                foreach (var c in go._components)
                    if (c is T t) found.Add(t);
            }
            return found.ToArray();
        }
    }

    public sealed class GameObject : Object
    {
        /// <summary>Every live object that is not an asset, in creation order.</summary>
        internal static readonly List<GameObject> Scene = new List<GameObject>();

        internal readonly List<Component> _components = new List<Component>();
        internal bool _active = true;

        public GameObject() : this("New Game Object") { }

        public GameObject(string name)
        {
            this.name = name;
            Attach(new Transform());
            Scene.Add(this);
        }

        public Transform transform => (Transform)_components[0];
        public GameObject gameObject => this;
        public bool activeSelf => _active;
        public bool activeInHierarchy => _active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);
        /// <summary>
        /// Only the flag changes; Unity would also send OnEnable or OnDisable, and a first
        /// activation would run pending Awakes.
        /// </summary>
        public void SetActive(bool value) => _active = value;

        internal void Attach(Component c)
        {
            c._go = this;
            _components.Add(c);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            var c = (Component)Activator.CreateInstance(type, true);
            Attach(c);
            if (activeInHierarchy) Engine.Send(c, "Awake");
            return c;
        }

        public T GetComponent<T>()
        {
            foreach (var c in _components)
                if (c is T t) return t;
            return default(T);
        }

        public Component GetComponent(string type) => _components.Find(c => c.GetType().Name == type);
        public T[] GetComponents<T>() => Collect<T>(false, true, false).ToArray();

        public T GetComponentInChildren<T>(bool includeInactive = false)
        {
            var all = Collect<T>(true, includeInactive, true);
            return all.Count > 0 ? all[0] : default(T);
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => Collect<T>(true, includeInactive, false).ToArray();

        public T GetComponentInParent<T>()
        {
            // Inactive parents are searched too, whereas Unity's GetComponentInParent skips
            // inactive objects unless asked to include them.
            for (Transform t = transform; t != null; t = t.parent)
            {
                T found = t.gameObject.GetComponent<T>();
                if (found != null) return found;
            }
            return default(T);
        }

        List<T> Collect<T>(bool children, bool includeInactive, bool firstOnly)
        {
            var found = new List<T>();
            Walk(this, found, children, includeInactive, firstOnly);
            return found;
        }

        static void Walk<T>(GameObject go, List<T> found, bool children, bool includeInactive, bool firstOnly)
        {
            if (!includeInactive && !go.activeInHierarchy) return;
            foreach (var c in go._components)
            {
                if (!(c is T t)) continue;
                found.Add(t);
                if (firstOnly) return;
            }
            if (!children) return;
            foreach (var child in go.transform._children)
            {
                Walk(child.gameObject, found, true, includeInactive, firstOnly);
                if (firstOnly && found.Count > 0) return;
            }
        }
    }

    public class Component : Object
    {
        internal GameObject _go;

        public GameObject gameObject => _go;
        public Transform transform => _go.transform;

        public override string name
        {
            get => _go.name;
            set => _go.name = value;
        }

        public T GetComponent<T>() => _go.GetComponent<T>();
        public Component GetComponent(string type) => _go.GetComponent(type);
        public T[] GetComponents<T>() => _go.GetComponents<T>();
        public T GetComponentInChildren<T>(bool includeInactive = false) => _go.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => _go.GetComponentsInChildren<T>(includeInactive);
        public T GetComponentInParent<T>() => _go.GetComponentInParent<T>();
    }

    public class Behaviour : Component
    {
        public bool enabled { get; set; } = true;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool _started;

        public Coroutine StartCoroutine(System.Collections.IEnumerator routine) => Engine.Start(this, routine);
    }

    public class ScriptableObject : Object
    {
        /// <summary>
        /// Unity would also call Awake and OnEnable on the new instance.
        /// </summary>
        public static T CreateInstance<T>() where T : ScriptableObject => (T)Activator.CreateInstance(typeof(T), true);
    }

    public class Transform : Component
    {
        Transform _parent;
        internal readonly List<Transform> _children = new List<Transform>();

        public Vector3 localPosition { get; set; } = Vector3.zero;
        public Quaternion localRotation { get; set; } = Quaternion.identity;
        public Vector3 localScale { get; set; } = Vector3.one;

        public Vector3 localEulerAngles
        {
            get => localRotation.eulerAngles;
            set => localRotation = Quaternion.Euler(value.x, value.y, value.z);
        }

        public Transform parent
        {
            get => _parent;
            set => SetParent(value);
        }

        /// <summary>Keeps the local position, rotation and scale.</summary>
        public void SetParent(Transform value)
        {
            // Unity's SetParent(parent) keeps the world pose and adjusts the local values instead.
            _parent?._children.Remove(this);
            _parent = value;
            value?._children.Add(this);
        }

        public int childCount => _children.Count;
        public Transform GetChild(int index) => _children[index];

        /// <summary>Finds a descendant by a path of child names such as "Mesh/Gun".</summary>
        public Transform Find(string path)
        {
            Transform t = this;
            foreach (var part in path.Split('/'))
            {
                t = t._children.Find(c => c.name == part);
                if (t == null) return null;
            }
            return t;
        }

        public Matrix4x4 localToWorldMatrix
        {
            get
            {
                var local = Matrix4x4.TRS(localPosition, localRotation, localScale);
                return _parent == null ? local : _parent.localToWorldMatrix * local;
            }
        }

        public Vector3 position => localToWorldMatrix.MultiplyPoint3x4(Vector3.zero);
        public Vector3 InverseTransformPoint(Vector3 point) => localToWorldMatrix.inverse.MultiplyPoint3x4(point);
    }
}
