// Stand-in of the Unity engine, for running the game's scripts without Unity: MonoBehaviour, its messages and coroutines.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class MonoBehaviour : Behaviour
    {
        internal bool awoken, started;
        static readonly Dictionary<(Type, string), MethodInfo> _methods = new Dictionary<(Type, string), MethodInfo>();

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (!gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the game object '" + name + "' is inactive!");
                return null;
            }
            var coroutine = new Coroutine(this, routine);
            coroutine.Step();
            if (!coroutine.done) PlayerLoop.coroutines.Add(coroutine);
            return coroutine;
        }

        public void Invoke(string methodName, float time)
        {
            PlayerLoop.After(time, this, methodName, () => Call(methodName));
        }

        public void CancelInvoke() { PlayerLoop.timers.RemoveAll(t => t.owner == this); }
        public void CancelInvoke(string methodName) { PlayerLoop.timers.RemoveAll(t => t.owner == this && t.tag == methodName); }

        /// <summary>Calls a message method by name, as Unity does; an exception is logged and stops only this call.</summary>
        internal bool Call(string methodName, object arg = null)
        {
            var key = (GetType(), methodName);
            if (!_methods.TryGetValue(key, out MethodInfo method))
            {
                for (Type t = GetType(); method == null && t != typeof(MonoBehaviour); t = t.BaseType)
                    method = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                        .FirstOrDefault(m => m.Name == methodName && m.GetParameters().Length <= 1);
                _methods[key] = method;
            }
            if (method == null) return false;
            try
            {
                object[] args = method.GetParameters().Length == 0 ? null : new[] { arg };
                object result = method.Invoke(this, args);
                if (result is IEnumerator routine) StartCoroutine(routine);
            }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
            return true;
        }

        internal void Wake()
        {
            if (destroyed) return;
            if (!awoken) { awoken = true; Call("Awake"); }
            if (enabled && gameObject.activeInHierarchy && !destroyed) Call("OnEnable");
        }

        internal void Disable()
        {
            if (awoken && enabled) Call("OnDisable");
            PlayerLoop.coroutines.RemoveAll(c => c.owner == this);
        }

        internal override void OnCloned()
        {
            awoken = started = false;
        }
    }

    public class YieldInstruction { }

    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour owner;
        readonly Stack<IEnumerator> _stack = new Stack<IEnumerator>();
        object _waitFor;
        float _resumeAt;
        internal bool done;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine) { this.owner = owner; _stack.Push(routine); }

        internal bool Ready
        {
            get
            {
                if (Time.time < _resumeAt) return false;
                switch (_waitFor)
                {
                    case Coroutine c: return c.done;
                    case WWW w: return w.isDone;
                    case AsyncOperation a: return a.isDone;
                    default: return true;
                }
            }
        }

        /// <summary>Runs the routine to its next yield: null waits a frame, WaitForSeconds simulated time, WWW its request, a nested routine its end.</summary>
        internal void Step()
        {
            _waitFor = null;
            while (_stack.Count > 0)
            {
                IEnumerator top = _stack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception e) { Debug.LogException(e); break; }
                if (!more) { _stack.Pop(); continue; }
                switch (top.Current)
                {
                    case IEnumerator nested: _stack.Push(nested); continue;
                    case WaitForSeconds w: _resumeAt = Time.time + w.seconds; return;
                    // WaitForSecondsRealtime counts the simulated Time.time here, the same clock
                    // as WaitForSeconds. Unity waits on real elapsed time for it instead.
                    case WaitForSecondsRealtime w: _resumeAt = Time.time + w.seconds; return;
                    case YieldInstruction y: _waitFor = y; return;
                    default: return;
                }
            }
            done = true;
        }
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public sealed class WaitForSecondsRealtime : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSecondsRealtime(float time) { seconds = time; }
    }

    public class AsyncOperation : YieldInstruction
    {
        public bool isDone { get; internal set; }
        public bool allowSceneActivation { get; set; } = true;
    }

    /// <summary>Simulated time: each frame lasts a fixed deltaTime.</summary>
    public static class Time
    {
        /// <summary>
        /// In this stub deltaTime is always the fixed FrameTime, 1/30 of a second each frame. In
        /// Unity it is the measured length of the last frame.
        /// </summary>
        public static float deltaTime { get { return PlayerLoop.FrameTime; } }
        public static float time { get; internal set; }
    }

    /// <summary>
    /// The stand-in's own API, for the host and the tests: runs frames as the Unity player does.
    /// Each frame: Start of new behaviours, Update, due Invoke/iTween/Destroy timers, coroutines,
    /// LateUpdate; at its end, deferred destroys and then scene loads.
    /// </summary>
    public static class PlayerLoop
    {
        public const float FrameTime = 1f / 30;

        internal sealed class Timer { public float at; public Object owner; public string tag; public Action action; }

        internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        internal static readonly List<Timer> timers = new List<Timer>();
        static readonly List<GameObject> _roots = new List<GameObject>();
        static readonly List<Object> _toDestroy = new List<Object>();

        /// <summary>True once the game has called Application.Quit.</summary>
        public static bool QuitRequested { get; internal set; }

        public static void RunFrame()
        {
            Time.time += FrameTime;
            Input.NextFrame();
            var live = behaviours.ToList();
            foreach (var b in live)
                if (b.isActiveAndEnabled && !b.started && !b.destroyed) { b.started = true; b.Call("Start"); }
            foreach (var b in live)
                if (b.isActiveAndEnabled && b.started && !b.destroyed) b.Call("Update");
            foreach (var t in timers.Where(t => t.at <= Time.time).ToList())
            {
                timers.Remove(t);
                if (!(t.owner is null) && t.owner.destroyed) continue;
                try { t.action(); } catch (Exception e) { Debug.LogException(e); }
            }
            foreach (var c in coroutines.ToList())
            {
                if (c.done || c.owner.destroyed || !c.owner.gameObject.activeInHierarchy) { coroutines.Remove(c); continue; }
                if (c.Ready) c.Step();
                if (c.done) coroutines.Remove(c);
            }
            foreach (var b in live)
                if (b.isActiveAndEnabled && b.started && !b.destroyed) b.Call("LateUpdate");
            var doomed = _toDestroy.ToList();
            _toDestroy.Clear();
            foreach (var o in doomed) DestroyNow(o);
            SceneManagement.SceneManager.EndOfFrame();
        }

        /// <summary>Runs frames for that many simulated seconds, or until the game quits.</summary>
        public static void RunFor(float seconds)
        {
            float end = Time.time + seconds;
            while (Time.time < end && !QuitRequested) RunFrame();
        }

        /// <summary>Destroys every object and clears timers and time, as a fresh start of the player.</summary>
        public static void Reset()
        {
            foreach (var g in _roots.ToList()) DestroyNow(g);
            behaviours.Clear(); coroutines.Clear(); timers.Clear(); _toDestroy.Clear();
            SceneManagement.SceneManager.Reset();
            Input.Reset();
            Time.time = 0;
            QuitRequested = false;
        }

        internal static IEnumerable<GameObject> Roots() { return _roots.ToList(); }
        internal static void AddRoot(GameObject g) { if (!_roots.Contains(g)) _roots.Add(g); g.sceneName ??= SceneManagement.SceneManager.TargetScene; }
        internal static void RemoveRoot(GameObject g) { _roots.Remove(g); }

        internal static void After(float seconds, Object owner, string tag, Action action)
        {
            timers.Add(new Timer { at = Time.time + seconds, owner = owner, tag = tag, action = action });
        }

        internal static void Destroy(Object obj, float t)
        {
            if (obj is null) return;
            if (t > 0) After(t, null, "Destroy", () => DestroyNow(obj));
            else if (!_toDestroy.Contains(obj)) _toDestroy.Add(obj);
        }

        /// <summary>OnDisable and OnDestroy for the behaviours, then the object leaves the tree.</summary>
        internal static void DestroyNow(Object obj)
        {
            if (obj.destroyed) return;
            if (obj is GameObject g)
            {
                var all = g.transform.Behaviours().ToList();
                foreach (var b in all) if (b.gameObject.activeInHierarchy) b.Disable();
                foreach (var b in all) if (b.awoken) b.Call("OnDestroy");
                foreach (var t in g.transform.Tree().ToList())
                {
                    foreach (var c in t.gameObject.components) c.destroyed = true;
                    t.gameObject.destroyed = true;
                    _roots.Remove(t.gameObject);
                }
                behaviours.RemoveAll(b => b.destroyed);
                g.transform.parent?.Detach(g.transform);
            }
            else if (obj is Component c && !(c is Transform))
            {
                if (c is MonoBehaviour b)
                {
                    if (b.gameObject.activeInHierarchy) b.Disable();
                    if (b.awoken) b.Call("OnDestroy");
                    behaviours.Remove(b);
                }
                c.gameObject.components.Remove(c);
                c.destroyed = true;
            }
            else obj.destroyed = true;
        }
    }
}
