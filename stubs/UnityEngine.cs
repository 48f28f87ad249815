// Stand-in for the Unity engine, which no registry serves. It plays the engine for one scene:
// objects, their components and the messages Unity sends them, with only the members that
// AdController and its host call. Engine.Frame is the host's call that Unity's player loop makes.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public enum RuntimePlatform
    {
        OSXEditor,
        WindowsEditor,
        LinuxEditor,
        IPhonePlayer,
        Android
    }

    public static class Application
    {
        // Set by the host, as the device or editor would be.
        public static RuntimePlatform platform;
    }

    public static class Time
    {
        public static float deltaTime { get; internal set; }
    }

    public static class Debug
    {
        public static void Log(object message)
        {
            Console.WriteLine(message);
        }
    }

    public static class Random
    {
        private static readonly System.Random generator = new System.Random();

        // The int overload leaves out the maximum.
        public static int Range(int min, int max)
        {
            return generator.Next(min, max);
        }
    }

    public static class PlayerPrefs
    {
        // One "key=value" line a pref, in the working folder, so values outlive the run.
        public const string FileName = "PlayerPrefs.txt";

        private static Dictionary<string, int> Read()
        {
            if (!File.Exists(FileName))
            {
                return new Dictionary<string, int>();
            }
            return File.ReadAllLines(FileName).Select(line => line.Split('='))
                .ToDictionary(pair => pair[0], pair => int.Parse(pair[1]));
        }

        public static int GetInt(string key, int defaultValue)
        {
            return Read().TryGetValue(key, out int value) ? value : defaultValue;
        }

        public static void SetInt(string key, int value)
        {
            Dictionary<string, int> prefs = Read();
            prefs[key] = value;
            File.WriteAllLines(FileName, prefs.Select(pair => pair.Key + "=" + pair.Value));
        }
    }

    public class Object
    {
        internal bool destroyed;

        // As in Unity, a destroyed object compares equal to null.
        public static bool operator ==(Object left, Object right)
        {
            return left is null || left.destroyed ? right is null || right.destroyed : ReferenceEquals(left, right);
        }

        public static bool operator !=(Object left, Object right)
        {
            return !(left == right);
        }

        public override bool Equals(object other)
        {
            return other is Object otherObject && this == otherObject;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        // Unity keeps such objects through scene loads; this stand-in has one scene and never loads another.
        public static void DontDestroyOnLoad(Object target)
        {
        }

        // As in Unity, the object goes when the current frame ends, before the next one starts.
        public static void Destroy(GameObject gameObject)
        {
            Engine.destroying.Add(gameObject);
        }
    }

    public class GameObject : Object
    {
        internal readonly List<MonoBehaviour> components = new List<MonoBehaviour>();

        public string name;

        public GameObject(string name)
        {
            this.name = name;
            Engine.objects.Add(this);
        }

        public static GameObject Find(string name)
        {
            return Engine.objects.Find(gameObject => gameObject.name == name);
        }

        public T AddComponent<T>() where T : MonoBehaviour, new()
        {
            T component = new T { gameObject = this };
            components.Add(component);
            component.Send("Awake");
            component.Send("OnEnable");
            return component;
        }

        public void SendMessage(string methodName, object value)
        {
            foreach (MonoBehaviour component in components.ToList())
            {
                component.Send(methodName, value);
            }
        }
    }

    public class MonoBehaviour : Object
    {
        private bool isEnabled = true;
        internal bool started;
        private readonly List<(string methodName, double dueAt)> invokes = new List<(string, double)>();

        public GameObject gameObject { get; internal set; }

        public bool enabled
        {
            get { return isEnabled; }
            set
            {
                if (value != isEnabled)
                {
                    isEnabled = value;
                    Send(value ? "OnEnable" : "OnDisable");
                }
            }
        }

        public void Invoke(string methodName, float time)
        {
            invokes.Add((methodName, Engine.now + time));
        }

        internal void RunDueInvokes()
        {
            foreach (var call in invokes.Where(call => call.dueAt <= Engine.now).ToList())
            {
                invokes.Remove(call);
                Send(call.methodName);
            }
        }

        // Calls the method of that name, private ones too, when the component has one.
        internal void Send(string methodName, params object[] args)
        {
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
            Type[] types = args.Select(arg => arg.GetType()).ToArray();
            GetType().GetMethod(methodName, flags, null, types, null)?.Invoke(this, args);
        }
    }

    public static class Engine
    {
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly HashSet<GameObject> destroying = new HashSet<GameObject>();
        internal static double now;

        // Ends the last frame: what Destroy was called on gets OnDisable and OnDestroy and is gone.
        private static void DestroyPending()
        {
            foreach (GameObject gameObject in destroying.ToList())
            {
                foreach (MonoBehaviour component in gameObject.components)
                {
                    component.enabled = false;
                    component.Send("OnDestroy");
                    component.destroyed = true;
                }
                // Out of the lists first: Equals treats any two destroyed objects as equal.
                objects.Remove(gameObject);
                destroying.Remove(gameObject);
                gameObject.destroyed = true;
            }
        }

        // One frame of the player loop: Start for new components, due Invokes, then Update.
        public static void Frame(float deltaTime)
        {
            DestroyPending();
            Time.deltaTime = deltaTime;
            now += deltaTime;
            List<MonoBehaviour> components = objects.SelectMany(gameObject => gameObject.components).ToList();
            foreach (MonoBehaviour component in components.Where(component => component.enabled && !component.started))
            {
                component.started = true;
                component.Send("Start");
            }
            components.ForEach(component => component.RunDueInvokes());
            components.Where(component => component.enabled).ToList().ForEach(component => component.Send("Update"));
        }

        // A new scene on a new device: no objects, no game time and no saved prefs.
        public static void Reset()
        {
            objects.ToList().ForEach(Object.Destroy);
            DestroyPending();
            now = 0;
            Time.deltaTime = 0;
            File.Delete(PlayerPrefs.FileName);
        }
    }
}

namespace UnityEngine.UI
{
    public class Text
    {
        public string text { get; set; } = "";
    }
}
