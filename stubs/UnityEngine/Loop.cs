// Stand-in for the Unity engine's player loop: the MonoBehaviour life cycle, coroutines, Invoke, scenes and Time,
// run headless on the wall clock.
//
// Host-facing API (the only members a host needs; everything else is Unity's own API):
//   EngineHost.RegisterScene(string name, Action build)  - build a scene's objects in code; SceneManager.LoadScene(name) runs it
//   EngineHost.Start(string firstScene)                  - runs [RuntimeInitializeOnLoadMethod]s and loads the first scene
//   EngineHost.Step(int frames = 1)                      - runs frames at once (Time still follows the wall clock);
//                                                          like Run, shuts down once Application.Quit was called
//   EngineHost.Run(int maxFrames = 0)                    - runs frames paced by Application.targetFrameRate (60 when unset)
//                                                          until Application.Quit (or maxFrames when > 0); on quit it
//                                                          sends OnApplicationQuit and destroys every object
//   EngineHost.QuitRequested                             - true once Application.Quit was called
//   EngineHost.FrameEnd                                  - event raised each frame after LateUpdate (UI panels update there)
//   EngineHost.ScreenText                                - Func<string> giving what the screen shows as text (ScreenCapture)
//   Input: EngineHost.SetKey(KeyCode, bool held), SetMouseButton(int, bool held), SetMousePosition(Vector2),
//          AddScroll(Vector2); Screen: EngineHost.SetScreenSize(int width, int height)
// Frame order: Time, Input, Start of new behaviours, Update, posted continuations, Invoke, coroutines, finished
// AsyncOperations, LateUpdate, destroys, FrameEnd, OnGUI, WaitForEndOfFrame, destroys, scene change.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    /// <summary>
    /// Loop sends the MonoBehaviour messages by reflection from a single static Frame routine. It
    /// keeps behaviours sorted by DefaultExecutionOrder and then by creation order, flushes queued
    /// destroys at fixed points, and keeps each coroutine as a stack of nested enumerators that
    /// resumes either mid-frame or at the end of the frame. EngineHost forwards to Loop, Input and
    /// Screen, and Run adds wall-clock pacing.
    /// </summary>
    public static class EngineHost
    {
        public static void RegisterScene(string name, Action build) => Loop.scenes[name] = build;
        public static void Start(string firstScene) => Loop.Boot(firstScene);
        public static void Step(int frames = 1) { for (int i = 0; i < frames && !Loop.quit; i++) Loop.Frame(); if (Loop.quit) Loop.Shutdown(); }
        public static void Run(int maxFrames = 0)
        {
            var clock = Stopwatch.StartNew();
            int paced = 0, pacedRate = 0;
            for (int n = 0; !Loop.quit && (maxFrames <= 0 || n < maxFrames); n++)
            {
                Loop.Frame();
                int rate = Application.targetFrameRate > 0 ? Application.targetFrameRate : 60;
                if (rate != pacedRate) { pacedRate = rate; clock.Restart(); paced = 0; }
                double wait = ++paced * 1000.0 / rate - clock.Elapsed.TotalMilliseconds;
                if (wait > 0) Thread.Sleep((int)wait);
                else if (wait < -250) { clock.Restart(); paced = 0; } // fell behind: do not try to catch up
            }
            if (Loop.quit) Loop.Shutdown();
        }
        public static bool QuitRequested => Loop.quit;
        public static event Action FrameEnd { add => Loop.frameEnd += value; remove => Loop.frameEnd -= value; }
        public static Func<string> ScreenText { get; set; }

        public static void SetKey(KeyCode key, bool held) { if (held) Input.heldNext.Add(key); else Input.heldNext.Remove(key); }
        public static void SetMouseButton(int button, bool held) => SetKey(KeyCode.Mouse0 + button, held);
        public static void SetMousePosition(Vector2 position) => Input.mouseNext = position;
        public static void AddScroll(Vector2 delta) => Input.scrollNext += delta;
        public static void SetScreenSize(int width, int height) { Screen.width = width; Screen.height = height; }
    }

    internal static class Loop
    {
        internal static readonly Dictionary<string, Action> scenes = new Dictionary<string, Action>();
        internal static bool quit, booted;
        internal static Action frameEnd;
        internal static int SceneHandle = 1;
        internal static string sceneName = "";
        static string pendingScene;
        static readonly List<GameObject> objects = new List<GameObject>();
        static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        static readonly List<Object> destroyQueue = new List<Object>();
        static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly List<(float at, Action run)> timers = new List<(float, Action)>();
        static readonly List<Invocation> invokes = new List<Invocation>();
        static readonly List<AsyncOperation> operations = new List<AsyncOperation>();
        static bool sorted = true;
        static int seq;
        static readonly FrameContext context = new FrameContext();

        class Invocation { public MonoBehaviour owner; public string method; public float at, repeat; }

        // Continuations of `await` on the main thread run in the frame loop, as in Unity.
        sealed class FrameContext : SynchronizationContext
        {
            internal readonly ConcurrentQueue<(SendOrPostCallback, object)> queue = new ConcurrentQueue<(SendOrPostCallback, object)>();
            public override void Post(SendOrPostCallback d, object state) => queue.Enqueue((d, state));
            public override void Send(SendOrPostCallback d, object state) => d(state);
            internal void Drain() { int n = queue.Count; while (n-- > 0 && queue.TryDequeue(out var w)) Guard(() => w.Item1(w.Item2)); }
        }

        internal static void Boot(string firstScene)
        {
            if (booted) return;
            booted = true;
            SynchronizationContext.SetSynchronizationContext(context);
            Time.Begin();
            var inits = InitMethods();
            foreach (var kind in new[] { RuntimeInitializeLoadType.SubsystemRegistration, RuntimeInitializeLoadType.AfterAssembliesLoaded, RuntimeInitializeLoadType.BeforeSplashScreen, RuntimeInitializeLoadType.BeforeSceneLoad })
                foreach (var m in inits.Where(m => m.kind == kind)) Guard(() => m.method.Invoke(null, null));
            LoadNow(firstScene);
            foreach (var m in inits.Where(m => m.kind == RuntimeInitializeLoadType.AfterSceneLoad)) Guard(() => m.method.Invoke(null, null));
        }

        static List<(RuntimeInitializeLoadType kind, MethodInfo method)> InitMethods()
        {
            // The loaded assemblies and, transitively, what they reference (the game's assemblies may not be loaded yet).
            var asms = new HashSet<Assembly>();
            var todo = new Stack<Assembly>(AppDomain.CurrentDomain.GetAssemblies());
            if (Assembly.GetEntryAssembly() is { } entry) todo.Push(entry);
            while (todo.Count > 0)
            {
                var a = todo.Pop();
                if (!asms.Add(a)) continue;
                foreach (var r in a.GetReferencedAssemblies())
                {
                    if (r.Name.StartsWith("System") || r.Name.StartsWith("Microsoft") || r.Name == "netstandard" || r.Name == "mscorlib") continue;
                    try { todo.Push(Assembly.Load(r)); } catch (Exception) { }
                }
            }
            var list = new List<(RuntimeInitializeLoadType, MethodInfo)>();
            var self = typeof(Loop).Assembly.GetName().Name;
            foreach (var a in asms)
            {
                if (a != typeof(Loop).Assembly && !a.GetReferencedAssemblies().Any(n => n.Name == self)) continue;
                Type[] types;
                try { types = a.GetTypes(); } catch (ReflectionTypeLoadException e) { types = e.Types.Where(t => t != null).ToArray(); }
                foreach (var t in types)
                    foreach (var m in t.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        if (m.GetCustomAttribute<RuntimeInitializeOnLoadMethodAttribute>() is { } at && m.GetParameters().Length == 0) list.Add((at.loadType, m));
            }
            return list;
        }

        internal static void Guard(Action a)
        {
            try { a(); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
            catch (Exception e) { Debug.LogException(e); }
        }

        // ---- objects ----
        internal static void Register(GameObject go) => objects.Add(go);
        internal static IEnumerable<GameObject> AllObjects() => objects.Where(g => !g.destroyed).ToArray();

        static int OrderOf(Type t) => t.GetCustomAttribute<DefaultExecutionOrder>(true)?.order ?? 0;

        internal static void ComponentAdded(Component c)
        {
            if (!(c is MonoBehaviour b)) return;
            b.order = OrderOf(b.GetType()); b.seq = ++seq;
            behaviours.Add(b); sorted = false;
            if (b.gameObject.activeInHierarchy) Activate(b);
        }

        static void Activate(MonoBehaviour b)
        {
            if (b.destroyed) return;
            if (!b.awoken) { b.awoken = true; Message(b, "Awake"); }
            if (b.enabled && !b.enabledCalled && b.gameObject.activeInHierarchy && !b.destroyed) { b.enabledCalled = true; Message(b, "OnEnable"); }
        }
        static void Deactivate(MonoBehaviour b)
        {
            if (!b.enabledCalled) return;
            b.enabledCalled = false;
            Message(b, "OnDisable");
        }

        internal static void HierarchyActiveChanged(GameObject go, bool nowActive)
        {
            var list = new List<MonoBehaviour>();
            Gather(go, list);
            foreach (var b in list)
            {
                if (nowActive) { if (b.gameObject.activeInHierarchy) Activate(b); }
                else { Deactivate(b); StopAllCoroutines(b); }
            }
        }
        static void Gather(GameObject go, List<MonoBehaviour> into)
        {
            foreach (var c in go.components.ToArray()) if (c is MonoBehaviour b && !b.destroyed) into.Add(b);
            foreach (var t in go.transform.children.ToArray()) if (t.gameObject.activeSelf) Gather(t.gameObject, into);
        }

        internal static void EnabledChanged(Behaviour b, bool nowEnabled)
        {
            if (!(b is MonoBehaviour m)) return;
            if (nowEnabled) Activate(m); else Deactivate(m);
        }

        internal static void QueueDestroy(Object o) => destroyQueue.Add(o);
        static void FlushDestroys()
        {
            while (destroyQueue.Count > 0)
            {
                var batch = destroyQueue.ToArray();
                destroyQueue.Clear();
                foreach (var o in batch) if (!o.destroyed) DestroyNow(o);
            }
        }

        internal static void DestroyNow(Object o)
        {
            if (o is GameObject go)
            {
                var all = new List<MonoBehaviour>();
                GatherAll(go, all);
                foreach (var b in all) Deactivate(b);
                foreach (var b in all) { StopAllCoroutines(b); if (b.awoken) Message(b, "OnDestroy"); }
                go.transform.parent?.children.Remove(go.transform);
                MarkTree(go);
            }
            else if (o is Transform) Debug.LogError("Destroying the transform component is not permitted.");
            else if (o is Component c)
            {
                if (c is MonoBehaviour b) { Deactivate(b); StopAllCoroutines(b); if (b.awoken) Message(b, "OnDestroy"); }
                c.destroyed = true;
                c.gameObject?.components.Remove(c);
                c.OnDestroyed();
            }
            else { o.destroyed = true; o.OnDestroyed(); }
        }
        static void GatherAll(GameObject go, List<MonoBehaviour> into)
        {
            foreach (var c in go.components) if (c is MonoBehaviour b && !b.destroyed) into.Add(b);
            foreach (var t in go.transform.children.ToArray()) GatherAll(t.gameObject, into);
        }
        static void MarkTree(GameObject go)
        {
            go.destroyed = true;
            foreach (var c in go.components) { c.destroyed = true; c.OnDestroyed(); }
            foreach (var t in go.transform.children.ToArray()) MarkTree(t.gameObject);
        }

        // ---- messages ----
        static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();
        internal static MethodInfo Method(Type type, string name)
        {
            if (methods.TryGetValue((type, name), out var m)) return m;
            for (var t = type; t != null && m == null && t != typeof(MonoBehaviour) && t != typeof(ScriptableObject); t = t.BaseType)
                m = t.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
            return methods[(type, name)] = m;
        }
        internal static object Message(Object target, string name)
        {
            var m = Method(target.GetType(), name);
            if (m == null) return null;
            object result = null;
            Guard(() => result = m.Invoke(target, null));
            return result;
        }

        // ---- frame ----
        internal static void Frame()
        {
            if (!booted) Boot(null);
            Time.Advance();
            Input.BeginFrame();
            if (!sorted) { behaviours.Sort((a, b) => a.order != b.order ? a.order.CompareTo(b.order) : a.seq.CompareTo(b.seq)); sorted = true; }
            behaviours.RemoveAll(b => b.destroyed);
            objects.RemoveAll(g => g.destroyed);
            var live = behaviours.ToArray();

            foreach (var b in live)
                if (!b.started && b.awoken && b.isActiveAndEnabled && !b.destroyed)
                {
                    b.started = true;
                    if (Message(b, "Start") is IEnumerator routine) StartCoroutine(b, routine);
                }
            // No FixedUpdate or physics step runs anywhere in the frame, unlike Unity, so
            // FixedUpdate methods are never called.
            foreach (var b in live) if (b.started && b.isActiveAndEnabled && !b.destroyed) Message(b, "Update");

            context.Drain();
            RunTimers();
            ResumeCoroutines(false);
            foreach (var op in operations.ToArray()) if (op.Poll()) operations.Remove(op);

            foreach (var b in live) if (b.started && b.isActiveAndEnabled && !b.destroyed) Message(b, "LateUpdate");
            FlushDestroys();
            if (frameEnd != null) Guard(frameEnd);
            // OnGUI is sent once per frame with no event, whereas Unity calls it for layout, for
            // repaint and for each input event, often several times per frame.
            foreach (var b in live) if (b.started && b.isActiveAndEnabled && !b.destroyed && Method(b.GetType(), "OnGUI") != null) Message(b, "OnGUI");
            ResumeCoroutines(true);
            FlushDestroys();
            if (pendingScene != null) { var s = pendingScene; pendingScene = null; LoadNow(s); }
        }

        static bool shutDown;
        internal static void Shutdown()
        {
            if (shutDown) return;
            shutDown = true;
            foreach (var b in behaviours.ToArray()) if (!b.destroyed) Message(b, "OnApplicationQuit");
            foreach (var go in objects.ToArray()) if (!go.destroyed && go.transform.parent == null) DestroyNow(go);
        }

        // ---- scenes ----
        internal static void LoadScene(string name)
        {
            if (!scenes.ContainsKey(name)) { Debug.LogError($"Scene '{name}' couldn't be loaded because it has not been registered by the host."); return; }
            pendingScene = name;
        }
        static void LoadNow(string name)
        {
            foreach (var go in objects.ToArray())
                if (!go.destroyed && go.transform.parent == null) DestroyNow(go);
            FlushDestroys();
            SceneHandle++;
            sceneName = name ?? "";
            if (name != null && scenes.TryGetValue(name, out var build)) Guard(build);
            SceneManager.RaiseLoaded(new Scene(SceneHandle));
        }

        // ---- timers, Invoke ----
        internal static void After(float seconds, Action run) => timers.Add((Time.time + seconds, run));
        internal static void Invoke(MonoBehaviour owner, string method, float time, float repeat)
            => invokes.Add(new Invocation { owner = owner, method = method, at = Time.time + time, repeat = repeat });
        internal static void CancelInvoke(MonoBehaviour owner, string method) => invokes.RemoveAll(i => i.owner == (object)owner && (method == null || i.method == method));
        internal static bool IsInvoking(MonoBehaviour owner, string method) => invokes.Any(i => i.owner == (object)owner && (method == null || i.method == method));
        static void RunTimers()
        {
            foreach (var t in timers.ToArray()) if (Time.time >= t.at) { timers.Remove(t); Guard(t.run); }
            foreach (var i in invokes.ToArray())
            {
                if (i.owner.destroyed) { invokes.Remove(i); continue; }
                if (Time.time < i.at || !i.owner.gameObject.activeInHierarchy) continue;
                if (i.repeat > 0f) i.at += i.repeat; else invokes.Remove(i);
                var m = Method(i.owner.GetType(), i.method);
                if (m == null) Debug.LogError($"Trying to Invoke method: {i.owner.GetType().Name}.{i.method} couldn't be called.");
                else Guard(() => m.Invoke(i.owner, null));
            }
        }

        internal static void Track(AsyncOperation op) => operations.Add(op);

        // ---- coroutines ----
        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            if (routine == null) throw new NullReferenceException("routine is null");
            if (!owner.gameObject.activeInHierarchy)
            {
                Debug.LogError($"Coroutine couldn't be started because the game object '{owner.name}' is inactive!");
                return null;
            }
            var co = new Coroutine { owner = owner, root = routine };
            co.stack.Push(routine);
            coroutines.Add(co);
            Advance(co);
            return co;
        }
        internal static void StopCoroutine(MonoBehaviour owner, IEnumerator routine) { foreach (var c in coroutines) if (c.owner == (object)owner && c.root == routine) c.stopped = true; }
        internal static void StopAllCoroutines(MonoBehaviour owner) { foreach (var c in coroutines) if (c.owner == (object)owner) c.stopped = true; }

        static bool Ready(Coroutine co, bool endOfFrame)
        {
            if (!endOfFrame && co.yieldFrame == Time.frameCount && !(co.waitingFor is Coroutine || co.waitingFor is AsyncOperation)) return false; // a yield resumes on a later frame
            switch (co.waitingFor)
            {
                case null: return !endOfFrame;
                case WaitForEndOfFrame _: return endOfFrame;
                case float until: return !endOfFrame && Time.time >= until;
                case Coroutine other: return !endOfFrame && (other.done || other.stopped);
                case AsyncOperation op: return !endOfFrame && op.isDone;
                default: return !endOfFrame;
            }
        }
        static void ResumeCoroutines(bool endOfFrame)
        {
            foreach (var co in coroutines.ToArray())
            {
                if (co.stopped || co.owner.destroyed) { co.stopped = true; continue; }
                if (Ready(co, endOfFrame)) Advance(co);
            }
            coroutines.RemoveAll(c => c.done || c.stopped);
        }
        // Runs the coroutine until it yields something to wait for.
        static void Advance(Coroutine co)
        {
            while (!co.stopped && co.stack.Count > 0)
            {
                var top = co.stack.Peek();
                bool more = false;
                try { more = top.MoveNext(); }
                catch (Exception e) { Debug.LogException(e); co.done = true; return; }
                if (!more) { co.stack.Pop(); continue; }
                var y = top.Current;
                co.yieldFrame = Time.frameCount;
                switch (y)
                {
                    case WaitForSeconds w: co.waitingFor = Time.time + w.seconds; return;
                    case Coroutine c: co.waitingFor = c; return;
                    case AsyncOperation op: co.waitingFor = op; return;
                    case IEnumerator nested when !(top is CustomYieldInstruction): co.stack.Push(nested); continue;
                    default: co.waitingFor = y is WaitForEndOfFrame ? y : null; return;
                }
            }
            co.done = true;
        }
    }

    public static class Time
    {
        static readonly Stopwatch clock = new Stopwatch();
        static double lastReal, lastScaled;
        internal static void Begin() { if (!clock.IsRunning) clock.Start(); }
        internal static void Advance()
        {
            Begin();
            double now = clock.Elapsed.TotalSeconds;
            float real = frameCount == 0 ? 0.02f : (float)(now - lastReal);
            lastReal = now;
            unscaledDeltaTime = real;
            unscaledTime = (float)now;
            deltaTime = Mathf.Min(real, maximumDeltaTime) * timeScale;
            lastScaled += deltaTime;
            time = (float)lastScaled;
            frameCount++;
        }
        public static float time { get; private set; }
        public static float deltaTime { get; private set; }
        public static float unscaledTime { get; private set; }
        public static float unscaledDeltaTime { get; private set; }
        public static float timeScale { get; set; } = 1f;
        public static float maximumDeltaTime { get; set; } = 0.3333333f;
        public static int frameCount { get; private set; }
        public static float realtimeSinceStartup { get { Begin(); return (float)clock.Elapsed.TotalSeconds; } }
        public static double realtimeSinceStartupAsDouble { get { Begin(); return clock.Elapsed.TotalSeconds; } }
    }

    public class AsyncOperation : YieldInstruction
    {
        Action<AsyncOperation> done;
        internal Func<bool> ready;
        public bool isDone { get; private set; }
        /// <summary>
        /// Only 0 or 1 here, whereas Unity reports intermediate progress, and a scene load holds at
        /// 0.9 while activation is pending.
        /// </summary>
        public float progress => isDone ? 1f : 0f;
        /// <summary>
        /// Stored but never read here, whereas Unity uses it to order queued asynchronous
        /// operations.
        /// </summary>
        public int priority { get; set; }
        public event Action<AsyncOperation> completed
        {
            add { if (isDone) value(this); else done += value; }
            remove => done -= value;
        }
        internal bool Poll() { if (ready != null && ready()) { Finish(); return true; } return false; }
        internal void Finish() { if (isDone) return; isDone = true; var d = done; done = null; if (d != null) Loop.Guard(() => d(this)); }
    }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        readonly int handle;
        internal Scene(int handle) { this.handle = handle; }
        public string name => handle == Loop.SceneHandle ? Loop.sceneName : "";
        /// <summary>
        /// Stays true for the handle of a scene that a later load has replaced, whereas Unity
        /// returns false for an unloaded scene.
        /// </summary>
        public bool IsValid() => handle != 0;
    }
    public enum LoadSceneMode { Single, Additive }
    public static class SceneManager
    {
        public static event Action<Scene, LoadSceneMode> sceneLoaded;
        internal static void RaiseLoaded(Scene s) { var e = sceneLoaded; if (e != null) Loop.Guard(() => e(s, LoadSceneMode.Single)); }
        public static void LoadScene(string sceneName) => Loop.LoadScene(sceneName);
    }
}
