/*
 * Lets the player step through a list of audio options with a switch element and preview the
 * current one. SetData records the starting index so IsChanged can tell whether the selection
 * moved, and CurrentAudio exposes the chosen entry. Any playing preview is stopped when the
 * selection changes or the widget is disabled.
 */
using FrameworkNs;
using ProjectSchoolNs.AudioNs;
using ProjectSchoolNs.UINs.ModNs;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace ProjectSchoolNs.UINs
{
    /// <summary>
    /// 音乐切换板
    /// </summary>
    public class MusicSelectWidget : MonoBehaviour
    {
        [SerializeField] private Button previewBtn;
        [SerializeField] private SettingElement_Switch elementSwitch;
        [SerializeField] private ModChannelElementUI modChannelElementUI;

        private int startIndex;
        private int currentIndex;
        private List<IAudio> audios;
        private IAudio currentAudio;

        public bool IsChanged => startIndex != currentIndex;
        public IAudio CurrentAudio => currentAudio;

        private void Awake()
        {
            previewBtn.onClick.AddListener(OnClickPreview);
        }

        private void OnClickPreview()
        {
            // Clicks only arrive while the button is interactable, and interactability follows
            // CanPlay of the current audio.
            currentAudio.Play();
        }

        public void SetData(List<IAudio> audios, IAudio currentAudio)
        {
            this.audios = audios;
            this.currentAudio = currentAudio;

            // If currentAudio is not in the list, IndexOf returns -1, which becomes both the start
            // index and the switch's initial index.
            int index = audios.IndexOf(currentAudio);
            startIndex = currentIndex = index;

            elementSwitch.SetData("", index, audios.Select(t => t.Name).ToArray(), OnChangeSelect);
            previewBtn.interactable = currentAudio.CanPlay;

            modChannelElementUI.SetData(currentAudio.Location);
        }

        private void OnChangeSelect(int arg0)
        {
            // The previous entry is stopped before the switch, so previews never overlap.
            currentAudio?.Stop();
            currentIndex = arg0;
            currentAudio = audios[arg0];
            previewBtn.interactable = currentAudio.CanPlay;
            modChannelElementUI.SetData(currentAudio.Location);
        }

        private void OnDisable()
        {
            currentAudio?.Stop();
        }
    }
}
