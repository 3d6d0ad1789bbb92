// Stand-in for the engine's SceneManager: LoadScene replaces the scene at the end of the current frame
// (objects kept by DontDestroyOnLoad stay) by running the builder the host registered for that index.
namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        public static void LoadScene(int sceneBuildIndex) => Engine.LoadScene(sceneBuildIndex);
    }
}
