// Stand-in for Unity's scene manager (UnityEngine.SceneManagement): a host's scene load fires the
// sceneLoaded hook; building the scene is the host's.
using System;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    public struct Scene
    {
        public string name { get; internal set; }
    }

    public static class SceneManager
    {
        public static event Action<Scene, LoadSceneMode> sceneLoaded;

        public static void LoadScene(string sceneName) => sceneLoaded?.Invoke(new Scene { name = sceneName }, LoadSceneMode.Single);

        internal static void RemoveHandlers() => sceneLoaded = null;
    }
}
