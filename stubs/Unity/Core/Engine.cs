// Stand-in for the Unity engine: the host's side of it (boot, the frame loop, the main-thread context, live objects).
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading;
using UnityEngine;
using UnityEngine.SceneManagement;
using Object = UnityEngine.Object;

namespace UnityStandIn
{
    public sealed class EngineSettings
    {
        /// <summary>From UNITY_PLATFORM (a RuntimePlatform name), else LinuxPlayer.</summary>
        public RuntimePlatform Platform { get; set; } =
            Enum.TryParse(Environment.GetEnvironmentVariable("UNITY_PLATFORM"), true, out RuntimePlatform p) ? p : RuntimePlatform.LinuxPlayer;
        /// <summary>From UNITY_DATA_PATH, else a folder under the system temp folder.</summary>
        public string PersistentDataPath { get; set; } =
            Environment.GetEnvironmentVariable("UNITY_DATA_PATH") is { Length: > 0 } path ? path : Path.Combine(Path.GetTempPath(), "unity-stand-in-data");
        public string ResourcesPath { get; set; } = Path.Combine(AppContext.BaseDirectory, "Resources");
        public float FrameDelta { get; set; } = 1f / 30f;
        public int ScreenWidth { get; set; } = 1920;
        public int ScreenHeight { get; set; } = 1080;
    }

    /// <summary>Runs the engine for a host: boot the scene, then step frames.</summary>
    public static class Engine
    {
        public static EngineSettings Settings { get; set; } = new EngineSettings();
        /// <summary>Every URL Application.OpenURL was given.</summary>
        public static List<string> OpenedUrls { get; } = new List<string>();
        /// <summary>Raised at the start of each frame, before any Update.</summary>
        public static event Action FrameStarted;

        static Action s_LoadScene;
        static Scene? s_PendingScene;
        static readonly MainThreadContext s_Context = new MainThreadContext();
        static readonly AutoResetEvent s_Wake = new AutoResetEvent(false);
        static int s_Operations, s_AsyncVoids;

        // ---- host API ----

        /// <summary>Installs the main-thread context, runs [RuntimeInitializeOnLoadMethod] methods around loadScene, which builds the scene.</summary>
        public static void Boot(Action loadScene)
        {
            s_Context.Install();
            s_LoadScene = loadScene;
            var methods = InitializeMethods(loadScene);
            foreach (var stage in new[] { RuntimeInitializeLoadType.SubsystemRegistration, RuntimeInitializeLoadType.AfterAssembliesLoaded,
                                          RuntimeInitializeLoadType.BeforeSplashScreen, RuntimeInitializeLoadType.BeforeSceneLoad })
                Invoke(methods, stage);
            Guard(loadScene);
            Invoke(methods, RuntimeInitializeLoadType.AfterSceneLoad);
        }

        /// <summary>One frame: time, FrameStarted, posted callbacks, Start, Update, coroutines, LateUpdate, posted callbacks, end of frame, destroys, a requested scene load.</summary>
        public static void Step()
        {
            s_Context.Install();
            // While an AsyncOperation runs, or an async void method waits with nothing queued, a frame waits up to a frame's
            // real time for work to come back from other threads, so simulated time does not run ahead of it.
            if (Volatile.Read(ref s_Operations) > 0 || (Volatile.Read(ref s_AsyncVoids) > 0 && s_Context.IsEmpty))
                s_Wake.WaitOne(TimeSpan.FromSeconds(Settings.FrameDelta));
            Time.Advance(Settings.FrameDelta);
            Guard(FrameStarted);
            s_Context.Pump();
            RunStarts();
            Tick(true);
            RunCoroutines(false);
            Tick(false);
            s_Context.Pump();
            RunCoroutines(true);
            ProcessDestroys();
            if (s_PendingScene is Scene scene)
            {
                s_PendingScene = null;
                LoadScene(scene);
            }
        }

        public static void Run(int frames)
        {
            for (int i = 0; i < frames; i++) Step();
        }

        public static void RunFor(float seconds) => Run((int)Math.Ceiling(seconds / Settings.FrameDelta - 1e-4));

        /// <summary>Steps until cond holds (checked before each frame) or maxSeconds of frame time pass; returns cond.</summary>
        public static bool RunUntil(Func<bool> cond, float maxSeconds)
        {
            float end = Time.unscaledTime + maxSeconds;
            while (!cond())
            {
                if (Time.unscaledTime >= end - 1e-5f) return false;
                Step();
            }
            return true;
        }

