/*
 * Picks one line of speech for a character during a lesson, weighting candidate remarks by the
 * room's state. The node only creates its behaviour, which reads the current lesson from memory,
 * builds parallel lists of weights and localized texts, and returns the text at the index
 * ProbabilityTool.GetCurOne chooses.
 */
using System.Collections.Generic;
using FrameworkNs;
using ProjectSchoolNs.CharacterNs;
using ProjectSchoolNs.CharacterNs.BehaviourNs;
using ProjectSchoolNs.CourseNs;
using ProjectSchoolNs.SchoolNs;
using XNode;

namespace MathfGraph
{
    public class GetSturentClassTalk : AbstractCharacterBehaviourNode
    {
        public string outTalkData;

        protected override ICharacterBehaviorNodeBehaviour OnCreateBehaviour(
            ICharacterBehaviourGraphBehaviour characterBehaviourGraphBehaviour)
        {
            return new GetSturentClassTalkBehaviour();
        }

        public class GetSturentClassTalkBehaviour : GeneraicCharacterBehaviourNodeBehaviour<GetSturentClassTalk>
        {
            /// <summary>
            /// Entry i of data is the weight for entry i of text, so every branch must add to both
            /// lists.
            /// </summary>
            private List<float> data = new();
            private List<string> text = new();

            protected override object OnGetValue(NodePort nodePort)
            {
                if (!TryGetMemoryValue("CurrentLesson", out Lesson lesson))
                    return null;

                // These lists are fields kept between calls, so they are cleared first; otherwise
                // candidates from earlier calls would pile up.
                data.Clear();
                text.Clear();

                if (CharacterEntity.TryGetCharacterCustomProperty(CharacterCustomPropertyType.CharacterBrightnessNeeded,
                        out CharacterBrightnessNeeded cbn))
                {
                    if (cbn.InRoomAndBlack)
                    {
                        // Darker rooms weigh more: a brightness of 0.3 gives 1.1 - 0.3 = 0.8.
                        data.Add(1.1f - (float)lesson.MapFacility.Brightness);
                        text.Add(Framework.I18nMgr.GetText("好暗啊……"));
                    }
                }
                if (lesson.MapFacility.Cleanliness < 0.5f &&
                    Module<SchoolModule>.Instance.schoolLv >= 2)
                {
                    data.Add(1.1f - lesson.MapFacility.Cleanliness);
                    text.Add(Framework.I18nMgr.GetText("这里真脏……"));
                }
                if (lesson.Teacher == null)
                {
                    data.Add(0.3f);
                    text.Add(Framework.I18nMgr.GetText("老师呢？"));
                }

                // This fallback is always added with weight 0.1, so the lists are never empty even
                // when no condition holds.
                text.Add(Framework.I18nMgr.GetText("我懂了。"));
                data.Add(0.1f);

                return text[ProbabilityTool.GetCurOne(data)];
            }
        }
    }
}
