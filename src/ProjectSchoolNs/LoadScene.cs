/*
 * Loads a scene by name through SceneManager, either synchronously or asynchronously; LoadAsync
 * discards the returned operation, so progress is not tracked.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

namespace ProjectSchoolNs
{
    public class LoadScene : MonoBehaviour
    {
        public void LoadAsync(string sceneName)
        {
            SceneManager.LoadSceneAsync(sceneName);
        }

        public void Load(string sceneName)
        {
            SceneManager.LoadScene(sceneName);
        }
    }
}