        /// <summary>Destroys every object and clears the engine's static state (settings and FrameStarted handlers stay).</summary>
        public static void Reset()
        {
            s_PendingScene = null;
            foreach (var root in Roots(true)) DestroyNow(root);
            ProcessDestroys();
            s_Buckets.Clear();
            s_Assignable.Clear();
            s_Ticking.Clear();
            s_PendingStart.Clear();
            s_Coroutines.Clear();
            s_Context.Clear();
            s_Operations = s_AsyncVoids = 0;
            Time.Reset();
            PlayerPrefs.Forget();
            Resources.Forget();
            OpenedUrls.Clear();
            s_LoadScene = null;
            SceneManager.s_Active = new Scene("Main", 0);
            Application.targetFrameRate = -1;
        }

        // ---- start-up and scenes ----

        static List<(RuntimeInitializeLoadType stage, MethodInfo method)> InitializeMethods(Action loadScene)
        {
            var engine = typeof(Engine).Assembly;
            var engineName = engine.GetName().Name;
            var found = new List<(RuntimeInitializeLoadType, MethodInfo)>();
            var seen = new HashSet<string>();
            var queue = new Queue<Assembly>(AppDomain.CurrentDomain.GetAssemblies());
            if (loadScene != null) queue.Enqueue(loadScene.Method.Module.Assembly);
            while (queue.Count > 0)
            {
                var assembly = queue.Dequeue();
                if (assembly == engine || !seen.Add(assembly.FullName)) continue;
                var references = assembly.GetReferencedAssemblies();
                if (!references.Any(r => r.Name == engineName)) continue;
                foreach (var reference in references)
                    try { queue.Enqueue(Assembly.Load(reference)); } catch (Exception) { }
                Type[] types;
                try { types = assembly.GetTypes(); } catch (ReflectionTypeLoadException e) { types = e.Types.Where(t => t != null).ToArray(); }
                foreach (var type in types)
                    foreach (var method in type.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        if (method.GetCustomAttribute<RuntimeInitializeOnLoadMethodAttribute>() is { } attribute)
                            found.Add((attribute.loadType, method));
            }
            return found;
        }

        static void Invoke(List<(RuntimeInitializeLoadType stage, MethodInfo method)> methods, RuntimeInitializeLoadType stage)
        {
            foreach (var (s, method) in methods)
                if (s == stage)
                    try { method.Invoke(null, BindingFlags.DoNotWrapExceptions, null, null, null); }
                    catch (Exception e) { Debug.LogException(e); }
        }

        internal static void RequestSceneLoad(Scene scene) => s_PendingScene = scene;

        static void LoadScene(Scene scene)
        {
            foreach (var root in Roots(false)) DestroyNow(root);
            ProcessDestroys();
            SceneManager.s_Active = scene;
            // Whatever scene was requested, it is rebuilt by the one action given to Boot, not
            // from that scene's own contents as in Unity.
            Guard(s_LoadScene);
        }

        static List<GameObject> Roots(bool includeKept) =>
            Registered(typeof(GameObject), true).Cast<GameObject>()
                .Where(g => g.m_Transform.m_Parent == null && (includeKept || !g.m_DontDestroyOnLoad)).ToList();

        static void Guard(Action action)
        {
            try { action?.Invoke(); }
            catch (Exception e) { Debug.LogException(e); }
        }

        // ---- live objects ----

        sealed class Bucket
        {
            public readonly List<Object> Items = new List<Object>();
            public int Dead;
        }

        /// <summary>Live GameObjects and components by exact type, in creation order; destroyed entries are dropped lazily.</summary>
        static readonly Dictionary<Type, Bucket> s_Buckets = new Dictionary<Type, Bucket>();
        static readonly Dictionary<Type, Bucket[]> s_Assignable = new Dictionary<Type, Bucket[]>();

        internal static void Register(Object o)
        {
            var type = o.GetType();
            if (!s_Buckets.TryGetValue(type, out var bucket))
            {
                s_Buckets[type] = bucket = new Bucket();
                s_Assignable.Clear();
            }
            bucket.Items.Add(o);
        }

        internal static void Unregister(Object o)
        {
            if (!s_Buckets.TryGetValue(o.GetType(), out var bucket) || ++bucket.Dead < 64 || bucket.Dead * 2 < bucket.Items.Count) return;
            bucket.Items.RemoveAll(x => x.m_Destroyed);
            bucket.Dead = 0;
        }

        internal static IEnumerable<Object> Registered(Type type, bool includeInactive)
        {
            if (!s_Assignable.TryGetValue(type, out var buckets))
                s_Assignable[type] = buckets = s_Buckets.Where(b => type.IsAssignableFrom(b.Key)).Select(b => b.Value).ToArray();
            foreach (var bucket in buckets)
                for (int i = 0; i < bucket.Items.Count; i++)
                {
                    var o = bucket.Items[i];
                    if (o.m_Destroyed) continue;
                    var go = o as GameObject ?? ((Component)o).m_GameObject;
                    if (includeInactive || go.m_ActiveInHierarchy) yield return o;
                }
        }

        // ---- messages ----

        internal sealed class TypeInfo
        {
            public Type DisallowMultiple;
            public Type[] Required;
            public int Order;
            public MethodInfo Awake, OnEnable, Start, Update, LateUpdate, OnDisable, OnDestroy;
        }

        static readonly Dictionary<Type, TypeInfo> s_Infos = new Dictionary<Type, TypeInfo>();

        /// <summary>Per component type: its [RequireComponent]/[DisallowMultipleComponent]/[DefaultExecutionOrder] and, for scripts, the messages it declares.</summary>
        internal static TypeInfo Info(Type type)
        {
            if (s_Infos.TryGetValue(type, out var info)) return info;
            info = new TypeInfo
            {
                Order = type.GetCustomAttribute<DefaultExecutionOrder>(true)?.order ?? 0,
                Required = type.GetCustomAttributes<RequireComponent>(true).SelectMany(r => new[] { r.m_Type0, r.m_Type1, r.m_Type2 }).Where(t => t != null).ToArray(),
            };
            for (var t = type; t != null && info.DisallowMultiple == null; t = t.BaseType)
                if (t.IsDefined(typeof(DisallowMultipleComponent), false)) info.DisallowMultiple = t;
            // Only these seven messages are looked up, so FixedUpdate, OnGUI, OnApplicationPause
            // and Unity's other messages are never sent by this stub.
            if (typeof(MonoBehaviour).IsAssignableFrom(type))
            {
                info.Awake = Message(type, "Awake");
                info.OnEnable = Message(type, "OnEnable");
                info.Start = Message(type, "Start");
                info.Update = Message(type, "Update");
                info.LateUpdate = Message(type, "LateUpdate");
                info.OnDisable = Message(type, "OnDisable");
                info.OnDestroy = Message(type, "OnDestroy");
            }
            return s_Infos[type] = info;
        }

        /// <summary>The most derived declaration of a message, of any visibility.</summary>
        static MethodInfo Message(Type type, string name, params Type[] parameters)
        {
            for (var t = type; t != typeof(MonoBehaviour); t = t.BaseType)
            {
                var method = t.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, parameters, null);
                if (method != null) return method;
            }
            return null;
        }

