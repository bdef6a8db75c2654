// Stand-in for the Unity engine: the one scene the host loads (UnityEngine.SceneManagement).
using UnityStandIn;

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        internal Scene(string name, int buildIndex) { this.name = name; this.buildIndex = buildIndex; }
        public string name { get; }
        public int buildIndex { get; }
    }

    /// <summary>Loading a scene (by any name or index) destroys every root not kept by DontDestroyOnLoad and runs the host's scene loader again at the end of the frame.</summary>
    public static class SceneManager
    {
        internal static Scene s_Active = new Scene("Main", 0);

        public static Scene GetActiveScene() => s_Active;
        public static void LoadScene(string sceneName) => Engine.RequestSceneLoad(new Scene(sceneName, s_Active.name == sceneName ? s_Active.buildIndex : 0));
        public static void LoadScene(int sceneBuildIndex) => Engine.RequestSceneLoad(new Scene(sceneBuildIndex == s_Active.buildIndex ? s_Active.name : "Scene" + sceneBuildIndex, sceneBuildIndex));
    }
}
