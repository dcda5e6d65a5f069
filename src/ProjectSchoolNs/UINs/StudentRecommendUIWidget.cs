/*
 * Character info widget that, only for students in a club, shows the recommended school and its
 * tier, the club name, and one progress bar per recommendation threshold. It also shows how many
 * points the next threshold still needs, and hides itself for anyone else. The button selects the
 * club's organization on the map when clubText is assigned, and otherwise opens the ambition page
 * of the character inspector.
 */
using FrameworkNs.UINs;
using ProjectSchoolNs.AssetNs;
using ProjectSchoolNs.CharacterNs;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using UnityExtensions.Tween;
using FrameworkNs;
using ProjectSchoolNs.WorldNs;

namespace ProjectSchoolNs.UINs
{
    public class StudentRecommendUIWidget : UIInfoWidget<Character>
    {
        public GameObject noSchoolGO;
        public GameObject hasSchoolGO;
        public Image schoolIcon;
        public Image starIcon;
        public TextMeshProUGUI schoolText;
        public Button button;

        [Space]
        public TextMeshProUGUI clubText;
        public TextMeshProUGUI nextLevelNeededText;
        public RecommendProgressUIElement[] progressElements;

        Student student;

        void Awake()
        {
            button.onClick.AddListener(() =>
            {
                if (clubText)
                    Module<MapModule>.Instance.MapSelecterSubModule.SelectObject(student?.ClubWidget?.organization);
                else
                    ObjectInspectorPanel.Instance.characterInspecter.PagePanel.SetPage("05_AmbitionPage");
            });
        }

        public override void SetData(Character data)
        {
            base.SetData(data);

            student = data.Job as Student;
            bool haveClub = student?.ClubWidget != null;
            // A non-student gives a null student through the as-cast, so the widget hides for
            // those characters as well as for students without a club.
            gameObject.SetActive(haveClub);

            if (!haveClub)
                return;

            bool haveTargetSchool = student.clubMember.TryGetRecommendSchool(out var targetSchool, out var tier);

            noSchoolGO.SetActive(!haveTargetSchool);
            hasSchoolGO.SetActive(haveTargetSchool);
            if (haveTargetSchool)
            {
                schoolIcon.sprite = targetSchool.icon;
                schoolText.text = targetSchool.nameI18n.GetText();
                // tier indexes majorLevelIcons directly.
                starIcon.sprite = Singleton<GameAssetManager>.Instance.SpriteTable.majorLevelIcons[tier];
                starIcon.SetNativeSize();
            }
            else
            {
                schoolText.text = Framework.I18nMgr.GetText("无");
            }

            if (clubText)
            {
                clubText.text = student.ClubWidget.organization.GetName();
            }

            int nextLevelNeeded = 0;
            int startPoint = 0;
            // Element i is paired with recommendSchools[i], so the config needs at least as many
            // schools as there are elements. Each progress is measured within the segment from the
            // previous threshold and is not clamped: with thresholds 10 and 30 and 20 points, the
            // first element gets 2.
            for (int i = 0; i < progressElements.Length; i++)
            {
                var recommendSchool = student.ClubWidget.Club.ClubConfig.recommendSchools[i];
                var progress = (student.clubMember.ability.recommendPoint - startPoint) / (recommendSchool.pointNeeded - startPoint);

                progressElements[i].SetData(recommendSchool, progress, Mathf.FloorToInt(student.clubMember.ability.recommendPoint));

                // Every tag is switched off first, and only the first element whose threshold is
                // still above the current points switches its tag back on.
                if (progressElements[i].currentTag)
                {
                    progressElements[i].currentTag.SetActive(false);
                }
                startPoint = recommendSchool.pointNeeded;
                if (nextLevelNeeded == 0)
                {
                    // The gap to the first threshold above the current points, rounded up; for
                    // example, 20 points against 30 needs 10. A threshold already met gives a gap
                    // of 0 or less and is skipped.
                    float delta = recommendSchool.pointNeeded - student.clubMember.ability.recommendPoint;
                    if (delta > 0)
                    {
                        nextLevelNeeded = Mathf.CeilToInt(delta);
                        if (progressElements[i].currentTag)
                            progressElements[i].currentTag.SetActive(true);
                    }
                }
            }
            if (nextLevelNeededText)
            {
                if (nextLevelNeeded > 0)
                {
                    nextLevelNeededText.text = Framework.I18nMgr.GetFormartText("key还需保送点", "保送升级还需<size=18><color=#148278> {0} </color></size>保送点", nextLevelNeeded);
                }
                else
                {
                    // Once every threshold is met, nextLevelNeeded stays 0 and the text is
                    // cleared.
                    nextLevelNeededText.text = null;
                }
            }
        }
    }

}
