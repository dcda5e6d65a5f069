/*
 * Shows a target major's name, icon and, if assigned, its difficulty icon.
 */
using FrameworkNs;
using FrameworkNs.LocalizationNs;
using ProjectSchoolNs.AssetNs;
using ProjectSchoolNs.CharacterNs;
using ProjectSchoolNs.CourseNs;
using ProjectSchoolNs.MajorNs;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace ProjectSchoolNs
{
    public class TargetMajorUIBlock : MonoBehaviour
    {
        public TextMeshProUGUI majorName;
        public TextMeshProUGUI schoolName;
        public Image majorIcon;
        public Image majorLevelIcon;

        public void SetData(TargetMajorItem major)
        {
            majorName.text = major.GetName();
            majorIcon.sprite = major.icon;
            // The school name label is optional; when present it is cleared, since this block
            // shows no school.
            if (schoolName)
            {
                schoolName.text = "";
            }

            if (majorLevelIcon)
            {
                // Difficulty indexes the shared level icon array. SetNativeSize matches the image
                // to its sprite.
                majorLevelIcon.sprite = Singleton<GameAssetManager>.Instance.SpriteTable.majorLevelIcons[major.difficulty];
                majorLevelIcon.SetNativeSize();
            }
        }
    }


}
