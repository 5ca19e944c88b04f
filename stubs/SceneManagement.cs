// Stand-in for Unity's engine (not the real thing): scenes that the host registers by name in
// build order, loaded single or additively and unloaded.
using System.Linq;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    public struct Scene
    {
        internal Host.SceneRecord record;
        public string name => record?.name;
        public int buildIndex => record?.buildIndex ?? -1;
        public bool isLoaded => record != null && Host.loaded.Contains(record);
    }

    public static class SceneManager
    {
        public static int sceneCount => Host.loaded.Count;
        public static Scene GetActiveScene() => new Scene { record = Host.activeScene };
        public static Scene GetSceneAt(int index) => new Scene { record = Host.loaded[index] };
        public static bool SetActiveScene(Scene scene)
        {
            if (!scene.isLoaded) return false;
            Host.activeScene = scene.record;
            return true;
        }

        /// <summary>Replaces every loaded scene at the end of the frame.</summary>
        public static void LoadScene(string sceneName) => Host.QueueSceneOperation(() => Host.LoadNow(sceneName, true));

        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode)
        {
            AsyncOperation operation = new AsyncOperation();
            Host.QueueSceneOperation(() => { Host.LoadNow(sceneName, mode == LoadSceneMode.Single); operation.isDone = true; });
            return operation;
        }

        public static AsyncOperation UnloadSceneAsync(int sceneBuildIndex)
        {
            AsyncOperation operation = new AsyncOperation();
            Host.QueueSceneOperation(() =>
            {
                // The last loaded scene is unloaded too, unlike Unity, which refuses that.
                Host.SceneRecord scene = Host.loaded.FirstOrDefault(s => s.buildIndex == sceneBuildIndex);
                if (scene != null) Host.UnloadNow(scene);
                operation.isDone = true;
            });
            return operation;
        }
    }
}
