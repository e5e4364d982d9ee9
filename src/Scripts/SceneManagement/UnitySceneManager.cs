using UnityEngine.SceneManagement;

namespace MM.SceneManagement
{
    public static class UnitySceneManager
    {
        public static event System.Action OnSceneLoadingClearPoolEvent;

        /// <summary>
        /// The active scene, which stays loaded while other scenes are added
        /// </summary>
        public static Scene GameplayCoreScene { get { return SceneManager.GetActiveScene(); } }

        public static void LoadScene(string _strSceneName)
        {
            if (OnSceneLoadingClearPoolEvent != null)
            {
                OnSceneLoadingClearPoolEvent();
            }

            SceneManager.LoadScene(_strSceneName, LoadSceneMode.Additive);
        }
    }
}
