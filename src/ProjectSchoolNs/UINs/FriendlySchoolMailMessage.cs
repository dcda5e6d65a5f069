/*
 * Fills a message box for one friendly-school mail, always setting the title and processed
 * content. The sender school's name line, icons and president name are set only when the mail's
 * school id is found in the other-forces module's dictionary.
 */
using FrameworkNs;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace ProjectSchoolNs.UINs
{
    public class FriendlySchoolMailMessage : CommonMessageBox, IDataWidget<OtherForcesNs.FriendlySchoolMail>, IDataWidget
    {
        [SerializeField]
        private TMP_Text title;

        [SerializeField]
        private TMP_Text content;

        [SerializeField]
        private TMP_Text schoolName;

        [SerializeField]
        private TMP_Text presidentName;

        [SerializeField]
        private Image schoolIcon;

        [SerializeField]
        private Image schoolForceIcon;

        [SerializeField]
        private Image presidentIcon;

        public void SetData(OtherForcesNs.FriendlySchoolMail data)
        {
            title.text = data.Title;
            content.text = TextUtility.TextProcess(data.Content);
            // When the school is missing, the sender fields keep their previous values instead of
            // being cleared.
            if (Module<OtherForcesNs.OtherForcesModule>.Instance.friendlySchoolDic.TryGetValue(data.FriendlySchoolId, out var value))
            {
                schoolName.text = FrameworkNs.Framework.I18nMgr.GetFormartText("来自{0}", "来自{0}", value.config.GetforceName);
                schoolIcon.sprite = value.config.ForceIcon;
                schoolForceIcon.sprite = value.config.ForceBG;
                presidentIcon.sprite = value.config.ForceBossIcon;
                Zennerix.CharacterSystem.CharacterEntity characterEntity = Module<ProjectSchoolNs.CharacterNs.CharacterModule>.Instance.SpecifiedCharacterSubModule.GetCharacterEntity(value.config.president);
                // The president name is set only when a character entity exists for the configured
                // president.
                if (characterEntity != null)
                {
                    presidentName.text = characterEntity.CharacterInfo.CharacterName;
                }
            }
        }


        public void SetVisible(bool isVisible)
        {
            gameObject.SetActive(isVisible);
        }

        /// <summary>
        /// Left empty because all content is set in SetData.
        /// </summary>
        public void RefreshUI()
        {
        }
    }
}
