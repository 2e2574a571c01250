// A stand-in for the Unity engine, written for this project: time, input, the log, screen, sound
// and the frame loop. Host is the engine's own part that the example (the host) drives.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum KeyCode
    {
        Space,
        Escape,
        M,
        UpArrow,
        DownArrow,
        LeftArrow,
        RightArrow,
    }

    public static class Time
    {
        public static float time { get; internal set; }
        public static float deltaTime { get; internal set; }
    }

    public static class Input
    {
        internal static HashSet<KeyCode> held = new HashSet<KeyCode>();
        internal static HashSet<KeyCode> heldBefore = new HashSet<KeyCode>();

        public static bool GetKeyDown(KeyCode key) => held.Contains(key) && !heldBefore.Contains(key);
        public static bool GetKeyUp(KeyCode key) => !held.Contains(key) && heldBefore.Contains(key);

        /// <summary>
        /// The arrow keys, as Unity's default axes: -1, 0 or 1.
        /// </summary>
        public static float GetAxisRaw(string axisName) => axisName == "Horizontal"
            ? Axis(KeyCode.RightArrow, KeyCode.LeftArrow)
            : Axis(KeyCode.UpArrow, KeyCode.DownArrow);

        private static float Axis(KeyCode positive, KeyCode negative) =>
            (held.Contains(positive) ? 1 : 0) - (held.Contains(negative) ? 1 : 0);
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
    }

    public static class Screen
    {
        public static bool showCursor = true;
    }

    public static class AudioListener
    {
        public static float volume = 1;
    }

    public static class Application
    {
        public static void Quit() => Host.Quitting = true;
    }

    /// <summary>
    /// The engine's loop: the scene's root objects, the keys the host holds, and one frame at a time.
    /// </summary>
    public static class Host
    {
        internal static readonly List<GameObject> Roots = new List<GameObject>();
        internal static readonly List<Object> ToDestroy = new List<Object>();
        internal static bool Quitting;

        /// <summary>
        /// The keys held down from the next frame on.
        /// </summary>
        public static readonly HashSet<KeyCode> Keys = new HashSet<KeyCode>();

        /// <summary>
        /// False once Application.Quit has ended the frames.
        /// </summary>
        public static bool Running { get; private set; } = true;

        /// <summary>
        /// An object kept out of the scene until it is instantiated.
        /// </summary>
        public static GameObject Prefab(string name) => new GameObject(name, false);

        /// <summary>
        /// Starts the scripts that have not started, then updates them all and runs their
        /// coroutines; destroys what was destroyed during the frame; quits if asked to.
        /// </summary>
        public static void Frame(float deltaTime)
        {
            Time.deltaTime = deltaTime;
            Time.time += deltaTime;
            Input.heldBefore = Input.held;
            Input.held = new HashSet<KeyCode>(Keys);

            var scripts = Scripts();
            foreach (var s in scripts.Where(s => !s.started))
            {
                s.started = true;
                s.Call("Start");
            }
            foreach (var s in scripts.Where(s => !s.destroyed))
                s.Call("Update");
            foreach (var s in scripts)
                s.RunCoroutines();

            foreach (var obj in ToDestroy.ToArray())
                Object.DestroyImmediate(obj);
            ToDestroy.Clear();

            if (Quitting && Running)
            {
                foreach (var s in Scripts())
                    s.Call("OnApplicationQuit");
                Running = false;
            }
        }

        private static List<MonoBehaviour> Scripts() =>
            GameObject.Scene().SelectMany(go => go.components.OfType<MonoBehaviour>()).ToList();

        /// <summary>
        /// Runs a script's code; an exception is printed and the frame goes on, as in the engine.
        /// </summary>
        internal static bool Guard(Func<bool> run)
        {
            try
            {
                return run();
            }
            catch (Exception e)
            {
                Console.WriteLine(e.InnerException ?? e);
                return false;
            }
        }
    }
}
