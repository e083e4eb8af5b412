// Stand-in for the Unity engine's player loop, which the host steps frame by frame: life-cycle messages,
// coroutines, Invoke, deferred Destroy, scene loading through builders the start registers, and Instantiate's cloning.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class Engine
    {
        internal class Invocation { public string method; public float time, repeat; }
        internal static readonly List<GameObject> Objects = new List<GameObject>();
        internal static readonly List<Coroutine> Routines = new List<Coroutine>();
        static readonly List<KeyValuePair<float, Object>> _destroyQueue = new List<KeyValuePair<float, Object>>();
        static int _suspend;
        static bool _inFrame;
        static string _pendingLevel;

        /// <summary>Scene builders by name, registered by the start; Application.LoadLevel calls them.</summary>
        public static readonly Dictionary<string, Action> Scenes = new Dictionary<string, Action>();
        /// <summary>Set by Application.Quit: the host stops.</summary>
        public static bool QuitRequested { get; set; }

        /// <summary>Forgets every object, the clock and the input; PlayerPrefs are read again from their file.</summary>
        public static void Reset()
        {
            foreach (GameObject go in Objects.ToArray()) go._keep = false;
            foreach (GameObject go in Objects.Where(g => g.transform.parent == null).ToArray()) DestroyNow(go);
            Objects.Clear(); Routines.Clear(); _destroyQueue.Clear(); Physics.Colliders.Clear();
            Time.Reset(); Input.Clear(); PlayerPrefs.Reload();
            QuitRequested = false; _pendingLevel = null; _suspend = 0;
        }

        public static void LoadLevel(string name)
        {
            // An unregistered name throws here. Unity's player only logs an error for a scene that
            // is not in the build.
            if (!Scenes.ContainsKey(name)) throw new ArgumentException("Scene '" + name + "' is not registered");
            if (_inFrame) { _pendingLevel = name; return; }
            foreach (GameObject go in Objects.Where(g => g.transform.parent == null && !g._keep).ToArray()) DestroyNow(go);
            var before = new HashSet<GameObject>(Objects);
            Suspend(true);
            try { Scenes[name](); }
            finally { Suspend(false); }
            foreach (GameObject go in Objects.Where(g => !before.Contains(g) && g.transform.parent == null && g.activeInHierarchy).ToArray())
                ActivationChanged(go, true);
        }

        /// <summary>Runs one frame of dt seconds.</summary>
        public static void Step(float dt)
        {
            _inFrame = true;
            try
            {
                Time.Advance(dt);
                Physics.Simulate();
                foreach (MonoBehaviour b in Live()) if (!b._started && b.isActiveAndEnabled) { b._started = true; Send(b, "Start"); }
                foreach (MonoBehaviour b in Live()) if (b._started && b.isActiveAndEnabled) Send(b, "Update");
                foreach (MonoBehaviour b in Live())
                    foreach (Invocation i in b._invokes.ToArray())
                        if (i.time <= Time.time && b._invokes.Contains(i) && b.gameObject.activeInHierarchy)
                        {
                            if (i.repeat < 0) b._invokes.Remove(i); else i.time += Math.Max(i.repeat, 0.001f);
                            Messages.Send(b, i.method, null);
                        }
                foreach (Coroutine c in Routines.ToArray()) c.Step();
                foreach (MonoBehaviour b in Live()) if (b._started && b.isActiveAndEnabled) Send(b, "LateUpdate");
                foreach (var d in _destroyQueue.ToArray())
                    if (d.Key <= Time.time) { _destroyQueue.Remove(d); DestroyNow(d.Value); }
            }
            finally { _inFrame = false; Input.EndFrame(); }
            if (_pendingLevel != null) { string l = _pendingLevel; _pendingLevel = null; LoadLevel(l); }
        }

        /// <summary>Sends a message (OnApplicationPause…) to every live behaviour, as the player does.</summary>
        public static void Broadcast(string message, object value)
        {
            foreach (MonoBehaviour b in Live()) if (b.isActiveAndEnabled) Messages.Send(b, message, value);
        }

        /// <summary>The app ends, as the player ends it: OnApplicationQuit to every live behaviour, then PlayerPrefs written.</summary>
        public static void Quit()
        {
            Broadcast("OnApplicationQuit", null);
            PlayerPrefs.Save();
        }

        static List<MonoBehaviour> Live()
        {
            var list = new List<MonoBehaviour>();
            foreach (GameObject go in Objects.ToArray())
                if (!go._destroyed && go.activeInHierarchy)
                    foreach (Component c in go._components.ToArray())
                        if (c is MonoBehaviour && !c._destroyed && ((MonoBehaviour)c)._awoken) list.Add((MonoBehaviour)c);
            return list;
        }

        internal static void Send(MonoBehaviour b, string message)
        {
            if (!b._destroyed) Messages.Send(b, message, null);
        }

        internal static void Added(Component c)
        {
            if (c is Collider) Physics.Colliders.Add((Collider)c);
            var b = c as MonoBehaviour;
            if (b == null || _suspend > 0 || !c.gameObject.activeInHierarchy) return;
            b._awoken = true;
            Send(b, "Awake");
            if (b.enabled && !b._destroyed) Send(b, "OnEnable");
        }

        internal static void ActivationChanged(GameObject go, bool active)
        {
            if (_suspend > 0) return;
            foreach (Component c in go._components.ToArray())
            {
                if (c is Animator && !active) ((Animator)c).Rebind();
                var b = c as MonoBehaviour;
                if (b == null || b._destroyed) continue;
                if (active)
                {
                    if (!b._awoken) { b._awoken = true; Send(b, "Awake"); }
                    if (b.enabled && go.activeInHierarchy) Send(b, "OnEnable");
                }
                else if (b._awoken)
                {
                    if (b.enabled) Send(b, "OnDisable");
                    foreach (Coroutine r in b._routines.ToArray()) r.Stop();
                }
            }
            foreach (Transform t in go.transform._children.ToArray())
                if (t.gameObject._activeSelf && !t._destroyed) ActivationChanged(t.gameObject, active);
        }

        internal static void Destroy(Object obj, float t)
        {
            if ((object)obj == null) return;
            // Outside a frame, a Destroy with no delay happens at once. Unity always waits until
            // after the current frame's update loop.
            if (!_inFrame && t <= 0) { DestroyNow(obj); return; }
            _destroyQueue.Add(new KeyValuePair<float, Object>(Time.time + t, obj));
        }

        internal static void DestroyNow(Object obj)
        {
            if ((object)obj == null || obj._destroyed) return;
            var go = obj as GameObject;
            if (go != null)
            {
                foreach (Transform t in go.transform._children.ToArray()) DestroyNow(t.gameObject);
                bool active = go.activeInHierarchy;
                foreach (Component c in go._components.ToArray()) DestroyComponent(c, active);
                if (go.transform.parent != null) go.transform.parent._children.Remove(go.transform);
                Objects.Remove(go);
                go._destroyed = true;
                return;
            }
            var comp = obj as Component;
            if (comp != null) { DestroyComponent(comp, comp.gameObject.activeInHierarchy); comp.gameObject._components.Remove(comp); return; }
            obj._destroyed = true;
        }

        static void DestroyComponent(Component c, bool active)
        {
            var b = c as MonoBehaviour;
            if (b != null && b._awoken)
            {
                if (active && b.enabled) Send(b, "OnDisable");
                Send(b, "OnDestroy");
                foreach (Coroutine r in b._routines.ToArray()) r.Stop();
                b._invokes.Clear();
            }
            if (c is Collider) Physics.Colliders.Remove((Collider)c);
            c._destroyed = true;
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            var c = new Coroutine { owner = owner, routine = routine, frame = Time.frameCount };
            owner._routines.Add(c);
            Routines.Add(c);
            c.Advance();
            return c;
        }

        internal static void Suspend(bool on) { _suspend += on ? 1 : -1; }
    }

    /// <summary>A running coroutine; yielding one waits for it to finish.</summary>
    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal IEnumerator routine;
        internal string method;
        internal int frame;
        internal bool done;
        object _wait;
        float _until;

        internal void Stop()
        {
            done = true;
            owner._routines.Remove(this);
            Engine.Routines.Remove(this);
        }

        internal void Step()
        {
            if (done || frame == Time.frameCount) return;
            var wait = _wait;
            if (wait is WaitForSeconds && Time.time < _until) return;
            if (wait is Coroutine && !((Coroutine)wait).done) return;
            if (wait is WWW) ((WWW)wait).Wait();
            Advance();
        }

        internal void Advance()
        {
            bool more;
            try { more = routine.MoveNext(); }
            catch (Exception e) { Debug.LogException(e); more = false; }
            if (!more) { Stop(); return; }
            _wait = routine.Current;
            if (_wait is WaitForSeconds) _until = Time.time + ((WaitForSeconds)_wait).seconds;
        }
    }

    public class YieldInstruction { }
    public sealed class WaitForSeconds : YieldInstruction
    {
        internal float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    /// <summary>Instantiate: clones a hierarchy with its components' serialized fields, re-pointing references inside the clone.</summary>
    internal static class Cloner
    {
        const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

        public static Object Clone(Object original, Vector3? position, Quaternion? rotation)
        {
            if (original is ScriptableObject)
            {
                var so = (ScriptableObject)Activator.CreateInstance(original.GetType());
                CopyFields(original, so, new Dictionary<object, object>());
                so.name = original.name + "(Clone)";
                return so;
            }
            GameObject source = original as GameObject ?? ((Component)original).gameObject;
            var map = new Dictionary<object, object>();
            Engine.Suspend(true);
            GameObject copy;
            try
            {
                copy = CloneTree(source, null, map);
                foreach (var pair in map.ToArray())
                    if (pair.Key is Component && !(pair.Key is Transform)) CopyFields(pair.Key, pair.Value, map);
            }
            finally { Engine.Suspend(false); }
            copy.name = source.name + "(Clone)";
            copy.transform.localPosition = position ?? source.transform.position;
            copy.transform.localRotation = rotation ?? source.transform.rotation;
            copy.transform.localScale = source.transform.lossyScale;
            if (copy.activeInHierarchy) Engine.ActivationChanged(copy, true);
            return (Object)map[original];
        }

        static GameObject CloneTree(GameObject source, Transform parent, Dictionary<object, object> map)
        {
            var go = new GameObject(source.name) { tag = source.tag, layer = source.layer };
            go._activeSelf = source._activeSelf;
            map[source] = go;
            map[source.transform] = go.transform;
            Transform t = go.transform, s = source.transform;
            if (parent != null) t.SetParent(parent, false);
            t.localPosition = s.localPosition; t.localRotation = s.localRotation; t.localScale = s.localScale;
            foreach (Component c in source._components)
            {
                if (c is Transform || c._destroyed) continue;
                var n = (Component)Activator.CreateInstance(c.GetType());
                n._gameObject = go;
                if (c is Behaviour) ((Behaviour)n)._enabled = ((Behaviour)c)._enabled;
                go._components.Add(n);
                map[c] = n;
                Engine.Added(n);
            }
            foreach (Transform child in s._children.ToArray()) if (!child._destroyed) CloneTree(child.gameObject, t, map);
            return go;
        }

        internal static bool IsSerialized(FieldInfo f)
        {
            if (f.IsStatic || f.IsInitOnly || f.IsDefined(typeof(NonSerializedAttribute), false) || typeof(Delegate).IsAssignableFrom(f.FieldType)) return false;
            return f.IsPublic || f.IsDefined(typeof(SerializeField), false);
        }

        /// <summary>As Unity's deserializer does: serialized lists, arrays, strings and [Serializable] objects are never null.</summary>
        internal static void FillSerializable(object o, int depth = 0)
        {
            if (depth > 7) return;
            for (Type t = o.GetType(); t != null && t != typeof(Component) && t != typeof(Object) && t != typeof(object); t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(Flags | BindingFlags.DeclaredOnly))
                {
                    if (!IsSerialized(f) || f.GetValue(o) != null) continue;
                    Type ft = f.FieldType;
                    object value = null;
                    if (ft == typeof(string)) value = "";
                    else if (ft.IsArray) value = Array.CreateInstance(ft.GetElementType(), 0);
                    else if (ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(List<>)) value = Activator.CreateInstance(ft);
                    else if (ft.IsClass && !ft.IsAbstract && !typeof(Object).IsAssignableFrom(ft) && ft.IsDefined(typeof(SerializableAttribute), false))
                    {
                        value = Activator.CreateInstance(ft, true);
                        FillSerializable(value, depth + 1);
                    }
                    if (value != null) f.SetValue(o, value);
                }
        }

        static void CopyFields(object from, object to, Dictionary<object, object> map)
        {
            for (Type t = from.GetType(); t != null && t != typeof(Component) && t != typeof(Object) && t != typeof(object); t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(Flags | BindingFlags.DeclaredOnly))
                    if (IsSerialized(f)) f.SetValue(to, Map(f.GetValue(from), map));
        }

        static object Map(object value, Dictionary<object, object> map)
        {
            if (value == null || value is string || value.GetType().IsPrimitive || value.GetType().IsEnum) return value;
            object mapped;
            if (value is Object) return map.TryGetValue(value, out mapped) ? mapped : value;
            if (value is Array)
            {
                var a = (Array)value;
                var copy = Array.CreateInstance(a.GetType().GetElementType(), a.Length);
                for (int i = 0; i < a.Length; i++) copy.SetValue(Map(a.GetValue(i), map), i);
                return copy;
            }
            if (value is IList && value.GetType().IsGenericType)
            {
                var list = (IList)Activator.CreateInstance(value.GetType());
                foreach (object o in (IList)value) list.Add(Map(o, map));
                return list;
            }
            Type type = value.GetType();
            if (!type.IsValueType && type.IsDefined(typeof(SerializableAttribute), false))
            {
                object copy = Activator.CreateInstance(type, true);
                foreach (FieldInfo f in type.GetFields(Flags))
                    if (!f.IsStatic && !typeof(Delegate).IsAssignableFrom(f.FieldType)) f.SetValue(copy, Map(f.GetValue(value), map));
                return copy;
            }
            return value;
        }
    }
}
