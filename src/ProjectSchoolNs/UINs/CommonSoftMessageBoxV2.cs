/*
 * Shows a clickable message box. SetData writes the text, optionally prefixed by a colored speaker
 * name, sets the icon and subscribes the panel button. A click runs the stored callback and then
 * destroys the panel.
 */
using System;
using FrameworkNs;
using ProjectSchoolNs.DialogueNs;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Video;

namespace ProjectSchoolNs.UINs
{
    public class CommonSoftMessageBoxV2 : CommonMessageBox
    {
        Action onMessageBoxClick;
        public Button MessagePanelButton;

        public void SetData(string Name, string InfoMessage, Sprite Icon, Action onClickCall)
        {
            if (Name != null && InfoMessage != null)

            {
                // A name "A" gives a colored "A：" followed by the processed text; a null message
                // leaves the text unchanged.
                this.InfoMessage.text = "<color=#148278>" + Name + "：</color>" + TextUtility.TextProcess(InfoMessage);
            }

            if (Name == null && InfoMessage != null)

            {
                this.InfoMessage.text = TextUtility.TextProcess(InfoMessage);
            }

            if (Icon != null)
            {
                this.IconSprite.sprite = Icon;
            }

            onMessageBoxClick = onClickCall;
            MessagePanelButton.onClick.AddListener(OnClickMessagePanel);
        }

        void OnClickMessagePanel()
        {
            onMessageBoxClick?.Invoke();
            DestoryPanel();
        }
    }
}
