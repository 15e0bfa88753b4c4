// Stand-in for the Unity engine's player loop: the host (the player, a test) registers the scene and prefab
// tables, loads the first scene and runs frames. Each frame advances a simulated clock by a fixed deltaTime,
// runs Start, Update, coroutines, LateUpdate and the end-of-frame work, so every run is repeatable.
// Exceptions thrown by the app's code are logged and the frame goes on, as in Unity.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;

namespace UnityEngine
{
    public static class EngineHost
    {
        public const int FramesPerSecond = 30;
        public const float FrameTime = 1f / FramesPerSecond;

        static readonly Dictionary<int, List<GameObject>> s_Roots = new Dictionary<int, List<GameObject>>();
        static readonly List<Component> s_Awake = new List<Component>();
        static readonly List<(float time, Object obj)> s_Destroy = new List<(float, Object)>();
        static readonly List<(float time, Action action)> s_Timers = new List<(float, Action)>();
        static readonly Dictionary<(Type, string), MethodInfo> s_Methods = new Dictionary<(Type, string), MethodInfo>();
        static MainThreadContext s_Context;
        static int s_NextScene = 1;
        static (string name, AsyncOperation op)? s_PendingLoad;

        internal static int ActiveSceneHandle { get; private set; } = 1;
        internal static string ActiveSceneName { get; private set; } = "";
        internal static int MainThreadId { get; private set; }
        /// <summary>Errors and exceptions logged since the last Reset (tests read them).</summary>
        public static List<string> Errors { get; } = new List<string>();
        /// <summary>Set while OnApplicationQuit has run (Application.Quit).</summary>
        public static bool QuitRequested { get; internal set; }

        /// <summary>Clears every object, the clock and the saved state of a previous run, and makes this thread the main thread.</summary>
        public static void Reset(string persistentDataPath)
        {
            foreach (var go in AllSceneObjects().Where(g => g.m_Transform.m_Parent == null).ToList()) DestroyNow(go);
            s_Roots.Clear(); s_Awake.Clear(); s_Destroy.Clear(); s_Timers.Clear(); Errors.Clear();
            Coroutines.Clear();
            SceneBuilder.ClearAssets();
            s_PendingLoad = null;
            ActiveSceneHandle = s_NextScene++;
            ActiveSceneName = "";
            Time.frameCount = 0; QuitRequested = false;
            Random.Reset();
            AudioSource.Played.Clear(); AndroidJavaObject.Calls.Clear(); CameraFeed.Clear(); MicrophoneFeed.Clear(); Application.OpenedUrls.Clear();
            Application.persistentDataPath = persistentDataPath;
            PlayerPrefs.Load();
            MainThreadId = Thread.CurrentThread.ManagedThreadId;
            // Work handed to the pool starts at once, not after the pool's slow growth, so the frame sees it.
            ThreadPool.GetMinThreads(out int workers, out int ports);
            ThreadPool.SetMinThreads(Math.Max(workers, 64), ports);
            s_BusyBaseline = BusyWorkers();
            s_Context = new MainThreadContext();
            SynchronizationContext.SetSynchronizationContext(s_Context);
        }

        /// <summary>Loads a scene at once, outside a frame (the host's first scene).</summary>
        public static void LoadSceneNow(string name) => LoadPending(name, null);

        /// <summary>Runs one frame.</summary>
        public static void Frame()
        {
            s_BusyBaseline = Math.Min(s_BusyBaseline, BusyWorkers());
            Time.frameCount++;
            RunStarts();
            foreach (var c in s_Awake.ToArray()) if (Updatable(c)) Call(c, "Update");
            s_Context.Pump();
            foreach (var t in s_Timers.Where(t => t.time <= Time.time + 1e-4f).ToList()) { s_Timers.Remove(t); Guard(t.action); }
            Coroutines.Step(Coroutines.When.Update);
            foreach (var c in s_Awake.ToArray()) if (Updatable(c)) Call(c, "LateUpdate");
            Coroutines.Step(Coroutines.When.EndOfFrame);
            foreach (var d in s_Destroy.Where(d => d.time <= Time.time).ToList()) { s_Destroy.Remove(d); DestroyNow(d.obj); }
            if (s_PendingLoad is { } load) { s_PendingLoad = null; LoadPending(load.name, load.op); }
            WaitForBackgroundWork();
        }

