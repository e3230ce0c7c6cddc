// Stand-in for UnityEngine's object model (Object, GameObject, Component, MonoBehaviour, Transform), Time, Debug and Application.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public partial class Object
    {
        public string name;
        public static implicit operator bool(Object o) => !ReferenceEquals(o, null);
        /// <summary>
        /// Does nothing here, and the bool conversion above checks only for null, so an object
        /// passed to Destroy still tests true, whereas in Unity a destroyed object tests false.
        /// </summary>
        public static void Destroy(Object o) { }
        public static void DontDestroyOnLoad(Object o) { }
        private static int nextInstanceId = 1;
        private int instanceId;
        public int GetInstanceID() => instanceId != 0 ? instanceId : instanceId = nextInstanceId++;
        public override string ToString() => name ?? GetType().Name;
    }

    public partial class GameObject : Object
    {
        private readonly List<Component> components = new List<Component>();
        public GameObject() { AddComponent<Transform>(); }
        public GameObject(string name) : this() { this.name = name; }
        public Transform transform => GetComponent<Transform>();
        public T AddComponent<T>() where T : Component, new() => (T)AddComponent(typeof(T));
        public Component AddComponent(Type type)
        {
            Component c = (Component)Activator.CreateInstance(type);
            c.gameObject = this;
            components.Add(c);
            if (c is MonoBehaviour mb) mb.Start_Internal();
            return c;
        }
        public T GetComponent<T>() where T : class { foreach (Component c in components) if (c is T t) return t; return null; }
        public IEnumerable<Component> Components => components;
        /// <summary>Calls the method of this name, with these arguments, on each behaviour that has one, as the engine sends its frame messages.</summary>
        public void SendMessage(string methodName, params object[] args)
        {
            foreach (Component c in components.ToArray()) (c as MonoBehaviour)?.Invoke(methodName, args);
        }
        public static GameObject CreatePrimitive(PrimitiveType type)
        {
            GameObject go = new GameObject(type.ToString());
            go.AddComponent<MeshRenderer>();
            return go;
        }
    }

    public partial class Component : Object
    {
        public GameObject gameObject;
        public Transform transform => gameObject?.transform;
        public T GetComponent<T>() where T : class => gameObject?.GetComponent<T>();
    }

    public partial class Transform : Component
    {
        public Vector3 position;
        public Quaternion rotation = Quaternion.identity;
        public Vector3 localScale = Vector3.one;
    }

    public partial class Behaviour : Component
    {
        public bool enabled = true;
    }

    /// <summary>Awake runs when the component is added; the host's frame loop calls Update and OnGUI by name.</summary>
    public partial class MonoBehaviour : Behaviour
    {
        internal void Start_Internal() => Invoke("Awake");
        public void Invoke(string method, params object[] args)
        {
            var m = GetType().GetMethod(method, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic);
            m?.Invoke(this, args);
        }
    }

    public static partial class Time
    {
        public static float realtimeSinceStartup => (float)(DateTime.UtcNow - start).TotalSeconds + realtimeAdded;
        /// <summary>Seconds a run adds to the real clock, to step past real-time throttles.</summary>
        public static float realtimeAdded;
        private static readonly DateTime start = DateTime.UtcNow;
        public static int frameCount;
        public static float deltaTime = 1f / 60f;
        public static float time;
        public static float timeScale = 1f;
        public static float unscaledDeltaTime = 1f / 60f;
    }

    public static partial class Debug
    {
        public static readonly List<string> Messages = new List<string>();
        public static void Log(object m) { Messages.Add(m?.ToString()); Console.WriteLine(m); }
        public static void LogWarning(object m) => Log(m);
        public static void LogError(object m) => Log(m);
    }

    public enum RuntimePlatform { WindowsPlayer, OSXPlayer, LinuxPlayer, WindowsEditor, OSXEditor, LinuxEditor }

    public static partial class Application
    {
        /// <summary>
        /// Always reports LinuxPlayer here, whatever the machine, whereas Unity reports the
        /// platform the player actually runs on.
        /// </summary>
        public static RuntimePlatform platform => RuntimePlatform.LinuxPlayer;
        public static string dataPath => AppContext.BaseDirectory;
        public static string persistentDataPath => System.IO.Path.GetTempPath();
        public static bool isPlaying = true;
    }

    public partial class Camera : Behaviour
    {
        public static Camera main;
        public float orthographicSize = 20f;
    }

    public static partial class Screen
    {
        public static int width = 1920;
        public static int height = 1080;
    }
}
