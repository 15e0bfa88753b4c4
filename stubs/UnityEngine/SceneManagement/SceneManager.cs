// Stand-in for the Unity engine's scene management: a scene load replaces the active scene's objects (not
// those kept with DontDestroyOnLoad) with the ones the host's scene table gives, at the end of the frame.
namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        readonly int m_Handle;
        internal Scene(int handle) { m_Handle = handle; }
        public string name => m_Handle == EngineHost.ActiveSceneHandle ? EngineHost.ActiveSceneName : m_Handle == -1 ? "DontDestroyOnLoad" : "";
        public int buildIndex => SceneBuilder.SceneNames.IndexOf(name);
    }

    public static class SceneManager
    {
        public static Scene GetActiveScene() => new Scene(EngineHost.ActiveSceneHandle);

        public static AsyncOperation LoadSceneAsync(string sceneName)
        {
            if (!SceneBuilder.HasScene(sceneName))
            {
                Debug.LogError($"Scene '{sceneName}' couldn't be loaded because it has not been added to the build settings.");
                return null;
            }
            var op = new AsyncOperation();
            EngineHost.RequestLoad(sceneName, op);
            return op;
        }
        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex) => LoadSceneAsync(SceneBuilder.SceneNames[sceneBuildIndex]);
        public static void LoadScene(string sceneName) => LoadSceneAsync(sceneName);
    }
}
