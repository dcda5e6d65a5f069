/*
 * Updates the school score header every frame. It shows the current total score over the next
 * level's required experience, the level number, and a slider set to that ratio. Of its text
 * fields, only curSchoolScore and Level are written here.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using FrameworkNs;
using ProjectSchoolNs;

namespace ProjectSchoolNs
{
    public class SchoolScoreDataPanel : MonoBehaviour
    {
        public TextMeshProUGUI curSchoolScore;
        public TextMeshProUGUI Level;
        public TextMeshProUGUI characterSchoolScore;
        public TextMeshProUGUI studentSchoolScore;
        public TextMeshProUGUI teacherSchoolScore;
        public TextMeshProUGUI satisfactionSchoolScore;
        public TextMeshProUGUI eventSchoolScore;
        public TextMeshProUGUI CharaRatiotxt;

        public TextMeshProUGUI constructionSchoolScore;
        public TextMeshProUGUI BuildRatiotxt;

        public TextMeshProUGUI facilitySchoolScore;
        public TextMeshProUGUI organizationSchoolScore;
        public TextMeshProUGUI influenceSchoolScore;
        public TextMeshProUGUI courseSchoolScore;
        public TextMeshProUGUI examinationSchoolScore;
        public TextMeshProUGUI graduateSchoolScore;
        public TextMeshProUGUI certificateSchoolScore;
        public TextMeshProUGUI influenceRatiotxt;

        public TextMeshProUGUI TeachScore;

        public TextMeshProUGUI otherSchoolScore;
        public Slider LevelSlider;

        

        // Update is called once per frame
        void Update()
        {
            int lv = Module<SchoolNs.SchoolModule>.Instance.schoolLv;
            // The level config is indexed by the school level, so lvTable needs an entry for lv.
            var schoolLoopConfig = Zennerix.ResourcesLoader.schoolLoopConfig.lvTable[lv];

            curSchoolScore.text = Module<SchoolScoreNs.SchoolScoreModule>.Instance.GetTotalScore() + "/" + schoolLoopConfig.NextLevelExp;
            Level.text = "LV." + lv;
            // Casting to float avoids integer division: 150 of 200 sets the slider to 0.75.
            LevelSlider.value = (float)Module<SchoolScoreNs.SchoolScoreModule>.Instance.GetTotalScore() / (schoolLoopConfig.NextLevelExp);
        }
    }
}
