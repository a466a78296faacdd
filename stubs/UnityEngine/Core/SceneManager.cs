// Stand-in for the Unity engine (UnityEngine.SceneManagement): scenes built in code by the builders registered with UnityRuntime.RegisterScene.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single = 0, Additive = 1 }

    public struct Scene
    {
        internal const int DontDestroyOnLoadScene = -1;
        readonly int handle;
        internal Scene(int handle) { this.handle = handle; }

        public string name => SceneManager.NameOf(handle);
        public GameObject[] GetRootGameObjects()
        {
            int h = handle;
            return UnityRuntime.LiveGameObjects().Where(g => g.transform.parent == null && g.sceneHandle == h).ToArray();
        }
    }

    public static class SceneManager
    {
        sealed class PendingLoad
        {
            public int buildIndex;
            public AsyncOperation operation;
            public int framesLeft;
        }

        const int AsyncLoadFrames = 3;
        static readonly List<(string name, Action build)> builders = new List<(string, Action)>();
        static readonly Dictionary<int, string> loaded = new Dictionary<int, string>(); // handle -> name, in load order
        static readonly List<PendingLoad> pending = new List<PendingLoad>();
        static List<Component> held; // made during the running scene build, in creation order
        static int nextHandle;
        static int activeHandle;

        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;

        static SceneManager() { ResetAll(); }

        internal static void ResetAll()
        {
            builders.Clear();
            loaded.Clear();
            pending.Clear();
            held = null;
            sceneLoaded = null;
            nextHandle = 1;
            // Objects made before any load go to an untitled scene, as in a fresh player.
            activeHandle = nextHandle++;
            loaded[activeHandle] = "";
        }

        internal static string NameOf(int handle)
            => handle == Scene.DontDestroyOnLoadScene ? "DontDestroyOnLoad" : loaded.TryGetValue(handle, out string n) ? n : null;
        internal static int ActiveSceneHandle => activeHandle;

        // Build index = order of registration.
        internal static void Register(string sceneName, Action build)
        {
            int i = builders.FindIndex(b => b.name == sceneName);
            if (i >= 0) builders[i] = (sceneName, build);
            else builders.Add((sceneName, build));
        }

        public static int sceneCount => loaded.Count;
        public static Scene GetSceneAt(int index) => new Scene(loaded.Keys.ElementAt(index));
        public static Scene GetActiveScene() => new Scene(activeHandle);

        static int IndexOf(string sceneName)
        {
            int i = builders.FindIndex(b => b.name == sceneName);
            if (i < 0) Debug.LogError($"Scene '{sceneName}' couldn't be loaded because it has not been added to the build settings.");
            return i;
        }

        // The load happens at the start of the next frame, as in Unity.
        public static void LoadScene(string sceneName)
        {
            int i = IndexOf(sceneName);
            if (i >= 0) pending.Add(new PendingLoad { buildIndex = i });
        }

        // Progress grows over a few frames up to 0.9; the scene then activates once allowSceneActivation is true.
        public static AsyncOperation LoadSceneAsync(string sceneName)
        {
            int i = IndexOf(sceneName);
            if (i < 0) return null;
            var op = new AsyncOperation();
            pending.Add(new PendingLoad { buildIndex = i, operation = op, framesLeft = AsyncLoadFrames });
            return op;
        }

        // Called by UnityRuntime at the start of each frame.
        internal static void ProcessPending()
        {
            foreach (PendingLoad p in pending.ToArray())
            {
                if (p.operation != null)
                {
                    if (p.framesLeft > 0)
                    {
                        p.framesLeft--;
                        p.operation.progress = p.framesLeft == 0 ? 0.9f : 0.9f * (AsyncLoadFrames - p.framesLeft) / AsyncLoadFrames;
                        continue;
                    }
                    if (!p.operation.allowSceneActivation) continue;
                }
                pending.Remove(p);
                Load(p.buildIndex);
                p.operation?.Complete();
            }
        }

        // A component made while a builder runs gets Awake/OnEnable only when the build is done, as Unity sets every field
        // of a loaded scene before the first Awake.
        internal static void HoldWhileBuilding(Component c)
        {
            if (held == null) return;
            c.heldForLoad = true;
            held.Add(c);
        }

        // Single-mode load: the roots of the loaded scenes go (not those kept by DontDestroyOnLoad), the builder makes the new
        // scene's objects, their Awake/OnEnable go out in creation order, then OnLevelWasLoaded and sceneLoaded.
        static void Load(int buildIndex)
        {
            (string name, Action build) = builders[buildIndex];
            UnityRuntime.FlushDestroys();
            foreach (int handle in loaded.Keys.ToArray())
            {
                foreach (GameObject go in new Scene(handle).GetRootGameObjects()) go.DestroyNow();
                loaded.Remove(handle);
            }
            activeHandle = nextHandle++;
            loaded[activeHandle] = name;
            held = new List<Component>();
            try { build?.Invoke(); }
            catch (Exception e) { Debug.LogException(e); }
            List<Component> built = held;
            held = null;
            foreach (Component c in built)
            {
                c.heldForLoad = false;
                if (!c.destroyed && !c.gameObjectRef.destroyed) c.RefreshState();
            }
            UnityRuntime.Broadcast("OnLevelWasLoaded", buildIndex);
            sceneLoaded?.Invoke(new Scene(activeHandle), LoadSceneMode.Single);
        }
    }
}
