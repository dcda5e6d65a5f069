/*
 * Opens the cat rename panel for the character on the cat input port and fires OnFinishRename when
 * the panel closes.
 */
using ProjectSchoolNs;
using Zennerix.CharacterSystem;
using ProjectSchoolNs.UINs;
using UnityEngine;

namespace Zennerix.MissionSystem
{
    /// <summary>
    /// 猫改名面板
    /// </summary>
    public class CatRenamePanelNode : MissionActionNode
    {
        public bool cat = false;
        public MissionActionLink OnFinishRename;

        protected override void OnAction(string portName, ref NodeStateType state)
        {
            var panel = ObjectTable.GetUIDataInstanceComponment<CatRenamePanel>(nameof(CatRenamePanel), UILayer.MiddleUI);
            if (panel)
            {
                CharacterEntity character = null;
                character = GetInputValue<CharacterEntity>(nameof(cat));
                // The panel shows a mask and pauses time while it is open.
                if (character != null)
                {
                    panel.SetData(character);
                    panel.OnClose.AddListener(OnPanelClose);
                    panel.needMask = true;
                    panel.isTimePause = true;
                    panel.OpenPanel();
                }
                else
                {
                    // With no character, the error is logged and OnFinishRename fires at once so
                    // the graph moves on; if the panel itself is not found, nothing fires.
                    Debug.LogError("错误，没有找到面板");
                    OnPanelClose();
                }
            }
        }

        void OnPanelClose()
        {
            TryActionConnectNode(nameof(OnFinishRename));
        }
    }
}
