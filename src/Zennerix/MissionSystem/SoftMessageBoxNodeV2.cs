/*
 * Opens a timed soft message box with a title, a message and an icon, and closes it again through
 * a second port. Port "trigger" builds the box from the resolved text, and port "close" closes the
 * box that was opened last. Every call, whichever port it comes from, then follows OnBoxClose. A
 * click on the box follows OnBoxClickAction through OnBoxClick.
 */
using FrameworkNs;
using ProjectSchoolNs;
using ProjectSchoolNs.MissionNs;
using ProjectSchoolNs.UINs;
using ProjectSchoolNs.UtilitiesNs;
using UnityEngine;
using XNode;

namespace Zennerix.MissionSystem
{
    [Node.NodeWidth(600)]
    public class SoftMessageBoxNodeV2 : MissionActionNode
    {
        #region Node Field

        public string TempleteWindowKey = "CommonSoftMessageBoxV2";

        /// <summary>标题I18n Key</summary>
        [UniqueId]
        public string titleI18nKey;

        /// <summary>标题</summary>
        [I18nText(), Input(ShowBackingValue.Unconnected, ConnectionType.Override)]
        public string title;

        /// <summary>消息I18n Key</summary>
        [UniqueId]
        public string messageI18nKey;

        /// <summary>消息</summary>
        [I18nText(), Multiline(6), Input(ShowBackingValue.Unconnected, ConnectionType.Override)]
        public string message;

        /// <summary>图片</summary>
        public Sprite icon;

        /// <summary>存活时间</summary>
        public float lifeTime = 8f;

        public MissionActionLink close;
        public MissionActionLink OnBoxClose;

        public bool useUnscaleTime;

        public MissionActionLink OnBoxClickAction;

        #endregion

        /// <summary>
        /// Holds the box opened by the last trigger, which a close call uses. A trigger while a box
        /// is open replaces this reference without closing the earlier box.
        /// </summary>
        private UIPanelBase curSoftMessageBox;

        protected override void OnAction(string port, ref NodeStateType state)
        {
            //标题
            if (!NodeUtility.TryGetInputValue(this, "title", this.title, out string title))
            {
                //获取InputPort上的Text失败时尝试读取I18n
                if (!string.IsNullOrEmpty(this.titleI18nKey))
                {
                    title = Framework.I18nMgr.GetText(this.titleI18nKey, this.title);
                }
            }

            //内容
            if (!NodeUtility.TryGetInputValue(this, "message", this.message, out string message))
            {
                //获取InputPort上的Text失败时尝试读取I18n
                if (!string.IsNullOrEmpty(this.messageI18nKey))
                {
                    message = Framework.I18nMgr.GetText(this.messageI18nKey, this.message);
                }
            }

            //处理动态文本
            string newMessage = TextUtility.TextProcess(message, CurrentMission.porperty);
            string newTitle = TextUtility.TextProcess(title, CurrentMission.porperty);

            // The resolved icon is written back to the field, so a connected sprite stays as the
            // node's icon afterwards.
            icon = GetInputValue<Sprite>("icon", this.icon);
            if (port == "trigger")
            {
                curSoftMessageBox = CommonMessageBox.NewSoftMessageBoxV2(newTitle, newMessage, icon,
                    OnBoxClick, TempleteWindowKey, lifeTime, useUnscaleTime);
            }

            if (port == "close" && curSoftMessageBox != null)
            {
                curSoftMessageBox.ClosePanel();
            }

            // This runs for both ports, so OnBoxClose fires right after opening as well as after
            // closing.
            TryActionConnectNode("OnBoxClose");
        }

        private void OnBoxClick()
        {
            TryActionConnectNode("OnBoxClickAction");
        }
    }
}
