// Stand-in for the Unity engine, which is not rebuilt here: only the members that the game's scripts
// call. The host creates components with GameObject.AddComponent and runs frames with
// MonoBehaviour.RunFrame.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>
    /// A started routine. Yielding null or a number waits a frame; yielding a Coroutine waits until it
    /// has ended.
    /// </summary>
    public class Coroutine
    {
        readonly IEnumerator routine;
        Coroutine waiting;
        internal bool done;

        internal Coroutine(IEnumerator routine)
        {
            this.routine = routine;
        }

        internal void Step()
        {
            if(done || (waiting != null && !waiting.done))
                return;

            try
            {
                done = !routine.MoveNext();
                waiting = done ? null : routine.Current as Coroutine;
            }
            catch(Exception e)
            {
                // As in the engine, a failing routine is logged and stopped.
                done = true;
                Debug.Log(e.GetType().Name + ": " + e.Message);
            }
        }
    }

    public class MonoBehaviour
    {
        static readonly List<Coroutine> running = new List<Coroutine>();

        /// <summary>
        /// Runs the routine at once to its first yield, then one step a frame.
        /// </summary>
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            var coroutine = new Coroutine(routine);
            running.Add(coroutine);
            coroutine.Step();
            return coroutine;
        }

        /// <summary>
        /// Steps every routine started before this frame, in the order they were started, and
        /// returns how many are still running.
        /// </summary>
        public static int RunFrame()
        {
            foreach(var coroutine in running.ToArray())
                coroutine.Step();

            running.RemoveAll(c => c.done);
            return running.Count;
        }
    }

    public class GameObject
    {
        public string name;

        public GameObject(string name)
        {
            this.name = name;
        }

        /// <summary>
        /// Creates the component and calls its Awake, as loading a scene does.
        /// </summary>
        public T AddComponent<T>() where T : MonoBehaviour, new()
        {
            var component = new T();
            typeof(T).GetMethod("Awake", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(component, null);
            return component;
        }
    }

    public static class Debug
    {
        public static void Log(object message)
        {
            Console.WriteLine(message);
        }
    }

    public static class Time
    {
        public static float timeScale = 1f;
    }

    public static class Random
    {
        static readonly System.Random random = new System.Random();

        /// <summary>
        /// From min up to, but not including, max.
        /// </summary>
        public static int Range(int min, int max)
        {
            return random.Next(min, max);
        }
    }

    public class Texture2D
    {
    }

    /// <summary>
    /// Kept in memory for the run.
    /// </summary>
    public static class PlayerPrefs
    {
        static readonly Dictionary<string, string> values = new Dictionary<string, string>();

        public static string GetString(string key, string defaultValue)
        {
            return values.TryGetValue(key, out var value) ? value : defaultValue;
        }

        public static void SetString(string key, string value)
        {
            values[key] = value;
        }
    }

    public enum NetworkReachability
    {
        NotReachable,
        ReachableViaCarrierDataNetwork,
        ReachableViaLocalAreaNetwork
    }

    public static class Application
    {
        public static NetworkReachability internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
    }

    public class TextAsset
    {
        public string text;
    }

    public static class Resources
    {
        /// <summary>
        /// Reads Resources/path.* beside the program, or null when there is no such file.
        /// </summary>
        public static T Load<T>(string path) where T : TextAsset, new()
        {
            var file = Path.Combine(AppContext.BaseDirectory, "Resources", path);
            var found = Directory.Exists(Path.GetDirectoryName(file)) ? Directory.GetFiles(Path.GetDirectoryName(file), Path.GetFileName(file) + ".*").FirstOrDefault() : null;
            if(found == null)
                return null;

            var asset = new T();
            asset.text = File.ReadAllText(found);
            return asset;
        }
    }
}
