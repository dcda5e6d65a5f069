/*
 * Shows a dispatch message box with a single confirm button. The title and description are
 * localized and filled from the current mission's properties, and the box shows the current
 * dispatch task's data. Closing the box activates the OnClose port. The character image comes from
 * the characterIcon input, falls back to the field, and is hidden when neither gives a sprite.
 */
using Zennerix.MissionSystem;
using ProjectSchoolNs;
using ProjectSchoolNs.DispatchNs;
using ProjectSchoolNs.UINs;
using UnityEngine;
using XNode;
using static ProjectSchoolNs.CommonButton;

namespace FrameworkNs.MiniGameNs.Dispatch
{
    [Node.NodeWidth(600)]
    public class DispatchConfirmNode : MissionActionNode
    {
        public I18nText titleI18n;
        [Multiline(3)]
        public I18nText descriptionI18n;
        public Sprite icon;
        public Sprite characterIcon;
        
        public MissionActionLink OnClose;
        
        protected override void OnAction(string portName, ref NodeStateType state)
        {
            var title = titleI18n.GetText().TextProcess(CurrentMission.porperty);
            var desp = descriptionI18n.GetText().TextProcess(CurrentMission.porperty);
            
            var messageBox = CommonMessageBox.NewBox(title, desp, icon, new[]
            {
                CommonButton.NewConfirmConfig()
            }, true, onCloseCall: () => { Activate("OnClose"); }, templateKey: "DispatchEventMessageBox");
            var dispatchMsgBox = messageBox.GetComponent<DispatchEventMessageBox>();
            if (dispatchMsgBox.character != null)
            {
                // The read value is stored back into the field, so a connected sprite also becomes
                // the fallback on later runs.
                characterIcon = GetInputValue("characterIcon", characterIcon);
                if (characterIcon != null)
                {
                    dispatchMsgBox.character.gameObject.SetActive(true);
                    dispatchMsgBox.character.sprite = characterIcon;
                }
                else
                {
                    dispatchMsgBox.character.gameObject.SetActive(false);
                }
            }

            var dispatchTask = DispatchTask.GetTask(CurrentMission);
            dispatchMsgBox.SetData(dispatchTask);
        }
    }
}
