/*
 * One row of the class picker. It shows a class's icon, name, dean name and a coloured dispatch
 * status, and raises onSelect when its button is clicked.
 */
using FrameworkNs;
using ProjectSchoolNs.OrganizationalNs;
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace ProjectSchoolNs
{
    public class ClassSelectCandidateUI : MonoBehaviour
    {
        public Image ClassIcon;

        public TextMeshProUGUI className;

        public TextMeshProUGUI deanName;

        public TextMeshProUGUI State;

        public Button selectButton;

        public Image StateBG;

        Class c;

        public event Action onSelect;

        public void SetData(Class c)
        {
            this.c = c;
            ClassIcon.sprite = c.GetIcon();
            className.text = c.GetName();
            // When the dean slot holds no character, the name falls back to "-".
            deanName.text = c.ClassDean.Character?.Name ?? "-";
            // Each call adds one more click listener, so a row is meant to be set up once.
            // ClassSelectBox creates a fresh row for each class.
            selectButton.onClick.AddListener(Select);

            // A class can be chosen only when it has a dean, at least one member and is not
            // dispatched. The same test selects the good-colour status below.
            selectButton.interactable = c.ClassDean.Character != null && c.ClassMember.MemberCount > 0 && c.isInDispatch == false;

            if (c.ClassDean.Character != null && c.ClassMember.MemberCount > 0 && c.isInDispatch == false)
            {
                State.text = Framework.I18nMgr.GetText("可派出");
                StateBG.color = ColorPlatteUtil.GlobalTable.BlockBGColor_goodColor;
            }
            else if (c.ClassMember.MemberCount <= 0)
            {
                // The checks run in order, so a class with no members and no dean shows the
                // no-students status rather than the missing-dean one.
                State.text = Framework.I18nMgr.GetText("没有学生");
                StateBG.color = ColorPlatteUtil.GlobalTable.BlockBGColor_badColor;
            }
            else if (c.ClassDean.Character == null)
                {
                State.text =Framework.I18nMgr.GetText("缺少班主任");
                StateBG.color = ColorPlatteUtil.GlobalTable.BlockBGColor_badColor;
                }
            else if (c.isInDispatch)
            {
                State.text = Framework.I18nMgr.GetText("已被派遣");
                StateBG.color = ColorPlatteUtil.GlobalTable.BlockBGColor_commonColor;
            }
        }

        void Select()
        {
            // A row with no subscribers does nothing when clicked.
            onSelect?.Invoke();
        }
    }
}
