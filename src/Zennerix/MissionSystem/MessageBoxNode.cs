/*
 * Shows a message box for a mission and routes the player's choice back into the mission graph.
 * RefreshOutPutPort rebuilds one dynamic output port per button, named by the button text.
 * ShowMessageBox gives each button a click callback that fires the port of the same name. It also
 * hooks the box's close callback to the OnBoxClose port. The node stays Running while the box is
 * open, and the isRunning flag stops a second box from opening until a button or the close
 * callback clears it. OnReadFromStateData reopens the box when restored state says the node was
 * Running.
 */
using FrameworkNs;
using Zennerix.CharacterSystem;
using ProjectSchoolNs;
using ProjectSchoolNs.AssetNs;
using ProjectSchoolNs.UINs;
using ProjectSchoolNs.UtilitiesNs;
using System;
using System.Collections.Generic;
using XNode;
using static ProjectSchoolNs.UINs.CommonMessageBox;

namespace Zennerix.MissionSystem
{
    /// <summary>
    /// 显示对话框
    /// </summary>
    [Node.NodeWidth(600)]
    public class MessageBoxNode : MissionActionNode, I_EffectNode
    {
        /// <summary>
        /// Window template key passed through to NewBox as the last-but-four argument.
        /// </summary>
        public string TempleteWindowKey = "CommonMessageBox2";
        [UniqueId] public string titleI18nKey;
        [I18nText] public string title;
        [UniqueId] public string messageI18nKey;
        [I18nText, UnityEngine.Multiline] public string message;
        public UnityEngine.Sprite icon;
        [I18nText(true)]
        public CommonButton.CommonButtonConfig[] Buttons;
        public bool canClose;
        public MissionActionLink OnBoxClose;
        public float Priority;
        public bool mask;
        public bool uiPause;

        //是否正在运行，防止重复添加窗口
        bool isRunning = false;

        /// <summary>
        /// Port names must equal the button texts, because the click callbacks in ShowMessageBox
        /// fire ports by Buttons[i].text.
        /// </summary>
        void RefreshOutPutPort()
        {
            //先删除除了输入端口以外的其他端口
            List<string> portNames = new List<string>();
            // Names are first copied into a list, so ports are not removed while DynamicPorts is
            // still being walked.
            foreach (NodePort item in DynamicPorts)
            {
                portNames.Add(item.fieldName);
            }
            foreach (string item in portNames)
            {
                RemoveDynamicPort(item);
            }

            //重新创建输出端口
            for (int i = 0; i < Buttons.Length; i++)
            {
                AddDynamicOutput(typeof(MissionActionLink), XNode.Node.ConnectionType.Override, Node.TypeConstraint.Strict, Buttons[i].text);
            }
        }

        /// <summary>
        /// Setting state to Running through the ref lets MissionActionNode.Action store it, unless
        /// something else already changed the stored state.
        /// </summary>
        protected override void OnAction(string port, ref NodeStateType state)
        {
            state = NodeStateType.Running;
            ShowMessageBox();
        }

        void ShowMessageBox()
        {
            // Returns while a box from this node is still open, so repeated triggers or a restore
            // do not stack windows.
            if (isRunning)
            {
                return;
            }
            isRunning = true;

            //获取数据
            if (!NodeUtility.TryGetInputValue(this, "title", title, out string titleStr))
            {
                if (!string.IsNullOrEmpty(titleI18nKey))
                    titleStr = Framework.I18nMgr.GetText(titleI18nKey, title);
            }
            if (!NodeUtility.TryGetInputValue(this, "message", message, out string messageStr))
            {
                if (!string.IsNullOrEmpty(messageI18nKey))
                    messageStr = Framework.I18nMgr.GetText(messageI18nKey, message);
            }

            // A connected "icon" input overwrites the serialized icon field itself, and a fixed
            // sprite is used when both are empty.
            icon = GetInputValue("icon", icon);
            if (icon == null)
            {
                icon = SpriteTable.GetSprite("UIkit_Common_151");
            }


            // Message and title are both run through TextUtility.TextProcess with the current
            // mission's porperty before display.
            string str = TextUtility.TextProcess(messageStr, CurrentMission.porperty);
            string newTitle = TextUtility.TextProcess(titleStr, CurrentMission.porperty);
            //添加回调
            for (int i = 0; i < Buttons.Length; i++)
            {
                // Copying i into index gives each lambda its own value. Capturing i would make
                // every click see Buttons.Length and index past the array.
                var index = i;
                Buttons[i].OnClick = () =>
                {
                    // Each click clears the guard, puts the node back to WaitRun and then fires
                    // the output port named after the clicked button.
                    isRunning = false;
                    NodeStateData.State = NodeStateType.WaitRun;
                    TryActionConnectNode(Buttons[index].text);
                };
            }

            //显示信息框
            OnMessageClose messageCloseCallback = () =>
            {
                // Closing the box resets the node the same way as a button click, but fires the
                // OnBoxClose port instead.
                isRunning = false;
                NodeStateData.State = NodeStateType.WaitRun;
                TryActionConnectNode("OnBoxClose");
            };


            NewBox(newTitle, str, icon, Buttons, canClose, messageCloseCallback, TempleteWindowKey, uiPause, mask, Priority);
        }

        /// <summary>
        /// Any call through the I_EffectNode interface throws here.
        /// </summary>
        string I_EffectNode.GetText()
        {
            throw new Exception("Shouldn't be invoked.");
        }

        protected override void OnReadFromStateData()
        {
            base.OnReadFromStateData();
            // Restoring a Running state reopens the box. The guard field is not serialized, so it
            // starts false after a load.
            if (NodeStateData.State == NodeStateType.Running)
            {
                ShowMessageBox();
            }
        }
    }
}
