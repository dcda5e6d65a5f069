/*
 * Shows a loading screen driven by GameLoadingManager. It is visible only while loading and shows
 * progress as a slider and a whole-number percentage. Awake subscribes to the manager's state and
 * progress events, applies the current state at once, and turns on one randomly chosen hint
 * object. OnDestroy unsubscribes.
 */
using FrameworkNs;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace ProjectSchoolNs.UINs {
    public class LoadingUI : MonoBehaviour {

        public TextMeshProUGUI ProgressText;
        public Slider Progress;
        public GameObject[] hint;

        void Awake()
        {
            Singleton<GameLoadingManager>.Instance.OnLoadingStateChanged += OnLoadingStateChanged;
            Singleton<GameLoadingManager>.Instance.OnLoadingProgressChanged += OnLoadingProgressChanged;
            InitLoadingState(Singleton<GameLoadingManager>.Instance.IsLoading, Singleton<GameLoadingManager>.Instance.Progress);

            foreach (var gameObject in hint)
            {
                gameObject.SetActive(false);
            }

            // With int bounds, Random.Range excludes the maximum, so the index falls within the
            // hint array.
            var random = Random.Range(0, hint.Length);
            hint[random].SetActive(true);
        }

        void OnDestroy()
        {
            Singleton<GameLoadingManager>.Instance.OnLoadingProgressChanged -= OnLoadingProgressChanged;
            Singleton<GameLoadingManager>.Instance.OnLoadingStateChanged -= OnLoadingStateChanged;
        }
        
        void InitLoadingState(bool isLoading, float progress)
        {
            // Deactivating the object does not undo the subscriptions made in Awake, so a later
            // state event can show it again.
            this.gameObject.SetActive(isLoading);
            UpdateProgress(progress);
        }
        
        void UpdateProgress(float progress)
        {
            // progress is a 0 to 1 fraction: 0.456 shows as 45% because the value is truncated.
            // Only the text is clamped to 0 to 100; the slider gets the raw value.
            var show = Mathf.Clamp((int)(100f * progress), 0, 100);
            ProgressText.text = show+"%";
            Progress.value = progress;
        }

        void OnLoadingStateChanged(object sender, GameLoadingEventArgs eventArgs)
        {
            // State changes are ignored while LastModuleScene is negative; progress updates still
            // apply.
            if (Singleton<GameLoadingManager>.Instance.LastModuleScene < 0)
            {
                return;
            }
            this.gameObject.SetActive(eventArgs.IsLoading);
            UpdateProgress(eventArgs.Progress);
        }
        void OnLoadingProgressChanged(object sender, GameLoadingEventArgs e)
        {
            UpdateProgress(e.Progress);
        }
    }
}
