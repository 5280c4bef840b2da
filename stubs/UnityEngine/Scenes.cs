// Stand-in for UnityEngine.SceneManagement: a build list that the runner fills, loaded in code.
using System.Linq;
using UnityEngine.Events;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    public struct Scene
    {
        internal readonly Engine.SceneData data;
        internal Scene(Engine.SceneData data) { this.data = data; }
        public string name { get { return data?.name; } }
        public int buildIndex { get { return data == null ? -1 : data.index; } }
        public bool isLoaded { get { return data != null && data.loaded; } }
    }

    public static class SceneManager
    {
        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;

        internal static void RaiseLoaded(Scene scene, LoadSceneMode mode) { sceneLoaded?.Invoke(scene, mode); }

        public static int sceneCount { get { return Engine.scenes.Count; } }
        public static Scene GetSceneAt(int index) { return new Scene(Engine.scenes[index]); }
        public static Scene GetSceneByBuildIndex(int index) { return new Scene(Engine.scenes.FirstOrDefault(s => s.index == index)); }
        public static Scene GetActiveScene() { return new Scene(Engine.active); }

        public static bool SetActiveScene(Scene scene)
        {
            if (!scene.isLoaded) return false;
            Engine.active = scene.data;
            return true;
        }

        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex, LoadSceneMode mode = LoadSceneMode.Single) { return Engine.LoadScene(sceneBuildIndex, mode); }
        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode = LoadSceneMode.Single) { return Engine.LoadScene(Engine.SceneIndex(sceneName), mode); }
        /// <summary>
        /// This stub lets the only loaded scene be unloaded. Unity refuses that, logging a warning
        /// and returning null.
        /// </summary>
        public static AsyncOperation UnloadSceneAsync(Scene scene) { return Engine.UnloadScene(scene.data); }
    }
}
