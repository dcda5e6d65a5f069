/*
 * Panel for renaming a cat. SetData fills the current name, icon and input field. OpenPanel
 * attaches the apply and input-change listeners, and ClosePanel removes them. Every edit is
 * filtered for dirty words, and an empty name disables the apply button. Apply writes the name,
 * removes the cat from the recruit cat list and closes the panel.
 */
using System.Collections.Generic;
using Zennerix.CharacterSystem;
using TMPro;
using UnityEngine;
using FrameworkNs;
using ProjectSchoolNs.CharacterNs;
using UnityEngine.UI;

namespace ProjectSchoolNs.UINs
{
    public class CatRenamePanel : UIPanelBase
    {
        public TMP_InputField input;
        public CharacterEntity currentCat;

        public CommonButton applyBTN;
        public string       currentName;

        public Image icon;


        public override void OpenPanel()
        {
            base.OpenPanel();
            applyBTN.button.onClick.AddListener(Apply);
            input.onValueChanged.AddListener(SetName);
        }

        void SetName(string newName)
        {
            // The ref parameter lets the filter replace words with '*' in place, so the stored
            // name is the filtered one.
            Singleton<GreenGameManager>.Instance.TryReplaceDirtyWord(ref newName, '*');
            currentName = newName;
            if (string.IsNullOrEmpty(newName))
            {
                applyBTN.interactable    = false;
                applyBTN.OverrideTips = Framework.I18nMgr.GetText("名称不能为空", "名称不能为空");
                return;
            }

            applyBTN.interactable    = true;
            applyBTN.OverrideTips = null;
        }

        void Apply()
        {
            currentCat.CharacterInfo.Name.Value = currentName;
            // Applying the name also takes the cat out of the recruit cat list.
            Module<CharacterModule>.Instance.CatSubModule.RecruitcatList.Remove(currentCat);
            ClosePanel();
        }

        public override void ClosePanel()
        {
            base.ClosePanel();
            // RemoveAllListeners clears the listeners added in OpenPanel, so repeated open and
            // close pairs do not stack duplicate handlers.
            input.onValueChanged.RemoveAllListeners();
            applyBTN.button.onClick.RemoveAllListeners();
        }

        public void SetData(CharacterEntity cat)
        {
            currentCat = cat;
            currentName = cat.CharacterInfo.CharacterName;
            icon.sprite = cat.CharacterInfo.Icon;
            input.text  = currentName;
        }
    }
}
