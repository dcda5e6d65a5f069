/*
 * Opens a soft video box with a dialogue title, optional video dialogues and buttons, and a clip
 * chosen by the current language; the "close" port closes it. Port "trigger" wires each button to
 * the output link named by its text, picks the clip and the title, and keeps the panel so that
 * "close" can shut it. The box's own close callback follows OnBoxClose.
 */
using System.Collections.Generic;
using FrameworkNs;
using FrameworkNs.LocalizationNs;
using ProjectSchoolNs;
using ProjectSchoolNs.DialogueNs;
using ProjectSchoolNs.MissionNs;
using ProjectSchoolNs.UINs;
using ProjectSchoolNs.UtilitiesNs;
using UnityEngine;
using UnityEngine.Video;
using XNode;

namespace Zennerix.MissionSystem
{
    [Node.NodeWidth(600)]
    public class SoftVideoBoxNode : MissionActionNode
    {
        #region Node Field

        public string TempleteWindowKey = "CommonSoftVideoBox";

        /// <summary>选择显示在哪个位置，0为上方，1为左边</summary>
        [Tooltip("选择显示在哪个位置，0为上方，1为左边")]
        public int site = 0;

        /// <summary>标题</summary>
        [DialogueConfigSelecter]
        public DalogueKey title;

        public List<VideoDalogue> VideoDalogues;

        public VideoClip clip;
        public VideoClip clip_En;
        public VideoClip clip_JP;
        public VideoClip clip_KR;

        /// <summary>图片</summary>
        public Sprite icon;

        public bool canClose = true;


        /// <summary>按钮组</summary>
        [I18nText(true)] public CommonButton.CommonButtonConfig[] Buttons;

        public MissionActionLink close;
        public MissionActionLink OnBoxClose;

        #endregion

        private CommonSoftVideoBox curSoftMessageBox;

        /// <summary>
        /// Rebuilds the dynamic outputs as one MissionActionLink port per button, named by the
        /// button text. The names are copied first so that ports are not removed while DynamicPorts
        /// is being enumerated.
        /// </summary>
        private void RefreshOutPutPort()
        {
            List<string> ports = new();
            foreach (var port in DynamicPorts)
            {
                ports.Add(port.fieldName);
            }

            foreach (var port in ports)
            {
                RemoveDynamicPort(port);
            }

            for (int i = 0; i < Buttons.Length; i++)
            {
                this.AddDynamicOutput(typeof(MissionActionLink),  ConnectionType.Override, TypeConstraint.Strict,
                    Buttons[i].text);
            }
        }

        protected override void OnAction(string port, ref NodeStateType state)
        {
            if (port == "trigger")
            {
                //按钮
                if (Buttons != null)
                {
                    for (int i = 0; i < Buttons.Length; i++)
                    {
                        // The copy gives each closure its own index; capturing i would leave every
                        // click reading the value i has after the loop.
                        int index = i;
                        Buttons[index].OnClick = () => { TryActionConnectNode(Buttons[index].text); };
                    }
                }

                // Without a dialogue block, the title is empty.
                string messageText = "";
                if (title.block != null)
                {
                    messageText = this.title.block.GetDialogue();
                }

                // English is the fallback. Chinese, Japanese and Korean use their own clip only
                // when it is set, and any other language gets clip_En; for example, Japanese with
                // clip_JP unset plays clip_En.
                VideoClip newClip = clip_En;
                DefineLanguage define = FrameworkNs.Framework.I18nMgr.CurrentLanguage.ToDefineLanguage();
                if (define == DefineLanguage.Chinese && clip != null)
                {
                    newClip = clip;
                }
                else if (define == DefineLanguage.Japanese && clip_JP != null)
                {
                    newClip = clip_JP;
                }
                else if (define == DefineLanguage.Korean && clip_KR != null)
                {
                    newClip = clip_KR;
                }

                //处理动态文本
                string newTitle = TextUtility.TextProcess(messageText, null);

                curSoftMessageBox = CommonMessageBox.NewSoftVideoBox(
                    newTitle,
                    newClip, "", icon,
                    Buttons, canClose,
                    () => { TryActionConnectNode("OnBoxClose"); }, TempleteWindowKey, site, VideoDalogues: VideoDalogues);
            }

            if (port == "close")
            {
                // The field is cleared before closing, so a repeated close finds nothing.
                CommonSoftVideoBox msgBox = curSoftMessageBox;
                curSoftMessageBox = null;
                if (msgBox != null)
                {
                    msgBox.ClosePanel();
                }
            }
        }
    }
}