        static int s_BusyBaseline;
        // Mono's pool lists the work queued and not yet started (a BeginInvoke as well).
        static readonly System.Reflection.MethodInfo s_QueuedWork =
            typeof(ThreadPool).GetMethod("GetQueuedWorkItems", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static);
        static bool WorkQueued() => s_QueuedWork != null && ((System.Collections.IEnumerable)s_QueuedWork.Invoke(null, null)).GetEnumerator().MoveNext();
        static int BusyWorkers()
        {
            ThreadPool.GetAvailableThreads(out int available, out _);
            ThreadPool.GetMaxThreads(out int max, out _);
            return max - available;
        }

        /// <summary>
        /// Work the app handed to the thread pool (a QR decode on BeginInvoke, a file task) finishes within the
        /// frame that started it, as on a fast device, so a run doesn't depend on the host's speed. Work that
        /// outlasts ten seconds is left to run on.
        /// </summary>
        static void WaitForBackgroundWork()
        {
            Thread.Yield();
            var watch = System.Diagnostics.Stopwatch.StartNew();
            int busy = BusyWorkers();
            // Threads busy when the run began may end since: the baseline follows them down.
            s_BusyBaseline = Math.Min(s_BusyBaseline, busy);
            while (WorkQueued() || busy > s_BusyBaseline)
            {
                if (watch.ElapsedMilliseconds > 10000) { s_BusyBaseline = busy; return; }
                Thread.Sleep(1);
                busy = BusyWorkers();
            }
        }

        /// <summary>Runs frames for a span of simulated seconds.</summary>
        public static void Run(float seconds)
        {
            int frames = Mathf.Max(1, (int)Math.Round(seconds / FrameTime));
            for (int i = 0; i < frames && !QuitRequested; i++) Frame();
        }

        /// <summary>Sends OnApplicationPause to every live behaviour, as the OS does when the app goes to the background.</summary>
        public static void Pause(bool paused) { foreach (var c in s_Awake.ToArray()) if (Object.IsAlive(c)) Call(c, "OnApplicationPause", paused); }

        internal static void Quit()
        {
            foreach (var c in s_Awake.ToArray()) if (Object.IsAlive(c)) Call(c, "OnApplicationQuit");
            QuitRequested = true;
        }

        internal static void After(float seconds, Action action) => s_Timers.Add((Time.time + seconds, action));

        static bool Updatable(Component c) => c is Behaviour b && Object.IsAlive(b) && b.m_Started && b.m_Enabled && b.gameObject.activeInHierarchy;

        static void RunStarts()
        {
            for (int guard = 0; guard < 10; guard++)
            {
                var pending = s_Awake.Where(c => c is Behaviour b && !b.m_Started && Updatable2(b)).Cast<Behaviour>().ToList();
                if (pending.Count == 0) return;
                foreach (var b in pending)
                {
                    if (b.m_Started || !Updatable2(b)) continue;
                    b.m_Started = true;
                    Call(b, "Start");
                }
            }
        }
        static bool Updatable2(Behaviour b) => Object.IsAlive(b) && b.m_Enabled && b.gameObject.activeInHierarchy;

        // ---- the object tree ----

