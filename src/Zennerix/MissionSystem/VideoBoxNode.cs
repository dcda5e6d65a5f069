using ProjectSchoolNs.UINs;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Video;
using XNode;
using ProjectSchoolNs;
using UnityEngine.Events;
using UnityEngine.UI;
using static ProjectSchoolNs.CommonButton;
using Sirenix.OdinInspector;
#if UNITY_EDITOR
using UnityEditor;
#endif

namespace Zennerix.MissionSystem
{
    [NodeWidth(600)]
    public class VideoBoxNode : MissionActionNode
    {
        public I18nText titleI18n;
        public VideoClip clip;
        [Multiline(6)] public I18nText messageI18n;
        public Sprite icon;
        [I18nText(true)]public CommonButtonConfig[] Buttons;
        public bool canClose = false;
        public MissionActionLink OnBoxClose;
        public string TempleteWindowKey = "CommonVideoBox";
        void RefreshOutPutPort()
        {
            List<string> ks = new List<string>();
            foreach (var item in DynamicPorts)
            {
                ks.Add(item.fieldName);
            }
            foreach (var item in ks)
            {
                RemoveDynamicPort(item);
            }
            for (int i = 0; i < Buttons.Length; i++)
            {
                AddDynamicOutput(typeof(MissionActionLink), ConnectionType.Override, TypeConstraint.Strict, Buttons[i].text);
            }
        }

        protected override void OnAction(string port, ref NodeStateType state)
        {
            for (int i = 0; i < Buttons.Length; i++)
            {
                int ii = i;
                Buttons[ii].OnClick = () =>
                {
                    TryActionConnectNode(Buttons[ii].text);
                };
            }
            CommonMessageBox.NewVideoBox(titleI18n.GetText(), clip, messageI18n.GetText(),
                icon, Buttons,canClose, () => TryActionConnectNode("OnBoxClose"),
                TempleteWindowKey, false, false);
        }
    }
}
