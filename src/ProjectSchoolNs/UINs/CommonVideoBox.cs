/*
 * Fills a message box's content, buttons, close button and layer through the base helpers, then
 * assigns the clip and starts playback. videoPlayer must be set in the inspector, since it is used
 * without a check.
 */
using UnityEngine;
using UnityEngine.Video;

namespace ProjectSchoolNs.UINs
{
    public class CommonVideoBox : CommonMessageBox
    {
        [SerializeField] private VideoPlayer videoPlayer;

        public virtual void SetData(string title, VideoClip video, string infoMessage, Sprite spite,
            System.Collections.Generic.IList<CommonButton.CommonButtonConfig> buttonConfig, bool canClose,
            OnMessageClose onCloseCall)
        {
            InitContent(title, infoMessage, spite);
            InitButtons(buttonConfig);
            InitCloseButton(canClose, onCloseCall);
            InitLayer();

            videoPlayer.clip = video;
            videoPlayer.Play();
        }
    }
}