        /// <summary>Calls a message; an exception is logged and the frame goes on. A message returning IEnumerator starts a coroutine.</summary>
        internal static void Call(MonoBehaviour mb, MethodInfo method, object[] args = null)
        {
            if (method == null) return;
            try
            {
                // Any message returning IEnumerator becomes a coroutine here, Awake and Update
                // included, where Unity runs only some messages, such as Start, as coroutines.
                if (method.Invoke(mb, BindingFlags.DoNotWrapExceptions, null, args, null) is IEnumerator routine) mb.StartCoroutine(routine);
            }
            catch (Exception e) { Debug.LogException(e, mb); }
        }

        // ---- lifecycle ----

        static readonly List<MonoBehaviour> s_Ticking = new List<MonoBehaviour>();
        static bool s_TickingUnsorted;
        internal static readonly List<MonoBehaviour> s_PendingStart = new List<MonoBehaviour>();

        static int CompareOrder(MonoBehaviour a, MonoBehaviour b)
        {
            int c = a.m_Info.Order.CompareTo(b.m_Info.Order);
            return c != 0 ? c : a.GetInstanceID().CompareTo(b.GetInstanceID());
        }

        internal static void AddBehaviour(MonoBehaviour mb)
        {
            if (mb.m_Info.Update == null && mb.m_Info.LateUpdate == null) return;
            if (s_Ticking.Count > 0 && CompareOrder(s_Ticking[s_Ticking.Count - 1], mb) > 0) s_TickingUnsorted = true;
            s_Ticking.Add(mb);
        }

        static void RunStarts()
        {
            for (int pass = 0; pass < 100 && s_PendingStart.Count > 0; pass++)
            {
                var batch = s_PendingStart.OrderBy(mb => mb.m_Info.Order).ToList();
                s_PendingStart.Clear();
                foreach (var mb in batch)
                {
                    mb.m_PendingStart = false;
                    if (mb.m_Destroyed || mb.m_Started || !mb.m_EnableCalled) continue;
                    mb.m_Started = true;
                    Call(mb, mb.m_Info.Start);
                }
            }
        }

