// Stand-in for the Unity engine's UnityEngine.SceneManagement: scenes are built in code by builders that the host registers.
using System;
using System.Collections.Generic;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    public static class SceneManager
    {
        static readonly Dictionary<string, Action> builders = new Dictionary<string, Action>();
        static readonly List<string> buildOrder = new List<string>();
        static string pending;

        /// The name of the scene loaded last.
        public static string activeSceneName { get; private set; } = "";

        /// The host registers how to build each scene by name, in build-settings order.
        public static void RegisterBuilder(string sceneName, Action build)
        {
            builders[sceneName] = build;
            if (!buildOrder.Contains(sceneName)) buildOrder.Add(sceneName);
        }

        /// As in Unity, the scene is replaced at the start of the next frame.
        public static void LoadScene(string sceneName) { LoadScene(sceneName, LoadSceneMode.Single); }
        public static void LoadScene(string sceneName, LoadSceneMode mode)
        {
            if (!builders.ContainsKey(sceneName))
                throw new ArgumentException("Scene '" + sceneName + "' couldn't be loaded because it has not been added to the build settings.");
            pending = sceneName;
        }
        public static void LoadScene(int sceneBuildIndex) { LoadScene(buildOrder[sceneBuildIndex]); }

        internal static void LoadPending()
        {
            if (pending == null) return;
            string name = pending;
            pending = null;
            Scene.UnloadScene();
            activeSceneName = name;
            Scene.Load(builders[name]);
        }

        internal static void Reset() { pending = null; activeSceneName = ""; }
    }
}
