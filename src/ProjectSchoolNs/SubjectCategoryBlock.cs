/*
 * UI component that shows a course category's label and small icon. SetData writes both from the
 * given category through TextTable and SpriteTable and skips a text or image reference that is
 * unassigned. SetDataBySelf does the same for the inspector-set category field.
 */
using ProjectSchoolNs.AssetNs;
using ProjectSchoolNs.CourseNs;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace ProjectSchoolNs
{
    public class SubjectCategoryBlock : MonoBehaviour
    {
        public TextMeshProUGUI text;
        public Image icon;
        public CategoryType category;

        public void SetDataBySelf()
        {
            SetData(category);
        }
        
        public void SetData(CategoryType category)
        {
            if (text)
            {
                text.text = TextTable.CategoryTypeText(category);
            }

            if (icon)
            {
                icon.sprite = SpriteTable.GetCatgoryIcon(category, SpriteTable.Size.small);
            }
        }
    }
}
