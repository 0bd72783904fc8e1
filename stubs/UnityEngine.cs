// Stand-in for the Unity engine (UnityEngine), not the engine: objects, components, the messages
// Awake, Start, Update and OnDestroy, coroutines, and a frame loop paced on the real clock; enough
// for the project's scripts to run. Engine, at the end, is the host's part: it runs frames and
// loads a scene.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading;

namespace UnityEngine
{
    public class Object
    {
        internal bool destroyed;

        public string name { get; set; }

        // As in Unity, a destroyed object compares equal to null.
        public static bool operator ==(Object a, Object b)
        {
            bool aNull = (object)a == null || a.destroyed, bNull = (object)b == null || b.destroyed;
            return aNull || bNull ? aNull && bNull : ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);

        // Takes effect at the end of the frame.
        public static void Destroy(Object obj) => Engine.destroyQueue.Add((GameObject)obj);

        /// <summary>
        /// Casts to GameObject, so passing a component throws, unlike Unity, which keeps that
        /// component's GameObject.
        /// </summary>
        public static void DontDestroyOnLoad(Object target) => ((GameObject)target).kept = true;

        public static T FindObjectOfType<T>() where T : Object =>
            GameObject.Active().SelectMany(o => o.components).OfType<T>().FirstOrDefault();
    }

    public sealed class GameObject : Object
    {
        internal static readonly List<GameObject> all = new List<GameObject>();
        internal readonly List<Component> components = new List<Component>();
        internal readonly List<GameObject> children = new List<GameObject>();
        internal GameObject parent;
        internal bool kept;

        public GameObject(string name)
        {
            this.name = name;
            all.Add(this);
            AddComponent<Transform>();
        }

        /// <summary>
        /// Any tag is accepted here, unlike Unity, which throws when a tag that is not defined in
        /// the project is set.
        /// </summary>
        public string tag { get; set; } = "Untagged";

        public Transform transform { get; private set; }

        public bool activeSelf { get; private set; } = true;

        public bool activeInHierarchy => activeSelf && (parent == null || parent.activeInHierarchy);

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        Component AddComponent(Type type)
        {
            foreach (RequireComponent required in type.GetCustomAttributes(typeof(RequireComponent), true))
            {
                if (!components.Any(required.m_Type0.IsInstanceOfType))
                    AddComponent(required.m_Type0);
            }
            var component = (Component)Activator.CreateInstance(type, true);
            component.gameObject = this;
            if (component is Transform newTransform)
            {
                // A RectTransform takes the place of the plain Transform.
                if (transform != null)
                {
                    newTransform.localPosition = transform.localPosition;
                    newTransform.localScale = transform.localScale;
                    newTransform.eulerAngles = transform.eulerAngles;
                    components.Remove(transform);
                }
                transform = newTransform;
            }
            components.Add(component);
            if (activeInHierarchy && component is MonoBehaviour behaviour)
                behaviour.Wake();
            return component;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

        /// <summary>
        /// No OnEnable or OnDisable is ever sent here; only the first Awake runs. Unity sends those
        /// messages whenever an object turns active or inactive.
        /// </summary>
        public void SetActive(bool value)
        {
            activeSelf = value;
            if (activeInHierarchy)
                Wake();
        }

        // Awake for every behaviour not yet woken, a parent's components before its children's.
        internal void Wake()
        {
            foreach (var behaviour in components.OfType<MonoBehaviour>().ToList())
                behaviour.Wake();
            foreach (var child in children.Where(c => c.activeSelf).ToList())
                child.Wake();
        }

        public static GameObject FindGameObjectWithTag(string tag) => Active().FirstOrDefault(o => o.tag == tag);

        internal static List<GameObject> Active() => all.Where(o => o.activeInHierarchy).ToList();
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }

        public Transform transform => gameObject.transform;

        public T GetComponent<T>() => gameObject.GetComponent<T>();

        public T[] GetComponentsInChildren<T>() => Tree(gameObject).SelectMany(o => o.components.OfType<T>()).ToArray();

        static IEnumerable<GameObject> Tree(GameObject o) =>
            o.activeInHierarchy ? o.children.SelectMany(Tree).Prepend(o) : Enumerable.Empty<GameObject>();
    }

    public class Behaviour : Component
    {
        public bool enabled { get; set; } = true;
    }

    public class MonoBehaviour : Behaviour
    {
        static readonly Dictionary<(Type, string), MethodInfo> messages = new Dictionary<(Type, string), MethodInfo>();
        bool awake, started;

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            var coroutine = new Coroutine { owner = this, routine = routine };
            Engine.coroutines.Add(coroutine);
            Engine.Step(coroutine);
            return coroutine;
        }

