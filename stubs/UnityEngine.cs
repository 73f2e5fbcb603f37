// Stand-in for the Unity engine's core (UnityEngine): objects and components, the frame loop
// (Awake, Update, OnGUI, OnDestroy, coroutines, delayed Destroy), textures, sprites, audio,
// lights, canvases and the immediate-mode GUI. Written from the plug-in's calls; a host drives it
// through StandInEngine (Reset, Step).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;

namespace UnityEngine
{
    /// <summary>
    /// Objects and components run in a frame loop that StandInEngine.Step drives in this order:
    /// Update, coroutines, OnGUI, then timed destroys. Unlike Unity, Object has no overloaded ==,
    /// so a destroyed object does not compare equal to null. Destroy also takes effect at once and
    /// calls OnDestroy before it returns.
    /// </summary>
    public class Object
    {
        internal static readonly List<Object> live = new List<Object>();
        internal bool destroyed;

        public Object() { live.Add(this); }

        public string name { get; set; } = "";

        public static void Destroy(Object obj) { if (obj != null) StandInEngine.DestroyNow(obj); }

        public static void Destroy(Object obj, float t) { if (obj != null) StandInEngine.DestroyAt(obj, Time.time + t); }

        public static T[] FindObjectsOfType<T>() where T : Object =>
            GameObject.all.Where(g => g.activeInHierarchy).SelectMany(g => g.components.OfType<T>()).ToArray();
    }

    public sealed class GameObject : Object
    {
        internal static readonly List<GameObject> all = new List<GameObject>();
        internal readonly List<Component> components = new List<Component>();
        private bool active = true;

        public GameObject(string name)
        {
            this.name = name;
            all.Add(this);
            transform = AddComponent<RectTransform>();
        }

        public Transform transform { get; }
        public bool activeSelf => active;
        public bool activeInHierarchy => active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        /// <summary>
        /// Only the flag changes; no OnEnable or OnDisable is sent, unlike Unity.
        /// </summary>
        public void SetActive(bool value) => active = value;

        public T AddComponent<T>() where T : Component
        {
            T component = (T)Activator.CreateInstance(typeof(T));
            component.gameObject = this;
            component.name = name;
            components.Add(component);
            // Awake runs as soon as the component is added, even on an inactive object, unlike
            // Unity, which waits until the object is active. OnEnable and Start are never sent.
            StandInEngine.Send(component, "Awake");
            return component;
        }

        public T GetComponent<T>() where T : class => components.OfType<T>().FirstOrDefault();
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;

        public T GetComponent<T>() where T : class => gameObject.GetComponent<T>();

        public T GetComponentInParent<T>() where T : class
        {
            for (Transform t = transform; t != null; t = t.parent)
            {
                T found = t.gameObject.GetComponent<T>();
                if (found != null) return found;
            }
            return null;
        }

        public T[] GetComponentsInChildren<T>() where T : class =>
            gameObject.components.OfType<T>().Concat(transform.children.SelectMany(c => c.GetComponentsInChildren<T>())).ToArray();
    }

    public class Behaviour : Component
    {
        public bool enabled { get; set; } = true;
    }

    public class MonoBehaviour : Behaviour
    {
        public Coroutine StartCoroutine(IEnumerator routine) => StandInEngine.Start(this, routine);
    }

    public class Transform : Component
    {
        internal readonly List<Transform> children = new List<Transform>();
        public Transform parent { get; private set; }
        public Vector3 position { get; set; }
        public Quaternion rotation { get; set; } = Quaternion.identity;

        /// <summary>
        /// worldPositionStays is ignored, and position is a stored value that is not relative to
        /// the parent.
        /// </summary>
        public void SetParent(Transform newParent, bool worldPositionStays)
        {
            parent?.children.Remove(this);
            parent = newParent;
            newParent?.children.Add(this);
        }
    }

    /// <summary>Every GameObject of the stand-in gets a RectTransform.</summary>
    public class RectTransform : Transform
    {
        public Vector2 anchorMin, anchorMax, offsetMin, offsetMax, sizeDelta, anchoredPosition;
    }

    public class YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public class AsyncOperation : YieldInstruction
    {
        public bool isDone { get; internal set; }
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour owner;
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal readonly int startedFrame = Time.frameCount;
        internal float resumeAt;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            this.owner = owner;
            stack.Push(routine);
        }

