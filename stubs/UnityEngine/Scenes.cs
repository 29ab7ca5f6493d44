// Stand-in for Unity's scene management (UnityEngine.SceneManagement). Scenes are not written:
// LoadScene makes a new, empty scene that the host fills through sceneLoaded. See README.md.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    public struct Scene
    {
        internal readonly int handle;

        internal Scene(int handle) { this.handle = handle; }

        public string name { get { return SceneManager.NameOf(handle); } }

        public bool IsValid() { return SceneManager.NameOf(handle) != null; }
    }

    public static class SceneManager
    {
        class SceneData
        {
            public int handle;
            public string name;
            public bool created;
        }

        static readonly List<SceneData> scenes = new List<SceneData>();
        static int nextHandle;
        static int activeHandle;

        public static event System.Action<Scene, LoadSceneMode> sceneLoaded;

        static SceneManager() { Reset(); }

        internal static void Reset()
        {
            scenes.Clear();
            sceneLoaded = null;
            activeHandle = Add("", false).handle;
        }

        static SceneData Add(string name, bool created)
        {
            SceneData s = new SceneData { handle = ++nextHandle, name = name, created = created };
            scenes.Add(s);
            return s;
        }

        internal static string NameOf(int handle)
        {
            SceneData s = scenes.FirstOrDefault(d => d.handle == handle);
            return s == null ? null : s.name;
        }

        public static Scene GetActiveScene() { return new Scene(activeHandle); }

        public static bool SetActiveScene(Scene scene)
        {
            if (!scene.IsValid()) { return false; }
            activeHandle = scene.handle;
            return true;
        }

        public static Scene CreateScene(string sceneName) { return new Scene(Add(sceneName, true).handle); }

        public static void MoveGameObjectToScene(GameObject go, Scene scene) { go.transform.root.gameObject.sceneHandle = scene.handle; }

        /// <summary>
        /// Replaces every level scene (those not made by CreateScene) with a new empty scene of
        /// that name, then sends OnLevelWasLoaded and raises sceneLoaded.
        /// </summary>
        public static void LoadScene(string sceneName) { LoadScene(sceneName, LoadSceneMode.Single); }

        public static void LoadScene(string sceneName, LoadSceneMode mode)
        {
            if (mode == LoadSceneMode.Single)
            {
                List<SceneData> replaced = scenes.Where(s => !s.created).ToList();
                foreach (GameObject go in Engine.LiveObjects())
                {
                    if (go.transform.parent == null && replaced.Any(s => s.handle == go.sceneHandle)) { Engine.DestroyNow(go); }
                }
                scenes.RemoveAll(s => replaced.Contains(s));
            }
            SceneData loaded = Add(sceneName, false);
            // Unlike Unity, where a scene loaded with Additive does not become the active scene,
            // both modes make the new scene active here.
            activeHandle = loaded.handle;
            // Everything here happens at once, while Unity finishes a load in the next frame;
            // OnLevelWasLoaded gets 0 here rather than Unity's build index.
            Engine.SendToAll("OnLevelWasLoaded", 0);
            sceneLoaded?.Invoke(new Scene(loaded.handle), mode);
        }
    }
}