        // Only the behaviour that started a coroutine can stop it.
        public void StopCoroutine(Coroutine routine)
        {
            if (routine != null && routine.owner == this)
                Engine.coroutines.Remove(routine);
        }

        public void StopAllCoroutines() => Engine.coroutines.RemoveAll(c => c.owner == this);

        internal void Wake()
        {
            if (!awake)
            {
                awake = true;
                Send("Awake");
            }
        }

        internal void Tick()
        {
            if (!started)
            {
                started = true;
                Send("Start");
            }
            Send("Update");
        }

        internal void Destroyed()
        {
            if (awake)
                Send("OnDestroy");
            StopAllCoroutines();
        }

        // A message is found by name on the class or its bases, whatever its access.
        void Send(string message)
        {
            var key = (GetType(), message);
            if (!messages.TryGetValue(key, out var method))
            {
                const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
                for (var type = GetType(); method == null && type != null; type = type.BaseType)
                    method = type.GetMethod(message, flags, null, Type.EmptyTypes, null);
                messages[key] = method;
            }
            if (method != null)
                ((Action)Delegate.CreateDelegate(typeof(Action), this, method))();
        }
    }

    public class Transform : Component
    {
        public Vector3 localPosition { get; set; }

        public Vector3 localScale { get; set; } = Vector3.one;

        public Vector3 eulerAngles { get; set; }

        public Transform parent
        {
            get => gameObject.parent?.transform;
            // The local position is kept as it was, unlike Unity's parent setter, which keeps the
            // world position and changes the local one.
            set
            {
                gameObject.parent?.children.Remove(gameObject);
                gameObject.parent = value?.gameObject;
                value?.gameObject.children.Add(gameObject);
                if (gameObject.activeInHierarchy)
                    gameObject.Wake();
            }
        }

        public void Rotate(Vector3 eulers)
        {
            var e = eulerAngles + eulers;
            eulerAngles = new Vector3(Wrap(e.x), Wrap(e.y), Wrap(e.z));
        }

        static float Wrap(float angle) => (angle % 360 + 360) % 360;

        /// <summary>
        /// Only direct children are matched, by whole name; Unity's Find also accepts a
        /// slash-separated path.
        /// </summary>
        public Transform Find(string name) => gameObject.children.FirstOrDefault(c => c.name == name)?.transform;
    }

    public sealed class RectTransform : Transform
    {
        public Vector2 sizeDelta { get; set; }

        /// <summary>
        /// The size here is always sizeDelta around a centered pivot. In Unity, rect depends on
        /// anchors and pivot, and equals sizeDelta only when the anchors meet.
        /// </summary>
        public Rect rect => new Rect(-sizeDelta.x / 2, -sizeDelta.y / 2, sizeDelta.x, sizeDelta.y);
    }

    public struct Vector2
    {
        public float x, y;

        public Vector2(float x, float y)
        {
            this.x = x;
            this.y = y;
        }

        public static Vector2 zero => new Vector2(0, 0);

        public static bool operator ==(Vector2 a, Vector2 b) => a.x == b.x && a.y == b.y;

        public static bool operator !=(Vector2 a, Vector2 b) => !(a == b);
    }

    public struct Vector3
    {
        public float x, y, z;

        public Vector3(float x, float y, float z = 0)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public static Vector3 zero => new Vector3(0, 0, 0);
        public static Vector3 one => new Vector3(1, 1, 1);
        public static Vector3 forward => new Vector3(0, 0, 1);
        public static Vector3 back => new Vector3(0, 0, -1);

        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
        public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);
        /// <summary>
        /// An exact comparison, unlike Unity, whose == treats vectors closer than about 1e-5 as
        /// equal.
        /// </summary>
        public static bool operator ==(Vector3 a, Vector3 b) => a.x == b.x && a.y == b.y && a.z == b.z;
        public static bool operator !=(Vector3 a, Vector3 b) => !(a == b);

        public override string ToString() => string.Format("({0:0.##}, {1:0.##}, {2:0.##})", x, y, z);
    }

    public struct Rect
    {
        public float x, y, width, height;

        public Rect(float x, float y, float width, float height)
        {
            this.x = x;
            this.y = y;
            this.width = width;
            this.height = height;
        }

        public Vector2 size
        {
            get => new Vector2(width, height);
            set
            {
                width = value.x;
                height = value.y;
            }
        }
    }

    public struct Color
    {
        public float r, g, b, a;

        public Color(float r, float g, float b, float a)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }

        public static Color white => new Color(1, 1, 1, 1);
    }

    public static class Mathf
    {
        public static float Max(float a, float b) => Math.Max(a, b);
        public static float Min(float a, float b) => Math.Min(a, b);
    }

    public static class Time
    {
        public static float time { get; internal set; }
        public static float deltaTime { get; internal set; }
    }

    public enum DeviceOrientation { Portrait, LandscapeLeft }

    public static class Input
    {
        // The device is turned the way its screen is.
        public static DeviceOrientation deviceOrientation =>
            Screen.width > Screen.height ? DeviceOrientation.LandscapeLeft : DeviceOrientation.Portrait;
    }

    public static class Screen
    {
        public static int width { get; private set; } = 1080;
        public static int height { get; private set; } = 1920;

        public static void SetResolution(int width, int height, bool fullscreen)
        {
            Screen.width = width;
            Screen.height = height;
        }
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
    }

    public sealed class Camera : Behaviour
    {
        public static Camera main => GameObject.Active().Where(o => o.tag == "MainCamera")
            .Select(o => o.GetComponent<Camera>()).FirstOrDefault(c => c != null && c.enabled);
    }

    public sealed class Canvas : Behaviour
    {
        public Camera worldCamera { get; set; }
    }

    // Missing art: a blank placeholder with a size.
    public sealed class Sprite : Object
    {
        /// <summary>
        /// Unity's Sprite has no public constructor; there, sprites come from Sprite.Create.
        /// </summary>
        public Sprite(float width, float height) => rect = new Rect(0, 0, width, height);

        public Rect rect { get; }
    }

    public sealed class AudioClip : Object { }

    // The sound device: it writes the clip's name to the log.
    public sealed class AudioSource : Behaviour
    {
        public void PlayOneShot(AudioClip clip) => Debug.Log("sound: " + clip.name);
    }

    public sealed class Coroutine
    {
        internal MonoBehaviour owner;
        internal IEnumerator routine;
        internal float resumeAt;
    }

    public sealed class WaitForEndOfFrame { }

    public sealed class WaitForSeconds
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds) => this.seconds = seconds;
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute { }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class RequireComponent : Attribute
    {
        public Type m_Type0;

        public RequireComponent(Type requiredComponent) => m_Type0 = requiredComponent;
    }

    /// <summary>
    /// The host's part of the engine: runs frames, about 60 a second on the real clock, and loads
    /// a scene.
    /// </summary>
    public static class Engine
    {
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        internal static readonly List<GameObject> destroyQueue = new List<GameObject>();
        static readonly Stopwatch clock = Stopwatch.StartNew();

        /// <summary>
        /// Runs frames for that many seconds of real time, at least one.
        /// </summary>
        public static void Run(float seconds)
        {
            var end = clock.Elapsed.TotalSeconds + seconds;
            do
            {
                Thread.Sleep(16);
                Frame();
            }
            while (clock.Elapsed.TotalSeconds < end);
        }

        static void Frame()
        {
            var now = (float)clock.Elapsed.TotalSeconds;
            Time.deltaTime = now - Time.time;
            Time.time = now;
            foreach (var behaviour in GameObject.Active().SelectMany(o => o.components).OfType<MonoBehaviour>().ToList())
            {
                if (behaviour.enabled && behaviour.gameObject.activeInHierarchy)
                    behaviour.Tick();
            }
            // Coroutines resume after the updates of the same frame, so one started in Update that
            // yields null is stepped again at once. WaitForEndOfFrame or a yielded coroutine only
            // waits until the next frame. Unity instead resumes yield null in the next frame,
            // waits for a yielded coroutine to finish, and stops coroutines when their object is
            // deactivated, which this loop does not check.
            foreach (var coroutine in coroutines.ToList())
            {
                if (coroutines.Contains(coroutine) && Time.time >= coroutine.resumeAt)
                    Step(coroutine);
            }
            while (destroyQueue.Count > 0)
            {
                var o = destroyQueue[0];
                destroyQueue.RemoveAt(0);
                DestroyNow(o);
            }
        }

        internal static void Step(Coroutine coroutine)
        {
            if (!coroutine.routine.MoveNext())
                coroutines.Remove(coroutine);
            else
                coroutine.resumeAt = coroutine.routine.Current is WaitForSeconds wait ? Time.time + wait.seconds : 0;
        }

        static void DestroyNow(GameObject o)
        {
            if (o.destroyed)
                return;
            foreach (var behaviour in o.components.OfType<MonoBehaviour>().ToList())
                behaviour.Destroyed();
            foreach (var child in o.children.ToList())
                DestroyNow(child);
            o.parent?.children.Remove(o);
            o.destroyed = true;
            o.components.ForEach(c => c.destroyed = true);
            GameObject.all.Remove(o);
        }

        /// <summary>
        /// Destroys every root object that DontDestroyOnLoad does not keep; the host then builds
        /// the new scene.
        /// </summary>
        public static void LoadScene()
        {
            foreach (var o in GameObject.all.Where(o => o.parent == null && !o.kept).ToList())
                DestroyNow(o);
        }
    }
}