        /// <summary>Runs to the next yield; false once the routine has ended.</summary>
        internal bool Advance()
        {
            while (stack.Count > 0)
            {
                IEnumerator top = stack.Peek();
                if (!top.MoveNext()) { stack.Pop(); continue; }
                if (top.Current is IEnumerator nested) { stack.Push(nested); continue; }
                // Only nested IEnumerators and WaitForSeconds are waited for. Any other yielded
                // value, a Coroutine or AsyncOperation included, resumes on the next frame, unlike
                // Unity, which waits for them to finish.
                resumeAt = top.Current is WaitForSeconds wait ? Time.time + wait.seconds : 0f;
                return true;
            }
            return false;
        }
    }

    /// <summary>The host's handle on the stand-in engine: a fresh world, and one frame at a time.</summary>
    public static class StandInEngine
    {
        private static readonly Dictionary<(Type, string), MethodInfo> messages = new Dictionary<(Type, string), MethodInfo>();
        private static readonly List<Coroutine> coroutines = new List<Coroutine>();
        private static readonly List<(Object obj, float at)> pendingDestroys = new List<(Object, float)>();

        public static void Reset()
        {
            Object.live.Clear();
            GameObject.all.Clear();
            coroutines.Clear();
            pendingDestroys.Clear();
            GUI.drawn.Clear();
            Time.time = 0f;
            SceneManagement.SceneManager.RemoveHandlers();
            LethalConfig.LethalConfigManager.Items.Clear();
        }

        public static void Step(float deltaTime)
        {
            Time.frameCount++;
            Time.deltaTime = deltaTime;
            Time.unscaledDeltaTime = deltaTime;
            Time.time += deltaTime;

            foreach (MonoBehaviour behaviour in ActiveBehaviours()) Send(behaviour, "Update");

            foreach (Coroutine routine in coroutines.ToArray())
            {
                if (routine.owner.destroyed || !routine.owner.gameObject.activeInHierarchy) coroutines.Remove(routine);
                else if (routine.startedFrame < Time.frameCount && Time.time >= routine.resumeAt && !routine.Advance()) coroutines.Remove(routine);
            }

            GUI.drawn.Clear();
            // OnGUI is sent once per frame, unlike Unity, which sends it for each GUI event.
            foreach (MonoBehaviour behaviour in ActiveBehaviours()) Send(behaviour, "OnGUI");

            foreach (var pending in pendingDestroys.Where(p => p.at <= Time.time).ToList())
            {
                pendingDestroys.Remove(pending);
                DestroyNow(pending.obj);
            }
        }

        private static List<MonoBehaviour> ActiveBehaviours() =>
            GameObject.all.Where(g => g.activeInHierarchy).SelectMany(g => g.components.OfType<MonoBehaviour>()).Where(b => b.enabled).ToList();

        internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine)
        {
            var coroutine = new Coroutine(owner, routine);
            if (coroutine.Advance()) coroutines.Add(coroutine);
            return coroutine;
        }

        internal static void Send(Component target, string message)
        {
            if (target.destroyed) return;
            Type type = target.GetType();
            if (!messages.TryGetValue((type, message), out MethodInfo method))
            {
                for (Type t = type; t != null && method == null; t = t.BaseType)
                    method = t.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                messages[(type, message)] = method;
            }
            // An exception thrown by a message is rethrown to whoever sent the message, with its
            // original stack, unlike Unity, which logs it and carries on.
            try { method?.Invoke(target, null); }
            catch (TargetInvocationException e) { ExceptionDispatchInfo.Capture(e.InnerException).Throw(); }
        }

        internal static void DestroyAt(Object obj, float at) => pendingDestroys.Add((obj, at));

        internal static void DestroyNow(Object obj)
        {
            if (obj.destroyed) return;
            if (obj is Component component && component.gameObject != null)
            {
                Send(component, "OnDestroy");
                component.gameObject.components.Remove(component);
            }
            obj.destroyed = true;
            Object.live.Remove(obj);
            if (obj is GameObject go)
            {
                foreach (Transform child in go.transform.children.ToArray()) DestroyNow(child.gameObject);
                foreach (Component c in go.components.ToArray()) DestroyNow(c);
                go.transform.SetParent(null, false);
                GameObject.all.Remove(go);
            }
        }
    }

    public static class Time
    {
        public static float deltaTime { get; internal set; }
        public static float unscaledDeltaTime { get; internal set; }
        public static float time { get; internal set; }
        public static int frameCount { get; internal set; }
    }

    public static class Screen
    {
        /// <summary>
        /// The size is fixed at 1920 by 1080, whatever the display.
        /// </summary>
        public static int width => 1920;
        public static int height => 1080;
    }

    public static class Resources
    {
        public static T[] FindObjectsOfTypeAll<T>() where T : Object => Object.live.OfType<T>().ToArray();

        public static T GetBuiltinResource<T>(string path) where T : Object
        {
            T resource = (T)Activator.CreateInstance(typeof(T));
            resource.name = path;
            return resource;
        }
    }

    public class Font : Object { }

    public enum TextureFormat { RGBA32 }
    public enum FilterMode { Point, Bilinear }
    public enum TextureWrapMode { Repeat, Clamp }

    public class Texture : Object
    {
        public int width { get; protected set; }
        public int height { get; protected set; }
        public FilterMode filterMode { get; set; }
        public TextureWrapMode wrapMode { get; set; }
    }

    public class Texture2D : Texture
    {
        private Array pixels;

        public Texture2D(int width, int height) { this.width = width; this.height = height; }

        public Texture2D(int width, int height, TextureFormat format, bool mipChain) : this(width, height) { }

        public void SetPixels(Color[] colors) => pixels = colors;
        public void SetPixels32(Color32[] colors) => pixels = colors;
        public void Apply() { }
        public void Apply(bool updateMipmaps, bool makeNoLongerReadable) { }

        /// <summary>Reads a PNG's size from its header; the picture itself is the renderer's.</summary>
        public bool LoadImage(byte[] data)
        {
            byte[] signature = { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A };
            // Only PNG data is accepted; Unity's LoadImage also takes JPG.
            if (data.Length < 24 || !data.Take(8).SequenceEqual(signature)) return false;
            width = (data[16] << 24) | (data[17] << 16) | (data[18] << 8) | data[19];
            height = (data[20] << 24) | (data[21] << 16) | (data[22] << 8) | data[23];
            return true;
        }
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }

        /// <summary>
        /// The rect and pivot are ignored.
        /// </summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => new Sprite { texture = texture };
    }

    public enum AudioType { UNKNOWN, MPEG }

    public class AudioClip : Object
    {
        private float[] data;
        public int samples { get; private set; }
        public int channels { get; private set; }
        public int frequency { get; private set; }
        public float length => (float)samples / frequency;

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream) =>
            new AudioClip { name = name, samples = lengthSamples, channels = channels, frequency = frequency, data = new float[lengthSamples * channels] };

        public bool GetData(float[] buffer, int offsetSamples)
        {
            Array.Copy(data, offsetSamples * channels, buffer, 0, Math.Min(buffer.Length, data.Length - offsetSamples * channels));
            return true;
        }

        public bool SetData(float[] buffer, int offsetSamples)
        {
            Array.Copy(buffer, 0, data, offsetSamples * channels, Math.Min(buffer.Length, data.Length - offsetSamples * channels));
            return true;
        }
    }

    public class AudioSource : Behaviour
    {
        private readonly List<(AudioClip clip, float volume, float until)> oneShots = new List<(AudioClip, float, float)>();
        private float clipEndsAt;
        private bool playing;

        public AudioClip clip { get; set; }
        public float volume { get; set; } = 1f;
        public bool loop { get; set; }
        public float spatialBlend { get; set; }
        public bool isPlaying => playing && clip != null && (loop || Time.time < clipEndsAt);

        public void Play()
        {
            playing = true;
            clipEndsAt = Time.time + (clip != null ? clip.length : 0f);
        }

        public void Stop()
        {
            playing = false;
            oneShots.Clear();
        }

        public void PlayOneShot(AudioClip clip, float volumeScale)
        {
            if (clip != null) oneShots.Add((clip, volumeScale, Time.time + clip.length));
        }

        /// <summary>For the host: each clip sounding now with its volume.</summary>
        public IEnumerable<(AudioClip clip, float volume)> PlayingNow()
        {
            if (isPlaying) yield return (clip, volume);
            foreach (var shot in oneShots.Where(s => Time.time < s.until)) yield return (shot.clip, volume * shot.volume);
        }
    }

    public enum LightType { Spot, Directional, Point, Area }

    public class Light : Behaviour
    {
        public Color color { get; set; } = Color.white;
        public LightType type { get; set; } = LightType.Point;
    }

    public enum RenderMode { ScreenSpaceOverlay, ScreenSpaceCamera, WorldSpace }

    public class Canvas : Behaviour
    {
        public RenderMode renderMode { get; set; }
        public int sortingOrder { get; set; }
    }

    public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }

    public class GUIStyleState
    {
        public Color textColor { get; set; }
    }

    public class GUIStyle
    {
        public int fontSize { get; set; }
        public GUIStyleState normal { get; } = new GUIStyleState();
    }

    /// <summary>Draws nothing; keeps the text of the labels drawn in the last frame for the host.</summary>
    public static class GUI
    {
        internal static readonly List<string> drawn = new List<string>();
        public static IReadOnlyList<string> drawnThisFrame => drawn;

        public static void Box(Rect position, string text) { if (text.Length > 0) drawn.Add(text); }
        public static void Label(Rect position, string text, GUIStyle style) => drawn.Add(text);
    }
}
