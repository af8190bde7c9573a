// Stand-in for the engine's player loop: frames at a fixed 1/60 s, the script messages, coroutines,
// destroys, scene loading, Time and the Debug log. EngineLoop itself is the engine's own side, driven
// by the start and the tests: SceneManager.LoadScene queues a load that the next Frame() carries out
// at its end, so the start registers its scene builders, calls LoadScene, then runs frames.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using UnityEngine.Events;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class EngineLoop
    {
        internal const float FrameTime = 1f / 60f;
        internal static readonly Scene DontDestroyScene = new Scene("DontDestroyOnLoad", -1);
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<Object> destroyQueue = new List<Object>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        internal static readonly List<string> guiLabels = new List<string>();
        static readonly List<string> log = new List<string>();
        static readonly Dictionary<string, Action> builders = new Dictionary<string, Action>();
        static readonly List<Scene> loaded = new List<Scene>();
        static readonly List<Action> sceneOps = new List<Action>();
        static readonly Dictionary<Type, FieldInfo[]> serializedFields = new Dictionary<Type, FieldInfo[]>();
        static readonly Dictionary<(Type, string), MethodInfo> messages = new Dictionary<(Type, string), MethodInfo>();
        static List<GameObject> building;
        static Scene activeScene, buildScene;
        static int sceneHandles;

        /// <summary>Folder holding StreamingAssets, Resources and PlayerPrefs.json.</summary>
        public static string DataPath { get; set; } = Directory.GetCurrentDirectory();
        public static bool QuitRequested { get; internal set; }
        public static IReadOnlyList<string> LoadedScenes => loaded.Select(s => s.name).ToArray();
        public static IEnumerable<GameObject> AllGameObjects => objects.ToArray();
        public static IReadOnlyList<string> GuiLabels => guiLabels.ToArray();

        public static string[] LogLines
        {
            get { lock (log) return log.ToArray(); }
        }

        /// <summary>The builder creates the scene's objects and sets their fields, as a scene file would.</summary>
        public static void RegisterScene(string name, Action build) => builders[name] = build;

        public static GameObject Find(string name) =>
            objects.Where(g => g.name == name).OrderBy(g => g.activeInHierarchy ? 0 : 1).FirstOrDefault();

        public static void Frames(int n)
        {
            for (int i = 0; i < n; i++) Frame();
        }

        public static void Frame()
        {
            Time.frameCount++;
            Time.time += FrameTime;
            // Real time also advances by exactly one fixed frame per Frame(), unlike Unity, where
            // realtimeSinceStartup follows the wall clock; because of this, WaitForSecondsRealtime
            // here counts simulated frames, not elapsed real time.
            Time.realtimeSinceStartup += FrameTime;
            foreach (Component c in Snapshot())
            {
                if (c is MonoBehaviour && c.live && !c.started && !c.dying && !c.gameObject.dying)
                {
                    c.started = true;
                    if (Send(c, "Start") is IEnumerator routine) ((MonoBehaviour)c).StartCoroutine(routine);
                }
            }
            SendAll("Update");
            foreach (Coroutine co in coroutines.ToArray())
            {
                if (!co.done && co.lastStep != Time.frameCount && co.Ready()) co.Step();
            }
            coroutines.RemoveAll(co => co.done);
            SendAll("LateUpdate");
            guiLabels.Clear();
            SendAll("OnGUI");
            ProcessDestroys();
            foreach (Action op in sceneOps.ToArray())
            {
                sceneOps.Remove(op);
                op();
            }
            Input.EndFrame();
            var wait = Stopwatch.StartNew();
            while (ThreadPool.PendingWorkItemCount > 0 && wait.ElapsedMilliseconds < 50) Thread.Yield();
            Thread.Yield();
        }

        /// <summary>Destroys every object and forgets scenes, time, input, labels, log and caches.</summary>
        public static void Reset()
        {
            foreach (GameObject g in objects) Object.Destroy(g);
            ProcessDestroys();
            objects.Clear();
            coroutines.Clear();
            builders.Clear();
            loaded.Clear();
            sceneOps.Clear();
            guiLabels.Clear();
            lock (log) log.Clear();
            activeScene = buildScene = default(Scene);
            building = null;
            QuitRequested = false;
            Time.frameCount = 0;
            Time.time = Time.realtimeSinceStartup = 0;
            Input.EndFrame();
            Input.mousePosition = Vector3.zero;
            PlayerPrefs.prefs = null;
            Display.cache = default;
        }

        static List<Component> Snapshot() => objects.ToArray().SelectMany(g => g.components).ToList();

        static void SendAll(string message)
        {
            foreach (Component c in Snapshot())
            {
                if (c.live && c.started && !c.destroyed) Send(c, message);
            }
        }

        /// <summary>Calls a script message found by name (private ones too); an exception is logged.</summary>
        internal static object Send(Component c, string message)
        {
            MethodInfo m;
            if (!messages.TryGetValue((c.GetType(), message), out m))
            {
                for (Type t = c.GetType(); m == null && typeof(MonoBehaviour).IsAssignableFrom(t) && t != typeof(MonoBehaviour); t = t.BaseType)
                {
                    m = t.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly,
                        null, Type.EmptyTypes, null);
                }
                messages[(c.GetType(), message)] = m;
            }
            try
            {
                return m?.Invoke(c, BindingFlags.DoNotWrapExceptions, null, null, null);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                return null;
            }
        }

        /// <summary>Null serialized strings, lists, arrays, events and curves start empty, as after deserializing.</summary>
        internal static void FillSerializedFields(Component c)
        {
            FieldInfo[] fields;
            if (!serializedFields.TryGetValue(c.GetType(), out fields))
            {
                var found = new List<FieldInfo>();
                for (Type t = c.GetType(); t != null; t = t.BaseType)
                {
                    found.AddRange(t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                        .Where(f => (f.IsPublic || f.IsDefined(typeof(SerializeField))) && !f.IsInitOnly && !f.IsDefined(typeof(NonSerializedAttribute)) && IsFilled(f.FieldType)));
                }
                serializedFields[c.GetType()] = fields = found.ToArray();
            }
            foreach (FieldInfo f in fields)
            {
                if (f.GetValue(c) != null) continue;
                Type t = f.FieldType;
                f.SetValue(c, t == typeof(string) ? "" : t.IsArray ? Array.CreateInstance(t.GetElementType(), 0) : Activator.CreateInstance(t));
            }
        }

        static bool IsFilled(Type t) =>
            t == typeof(string) || t.IsArray || t == typeof(AnimationCurve) ||
            (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) ||
            (typeof(UnityEventBase).IsAssignableFrom(t) && !t.IsAbstract);

        internal static void Created(GameObject g)
        {
            objects.Add(g);
            if (building != null)
            {
                g.deferred = true;
                building.Add(g);
                g.scene = buildScene;
            }
            else
            {
                g.scene = activeScene;
            }
        }

        internal static void StopCoroutines(MonoBehaviour owner)
        {
            foreach (Coroutine co in coroutines)
            {
                if (co.owner == owner) co.done = true;
            }
        }

        internal static void StopCoroutines(Component c)
        {
            if (c is MonoBehaviour mb) StopCoroutines(mb);
        }

        static void ProcessDestroys()
        {
            while (destroyQueue.Count > 0)
            {
                Object[] batch = destroyQueue.ToArray();
                destroyQueue.Clear();
                foreach (Object o in batch)
                {
                    if (o.destroyed) continue;
                    if (o is Component c)
                    {
                        DestroyComponents(new[] { c });
                        c.gameObject.components.Remove(c);
                        continue;
                    }
                    var tree = new List<GameObject>();
                    AddTree(((GameObject)o).transform, tree);
                    DestroyComponents(tree.SelectMany(g => g.components).ToArray());
                    foreach (GameObject g in tree)
                    {
                        g.destroyed = true;
                        objects.Remove(g);
                    }
                    Transform t = ((GameObject)o).transform;
                    t.parent?.children.Remove(t);
                }
            }
        }

        static void AddTree(Transform t, List<GameObject> tree)
        {
            tree.Add(t.gameObject);
            foreach (Transform child in t.children) AddTree(child, tree);
        }

        static void DestroyComponents(Component[] list)
        {
            foreach (Component c in list)
            {
                c.dying = true;
                if (!c.live) continue;
                c.live = false;
                Send(c, "OnDisable");
            }
            foreach (Component c in list)
            {
                if (c.awoken) Send(c, "OnDestroy");
                c.destroyed = true;
                StopCoroutines(c);
            }
        }

        internal static bool QueueLoad(string name, bool single, AsyncOperation op)
        {
            if (!builders.ContainsKey(name))
            {
                Debug.LogError("Scene '" + name + "' couldn't be loaded because it has not been added to the build settings.");
                return false;
            }
            sceneOps.Add(() => Load(name, single, op));
            return true;
        }

        internal static bool QueueUnload(string name)
        {
            if (!loaded.Any(s => s.name == name)) return false;
            sceneOps.Add(() =>
            {
                int i = loaded.FindIndex(s => s.name == name);
                if (i < 0) return;
                Scene s = loaded[i];
                loaded.RemoveAt(i);
                foreach (GameObject g in objects.Where(g => g.scene.handle == s.handle)) Object.Destroy(g);
                ProcessDestroys();
                if (activeScene.handle == s.handle) activeScene = loaded.FirstOrDefault();
            });
            return true;
        }

        static void Load(string name, bool single, AsyncOperation op)
        {
            if (single)
            {
                foreach (GameObject g in objects.Where(g => g.scene.handle != DontDestroyScene.handle)) Object.Destroy(g);
                ProcessDestroys();
                loaded.Clear();
            }
            Scene scene = new Scene(name, ++sceneHandles);
            loaded.Add(scene);
            if (single || activeScene.handle == 0) activeScene = scene;
            building = new List<GameObject>();
            buildScene = scene;
            List<GameObject> built = building;
            try
            {
                builders[name]();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
            building = null;
            foreach (GameObject g in built) g.deferred = false;
            foreach (GameObject g in built)
            {
                if (g.activeInHierarchy && !g.destroyed)
                {
                    foreach (Component c in g.components.ToArray()) c.Sync();
                }
            }
            if (op != null) op.isDone = true;
        }

        internal static void AddLog(string line)
        {
            lock (log)
            {
                log.Add(line);
                Console.Out.WriteLine(line);
            }
        }
    }

    public static class Time
    {
        public static float time { get; internal set; }
        public static float realtimeSinceStartup { get; internal set; }
        public static int frameCount { get; internal set; }
        /// <summary>
        /// Every frame lasts exactly 1/60 s in this stub, so deltaTime never varies, unlike Unity,
        /// where it is the measured time of the last frame.
        /// </summary>
        public static float deltaTime => EngineLoop.FrameTime;
        public static float unscaledDeltaTime => EngineLoop.FrameTime;
        public static float unscaledTime => time;
        /// <summary>
        /// timeScale is fixed at 1 and cannot be set in this stub, unlike Unity, where it can be
        /// set and scales deltaTime and time.
        /// </summary>
        public static float timeScale => 1f;
    }

    public static class Debug
    {
        /// <summary>
        /// Lines go to an in-memory list and to standard output; warnings, errors and exceptions
        /// get a text prefix, unlike Unity's console, which marks the log type separately from the
        /// message.
        /// </summary>
        public static void Log(object message) => EngineLoop.AddLog(message == null ? "Null" : message.ToString());
        public static void LogWarning(object message) => EngineLoop.AddLog("Warning: " + message);
        public static void LogError(object message) => EngineLoop.AddLog("Error: " + message);
        public static void LogException(Exception exception) => EngineLoop.AddLog("Exception: " + exception);
    }

    public class YieldInstruction { }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public void Reset() { }
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds)
        {
            this.seconds = seconds;
        }
    }

    public class WaitForSecondsRealtime : CustomYieldInstruction
    {
        readonly float seconds;
        float until = -1;

        public WaitForSecondsRealtime(float time)
        {
            seconds = time;
        }

        public override bool keepWaiting
        {
            get
            {
                if (until < 0) until = Time.realtimeSinceStartup + seconds;
                if (Time.realtimeSinceStartup < until) return true;
                until = -1;
                return false;
            }
        }
    }

    public class AsyncOperation : YieldInstruction
    {
        public bool isDone { get; internal set; }
        /// <summary>
        /// progress is only ever 0 or 1 in this stub, unlike Unity, which reports intermediate
        /// values while a scene loads.
        /// </summary>
        public float progress => isDone ? 1f : 0f;
    }

    /// <summary>A running routine: a stack of nested enumerators and what the top one waits for.</summary>
    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour owner;
        internal bool done;
        internal int lastStep;
        readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        object waitingFor;
        float resumeAt;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            this.owner = owner;
            stack.Push(routine);
        }

        internal bool Ready()
        {
            switch (waitingFor)
            {
                case WaitForSeconds _: return Time.time >= resumeAt;
                case CustomYieldInstruction custom: return !custom.keepWaiting;
                case AsyncOperation op: return op.isDone;
                case Coroutine other: return other.done;
                default: return true;
            }
        }

        internal void Step()
        {
            lastStep = Time.frameCount;
            while (!done)
            {
                IEnumerator top = stack.Peek();
                bool more;
                try
                {
                    more = top.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    done = true;
                    return;
                }
                if (done) return;
                if (!more)
                {
                    stack.Pop();
                    done = stack.Count == 0;
                    continue;
                }
                waitingFor = top.Current;
                if (waitingFor is IEnumerator nested && !(waitingFor is CustomYieldInstruction))
                {
                    stack.Push(nested);
                    continue;
                }
                if (waitingFor is WaitForSeconds wait) resumeAt = Time.time + wait.seconds;
                return;
            }
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode
    {
        Single,
        Additive,
    }

    public struct Scene
    {
        internal readonly int handle;

        internal Scene(string name, int handle)
        {
            this.name = name;
            this.handle = handle;
        }

        public string name { get; }
    }

    /// <summary>Loads and unloads happen at the end of the current frame, in the order asked.</summary>
    public static class SceneManager
    {
        public static void LoadScene(string sceneName) => LoadScene(sceneName, LoadSceneMode.Single);

        public static void LoadScene(string sceneName, LoadSceneMode mode) =>
            EngineLoop.QueueLoad(sceneName, mode == LoadSceneMode.Single, null);

        /// <summary>
        /// The returned operation has no allowSceneActivation in this stub, so the load always
        /// completes at the end of the frame, unlike Unity, where activation can be held back.
        /// </summary>
        public static AsyncOperation LoadSceneAsync(string sceneName)
        {
            var op = new AsyncOperation();
            return EngineLoop.QueueLoad(sceneName, true, op) ? op : null;
        }

        [Obsolete("Use SceneManager.UnloadSceneAsync. This function is not safe to use during triggers and under other circumstances.")]
        public static bool UnloadScene(string sceneName) => EngineLoop.QueueUnload(sceneName);
    }
}