        internal static IEnumerable<GameObject> AllSceneObjects()
        {
            var handles = new[] { ActiveSceneHandle, -1 };
            foreach (var h in handles)
            {
                if (!s_Roots.TryGetValue(h, out var roots)) continue;
                foreach (var root in roots.ToArray())
                    foreach (var go in Walk(root)) yield return go;
            }
        }
        static IEnumerable<GameObject> Walk(GameObject go)
        {
            if (!Object.IsAlive(go)) yield break;
            yield return go;
            foreach (var c in go.m_Transform.m_Children.ToArray())
                foreach (var d in Walk(c.gameObject)) yield return d;
        }
        internal static IEnumerable<GameObject> Roots(int scene) => s_Roots.TryGetValue(scene, out var r) ? r.Where(Object.IsAlive).ToList() : Enumerable.Empty<GameObject>();
        /// <summary>The root objects of the active scene, then those kept across loads (the player shows them).</summary>
        public static IEnumerable<GameObject> RootObjects() => Roots(ActiveSceneHandle).Concat(Roots(-1));

        internal static void AddRoot(GameObject go)
        {
            if (!s_Roots.TryGetValue(go.m_Scene, out var list)) s_Roots[go.m_Scene] = list = new List<GameObject>();
            if (!list.Contains(go)) list.Add(go);
        }
        internal static void RemoveRoot(GameObject go) { if (s_Roots.TryGetValue(go.m_Scene, out var list)) list.Remove(go); }
        internal static int RootIndex(GameObject go) => s_Roots.TryGetValue(go.m_Scene, out var list) ? list.IndexOf(go) : 0;

        internal static void MarkDontDestroy(GameObject root)
        {
            if (root.m_Scene == -1 || root.m_Scene == 0) return;
            RemoveRoot(root);
            SceneBuilder.MoveToScene(root, -1, root.m_Live);
            AddRoot(root);
        }

        // ---- lifecycle ----

        internal static void ComponentAdded(Component c)
        {
            if (c.gameObject.activeInHierarchy) Wake(c);
        }

        /// <summary>Makes a built object tree live: Awake and OnEnable where it is active.</summary>
        internal static void GoLive(GameObject go)
        {
            foreach (var g in Walk(go).ToList()) g.m_Live = true;
            if (go.activeInHierarchy) ActiveChanged(go, true);
        }

        internal static void ActiveChanged(GameObject go, bool active)
        {
            if (!Object.IsAlive(go)) return;
            if (active)
            {
                if (!go.activeInHierarchy) return;
                foreach (var c in go.m_Components.ToArray()) Wake(c);
                foreach (var child in go.m_Transform.m_Children.ToArray()) if (child.gameObject.m_ActiveSelf) ActiveChanged(child.gameObject, true);
            }
            else
            {
                foreach (var c in go.m_Components.ToArray())
                    if (c is Behaviour b && b.m_OnEnabled) { b.m_OnEnabled = false; Call(b, "OnDisable"); }
                if (go.m_Components.Any(c => c is MonoBehaviour)) Coroutines.StopAll(go);
                foreach (var child in go.m_Transform.m_Children.ToArray()) if (child.gameObject.m_ActiveSelf) ActiveChanged(child.gameObject, false);
            }
        }

        static void Wake(Component c)
        {
            if (!Object.IsAlive(c) || c is Transform) return;
            if (!c.m_Awoken)
            {
                c.m_Awoken = true;
                s_Awake.Add(c);
                Call(c, "Awake");
            }
            if (c is Behaviour b && b.m_Enabled && !b.m_OnEnabled && Object.IsAlive(b) && b.gameObject.activeInHierarchy)
            {
                b.m_OnEnabled = true;
                Call(b, "OnEnable");
            }
        }

        internal static void EnabledChanged(Behaviour b, bool enabled)
        {
            if (enabled) Wake(b);
            else if (b.m_OnEnabled) { b.m_OnEnabled = false; Call(b, "OnDisable"); }
        }

        internal static void ScheduleDestroy(Object obj, float delay) => s_Destroy.Add((Time.time + delay, obj));

