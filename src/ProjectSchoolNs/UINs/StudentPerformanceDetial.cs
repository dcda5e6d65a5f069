/*
 * Holds the parts of a student performance panel for a CharacterEntity: an icon, a name, four
 * sliders and a button. Its SetData override has an empty body and does not call the base.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Zennerix.CharacterSystem;

namespace ProjectSchoolNs.UINs
{
    public class StudentPerformanceDetial : UIInfoWidget<CharacterEntity>
    {
        //预制体-学生表现详情界面
        public Image icon;
        public TextMeshProUGUI StudentName;
        public SampleSlider GlobalSlider_C;
        public SampleSlider GlobalSlider_S;
        public SampleSlider GlobalSlider_A;
        public SampleSlider GlobalSlider_P;
        public CharacterEntity currentStudent;

        public Button btn;//查看关系按钮

        public override void SetData(CharacterEntity currentStudent)
        {
        }
    }
}
