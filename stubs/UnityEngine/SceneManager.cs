// Stands in for the Unity engine: SceneManagement (scenes by name or build index; the start program fills them).
// Loading a scene destroys every object not marked DontDestroyOnLoad, makes the scene active and calls
// SceneManager.SceneLoader(name, buildIndex), set by the start program to build the scene's objects.
// A load asked for during a frame or a load runs at the end of the (next) frame; so does LoadSceneAsync.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        readonly string sceneName;
        readonly int index;

        internal Scene(string name, int buildIndex)
        {
            sceneName = name;
            index = buildIndex;
        }

        public string name { get { return sceneName; } }
        public int buildIndex { get { return index; } }

        public GameObject[] GetRootGameObjects()
        {
            // Objects kept over loads (DontDestroyOnLoad, HideFlags.DontSave) and loaded prefabs are in no scene.
            return GameObject.Live.Where(go => !go.destroyed && go.transform.parent == null && !go.template && !go.dontDestroyOnLoad
                && (go.hideFlags & HideFlags.DontSave) != HideFlags.DontSave).ToArray();
        }
    }

    public static class SceneManager
    {
        // Set by the start program: the scene names in build order, and what fills a scene.
        public static string[] ScenesInBuild = new string[0];
        public static Action<string, int> SceneLoader;

        static Scene active = new Scene("", -1);
        static string pendingScene;
        static bool loading;
        static AsyncOperation pendingOperation;

        public static Scene GetActiveScene() { return active; }

        public static void LoadScene(int sceneBuildIndex)
        {
            if (sceneBuildIndex < 0 || sceneBuildIndex >= ScenesInBuild.Length)
            {
                Debug.LogError("Cannot load scene: Invalid scene index " + sceneBuildIndex);
                return;
            }
            LoadScene(ScenesInBuild[sceneBuildIndex]);
        }

        public static void LoadScene(string sceneName)
        {
            if (EngineLoop.InFrame || loading) pendingScene = sceneName;
            else Load(sceneName);
        }

        public static AsyncOperation LoadSceneAsync(string sceneName)
        {
            pendingScene = sceneName;
            pendingOperation = new AsyncOperation();
            return pendingOperation;
        }

        internal static void RunPendingLoad()
        {
            if (pendingScene == null) return;
            string sceneName = pendingScene;
            AsyncOperation op = pendingOperation;
            pendingScene = null;
            pendingOperation = null;
            Load(sceneName);
            if (op != null) op.Complete();
        }

        static void Load(string sceneName)
        {
            loading = true;
            try
            {
                foreach (GameObject go in active.GetRootGameObjects().ToList())
                    Object.DestroyNow(go);
                active = new Scene(sceneName, Array.IndexOf(ScenesInBuild, sceneName));
                if (SceneLoader != null) SceneLoader(sceneName, active.buildIndex);
            }
            finally
            {
                loading = false;
            }
        }
    }
}
