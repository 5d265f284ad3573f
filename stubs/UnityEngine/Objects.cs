// Stand-in for the Unity engine (not Unity itself): objects, components, SendMessage and
// coroutines, with only the members that the game's scripts call.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public enum HideFlags { None, HideAndDontSave }

    public class Object
    {
        public string name;
        public HideFlags hideFlags;

        public static implicit operator bool(Object o) { return !ReferenceEquals(o, null); }

        // Level loads destroy nothing here (there are no scenes), so every object already stays.
        public static void DontDestroyOnLoad(Object target) { }
    }

    public class GameObject : Object
    {
        internal static readonly List<GameObject> live = new List<GameObject>();
        private readonly List<Component> components = new List<Component>();

        public GameObject(string name)
        {
            this.name = name;
            AddComponent<Transform>();
            live.Add(this);
        }

        public Transform transform { get { return GetComponent<Transform>(); } }

        public T AddComponent<T>() where T : Component, new()
        {
            T c = new T();
            c.gameObject = this;
            components.Add(c);
            return c;
        }

        public T GetComponent<T>() { return components.OfType<T>().FirstOrDefault(); }
        public T[] GetComponents<T>() { return components.OfType<T>().ToArray(); }

        /// <summary>Calls the method of that name, public or private, on each component.</summary>
        public void SendMessage(string methodName, object value = null)
        {
            foreach (Component c in components.ToArray())
            {
                MethodInfo m = c.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                    .FirstOrDefault(x => x.Name == methodName && x.GetParameters().Length == (value == null ? 0 : 1));
                if (m != null) Engine.Call(m, c, value == null ? null : new[] { value });
            }
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform { get { return gameObject.transform; } }
        public AudioSource audio { get { return gameObject.GetComponent<AudioSource>(); } }
        public T GetComponent<T>() { return gameObject.GetComponent<T>(); }
        public void SendMessage(string methodName, object value = null) { gameObject.SendMessage(methodName, value); }
    }

    public class Transform : Component { }

    public class MonoBehaviour : Component
    {
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            Coroutine c = new Coroutine(routine);
            if (c.Step()) Engine.routines.Add(c);
            return c;
        }
    }

    public sealed class Coroutine
    {
        private readonly IEnumerator routine;
        private float resumeAt;

        internal Coroutine(IEnumerator routine) { this.routine = routine; }

        internal bool Due { get { return Time.time >= resumeAt; } }

        /// <summary>Runs the routine up to its next yield; false once it has ended.</summary>
        internal bool Step()
        {
            if (!routine.MoveNext()) return false;
            WaitForSeconds wait = routine.Current as WaitForSeconds;
            resumeAt = wait != null ? Time.time + wait.seconds : float.NegativeInfinity;
            return true;
        }
    }

    public sealed class WaitForSeconds
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    /// <summary>
    /// The host loop: the engine's part of a frame, which an example or a test calls.
    /// </summary>
    public static class Engine
    {
        internal static readonly List<Coroutine> routines = new List<Coroutine>();
        private static readonly System.Diagnostics.Stopwatch clock = System.Diagnostics.Stopwatch.StartNew();
        private static double lastFrame;

        /// <summary>Runs one frame: advances Time, then resumes every routine that is due.</summary>
        public static void Frame()
        {
            if (Application.targetFrameRate > 0)
            {
                double wait = lastFrame + 1.0 / Application.targetFrameRate - clock.Elapsed.TotalSeconds;
                if (wait > 0) System.Threading.Thread.Sleep(TimeSpan.FromSeconds(wait));
            }
            double now = clock.Elapsed.TotalSeconds;
            Time.deltaTime = (float)(now - lastFrame) * Time.timeScale;
            Time.time += Time.deltaTime;
            lastFrame = now;
            foreach (Coroutine c in routines.ToArray())
            {
                if (c.Due && !c.Step()) routines.Remove(c);
            }
        }

        /// <summary>Calls a script's method as the engine does: what it throws reaches the caller as is.</summary>
        internal static object Call(MethodInfo method, object target, object[] args)
        {
            try { return method.Invoke(target, args); }
            catch (TargetInvocationException e) { System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw(); throw; }
        }

        /// <summary>Drops every object and routine and restarts the clock, as a fresh start of the program.</summary>
        public static void Reset()
        {
            GameObject.live.Clear();
            routines.Clear();
            Time.time = 0;
            Time.deltaTime = 0;
            Time.timeScale = 1;
            lastFrame = clock.Elapsed.TotalSeconds;
            Application.loadedLevelName = null;
        }
    }

    [AttributeUsage(AttributeTargets.Method)]
    public class RPC : Attribute { }
}
