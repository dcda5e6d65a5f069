/*
 * Shows a confirmation box for moving a class to another grade. It displays the old and new class
 * numbers and runs a caller-supplied action only when the positive button is pressed. The public
 * SetData fills the labels and the localized text, then hands the title and message to the base
 * implementation. The empty override makes the generic SetData do nothing for this box, and
 * OnProcessButton builds the buttons itself.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using FrameworkNs;
using ProjectSchoolNs.OrganizationalNs;
using ProjectSchoolNs.UtilitiesNs;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace ProjectSchoolNs.UINs
{
    public class CommonMessageBoxGradeChange : CommonMessageBox
    {
        [SerializeField] private TMPro.TMP_Text preNumberTxt;
        [SerializeField] private TMPro.TMP_Text newNumberTxt;

        private Action onConfirm;

        void OnConfirm()
        {
            onConfirm?.Invoke();
        }

        public void SetData(int oldGrade, ulong oldInstanceNumber, int newGrade, ulong newInstanceNumber,
            Action onConfirm)
        {
            // The format is grade-instance in parentheses: grade 3, instance 2 gives "(3-2)".
            preNumberTxt.text = $"({oldGrade}-{oldInstanceNumber})";
            newNumberTxt.text = $"({newGrade}-{newInstanceNumber})";
            this.onConfirm = onConfirm;

            var gradeStr = TextTable.GradeLevelText[newGrade];
            string title = FrameworkNs.Framework.I18nMgr.GetText("key教室改变年级标题", "年级变更");
            string infoMessage = FrameworkNs.Framework.I18nMgr.GetFormartText("key教室改变年级描述",
                "将班级变更为<color=#248C00>{0}</color>，这会清空这个班的学生且不可撤销，确定要变更吗？", gradeStr);
            base.SetData(title, infoMessage, null, null, true, null);
        }

        protected override void SetData(string title, string infoMessage, Sprite spite,
            IList<CommonButton.CommonButtonConfig> buttonConfig, bool canClose, OnMessageClose onCloseCall)
        {
        }

        protected override void OnProcessButton(IList<CommonButton.CommonButtonConfig> buttonConfig)
        {
            NewConfirmButtonPositive(OnConfirm);
            NewCancelButton();
        }
    }
}