        static void Tick(bool update)
        {
            if (update)
            {
                s_Ticking.RemoveAll(mb => mb.m_Destroyed);
                if (s_TickingUnsorted) { s_Ticking.Sort(CompareOrder); s_TickingUnsorted = false; }
            }
            // Behaviours added during the pass wait for their Start next frame.
            for (int i = 0, n = s_Ticking.Count; i < n; i++)
            {
                var mb = s_Ticking[i];
                if (mb.m_EnableCalled && mb.m_Started && !mb.m_Destroyed) Call(mb, update ? mb.m_Info.Update : mb.m_Info.LateUpdate);
            }
        }

        /// <summary>Recomputes activeInHierarchy below root and delivers Awake/OnEnable/OnDisable to the scripts whose state changed.</summary>
        internal static void RefreshActive(Transform root)
        {
            var changed = new List<GameObject>();
            Recompute(root, changed);
            if (changed.Count == 0) return;
            var scripts = changed.SelectMany(g => g.m_Components.OfType<MonoBehaviour>()).ToList();
            if (root.m_GameObject.m_ActiveInHierarchy) scripts = scripts.OrderBy(mb => mb.m_Info.Order).ToList();
            foreach (var mb in scripts) mb.Refresh();
        }

        static void Recompute(Transform t, List<GameObject> changed)
        {
            var go = t.m_GameObject;
            bool active = go.m_ActiveSelf && (t.m_Parent == null || t.m_Parent.m_GameObject.m_ActiveInHierarchy);
            if (active == go.m_ActiveInHierarchy) return;
            go.m_ActiveInHierarchy = active;
            changed.Add(go);
            foreach (var child in t.m_Children) Recompute(child, changed);
        }

        // ---- coroutines ----

        static readonly List<Coroutine> s_Coroutines = new List<Coroutine>();

        internal static void StartCoroutine(Coroutine co)
        {
            Advance(co);
            if (!co.m_Done) s_Coroutines.Add(co);
        }

        /// <summary>Runs a coroutine to its next yield; a yielded IEnumerator (or CustomYieldInstruction) runs nested.</summary>
        static void Advance(Coroutine co)
        {
            while (!co.m_Done)
            {
                var top = co.m_Stack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception e)
                {
                    Debug.LogException(e, co.m_Owner);
                    co.m_Owner.StopCoroutine(co);
                    return;
                }
                if (co.m_Done) return;
                if (!more)
                {
                    co.m_Stack.Pop();
                    if (co.m_Stack.Count == 0) co.m_Owner.StopCoroutine(co);
                    continue;
                }
                if (top.Current is IEnumerator nested) { co.m_Stack.Push(nested); continue; }
                co.m_Wait = top.Current;
                co.m_Frame = Time.frameCount;
                return;
            }
        }

        static void RunCoroutines(bool endOfFrame)
        {
            for (int i = 0, n = s_Coroutines.Count; i < n; i++)
            {
                var co = s_Coroutines[i];
                if (co.m_Done || co.m_Owner.m_Destroyed || (co.m_Wait is WaitForEndOfFrame) != endOfFrame) continue;
                if (!endOfFrame && co.m_Frame >= Time.frameCount) continue;
                bool ready = co.m_Wait switch
                {
                    Coroutine other => other.m_Done,
                    AsyncOperation operation => operation.isDone,
                    _ => true,
                };
                if (ready) Advance(co);
            }
            s_Coroutines.RemoveAll(co => co.m_Done || co.m_Owner.m_Destroyed);
        }

        // ---- destruction ----

        static readonly List<Object> s_DestroyQueue = new List<Object>();

        internal static void QueueDestroy(Object o) => s_DestroyQueue.Add(o);

        static void ProcessDestroys()
        {
            for (int i = 0; i < s_DestroyQueue.Count; i++) DestroyNow(s_DestroyQueue[i]);
            s_DestroyQueue.Clear();
        }

        internal static void DestroyNow(Object o)
        {
            if (o.m_Destroyed) return;
            switch (o)
            {
                case GameObject go: DestroyGameObject(go); break;
                case Transform _: Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead."); break;
                case Component c:
                    if (c is MonoBehaviour mb) Retire(mb);
                    if (c.m_Destroyed) break;
                    Detach(c);
                    Object.RemoveReference(c.m_GameObject.m_Components, c);
                    break;
                // Other objects, a ScriptableObject among them, are only marked destroyed here;
                // Unity also sends a ScriptableObject OnDisable and OnDestroy.
                default: o.m_Destroyed = true; break;
            }
        }

