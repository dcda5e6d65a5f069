/*
 * Shows a student's target major as an icon, a name and an optional difficulty icon, and serves as
 * a tips source that builds a TargetSchoolMajorTips block for the same student. Characters whose
 * job is not Student are ignored by both SetData and GetTipsData.
 */
using ProjectSchoolNs.OtherForcesNs;
using ProjectSchoolNs.AssetNs;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using Zennerix;
using Zennerix.CharacterSystem;
using FrameworkNs;
using TMPro;
using ProjectSchoolNs.CharacterNs;
using ProjectSchoolNs.CourseNs;
using ProjectSchoolNs.MajorNs;

namespace ProjectSchoolNs
{
    public class StudentPanelTargetSchoolWidget
        : UIInfoWidget<Character>, I_Tipsable
    {
        public Image                targetMajorIcon;
        public Image                majorLevelIcon;
        public TextMeshProUGUI      targetMajorName;
        public bool Tipsable => true;
        public override void SetData(Character data)
        {
            base.SetData(data);
            // For a non-student, base.SetData still runs but the displayed fields keep whatever
            // they showed before.
            if (!(data.Job is Student student))
            {
                return;
            }
            var targetMajor = student.TargetMajor;
            targetMajorIcon.sprite = targetMajor.icon;
            targetMajorName.text= targetMajor.GetName();
            
            if (majorLevelIcon)
            {
                // The major's difficulty is used directly as an index into majorLevelIcons; this
                // icon is only set when the image is assigned.
                majorLevelIcon.sprite = Singleton<GameAssetManager>.Instance.SpriteTable.majorLevelIcons[targetMajor.difficulty];
                majorLevelIcon.SetNativeSize();
            }
        }
        
        public void DestoryTipsData(GameObject destoryObject)
        {
            Helpers.DestroySelf(destoryObject);
        }

        /// <summary>
        /// Returns null when there is no data or the character is not a student. DestoryTipsData
        /// destroys the object returned here.
        /// </summary>
        public GameObject GetTipsData()
        {
            if (!(data?.Job is Student student))
                return null;
            var block = ObjectTable.GetUIDataInstanceComponment<TargetSchoolMajorTips>(
                "", UINs.UILayer.MiddleUI, null);
            block.SetData(student.studentSource,student.TargetMajor);
            return block.gameObject;
        }
    }
}
