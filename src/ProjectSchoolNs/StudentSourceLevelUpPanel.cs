/*
 * Confirm panel for a level-up that adds a from-to level line to the base panel's data binding.
 */
using FrameworkNs;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using static FrameworkNs.Framework;

namespace ProjectSchoolNs
{
    public class StudentSourceLevelUpPanel : StudentSourceConfirmPanel
    {
        public TargetSchoolMajorUIBlock oldMajorBlock;

        public PropertySliderGroupUI ability;

        public TextMeshProUGUI level;

        public override void SetData(StudentSourceInstance studentSource)
        {
            base.SetData(studentSource);
            // Shows the previous and current display levels, for example 2 becomes "1→2".
            level.text = I18nMgr.GetFormartText("key等级提升", "{0}级→{1}级", studentSource.levelDisplay - 1, studentSource.levelDisplay);
        }
    }
}