        internal static void DestroyNow(Object obj)
        {
            if (!Object.IsAlive(obj)) return;
            if (obj is GameObject go)
            {
                foreach (var child in go.m_Transform.m_Children.ToArray()) DestroyNow(child.gameObject);
                foreach (var c in go.m_Components.ToArray()) DestroyComponent(c);
                if (go.m_Transform.m_Parent != null) go.m_Transform.m_Parent.m_Children.Remove(go.m_Transform);
                else RemoveRoot(go);
                go.m_Transform.m_Destroyed = true;
                go.m_Destroyed = true;
            }
            else if (obj is Transform t) DestroyNow(t.gameObject);
            else if (obj is Component c) { DestroyComponent(c); c.gameObject.m_Components.Remove(c); }
            else obj.m_Destroyed = true;
        }

        static void DestroyComponent(Component c)
        {
            if (c is Transform) return;
            if (c is Behaviour b && b.m_OnEnabled) { b.m_OnEnabled = false; Call(b, "OnDisable"); }
            if (c is MonoBehaviour mb) Coroutines.StopAll(mb);
            if (c.m_Awoken) Call(c, "OnDestroy");
            c.m_Destroyed = true;
            s_Awake.Remove(c);
        }

        // ---- scenes ----

        internal static void RequestLoad(string name, AsyncOperation op) => s_PendingLoad = (name, op);

        static void LoadPending(string name, AsyncOperation op)
        {
            foreach (var root in Roots(ActiveSceneHandle).ToList()) DestroyNow(root);
            s_Roots.Remove(ActiveSceneHandle);
            ActiveSceneHandle = s_NextScene++;
            ActiveSceneName = name;
            SceneBuilder.BuildScene(name, ActiveSceneHandle);
            if (op != null) op.m_IsDone = true;
        }

        // ---- messages ----

        internal static MethodInfo FindMethod(Type type, string name)
        {
            lock (s_Methods)
            {
                if (s_Methods.TryGetValue((type, name), out var m)) return m;
                for (var t = type; t != null && m == null; t = t.BaseType)
                    m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                         .FirstOrDefault(x => x.Name == name && x.GetParameters().Length <= 1);
                return s_Methods[(type, name)] = m;
            }
        }

        static void Call(Component c, string message, params object[] args)
        {
            var m = FindMethod(c.GetType(), message);
            if (m == null) return;
            var result = Guard(() => m.Invoke(c, m.GetParameters().Length == 0 ? null : args));
            if (result is System.Collections.IEnumerator routine && c is MonoBehaviour mb && mb.gameObject.activeInHierarchy) Coroutines.Start(mb, routine);
        }

        internal static object Guard(Func<object> f)
        {
            try { return f(); }
            catch (Exception e) { Debug.LogException(e is TargetInvocationException t && t.InnerException != null ? t.InnerException : e); return null; }
        }
        internal static void Guard(Action a) => Guard(() => { a(); return null; });

        internal static void Post(SendOrPostCallback cb, object state) => s_Context?.Post(cb, state);

        /// <summary>Runs continuations of awaited work (UniTask, Task) on the main thread, inside the frame.</summary>
        sealed class MainThreadContext : SynchronizationContext
        {
            readonly Queue<(SendOrPostCallback, object)> m_Queue = new Queue<(SendOrPostCallback, object)>();
            public override void Post(SendOrPostCallback d, object state) { lock (m_Queue) m_Queue.Enqueue((d, state)); }
            public override void Send(SendOrPostCallback d, object state)
            {
                if (Thread.CurrentThread.ManagedThreadId == MainThreadId) d(state);
                else { var done = new ManualResetEventSlim(); Post(s => { try { d(s); } finally { done.Set(); } }, state); done.Wait(); }
            }
            public override SynchronizationContext CreateCopy() => this;
            /// <summary>Runs what was queued before this frame's pump began.</summary>
            public void Pump()
            {
                (SendOrPostCallback cb, object state)[] items;
                lock (m_Queue) { items = m_Queue.ToArray(); m_Queue.Clear(); }
                foreach (var item in items) Guard(() => item.cb(item.state));
            }
        }
    }
}
