/*
 * Builds an inspector dropdown for moving a class to another grade, and saves the class's grade in
 * widget data. CreatePanel lists grades from 1 up to the larger of the class's current grade and
 * the student maximum grade. Any selection snaps the dropdown back to the current grade and opens
 * a confirmation dialog. Only that dialog's confirm callback calls ChangeGrade and shows the new
 * grade. The grade is written as its plain number string and restored through LoadGrade.
 */
using System;
using System.Collections.Generic;
using Zennerix;
using Zennerix.OrganizationSystem;
using UnityEngine;
using UnityEngine.Events;
using TMPro;

using ProjectSchoolNs.UINs;
using ProjectSchoolNs.CharacterNs;
using ProjectSchoolNs.AssetNs;

using Object = UnityEngine.Object;
using FrameworkNs.ModuleNs;

namespace ProjectSchoolNs.OrganizationalNs
{
    [Serializable]
    class ClassGradeDropDown:OrganizationWidget
    {
        public override bool NeedSaveData
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// The confirmation dialog last opened from this widget. A new selection destroys it before
        /// opening another.
        /// </summary>
        CommonMessageBoxGradeChange dialog;

        public override void GetInspectorWidgetProviders(List<IInspectorWidgetProvider> inspectorWidgetProviders)
        {
            base.GetInspectorWidgetProviders(inspectorWidgetProviders);
            inspectorWidgetProviders.Add(new InspectorWidgetProvider<GameObject>(CreatePanel));
        }

        public GameObject CreatePanel()
        {
            GameObject panel = GameObject.Instantiate(ObjectTable.GetUIData("GradeDropdown"));
            TMP_Dropdown dropdown = panel.GetComponent<TMP_Dropdown>();
            var optionList = dropdown.options;

            Class c = organization as Class;
            // gridLevel is 1-based while dropdown indices are 0-based, so grade 3 is option index
            // 2.
            int currentGradeIndex = c.gridLevel - 1;
            optionList.Clear();

            // Maps a dropdown option index to a zero-based grade; index and i advance together, so
            // grades[k] is k.
            int[] grades = new int[3];

            int index = 0;
            int maxGradeLevel = FrameworkNs.Module<CharacterModule>.Instance.StudentSubModule.MaxGrade;
            // The current grade is listed even when it is above the maximum. For example,
            // gridLevel 4 with MaxGrade 3 gives four options.
            int upperBound = Mathf.Max(c.gridLevel, maxGradeLevel);
            for (int i = 0; i < upperBound; i++)
            {
                // Text and sprite tables are looked up by 1-based grade, hence i + 1.
                optionList.Add(new TMP_Dropdown.OptionData(TextTable.GradeLevelText[i + 1], SpriteTable.GetStudentGradeSprite(i + 1)));
                if (i == currentGradeIndex)
                {
                    // Preselects without notifying, so building the panel does not fire the
                    // listener and open a dialog.
                    dropdown.SetValueWithoutNotify(index);
                }

                grades[index] = i;

                index++;
            }

            dropdown.onValueChanged.AddListener(delegate (int i)
            {
                // Reverts the visible choice at once; the new grade is shown only after the player
                // confirms.
                dropdown.SetValueWithoutNotify(currentGradeIndex);
                // An existing dialog is replaced by one for the new selection instead of stacking another.
                if (dialog)
                {
                    dialog.DestoryPanel();
                }

                // Converts the chosen index back to a zero-based grade; the +1 on later lines
                // turns it into a gridLevel.
                int newGrade = grades[i];
                dialog = CommonMessageBox.NewBox<CommonMessageBoxGradeChange>("CommonMessageBox_GradeChange", 999);
                // Computes the instance number the class would take in the new grade. The dialog
                // shows it next to the current grade and number.
                var newInstanceNumber = Class.GetNewInstanceNumber(c.TemplateId, c, newGrade + 1, c.InstanceNumber);
                dialog.SetData(c.gridLevel, c.InstanceNumber, newGrade + 1, newInstanceNumber, delegate ()
                {
                    c.ChangeGrade(newGrade + 1);
                    dropdown.SetValueWithoutNotify(newGrade);

                    // After a confirmed change, the inspector switches to the crew page.
                    ObjectInspectorPanel.Instance.organizationInspector.SelectPage(OrganizationInspector.CrewPageIndex);

                    return;
                });
            });

            return panel.gameObject;
        }

        public override void OnWriteWidgetData(ref WorldNs.WidgetData widgetData)
        {
            Class c = organization as Class;
            // Stored as a decimal string, for example "2" for grade 2.
            widgetData.Json = c.gridLevel.ToString();
        }

        public override void OnReadWidgetData(WorldNs.WidgetData widgetData)
        {
            // Missing or non-numeric Json leaves the class's grade untouched.
            if(int.TryParse(widgetData.Json,out int gridLevel))
            {
                Class c = organization as Class;
                c.LoadGrade(gridLevel);
            }
        }
    }
}
