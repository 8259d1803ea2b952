// Stand-in for the Unity engine's object model: named objects that compare equal to null once
// destroyed, game objects with components and a transform hierarchy, MonoBehaviour messages
// (Awake at once, Start before the first frame, Update then LateUpdate by DefaultExecutionOrder),
// Instantiate as a deep copy, and Engine.Frame, the host-facing step that runs one frame.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    /// <summary>
    /// Models the engine's object lifetime and scene graph: a destroyed object compares equal to
    /// null, each GameObject sits in the static Live list with its Transform always at
    /// Components[0], and Behaviour messages are found by reflection, cached per type and name,
    /// with thrown exceptions logged instead of passed on. Activation walks the active hierarchy,
    /// sending Awake once per behaviour and then OnEnable if it is enabled. Engine.Frame orders the
    /// awoken behaviours by DefaultExecutionOrder, sends Start the first time one is due, and then
    /// runs an Update pass and a LateUpdate pass. Cloner first builds the whole copied tree and
    /// maps each original to its copy, then copies fields so that references inside the tree point
    /// at the copies, and activates the copy last.
    /// </summary>
    public class Object
    {
        string _name = "";
        internal bool _destroyed;

        public virtual string name { get { return _name; } set { _name = value ?? ""; } }

        static bool IsNull(Object o) => ReferenceEquals(o, null) || o._destroyed;
        public static bool operator ==(Object a, Object b) => IsNull(a) ? IsNull(b) : !IsNull(b) && ReferenceEquals(a, b);
        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => !IsNull(o);
        public override bool Equals(object o) => o is Object other ? this == other : o == null && _destroyed;
        public override int GetHashCode() => RuntimeHelpers.GetHashCode(this);
        public override string ToString() => name + " (" + GetType().FullName + ")";

        /// <summary>
        /// Destruction takes effect at once, so the object compares equal to null straight away,
        /// unlike Unity, which delays the actual destruction until after the current frame's Update
        /// loop.
        /// </summary>
        public static void Destroy(Object o)
        {
            if (IsNull(o)) return;
            if (o is GameObject go) go.DestroyTree();
            else if (o is Component c && !(c is Transform)) c.Remove();
            else o._destroyed = true;
        }

        public static T Instantiate<T>(T original) where T : Object => Cloner.Clone(original, null);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => Cloner.Clone(original, parent);

        public static T[] FindObjectsByType<T>(FindObjectsSortMode mode) where T : Object
        {
            var list = new List<T>();
            foreach (GameObject go in GameObject.Live.ToArray())
            {
                if (!go.activeInHierarchy) continue;
                if (go is T g) list.Add(g);
                foreach (Component c in go.Components) if (c is T t) list.Add(t);
            }
            return list.ToArray();
        }
    }

    public class ScriptableObject : Object
    {
        /// <summary>
        /// Only constructs the object; Unity's CreateInstance also sends Awake and OnEnable to the
        /// new ScriptableObject, which this stub never does.
        /// </summary>
        public static T CreateInstance<T>() where T : ScriptableObject => (T)Activator.CreateInstance(typeof(T), true);
    }

    public static class Resources
    {
        /// <summary>Every live object of the type, inactive ones (such as prefabs) included.</summary>
        public static T[] FindObjectsOfTypeAll<T>() where T : Object
        {
            var list = new List<T>();
            // Only game objects and their components are searched, so ScriptableObjects, clips and
            // other assets are never returned, unlike Unity, which also returns loaded assets of
            // the type.
            foreach (GameObject go in GameObject.Live.ToArray())
            {
                if (go is T g) list.Add(g);
                foreach (Component c in go.Components) if (c is T t) list.Add(t);
            }
            return list.ToArray();
        }
    }

    public enum FindObjectsSortMode { None }

    public sealed class GameObject : Object
    {
        internal static readonly List<GameObject> Live = new List<GameObject>();
        internal readonly List<Component> Components = new List<Component>();
        bool _active = true;
        public int layer;

        public GameObject() : this("New Game Object") { }
        public GameObject(string name)
        {
            this.name = name;
            var t = new Transform();
            t._gameObject = this;
            Components.Add(t);
            Live.Add(this);
        }

        public Transform transform => (Transform)Components[0];
        public bool activeSelf => _active;
        public bool activeInHierarchy => _active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        internal void SetActiveSilently(bool value) { _active = value; }

        public void SetActive(bool value)
        {
            if (_active == value) return;
            bool before = activeInHierarchy;
            _active = value;
            if (!before && activeInHierarchy) Activated();
            else if (before && !activeInHierarchy) Deactivated();
        }

        void Activated()
        {
            foreach (Component c in Components.ToArray()) if (c is Behaviour b) b.Activate();
            foreach (Transform child in transform.Children.ToArray()) if (child.gameObject._active) child.gameObject.Activated();
        }

        void Deactivated()
        {
            foreach (Component c in Components.ToArray()) if (c is Behaviour b && b.enabled && b._awoken) b.Message("OnDisable");
            foreach (Transform child in transform.Children.ToArray()) if (child.gameObject._active) child.gameObject.Deactivated();
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            var c = (Component)Activator.CreateInstance(type, true);
            c._gameObject = this;
            Components.Add(c);
            c.Added();
            if (c is Behaviour b && activeInHierarchy) b.Activate();
            return c;
        }

        public T GetComponent<T>() => transform.GetComponent<T>();
        public T GetComponentInChildren<T>(bool includeInactive = false) => transform.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => transform.GetComponentsInChildren<T>(includeInactive);

        internal void DestroyTree()
        {
            foreach (Transform child in transform.Children.ToArray()) child.gameObject.DestroyTree();
            foreach (Component c in Components.ToArray().Reverse()) if (!(c is Transform)) c.Remove();
            transform.SetParent(null);
            transform._destroyed = true;
            _destroyed = true;
            Live.Remove(this);
        }
    }

    public class Component : Object
    {
        internal GameObject _gameObject;
        public GameObject gameObject => _gameObject;
        public Transform transform => _gameObject.transform;
        public override string name { get { return _gameObject.name; } set { _gameObject.name = value; } }

        internal virtual void Added() { }

        internal void Remove()
        {
            if (this is Behaviour b && b._awoken)
            {
                if (b.enabled && gameObject.activeInHierarchy) b.Message("OnDisable");
                b.Message("OnDestroy");
            }
            _gameObject.Components.Remove(this);
            _destroyed = true;
        }

        public T GetComponent<T>()
        {
            foreach (Component c in _gameObject.Components) if (c is T t) return t;
            return default(T);
        }

        public T[] GetComponents<T>() => _gameObject.Components.OfType<T>().ToArray();

        public T GetComponentInChildren<T>(bool includeInactive = false)
        {
            T[] all = GetComponentsInChildren<T>(includeInactive);
            return all.Length > 0 ? all[0] : default(T);
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var list = new List<T>();
            Collect(transform, includeInactive, list);
            return list.ToArray();
        }

        static void Collect<T>(Transform t, bool includeInactive, List<T> list)
        {
            if (!includeInactive && !t.gameObject.activeInHierarchy) return;
            foreach (Component c in t.gameObject.Components) if (c is T x) list.Add(x);
            foreach (Transform child in t.Children) Collect(child, includeInactive, list);
        }
    }

    public class Behaviour : Component
    {
        bool _enabled = true;
        internal bool _awoken, _started;

        public bool enabled
        {
            get { return _enabled; }
            set
            {
                if (_enabled == value) return;
                _enabled = value;
                if (!_awoken || !gameObject.activeInHierarchy) return;
                Message(value ? "OnEnable" : "OnDisable");
            }
        }

        internal void Activate()
        {
            if (!_awoken)
            {
                _awoken = true;
                Engine.Behaviours.Add(this);
                Message("Awake");
            }
            if (_enabled && !_destroyed) Message("OnEnable");
        }

        static readonly Dictionary<(Type, string), MethodInfo> Methods = new Dictionary<(Type, string), MethodInfo>();

        internal void Message(string method)
        {
            var key = (GetType(), method);
            if (!Methods.TryGetValue(key, out MethodInfo m))
            {
                for (Type t = GetType(); t != null && m == null; t = t.BaseType)
                    m = t.GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                Methods[key] = m;
            }
            if (m == null) return;
            try { m.Invoke(this, null); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
        }
    }

    public class MonoBehaviour : Behaviour
    {
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class DefaultExecutionOrder : Attribute
    {
        public int order;
        public DefaultExecutionOrder(int order) { this.order = order; }
    }

    public sealed class Transform : Component
    {
        internal Transform _parent;
        internal readonly List<Transform> Children = new List<Transform>();
        public Vector3 localPosition;
        public Quaternion localRotation = Quaternion.identity;
        public Vector3 localScale = Vector3.one;

        public Transform parent => _parent;
        public int childCount => Children.Count;
        public Transform GetChild(int i) => Children[i];

        public void SetParent(Transform p, bool worldPositionStays = true)
        {
            Vector3 pos = position;
            Quaternion rot = rotation;
            if (_parent != null) _parent.Children.Remove(this);
            _parent = p;
            if (p != null) p.Children.Add(this);
            // Only world position and rotation are kept; localScale is left as it was, whereas
            // Unity also adjusts the local scale to keep the world scale.
            if (worldPositionStays) { position = pos; rotation = rot; }
        }

        public Transform Find(string path)
        {
            Transform t = this;
            foreach (string part in path.Split('/'))
            {
                t = t.Children.FirstOrDefault(c => c.name == part);
                if (t == null) return null;
            }
            return t;
        }

        public Quaternion rotation
        {
            get { return _parent == null ? localRotation : _parent.rotation * localRotation; }
            set { localRotation = _parent == null ? value : Quaternion.Inverse(_parent.rotation) * value; }
        }

        public Vector3 position
        {
            get { return _parent == null ? localPosition : _parent.TransformPoint(localPosition); }
            set { localPosition = _parent == null ? value : _parent.InverseTransformPoint(value); }
        }

        public Vector3 localEulerAngles { get { return localRotation.eulerAngles; } set { localRotation = Quaternion.Euler(value); } }

        public Matrix4x4 localToWorldMatrix => _parent == null
            ? Matrix4x4.TRS(localPosition, localRotation, localScale)
            : _parent.localToWorldMatrix * Matrix4x4.TRS(localPosition, localRotation, localScale);
        public Matrix4x4 worldToLocalMatrix => localToWorldMatrix.inverse;

        public Vector3 TransformPoint(Vector3 p) => localToWorldMatrix.MultiplyPoint3x4(p);
        public Vector3 InverseTransformPoint(Vector3 p) => worldToLocalMatrix.MultiplyPoint3x4(p);
        public Vector3 TransformDirection(Vector3 d) => rotation * d;
        public Vector3 InverseTransformDirection(Vector3 d) => Quaternion.Inverse(rotation) * d;
    }

    public static class Time
    {
        public static float time { get; internal set; }
        public static float deltaTime { get; internal set; }
        public static float unscaledDeltaTime { get; internal set; }
        public static int frameCount { get; internal set; }
    }

    /// <summary>The host's part of the engine: runs frames.</summary>
    public static class Engine
    {
        internal static readonly List<Behaviour> Behaviours = new List<Behaviour>();

        static int Order(Behaviour b)
        {
            var a = b.GetType().GetCustomAttribute<DefaultExecutionOrder>();
            return a != null ? a.order : 0;
        }

        /// <summary>One frame of dt seconds: Start where due, then Update, then LateUpdate.</summary>
        public static void Frame(float dt)
        {
            Time.frameCount++;
            Time.deltaTime = Time.unscaledDeltaTime = dt;
            Time.time += dt;
            Behaviours.RemoveAll(b => b._destroyed);
            Behaviour[] running = Behaviours.OrderBy(Order).ToArray();
            foreach (string message in new[] { "Update", "LateUpdate" })
                foreach (Behaviour b in running)
                {
                    if (b._destroyed || !b.enabled || !b.gameObject.activeInHierarchy) continue;
                    if (!b._started) { b._started = true; b.Message("Start"); }
                    b.Message(message);
                }
        }

        /// <summary>Runs frames of dt seconds for the given time.</summary>
        public static void Run(float seconds, float dt = 1f / 30f)
        {
            for (float t = 0f; t < seconds; t += dt) Frame(dt);
        }
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
        public static void LogException(Exception e) => Console.WriteLine("Exception: " + e);
    }

    public class UnityException : Exception
    {
        public UnityException(string message) : base(message) { }
    }

    // Instantiate: the hierarchy is copied; the serialized fields (public ones, and every field of
    // the engine's own components) are copied deeply, references to objects inside the copied
    // hierarchy point at their copies, other engine objects are shared; other fields start anew.
    static class Cloner
    {
        internal static T Clone<T>(T original, Transform parent) where T : Object
        {
            GameObject src = original is GameObject g ? g : ((Component)(Object)original).gameObject;
            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            GameObject copy = CopyTree(src, map);
            copy.name = src.name + "(Clone)";
            foreach (var pair in map.ToArray())
                if (pair.Key is Component c && !(c is Transform)) CopyFields(c, (Component)pair.Value, map);
            if (parent != null) copy.transform.SetParent(parent, false);
            Activate(copy);
            return (T)map[original];
        }

        static GameObject CopyTree(GameObject src, Dictionary<object, object> map)
        {
            var go = new GameObject(src.name) { layer = src.layer };
            go.SetActiveSilently(src.activeSelf);
            map[src] = go;
            map[src.transform] = go.transform;
            go.transform.localPosition = src.transform.localPosition;
            go.transform.localRotation = src.transform.localRotation;
            go.transform.localScale = src.transform.localScale;
            foreach (Component c in src.Components)
            {
                if (c is Transform) continue;
                var n = (Component)Activator.CreateInstance(c.GetType(), true);
                n._gameObject = go;
                go.Components.Add(n);
                map[c] = n;
            }
            foreach (Transform child in src.transform.Children)
                CopyTree(child.gameObject, map).transform.SetParent(go.transform, false);
            return go;
        }

        static void Activate(GameObject go)
        {
            if (!go.activeInHierarchy) return;
            foreach (Component c in go.Components.ToArray()) if (c is Behaviour b) b.Activate();
            foreach (Transform child in go.transform.Children.ToArray()) Activate(child.gameObject);
        }

        static readonly HashSet<Type> EngineBases = new HashSet<Type> { typeof(Object), typeof(Component), typeof(Behaviour), typeof(MonoBehaviour) };

        static void CopyFields(Component src, Component dst, Dictionary<object, object> map)
        {
            for (Type t = src.GetType(); t != null; t = t.BaseType)
            {
                if (t == typeof(Behaviour)) ((Behaviour)dst).enabled = ((Behaviour)src).enabled;
                if (EngineBases.Contains(t)) continue;
                // Private fields marked with Unity's SerializeField attribute start anew in the
                // copy, unlike Unity's Instantiate, which copies them; for user types only public,
                // non-readonly fields are copied here.
                foreach (FieldInfo f in Serialized(t, t.Assembly == typeof(Object).Assembly))
                    f.SetValue(dst, Value(f.GetValue(src), map));
            }
        }

        static IEnumerable<FieldInfo> Serialized(Type t, bool all) =>
            t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                .Where(f => all || f.IsPublic && !f.IsInitOnly);

        static object Value(object v, Dictionary<object, object> map)
        {
            if (v == null) return null;
            Type t = v.GetType();
            if (t.IsValueType || v is string || v is Delegate) return v;
            if (map.TryGetValue(v, out object done)) return done;
            if (v is Object) return v;
            if (v is Array a)
            {
                Array copy = (Array)a.Clone();
                map[v] = copy;
                for (int i = 0; i < a.Length; i++) copy.SetValue(Value(a.GetValue(i), map), i);
                return copy;
            }
            if (v is System.Collections.IList list && t.IsGenericType)
            {
                var copy = (System.Collections.IList)Activator.CreateInstance(t);
                map[v] = copy;
                foreach (object o in list) copy.Add(Value(o, map));
                return copy;
            }
            if (!t.IsSerializable) return v;
            object n = t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
                ? Activator.CreateInstance(t, true) : RuntimeHelpers.GetUninitializedObject(t);
            map[v] = n;
            for (Type b = t; b != null; b = b.BaseType)
                foreach (FieldInfo f in Serialized(b, false))
                    f.SetValue(n, Value(f.GetValue(v), map));
            return n;
        }
    }
}