        /// <summary>OnDisable then OnDestroy (if it woke), coroutines stopped.</summary>
        static void Retire(MonoBehaviour mb)
        {
            if (mb.m_EnableCalled)
            {
                mb.m_EnableCalled = false;
                Call(mb, mb.m_Info.OnDisable);
            }
            mb.StopAllCoroutines();
            if (mb.m_Awoken)
            {
                mb.m_Awoken = false;
                Call(mb, mb.m_Info.OnDestroy);
            }
        }

        static void Detach(Component c)
        {
            try { c.OnEngineDetach(); } catch (Exception e) { Debug.LogException(e, c); }
            c.m_Destroyed = true;
            Unregister(c);
        }

        static void DestroyGameObject(GameObject go)
        {
            if (go.m_BeingDestroyed) return;
            var all = go.m_Transform.GetComponentsInChildren<Transform>(true).Select(t => t.m_GameObject).ToList();
            foreach (var g in all) g.m_BeingDestroyed = true;
            foreach (var g in all)
                foreach (var mb in g.m_Components.OfType<MonoBehaviour>().ToList())
                    if (mb.m_EnableCalled) { mb.m_EnableCalled = false; Call(mb, mb.m_Info.OnDisable); mb.StopAllCoroutines(); }
            foreach (var g in all)
                foreach (var mb in g.m_Components.OfType<MonoBehaviour>().ToList()) Retire(mb);
            foreach (var g in all)
            {
                foreach (var c in g.m_Components.ToList()) Detach(c);
                g.m_Components.Clear();
                g.m_ActiveInHierarchy = false;
                g.m_Destroyed = true;
                Unregister(g);
            }
            if (go.m_Transform.m_Parent != null) Object.RemoveReference(go.m_Transform.m_Parent.m_Children, go.m_Transform);
        }

        // ---- main-thread context ----

        internal static void Post(Action action) => s_Context.Post(_ => action(), null);

        internal static void OperationStarted() => Interlocked.Increment(ref s_Operations);

        internal static void OperationFinished() => Release(ref s_Operations);

        /// <summary>Counts down, never below zero (work begun before a Reset may end after it).</summary>
        static void Release(ref int counter)
        {
            if (Interlocked.Decrement(ref counter) < 0) Interlocked.Exchange(ref counter, 0);
        }

        /// <summary>Posted callbacks (await continuations) queue up and run on the main thread when a frame pumps them.</summary>
        sealed class MainThreadContext : SynchronizationContext
        {
            readonly ConcurrentQueue<(SendOrPostCallback callback, object state)> m_Queue = new ConcurrentQueue<(SendOrPostCallback, object)>();
            int m_ThreadId = -1;

            public bool IsEmpty => m_Queue.IsEmpty;

            public void Install()
            {
                m_ThreadId = Environment.CurrentManagedThreadId;
                if (Current != this) SetSynchronizationContext(this);
            }

            public override void Post(SendOrPostCallback d, object state)
            {
                m_Queue.Enqueue((d, state));
                if (Environment.CurrentManagedThreadId != m_ThreadId) s_Wake.Set();
            }

            public override void Send(SendOrPostCallback d, object state)
            {
                if (Environment.CurrentManagedThreadId == m_ThreadId) { d(state); return; }
                using var done = new ManualResetEventSlim();
                ExceptionDispatchInfo error = null;
                Post(_ =>
                {
                    try { d(state); }
                    catch (Exception e) { error = ExceptionDispatchInfo.Capture(e); }
                    finally { done.Set(); }
                }, null);
                done.Wait();
                error?.Throw();
            }

            public override SynchronizationContext CreateCopy() => this;

            // Called by async void methods as they begin and end.
            public override void OperationStarted() => Interlocked.Increment(ref s_AsyncVoids);
            public override void OperationCompleted() => Release(ref s_AsyncVoids);

            /// <summary>Runs what was queued when the pump began; what those callbacks post runs at the next pump.</summary>
            public void Pump()
            {
                for (int n = m_Queue.Count; n > 0 && m_Queue.TryDequeue(out var item); n--)
                {
                    try { item.callback(item.state); }
                    catch (Exception e) { Debug.LogException(e); }
                }
            }

            public void Clear()
            {
                while (m_Queue.TryDequeue(out _)) { }
            }
        }
    }
}
