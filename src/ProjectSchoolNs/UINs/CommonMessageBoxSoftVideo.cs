/*
 * Plays a video in a message box and shows timed dialogue lines under it. SetData fills the title,
 * message, icon and buttons, stores the dialogue list, starts the clip and clears the last shown
 * entry. Update then compares the player's time with each entry's range every frame and shows or
 * hides the message area.
 */
using System;
using FrameworkNs;
using ProjectSchoolNs.DialogueNs;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Video;

namespace ProjectSchoolNs.UINs
{
    [Serializable]
    public class VideoDalogue
    {
        /// <summary>
        /// x is the start time and y the end time in seconds; Update treats both bounds as
        /// exclusive.
        /// </summary>
        public Vector2 timeRange;
        [DialogueConfigSelecter(height = 30)] public DalogueKey message;
    }

    public class CommonSoftVideoBox : CommonMessageBox
    {
        public VideoPlayer videoPlayer;

        [NonSerialized] public List<VideoDalogue> VideoDalogues;

        private VideoDalogue current;

        /// <summary>
        /// Left empty, so only the overload that takes a clip fills this box.
        /// </summary>
        protected override void SetData(string title, string infoMessage, Sprite spite,
            IList<CommonButton.CommonButtonConfig> buttonConfig, bool canClose, OnMessageClose onCloseCall)
        {
        }

        public void SetData(string title, VideoClip video, string infoMessage, Sprite spite,
            IList<CommonButton.CommonButtonConfig> buttonConfig, bool canClose, OnMessageClose onCloseCall,
            List<VideoDalogue> VideoDalogues = null)
        {
            this.VideoDalogues = VideoDalogues;
            
            
            if (Title != null)
            {
                this.Title.text = title;
                // An empty title hides the title object.
                this.Title.gameObject.SetActive(title.Length > 0);
            }

            if (InfoMessage != null)
            {
                this.InfoMessage.text = infoMessage;
            }

            if (spite != null)
            {
                this.IconSprite.sprite = spite;
            }

            InitButtons(buttonConfig);
            InitCloseButton(canClose, onCloseCall);

            if (videoPlayer != null)
            {
                videoPlayer.clip = video;
                videoPlayer.Play();
            }

            current = null;
        }

        private void Update()
        {
            bool isShowing = false;
            if (VideoDalogues != null)
            {
                foreach (var v in VideoDalogues)
                {
                    // For range (2, 5), time 3 shows the entry, while times 2 and 5 do not. Where
                    // ranges overlap, the later entry's text is what stays shown.
                    if (videoPlayer.time > v.timeRange.x  && videoPlayer.time < v.timeRange.y)
                    {
                        isShowing = true;
                        
                        // current keeps the text from being parsed again while the same single
                        // entry stays in range.
                        if (current != v)
                        {
                            if (v.message.block != null)
                                InfoMessage.text = TextUtilityTools.ParserText(v.message.block.DialogueI18n);
                            current = v;
                        }
                    }
                }
            }

            if (!isShowing)
            {
                InfoMessage.text = "";
                InfoMessage.transform.parent.gameObject.SetActive(false);
            }
            else
                InfoMessage.transform.parent.gameObject.SetActive(true);


            
        }
    }
}
