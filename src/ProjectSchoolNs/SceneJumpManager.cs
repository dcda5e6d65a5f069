/*
 * Singleton that loads and unloads scenes through Unity's SceneManager while remembering the
 * current and previous scene names. Both load paths record the names before loading begins. The
 * asynchronous path, run through CoroutineManager, reports normalised progress, activates the
 * scene, makes it the active scene and then raises OnLoadScene. UnloadCurrentSceneAsync raises
 * OnUnloadScene first and returns null when no current scene is recorded.
 */
using FrameworkNs;
using UnityEngine.SceneManagement;

namespace ProjectSchoolNs
{
    using UnityEngine;
    using System.Collections;

    public class SceneJumpManager : Singleton<SceneJumpManager>
    {
        private string previousScene;
        public string PreviousScene => previousScene;
        private string currentScene;
        public string CurrentScene => currentScene;

        public event SceneChangedDel OnUnloadScene;

        public event SceneChangedDel OnLoadScene;

        /// <summary>
        /// Unlike LoadSceneAsync, this raises no OnLoadScene event.
        /// </summary>
        public void LoadScene(string sceneName)
        {
            previousScene = currentScene;
            currentScene = sceneName;
            SceneManager.LoadScene(sceneName);
        }

        public void StartLoadSceneAsync(string sceneName, LoadSceneMode loadSceneMode, System.Action<float> progressReport)
        {
            CoroutineManager.Instance.StartCoroutine(LoadSceneAsync(sceneName, loadSceneMode, progressReport));
        }

        public IEnumerator LoadSceneAsync(string sceneName, LoadSceneMode loadSceneMode, System.Action<float> progressReport)
        {
            previousScene = currentScene;
            currentScene = sceneName;
            var asyncOperation = SceneManager.LoadSceneAsync(sceneName, loadSceneMode);
            // With activation held back, Unity stops progress at 0.9, so the loop waits for that
            // point and scales by it: a progress of 0.45 reports 0.5.
            asyncOperation.allowSceneActivation = false;
            // 等待场景加载完成
            while (!Mathf.Approximately(asyncOperation.progress, 0.9f) && asyncOperation.progress < 0.9f)
            {
                if (progressReport != null)
                {
                    float progressValue = Mathf.Clamp01(asyncOperation.progress / 0.9f);
                    progressReport(progressValue);
                }
                yield return null;
            }
            progressReport?.Invoke(1);
            asyncOperation.allowSceneActivation = true;
            yield return asyncOperation;
            SceneManager.SetActiveScene(SceneManager.GetSceneByName(sceneName));
            OnLoadScene?.Invoke();

        }

        public AsyncOperation UnloadCurrentSceneAsync()
        {
            // Raised even when there is no current scene to unload.
            OnUnloadScene?.Invoke();
            if (!string.IsNullOrEmpty(currentScene))
            {
                return SceneManager.UnloadSceneAsync(currentScene);
            }
            return null;
        }


    }
}
