/*
 * Shows a character's management difficulty value and offers a tip that breaks it down. The widget
 * shows itself only for characters whose job is a Staff or a Student. Its tip builds an attribute
 * tips panel with a single labelled row that depends on the job.
 */
using Zennerix;
using ProjectSchoolNs.UINs;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;

namespace ProjectSchoolNs.OrganizationalNs
{

    /// <summary>
    /// 管理难度UI页面
    /// </summary>
    public class ManagementDifficultyWidget : UIInfoWidget<ProjectSchoolNs.CharacterNs.Character>, I_Tipsable
    {
        [SerializeField]
        TextMeshProUGUI valueTMP; //管理难度


        public override void SetData(CharacterNs.Character data)
        {
            // Other jobs hide the widget and return before base.SetData, so the widget keeps
            // whatever data it was last given.
            this.gameObject.SetActive(data.Job is CharacterNs.Staff or CharacterNs.Student);
            if (!this.gameObject.activeSelf)
                return;

            base.SetData(data);
            valueTMP.text = data.ManagementDifficulty.Value.ToString();
        }

        /// <summary>
        /// This is an explicit interface implementation, so it is reached only through I_Tipsable.
        /// The panel is created fresh on each call.
        /// </summary>
        GameObject I_Tipsable.GetTipsData()
        {
            UIOrganizationAttributeTips tips = ObjectTable.GetUIDataInstanceComponment<UIOrganizationAttributeTips>("UIOrganizationAttributeTips", UILayer.MiddleUI);

            System.Collections.Generic.List<(string, string)> tipsContents = new System.Collections.Generic.List<(string, string)>();

            // Students and staff get differently labelled rows showing the same value. For any
            // other job the list stays empty.
            if(data.Job is ProjectSchoolNs.CharacterNs.Student)
                tipsContents.Add(("年级", data.ManagementDifficulty.Value.ToString()));
            else if (data.Job is ProjectSchoolNs.CharacterNs.Staff)
                tipsContents.Add(("基础", data.ManagementDifficulty.Value.ToString()));

            tips.SetData("管理难度", data.ManagementDifficulty.Value.ToString(), "没有描述", tipsContents);

            return tips.gameObject;
        }
    }
}
