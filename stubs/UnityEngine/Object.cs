// Stand-in for the Unity engine's object model: Object, GameObject, Component, Behaviour, MonoBehaviour, ScriptableObject.
// Life-cycle messages are found by reflection and run by the frame loop in Engine.cs.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>
    /// Engine-free object model that keeps every GameObject in the Engine's object list, with
    /// components held in one list whose first entry is the Transform. Destroyed objects compare
    /// equal to null, as in Unity. Messages such as SendMessage targets and coroutine methods are
    /// found by name through reflection, private ones included, and the results are cached per
    /// type. Some attributes accept their arguments but discard them.
    /// </summary>
    public class Object
    {
        static int _nextId;
        internal bool _destroyed;
        readonly int _id = ++_nextId;
        public string name { get; set; }
        public HideFlags hideFlags { get; set; }

        public static bool operator ==(Object a, Object b)
        {
            bool an = (object)a == null || a._destroyed, bn = (object)b == null || b._destroyed;
            if (an || bn) return an && bn;
            return ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) { return !(a == b); }
        public static implicit operator bool(Object o) { return o != null; }
        public override bool Equals(object o) { return o is Object ? this == (Object)o : (o == null && this == null); }
        public override int GetHashCode() { return _id; }
        public override string ToString() { return name + " (" + GetType().Name + ")"; }

        public static Object Instantiate(Object original) { return Cloner.Clone(original, null, null); }
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) { return Cloner.Clone(original, position, rotation); }
        public static T Instantiate<T>(T original) where T : Object { return (T)Cloner.Clone(original, null, null); }
        public static void Destroy(Object obj) { Engine.Destroy(obj, 0); }
        public static void Destroy(Object obj, float t) { Engine.Destroy(obj, t); }
        public static void DontDestroyOnLoad(Object obj)
        {
            GameObject go = obj as GameObject ?? (obj is Component ? ((Component)obj).gameObject : null);
            // Marks the root of any object given, unlike Unity, which only keeps root objects and
            // logs a warning for a child.
            if (go != null) go.transform.root.gameObject._keep = true;
        }
        public static Object FindObjectOfType(Type type) { return FindObjectsOfType(type).FirstOrDefault(); }
        public static T FindObjectOfType<T>() where T : Object { return (T)FindObjectOfType(typeof(T)); }
        public static Object[] FindObjectsOfType(Type type)
        {
            var list = new List<Object>();
            foreach (GameObject go in Engine.Objects.ToArray())
            {
                if (go._destroyed || !go.activeInHierarchy) continue;
                if (type.IsAssignableFrom(typeof(GameObject))) list.Add(go);
                foreach (Component c in go._components)
                    if (type.IsInstanceOfType(c)) list.Add(c);
            }
            return list.ToArray();
        }
        public static T[] FindObjectsOfType<T>() where T : Object { return FindObjectsOfType(typeof(T)).Cast<T>().ToArray(); }
    }

    [Flags]
    public enum HideFlags { None = 0, HideInHierarchy = 1, HideAndDontSave = 13 }
    public enum SendMessageOptions { RequireReceiver, DontRequireReceiver }

    public class ScriptableObject : Object
    {
        public static ScriptableObject CreateInstance(Type type)
        {
            var o = (ScriptableObject)Activator.CreateInstance(type);
            o.name = type.Name;
            Cloner.FillSerializable(o);
            return o;
        }
        public static T CreateInstance<T>() where T : ScriptableObject { return (T)CreateInstance(typeof(T)); }
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> _components = new List<Component>();
        internal bool _activeSelf = true, _keep;
        public string tag = "Untagged";
        public int layer;

        public GameObject() : this("New Game Object") { }
        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            var t = new Transform();
            t._gameObject = this;
            _components.Add(t);
            Engine.Objects.Add(this);
            foreach (Type c in components) AddComponent(c);
        }

        public GameObject gameObject { get { return this; } }
        public Transform transform { get { return (Transform)_components[0]; } }
        public bool activeSelf { get { return _activeSelf; } }
        public bool activeInHierarchy
        {
            get { return _activeSelf && !_destroyed && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); }
        }
        public bool active { get { return activeInHierarchy; } set { SetActive(value); } }
        public bool CompareTag(string t) { return tag == t; }

        public void SetActive(bool value)
        {
            if (_activeSelf == value || _destroyed) return;
            bool was = activeInHierarchy;
            _activeSelf = value;
            bool now = activeInHierarchy;
            if (was != now) Engine.ActivationChanged(this, now);
        }

        public Component AddComponent(Type type)
        {
            var c = (Component)Activator.CreateInstance(type);
            c._gameObject = this;
            Cloner.FillSerializable(c);
            _components.Add(c);
            foreach (RequireComponent r in type.GetCustomAttributes(typeof(RequireComponent), true))
                foreach (Type t in new[] { r.m_Type0, r.m_Type1 })
                    if (t != null && GetComponent(t) == null) AddComponent(t);
            Engine.Added(c);
            return c;
        }
        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

        public Component GetComponent(Type type) { return _components.FirstOrDefault(c => type.IsInstanceOfType(c) && !c._destroyed); }
        public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }
        public Component GetComponent(string type) { return _components.FirstOrDefault(c => c.GetType().Name == type); }
        public Component[] GetComponents(Type type) { return _components.Where(c => type.IsInstanceOfType(c) && !c._destroyed).ToArray(); }
        public T[] GetComponents<T>() { return GetComponents(typeof(T)).Cast<T>().ToArray(); }
        public Component GetComponentInChildren(Type type) { return GetComponentsInChildren(type, false).FirstOrDefault(); }
        public T GetComponentInChildren<T>() { return (T)(object)GetComponentInChildren(typeof(T)); }
        public Component[] GetComponentsInChildren(Type type, bool includeInactive = false)
        {
            var list = new List<Component>();
            Collect(this, type, includeInactive, list);
            return list.ToArray();
        }
        public T[] GetComponentsInChildren<T>() { return GetComponentsInChildren<T>(false); }
        public T[] GetComponentsInChildren<T>(bool includeInactive) { return GetComponentsInChildren(typeof(T), includeInactive).Cast<T>().ToArray(); }
        static void Collect(GameObject go, Type type, bool inactive, List<Component> list)
        {
            if (go._destroyed || (!inactive && !go._activeSelf)) return;
            list.AddRange(go.GetComponents(type));
            foreach (Transform child in go.transform._children.ToArray()) Collect(child.gameObject, type, inactive, list);
        }

        public Animation animation { get { return GetComponent<Animation>(); } }
        public Collider collider { get { return GetComponent<Collider>(); } }
        public Renderer renderer { get { return GetComponent<Renderer>(); } }
        public Rigidbody rigidbody { get { return GetComponent<Rigidbody>(); } }
        public Camera camera { get { return GetComponent<Camera>(); } }
        public AudioSource audio { get { return GetComponent<AudioSource>(); } }
        public Light light { get { return GetComponent<Light>(); } }
        public ParticleSystem particleSystem { get { return GetComponent<ParticleSystem>(); } }

        public void SendMessage(string method) { SendMessage(method, null, SendMessageOptions.RequireReceiver); }
        public void SendMessage(string method, object value) { SendMessage(method, value, SendMessageOptions.RequireReceiver); }
        public void SendMessage(string method, SendMessageOptions options) { SendMessage(method, null, options); }
        public void SendMessage(string method, object value, SendMessageOptions options)
        {
            bool received = false;
            foreach (Component c in _components.ToArray())
                if (c is MonoBehaviour && !c._destroyed) received |= Messages.Send(c, method, value);
            if (!received && options == SendMessageOptions.RequireReceiver)
                Debug.LogError("SendMessage " + method + " has no receiver on " + name);
        }
        public void BroadcastMessage(string method) { BroadcastMessage(method, null, SendMessageOptions.RequireReceiver); }
        public void BroadcastMessage(string method, object value) { BroadcastMessage(method, value, SendMessageOptions.RequireReceiver); }
        public void BroadcastMessage(string method, object value, SendMessageOptions options)
        {
            // The options argument is ignored and a missing receiver is never reported, unlike
            // Unity, where RequireReceiver logs an error when no component handles the message.
            foreach (MonoBehaviour c in GetComponentsInChildren<MonoBehaviour>()) Messages.Send(c, method, value);
        }

        public static GameObject Find(string name)
        {
            if (name.Contains("/")) return Engine.Objects.Where(g => g.activeInHierarchy && g.transform.parent == null).Select(g => g.transform.Find(name)).Where(t => t != null).Select(t => t.gameObject).FirstOrDefault();
            return Engine.Objects.FirstOrDefault(g => !g._destroyed && g.activeInHierarchy && g.name == name);
        }
        public static GameObject FindGameObjectWithTag(string tag) { return FindGameObjectsWithTag(tag).FirstOrDefault(); }
        public static GameObject[] FindGameObjectsWithTag(string tag) { return Engine.Objects.Where(g => !g._destroyed && g.activeInHierarchy && g.tag == tag).ToArray(); }
    }

    public class Component : Object
    {
        internal GameObject _gameObject;
        public GameObject gameObject { get { return _gameObject; } }
        public Transform transform { get { return _gameObject.transform; } }
        public string tag { get { return _gameObject.tag; } set { _gameObject.tag = value; } }
        public new string name { get { return _gameObject.name; } set { _gameObject.name = value; } }
        public Animation animation { get { return _gameObject.animation; } }
        public Collider collider { get { return _gameObject.collider; } }
        public Renderer renderer { get { return _gameObject.renderer; } }
        public Rigidbody rigidbody { get { return _gameObject.rigidbody; } }
        public Camera camera { get { return _gameObject.camera; } }
        public AudioSource audio { get { return _gameObject.audio; } }
        public Light light { get { return _gameObject.light; } }
        public ParticleSystem particleSystem { get { return _gameObject.particleSystem; } }
        public bool CompareTag(string t) { return _gameObject.tag == t; }
        public Component GetComponent(Type type) { return _gameObject.GetComponent(type); }
        public T GetComponent<T>() { return _gameObject.GetComponent<T>(); }
        public Component GetComponent(string type) { return _gameObject.GetComponent(type); }
        public T[] GetComponents<T>() { return _gameObject.GetComponents<T>(); }
        public Component[] GetComponents(Type type) { return _gameObject.GetComponents(type); }
        public T GetComponentInChildren<T>() { return _gameObject.GetComponentInChildren<T>(); }
        public Component GetComponentInChildren(Type type) { return _gameObject.GetComponentInChildren(type); }
        public T[] GetComponentsInChildren<T>() { return _gameObject.GetComponentsInChildren<T>(); }
        public T[] GetComponentsInChildren<T>(bool includeInactive) { return _gameObject.GetComponentsInChildren<T>(includeInactive); }
        public Component[] GetComponentsInChildren(Type type, bool includeInactive = false) { return _gameObject.GetComponentsInChildren(type, includeInactive); }
        public void SendMessage(string method) { _gameObject.SendMessage(method); }
        public void SendMessage(string method, object value) { _gameObject.SendMessage(method, value); }
        public void SendMessage(string method, object value, SendMessageOptions options) { _gameObject.SendMessage(method, value, options); }
        public void BroadcastMessage(string method) { _gameObject.BroadcastMessage(method); }
        public void BroadcastMessage(string method, object value) { _gameObject.BroadcastMessage(method, value); }
        public void BroadcastMessage(string method, object value, SendMessageOptions options) { _gameObject.BroadcastMessage(method, value, options); }
    }

    public class Behaviour : Component
    {
        internal bool _enabled = true;
        public bool enabled
        {
            get { return _enabled; }
            set
            {
                if (_enabled == value) return;
                _enabled = value;
                if (gameObject != null && gameObject.activeInHierarchy && this is MonoBehaviour)
                    Engine.Send((MonoBehaviour)this, value ? "OnEnable" : "OnDisable");
            }
        }
        public bool isActiveAndEnabled { get { return _enabled && gameObject.activeInHierarchy; } }
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool _awoken, _started;
        internal readonly List<Coroutine> _routines = new List<Coroutine>();
        internal readonly List<Engine.Invocation> _invokes = new List<Engine.Invocation>();

        public Coroutine StartCoroutine(IEnumerator routine) { return Engine.StartCoroutine(this, routine); }
        public Coroutine StartCoroutine(string method) { return StartCoroutine(method, null); }
        public Coroutine StartCoroutine(string method, object value)
        {
            MethodInfo m = Messages.Find(GetType(), method);
            var it = (IEnumerator)m.Invoke(this, m.GetParameters().Length == 0 ? null : new[] { value });
            Coroutine c = StartCoroutine(it);
            c.method = method;
            return c;
        }
        public void StopCoroutine(string method) { foreach (Coroutine c in _routines.ToArray()) if (c.method == method) c.Stop(); }
        public void StopCoroutine(IEnumerator routine) { foreach (Coroutine c in _routines.ToArray()) if (c.routine == routine) c.Stop(); }
        public void StopCoroutine(Coroutine routine) { if (routine != null) routine.Stop(); }
        public void StopAllCoroutines() { foreach (Coroutine c in _routines.ToArray()) c.Stop(); }

        public void Invoke(string method, float time) { _invokes.Add(new Engine.Invocation { method = method, time = Time.time + time, repeat = -1 }); }
        public void CancelInvoke() { _invokes.Clear(); }
        public void CancelInvoke(string method) { _invokes.RemoveAll(i => i.method == method); }
        public bool IsInvoking(string method) { return _invokes.Any(i => i.method == method); }
        public bool IsInvoking() { return _invokes.Count > 0; }

    }

    /// <summary>Finds and calls messages (Awake, Update, SendMessage targets…) by name, private ones included.</summary>
    internal static class Messages
    {
        static readonly Dictionary<(Type, string), MethodInfo> _cache = new Dictionary<(Type, string), MethodInfo>();
        const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

        public static MethodInfo Find(Type type, string name)
        {
            MethodInfo m;
            if (_cache.TryGetValue((type, name), out m)) return m;
            for (Type t = type; t != null && m == null; t = t.BaseType)
                m = t.GetMethods(Flags | BindingFlags.DeclaredOnly).Where(x => x.Name == name && x.GetParameters().Length <= 1 && !x.IsGenericMethodDefinition)
                    .OrderBy(x => x.GetParameters().Length).FirstOrDefault();
            _cache[(type, name)] = m;
            return m;
        }

        public static bool Send(Component target, string name, object value)
        {
            MethodInfo m = Find(target.GetType(), name);
            if (m == null) return false;
            object[] args = m.GetParameters().Length == 0 ? null : new[] { value };
            if (args != null && value == null && m.GetParameters()[0].ParameterType.IsValueType) args[0] = Activator.CreateInstance(m.GetParameters()[0].ParameterType);
            object result;
            try { result = m.Invoke(target, args); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException); return true; }
            if (result is IEnumerator && target is MonoBehaviour) ((MonoBehaviour)target).StartCoroutine((IEnumerator)result);
            return true;
        }
    }

    [AttributeUsage(AttributeTargets.Field)] public class SerializeField : Attribute { }
    /// <summary>
    /// The limits are discarded, unlike Unity's attribute, which exposes them as its min and max
    /// fields.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)] public class RangeAttribute : Attribute { public RangeAttribute(float min, float max) { } }
    [AttributeUsage(AttributeTargets.Class)] public class ExecuteInEditMode : Attribute { }
    /// <summary>
    /// The menu path is discarded; Unity keeps it for the editor's Add Component menu.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)] public class AddComponentMenu : Attribute { public AddComponentMenu(string menu) { } }
    /// <summary>
    /// The item name is discarded, unlike Unity, which exposes it as the menuItem field.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)] public class ContextMenu : Attribute { public ContextMenu(string name) { } }
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class RequireComponent : Attribute
    {
        public Type m_Type0, m_Type1;
        public RequireComponent(Type type) { m_Type0 = type; }
        public RequireComponent(Type type, Type type2) { m_Type0 = type; m_Type1 = type2; }
    }
    public class UnityException : Exception { public UnityException(string message) : base(message) { } }
}
