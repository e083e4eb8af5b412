// Stand-in for the Unity engine's animation, audio and rendering types. With no output device they hold state:
// a clip plays until its length has passed (unless it loops), an Animator follows its parameters through a small state machine.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    /// <summary>
    /// Engine-free animation, audio and rendering types that keep their own state on the game clock
    /// instead of producing output. Clips and sources count as playing until their length has
    /// passed, and an Animator moves between named states through its transition list. Several
    /// calls do less than Unity's: crossfades jump straight to the new clip, one-shots replace the
    /// clip, and shaders, gizmos and PNG pixels are not produced.
    /// </summary>
    public class AnimationClip : Object
    {
        public float length = 1;
        public WrapMode wrapMode;
        public AnimationClip() { }
        public AnimationClip(string name, float length) { this.name = name; this.length = length; }
    }

    public class AnimationState
    {
        public AnimationClip clip;
        public bool enabled;
        public float speed = 1;
        public WrapMode wrapMode;
        float _time, _stamp;
        public string name { get { return clip.name; } }
        public float length { get { return clip.length; } }
        public float time
        {
            get
            {
                if (enabled) { _time += (Time.time - _stamp) * speed; _stamp = Time.time; }
                if (enabled && wrapMode != WrapMode.Loop && clip.wrapMode != WrapMode.Loop && _time >= length) enabled = false;
                return _time;
            }
            set { _time = value; _stamp = Time.time; }
        }
        public float normalizedTime { get { return length > 0 ? time / length : 1; } set { time = value * length; } }
        internal bool Playing { get { float t = time; return enabled; } }
    }

    public class Animation : Behaviour, IEnumerable
    {
        public AnimationClip clip;
        public List<AnimationClip> clips = new List<AnimationClip>();
        public WrapMode wrapMode;
        Dictionary<string, AnimationState> _states;

        Dictionary<string, AnimationState> States
        {
            get
            {
                if (_states == null) _states = new Dictionary<string, AnimationState>();
                foreach (AnimationClip c in clips.Concat(new[] { clip }).Where(c => c != null))
                    if (!_states.ContainsKey(c.name)) _states[c.name] = new AnimationState { clip = c, wrapMode = wrapMode };
                return _states;
            }
        }
        public AnimationState this[string name] { get { AnimationState s; return States.TryGetValue(name, out s) ? s : null; } }
        public IEnumerator GetEnumerator() { return States.Values.ToList().GetEnumerator(); }
        public bool isPlaying { get { return States.Values.Any(s => s.Playing); } }
        public bool IsPlaying(string name) { AnimationState s = this[name]; return s != null && s.Playing; }
        public bool Play() { return clip != null && Play(clip.name); }
        public bool Play(string name)
        {
            AnimationState s = this[name];
            if (s == null) return false;
            foreach (AnimationState o in States.Values) o.enabled = false;
            s.time = 0;
            s.enabled = true;
            return true;
        }
        /// <summary>
        /// The PlayMode argument is ignored here, and the default clip is played alone; in Unity,
        /// StopSameLayer stops only clips on the same layer.
        /// </summary>
        public bool Play(PlayMode mode) { return Play(); }
        /// <summary>
        /// Switches at once with no blending, unlike Unity, which fades the weights over the fade
        /// length.
        /// </summary>
        public void CrossFade(string name) { Play(name); }
        public void CrossFade(string name, float fadeLength) { Play(name); }
        public void Stop() { foreach (AnimationState s in States.Values) { s.enabled = false; s.time = 0; } }
        public void Stop(string name) { AnimationState s = this[name]; if (s != null) { s.enabled = false; s.time = 0; } }
        public void Rewind() { foreach (AnimationState s in States.Values) s.time = 0; }
        public void Rewind(string name) { AnimationState s = this[name]; if (s != null) s.time = 0; }
        /// <summary>
        /// Does nothing in this stub, unlike Unity, which applies the current animation state to
        /// the object.
        /// </summary>
        public void Sample() { }
    }
    public enum PlayMode { StopSameLayer, StopAll }

    public struct AnimatorStateInfo
    {
        public int nameHash;
        public float normalizedTime, length;
    }

    /// <summary>A state change: when the bool parameter has the value (or, with no parameter, when the state's length has passed).</summary>
    [Serializable]
    public class AnimatorTransition
    {
        public string from, to, parameter;
        public bool value = true;
        public float duration = 0.25f;
    }

    public class Animator : Behaviour
    {
        public float speed = 1;
        public string state = "Idle";
        public float stateLength = 1;
        public List<AnimatorTransition> transitions = new List<AnimatorTransition>();
        readonly Dictionary<int, object> _parameters = new Dictionary<int, object>();
        string _next;
        float _stateStart, _transitionEnd;

        /// <summary>
        /// This hash is not Unity's, so numeric ids taken from Unity will not match names here.
        /// </summary>
        public static int StringToHash(string name) { unchecked { int h = 17; foreach (char c in name) h = h * 31 + c; return h; } }
        public void SetBool(string name, bool value) { SetBool(StringToHash(name), value); }
        public void SetBool(int id, bool value) { _parameters[id] = value; }
        public bool GetBool(string name) { return GetBool(StringToHash(name)); }
        public bool GetBool(int id) { object v; return _parameters.TryGetValue(id, out v) && v is bool && (bool)v; }
        public void SetFloat(string name, float value) { _parameters[StringToHash(name)] = value; }
        public void SetFloat(int id, float value) { _parameters[id] = value; }
        public float GetFloat(string name) { object v; return _parameters.TryGetValue(StringToHash(name), out v) && v is float ? (float)v : 0; }
        public void SetInteger(string name, int value) { _parameters[StringToHash(name)] = value; }
        /// <summary>
        /// The trigger is kept as a bool set to true and is never cleared when a transition uses
        /// it, unlike Unity, which resets a trigger once it fires.
        /// </summary>
        public void SetTrigger(string name) { _parameters[StringToHash(name)] = true; }
        public void Play(string stateName) { state = stateName; _next = null; _stateStart = Time.time; }
        /// <summary>Back to the first state, as when its object is deactivated; parameters stay.</summary>
        public void Rebind() { if (transitions.Count > 0) Play(transitions[0].from); }
        public void ForceStateNormalizedTime(float t) { _stateStart = Time.time - t * stateLength; }

        void Advance()
        {
            for (int guard = 0; guard < 8; guard++)
            {
                if (_next != null)
                {
                    if (Time.time < _transitionEnd) return;
                    state = _next; _next = null; _stateStart = _transitionEnd;
                }
                AnimatorTransition t = transitions.FirstOrDefault(x => x.from == state &&
                    (x.parameter == null ? Time.time - _stateStart >= stateLength : GetBool(x.parameter) == x.value));
                if (t == null) return;
                _next = t.to;
                _transitionEnd = Time.time + t.duration;
            }
        }
        AnimatorStateInfo Info(string name)
        {
            return name == null ? new AnimatorStateInfo() : new AnimatorStateInfo { nameHash = StringToHash("Base Layer." + name), length = stateLength, normalizedTime = (Time.time - _stateStart) / stateLength };
        }
        public AnimatorStateInfo GetNextAnimatorStateInfo(int layer) { Advance(); return Info(_next); }
    }

    public class AudioClip : Object
    {
        public float length = 1;
        public AudioClip() { }
        public AudioClip(string name, float length) { this.name = name; this.length = length; }
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public float volume = 1, pitch = 1, priority;
        public bool loop, playOnAwake;
        float _start = -1, _pausedAt = -1;
        public bool isPlaying
        {
            get { return _start >= 0 && _pausedAt < 0 && clip != null && (loop || Time.time - _start < clip.length / Math.Max(pitch, 0.01f)); }
        }
        public float time { get { return _start < 0 ? 0 : Time.time - _start; } set { _start = Time.time - value; } }
        /// <summary>For the host, which has no speakers: told of every sound started.</summary>
        public static event Action<AudioSource> Played;
        public void Play() { _start = Time.time; _pausedAt = -1; if (Played != null) Played(this); }
        public void Stop() { _start = -1; _pausedAt = -1; }
        public void Pause() { if (_start >= 0 && _pausedAt < 0) _pausedAt = Time.time; }
        public void PlayOneShot(AudioClip c) { PlayOneShot(c, 1); }
        /// <summary>
        /// The volume scale is ignored, and the source's clip is replaced and restarted, unlike
        /// Unity, where a one-shot plays over the current clip and leaves it unchanged.
        /// </summary>
        public void PlayOneShot(AudioClip c, float volumeScale) { clip = c; Play(); }
    }

    public class Renderer : Component
    {
        public bool enabled = true;
    }
    public class MeshRenderer : Renderer { }

    public class ParticleSystem : Component
    {
        public bool isPlaying { get; private set; }
        /// <summary>
        /// Starts only this system, unlike Unity, where Play() also starts child systems by
        /// default.
        /// </summary>
        public void Play() { isPlaying = true; }
        /// <summary>
        /// The argument is ignored and children are always started, unlike Unity, where false
        /// starts only this system.
        /// </summary>
        public void Play(bool withChildren) { foreach (ParticleSystem p in GetComponentsInChildren<ParticleSystem>()) p.isPlaying = true; }
        public void Stop() { isPlaying = false; }
        public void Clear() { }
    }

    public class Camera : Behaviour
    {
        public float fieldOfView = 60;
        public static Camera main
        {
            get
            {
                GameObject go = GameObject.FindGameObjectsWithTag("MainCamera").FirstOrDefault(g => g.GetComponent<Camera>() != null && g.GetComponent<Camera>().enabled);
                return go == null ? null : go.GetComponent<Camera>();
            }
        }
        public float pixelWidth { get { return Screen.width; } }
        public float pixelHeight { get { return Screen.height; } }
        public float aspect { get { return pixelWidth / pixelHeight; } }
        /// <summary>Perspective projection: x, y in pixels, z the depth along the view direction.</summary>
        public Vector3 WorldToScreenPoint(Vector3 p)
        {
            Vector3 v = transform.InverseTransformPoint(p);
            float f = pixelHeight * 0.5f / (float)Math.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
            if (Math.Abs(v.z) < 1e-6f) v.z = 1e-6f;
            return new Vector3(pixelWidth * 0.5f + v.x * f / v.z, pixelHeight * 0.5f + v.y * f / v.z, v.z);
        }
        public Vector3 ScreenToWorldPoint(Vector3 p)
        {
            float f = pixelHeight * 0.5f / (float)Math.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
            return transform.TransformPoint(new Vector3((p.x - pixelWidth * 0.5f) * p.z / f, (p.y - pixelHeight * 0.5f) * p.z / f, p.z));
        }
    }

    public class Light : Behaviour
    {
        public Color color = Color.white;
    }

    public class Shader : Object
    {
        static readonly Dictionary<string, object> _globals = new Dictionary<string, object>();
        static readonly HashSet<string> _keywords = new HashSet<string>();
        /// <summary>
        /// Any name gives a new shader here, unlike Unity, which returns null for a shader it
        /// cannot find.
        /// </summary>
        public static Shader Find(string name) { return new Shader { name = name }; }
        public static void SetGlobalFloat(string name, float value) { _globals[name] = value; }
        public static void SetGlobalMatrix(string name, Matrix4x4 value) { _globals[name] = value; }
        public static void EnableKeyword(string k) { _keywords.Add(k); }
        public static void DisableKeyword(string k) { _keywords.Remove(k); }
        public static void WarmupAllShaders() { }
    }

    public static class Gizmos
    {
        public static Color color;
        public static Matrix4x4 matrix;
        public static void DrawWireCube(Vector3 c, Vector3 s) { }
        public static void DrawSphere(Vector3 c, float r) { }
        public static void DrawWireSphere(Vector3 c, float r) { }
        public static void DrawLine(Vector3 a, Vector3 b) { }
        public static void DrawRay(Vector3 a, Vector3 d) { }
        public static void DrawFrustum(Vector3 c, float fov, float max, float min, float aspect) { }
    }

    public enum TextureFormat { Alpha8 = 1, ARGB32 = 5, RGB24 = 3, RGBA32 = 4 }
    public class Texture : Object
    {
        public virtual int width { get; set; }
        public virtual int height { get; set; }
    }
    /// <summary>A pixel array.</summary>
    public class Texture2D : Texture
    {
        Color[] _pixels;
        public TextureFormat format;
        public Texture2D(int width, int height) : this(width, height, TextureFormat.ARGB32, false) { }
        public Texture2D(int width, int height, TextureFormat format, bool mipmap)
        {
            this.width = width; this.height = height; this.format = format;
            _pixels = new Color[width * height];
        }
        public Color[] GetPixels() { return (Color[])_pixels.Clone(); }
        public void Apply() { }
        /// <summary>Reads the size of a PNG; the pixels stay blank.</summary>
        public bool LoadImage(byte[] data)
        {
            // Only PNG input is read, unlike Unity, which also decodes JPG; a JPG returns false
            // here.
            if (data == null || data.Length < 24 || data[1] != 'P' || data[2] != 'N' || data[3] != 'G') return false;
            width = data[16] << 24 | data[17] << 16 | data[18] << 8 | data[19];
            height = data[20] << 24 | data[21] << 16 | data[22] << 8 | data[23];
            _pixels = new Color[width * height];
            return true;
        }
    }
}
