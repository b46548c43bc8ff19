// Stand-in for Unity's UnityEngine.SceneManagement: scenes are builders registered with EngineHost.
namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        internal string sceneName;
        public string name { get { return sceneName ?? ""; } }
    }

    public static class SceneManager
    {
        public static Scene GetActiveScene() { return new Scene { sceneName = EngineHost.sceneName }; }
        public static void LoadScene(string sceneName) { EngineHost.requestLoad(sceneName); }
    }
}
