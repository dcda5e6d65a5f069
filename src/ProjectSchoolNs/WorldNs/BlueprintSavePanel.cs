/*
 * Panel inside a message box that saves the current facility's organization as a named player
 * blueprint. Show builds the box from a template and wires its confirm and cancel buttons to the
 * panel, and SetData copies the organization into a new blueprint and hooks up name checks. Saving
 * under a name that already exists first asks whether to overwrite; declining destroys the copy
 * and reopens a fresh panel with the typed text.
 */
using System.Collections.Generic;
using FrameworkNs;
using ProjectSchoolNs.OrganizationalNs;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using ProjectSchoolNs.UINs;

namespace ProjectSchoolNs.WorldNs
{
    public class BlueprintSavePanel : MonoBehaviour
    {
        public TMP_InputField nameInputField;
        public TMP_InputField descInputField;
        public BlueprintInfoUI blueprintInfoUI;
        Organization org;
        CommonButton confirmButton;
        IReadOnlyDictionary<string, PlayerFacilityBlueprint> dict => Module<MapModule>.Instance.FacilitySubModule.PlayerBlueprintDict;
        PlayerFacilityBlueprint blueprint;
        string bufferedName;
        string bufferedDesc;

        public static BlueprintSavePanel Show(MapFacility curMapfacility)
        {
            // Declared before the box is built so the button lambdas capture it; they use ?.
            // because bsp is set only once TryGetComponent succeeds.
            BlueprintSavePanel bsp = null;
            var messageBox = CommonMessageBox.NewBox(Framework.I18nMgr.GetText("key保存蓝图界面title", "保存蓝图"), null, curMapfacility.Facility.IconBig, new CommonButton.CommonButtonConfig[]
            {
                CommonButton.NewConfirmConfigPositive(()=> { bsp?.OnClickSave(); }),
                CommonButton.NewCancelConfig(()=> { bsp?.Cancel(); }),
            }, true, templateKey: "BlueprintMessageBox", Priority: 999);
            // The confirm button is the first CommonButton under the box's button root, inactive
            // ones included.
            if (messageBox.TryGetComponent(out bsp))//打开保存蓝图
                bsp.SetData(curMapfacility.organization, messageBox.ButtonRoot.GetComponentInChildren<CommonButton>(true));
            return bsp;
        }

        public void SetData(Organization org, CommonButton confirmButton)
        {
            this.org = org;
            this.confirmButton = confirmButton;
            // The listener is attached before the name is filled in, so the initial name also goes
            // through OnNameChange.
            nameInputField.onValueChanged.AddListener(OnNameChange);
            nameInputField.text = org.GetName();
            // Each panel makes its own blueprint copy; Cancel and Revive destroy it when it is not
            // saved.
            blueprint = ScriptableObject.CreateInstance<PlayerFacilityBlueprint>();
            blueprint.Save(org);
            blueprintInfoUI.SetData(blueprint);
        }

        public void OnClickSave()
        {
            // Buffered so that Save and Revive, run later from the overwrite dialog, use the text
            // as it was at click time.
            bufferedName = nameInputField.text;
            bufferedDesc = descInputField.text;

            if (dict.ContainsKey(bufferedName))
            {
                CommonMessageBox.NewBox(Framework.I18nMgr.GetText("key同名覆盖title", "覆盖"), Framework.I18nMgr.GetText("key同名覆盖message", "您确定要覆盖当前蓝图吗"), (Sprite)null,
                    new CommonButton.CommonButtonConfig[]
                    {
                        CommonButton.NewConfirmConfigPositive(Save),
                        CommonButton.NewCancelConfig(Revive)
                    }, true, Priority: 999);
                return;
            }
            Save();
        }

        void Save()
        {
            blueprint.SaveFile(bufferedName, bufferedDesc);
            Module<MapModule>.Instance.FacilitySubModule.AddBlueprint(blueprint);
        }

        void Revive()
        {
            Destroy(blueprint);
            // Reopens a new save panel, which makes a new copy, and restores the buffered name and
            // description.
            var p = Show(org.MapFacility);
            p.nameInputField.text = bufferedName;
            p.descInputField.text = bufferedDesc;
        }

        void OnNameChange(string name)
        {
            confirmButton.buttonText.text = Framework.I18nMgr.GetText("确定");
            // A blank or whitespace-only name disables confirm; a name that already exists keeps
            // confirm enabled but relabels it as overwrite.
            if (string.IsNullOrWhiteSpace(name))
            {
                confirmButton.interactable = false;
                return;
            }

            confirmButton.interactable = true;
            if (dict.ContainsKey(name))
            {
                confirmButton.buttonText.text = Framework.I18nMgr.GetText("覆盖");
            }
        }

        public void Cancel() => Destroy(blueprint);
    }
}
