// Stand-in for the Unity engine's player loop, Time and SceneManager: Engine.Frame runs one frame
// (Start, Update, LateUpdate, OnGUI, then the end-of-frame destroys and scene loads) for the start program and the tests.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace UnityEngine
{
    public static class Engine
    {
        internal static readonly List<GameObject> Objects = new List<GameObject>();
        internal static readonly List<MonoBehaviour> Behaviours = new List<MonoBehaviour>();
        internal static bool BuildingAsset;
        internal static bool Building;
        private static readonly List<Object> destroyQueue = new List<Object>();
        private static readonly Dictionary<string, MethodInfo> messages = new Dictionary<string, MethodInfo>();
        private static string pendingScene;
        private static string root;

        // The folder that holds Resources/ and Scenes/: the nearest one up from the working folder or the program,
        // else the project folder the game was built from.
        public static string RootPath
        {
            get
            {
                if (root == null)
                    foreach (string start in new[] { Directory.GetCurrentDirectory(), AppContext.BaseDirectory, BuildFolder() })
                        for (DirectoryInfo d = new DirectoryInfo(start); d != null && root == null; d = d.Parent)
                            if (Directory.Exists(Path.Combine(d.FullName, "Resources")) && Directory.Exists(Path.Combine(d.FullName, "Scenes")))
                                root = d.FullName;
                return root;
            }
            set { root = value; }
        }

        private static string BuildFolder()
        {
            foreach (AssemblyMetadataAttribute a in typeof(Engine).Assembly.GetCustomAttributes<AssemblyMetadataAttribute>())
                if (a.Key == "ProjectRoot") return a.Value;
            return "/";
        }

        public static string ActiveScene { get; private set; } = "";

        // Forgets every object and loads the scene, as a new start of the player does.
        public static void Boot(string scene)
        {
            Shutdown();
            LoadSceneNow(scene);
        }

        // Destroys every object, also those that scripts make while being destroyed.
        internal static void Shutdown()
        {
            for (int pass = 0; pass < 3 && Objects.Count > 0; pass++)
                foreach (GameObject go in Objects.ToArray())
                    if (go.transform.parent == null) DestroyNow(go);
            Objects.Clear();
            Behaviours.Clear();
            destroyQueue.Clear();
            pendingScene = null;
            Time.Reset();
        }

        public static void Frame(float deltaTime)
        {
            Time.Advance(deltaTime);
            Input.NextFrame();
            Network.Pump();
            foreach (MonoBehaviour mb in Behaviours.ToArray())
                if (IsRunning(mb) && !mb.started)
                {
                    mb.started = true;
                    Call(mb, "Start");
                }
            foreach (MonoBehaviour mb in Behaviours.ToArray())
                if (IsRunning(mb) && mb.started) Call(mb, "Update");
            foreach (MonoBehaviour mb in Behaviours.ToArray())
                if (IsRunning(mb) && mb.started) Call(mb, "LateUpdate");
            // OnGUI runs once per frame in this stub. Unity may call it several times in a frame,
            // once for each GUI event such as layout and repaint.
            GUI.Labels.Clear();
            foreach (MonoBehaviour mb in Behaviours.ToArray())
                if (IsRunning(mb) && mb.started) Call(mb, "OnGUI");
            EndOfFrame();
        }

        // What the player does when it closes.
        public static void Quit()
        {
            // This stub only calls OnApplicationQuit. When Unity quits, it then goes on to disable
            // and destroy the remaining objects, which calls OnDisable and OnDestroy.
            foreach (MonoBehaviour mb in Behaviours.ToArray())
                if (!mb.destroyed) Call(mb, "OnApplicationQuit");
        }

        private static bool IsRunning(MonoBehaviour mb)
        {
            return !mb.destroyed && mb.enabled && mb.gameObject.activeInHierarchy;
        }

        private static void EndOfFrame()
        {
            while (destroyQueue.Count > 0)
            {
                Object[] queue = destroyQueue.ToArray();
                destroyQueue.Clear();
                foreach (Object o in queue) DestroyNow(o);
            }
            if (pendingScene != null)
            {
                string scene = pendingScene;
                pendingScene = null;
                foreach (GameObject go in Objects.ToArray())
                    if (!go.destroyed && go.transform.parent == null && !go.keepOnLoad) DestroyNow(go);
                LoadSceneNow(scene);
            }
        }

        internal static void RequestScene(string scene) { pendingScene = scene; }

        private static void LoadSceneNow(string scene)
        {
            string path = Path.Combine(RootPath, "Scenes", scene + ".scene.json");
            if (!File.Exists(path))
            {
                Debug.LogError("Scene '" + scene + "' couldn't be loaded.");
                return;
            }
            ActiveScene = scene;
            List<GameObject> roots = Description.Build(File.ReadAllText(path), false);
            foreach (GameObject go in roots)
                if (go.activeInHierarchy) NotifyActivation(go, true);
        }

        internal static void QueueDestroy(Object o)
        {
            if (!destroyQueue.Contains(o)) destroyQueue.Add(o);
        }

        internal static void DestroyNow(Object o)
        {
            if (o is null || o.destroyed) return;
            if (o is GameObject go)
            {
                if (go.activeInHierarchy) NotifyActivation(go, false);
                foreach (Transform child in go.transform.children.ToArray()) DestroyNow(child.gameObject);
                foreach (Component c in go.components.ToArray()) DestroyComponent(c);
                go.destroyed = true;
                go.transform.SetParent(null, false);
                Objects.Remove(go);
            }
            else if (o is Component c)
            {
                if (c is MonoBehaviour mb && mb.live) SetLive(mb, false);
                DestroyComponent(c);
                c.gameObject.components.Remove(c);
            }
            else o.destroyed = true;
        }

        private static void DestroyComponent(Component c)
        {
            if (c.destroyed) return;
            if (c is MonoBehaviour mb && mb.awoken) Call(mb, "OnDestroy");
            c.destroyed = true;
            if (c is MonoBehaviour m) Behaviours.Remove(m);
        }

        // Runs Awake and OnEnable (becoming active) or OnDisable (becoming inactive) down a hierarchy.
        internal static void NotifyActivation(GameObject go, bool active)
        {
            if (!go.activeSelf || go.destroyed) return;
            foreach (Component c in go.components.ToArray())
            {
                if (!(c is MonoBehaviour mb) || mb.destroyed) continue;
                if (active) Awaken(mb);
                else if (mb.live) SetLive(mb, false);
            }
            foreach (Transform child in go.transform.children.ToArray())
                NotifyActivation(child.gameObject, active);
        }

        internal static void Awaken(Component c)
        {
            if (!(c is MonoBehaviour mb) || mb.destroyed) return;
            if (!mb.awoken)
            {
                mb.awoken = true;
                Behaviours.Add(mb);
                Call(mb, "Awake");
            }
            if (mb.enabled && !mb.live && !mb.destroyed && mb.gameObject.activeInHierarchy) SetLive(mb, true);
        }

        internal static void SetLive(MonoBehaviour mb, bool live)
        {
            if (mb.live == live) return;
            mb.live = live;
            Call(mb, live ? "OnEnable" : "OnDisable");
        }

        internal static void Call(MonoBehaviour mb, string method)
        {
            MethodInfo m = FindMessage(mb.GetType(), method);
            if (m != null && m.GetParameters().Length == 0)
            {
                // A message method that returns IEnumerator, such as a coroutine Start, is invoked
                // here, but the returned iterator is dropped, so none of its body runs. Unity
                // starts such a Start as a coroutine.
                try { m.Invoke(mb, null); }
                catch (TargetInvocationException e)
                {
                    Debug.LogError(e.InnerException?.ToString());
                    ExceptionHandler?.Invoke(e.InnerException);
                }
            }
        }

        // Tests set this to fail on an exception that the player would only log.
        public static Action<Exception> ExceptionHandler;

        // Message methods are found by name on the type and its bases, private ones included.
        internal static MethodInfo FindMessage(Type type, string method)
        {
            string key = type.FullName + ":" + method;
            if (messages.TryGetValue(key, out MethodInfo found)) return found;
            for (Type t = type; t != null && t != typeof(MonoBehaviour) && found == null; t = t.BaseType)
                foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (m.Name == method) { found = m; break; }
            messages[key] = found;
            return found;
        }
    }

    public static class Time
    {
        public static float time { get; private set; }
        public static float deltaTime { get; private set; }
        public static float realtimeSinceStartup { get; private set; }
        public static int frameCount { get; private set; }

        internal static void Reset() { time = 0f; deltaTime = 0f; realtimeSinceStartup = 0f; frameCount = 0; }

        internal static void Advance(float dt)
        {
            deltaTime = dt;
            time += dt;
            // In this stub, realtimeSinceStartup only adds up the deltas passed to Frame. Unity
            // reads it from the real clock, so it keeps counting while a frame takes longer or the
            // game is paused.
            realtimeSinceStartup += dt;
            frameCount++;
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        // As in Unity, the new scene replaces the old one at the end of the frame.
        public static void LoadScene(string sceneName) { Engine.RequestScene(sceneName); }
    }
}
