/*
 * Draws an FPS label in the top-right corner of the screen, averaged over refreshInterval seconds
 * of unscaled time. The ShowFPS setting turns the whole object on or off through a callback that
 * Awake registers and OnDestroy removes. OnEnable resets the counters and seeds the label from the
 * last frame alone, so some text shows before the first interval ends.
 */
using FrameworkNs;
using ProjectSchoolNs.SettingNs;
using UnityEngine;
using UnityExtensions;

namespace ProjectSchoolNs
{
    public class GameFPS : MonoBehaviour
    {
        [Range(0, 1f)] public float refreshInterval = 0.2f;
        private float _duration;
        private int _frames;
        private string _fps;

        private void Awake()
        {
            Singleton<GameSettingManager>.Instance.GameSettings.OtherSettings.ShowFPS.AddModifyValueChangedCallbackAndInvokeOnce
            (OnShowFPSChanged);
        }

        private void OnDestroy()
        {
            // Unsubscribing is skipped when the settings manager or its settings no longer exist.
            if (null == Singleton<GameSettingManager>.Instance || null == Singleton<GameSettingManager>.Instance.GameSettings)
            {
                return;
            }

            Singleton<GameSettingManager>.Instance.GameSettings.OtherSettings.ShowFPS.OnModifyValueChanged -= OnShowFPSChanged;
        }

        private void OnShowFPSChanged(bool cur)
        {
            gameObject.SetActive(cur);
        }

        private void OnEnable()
        {
            _duration = 0;
            _frames = 0;
            _fps = $"FPS: {1.0f / Time.unscaledDeltaTime:F1}";
        }

        private void Update()
        {
            _duration += Time.unscaledDeltaTime;
            _frames += 1;
            // For example, with an interval of 0.2 and 12 frames in 0.2 s, the label becomes "FPS:
            // 60.0".
            if (_duration >= refreshInterval)
            {
                _fps = $"FPS: {_frames / _duration:F1}";
                _duration = 0;
                _frames = 0;
            }
        }

        private void OnGUI()
        {
            // This 68x20 black backdrop uses the same rectangle as the label, so the text sits on
            // it.
            GUI.DrawTexture(new Rect(Screen.width - 68, 0, 68, 20),
                            Texture2D.blackTexture);
            GUI.color = Color.white;
            GUI.Label(new Rect(Screen.width - 68, 0, 68, 20), _fps);
        }
    }
}
