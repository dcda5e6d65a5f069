/*
 * Shows the school's satisfaction and influence data in a Unity panel: the influence expectation
 * slider with its rank threshold labels, student and employee satisfaction values, and one list
 * per profession of the satisfaction modifiers in effect. OnEnable hooks minute ticks,
 * satisfaction changes and modifier changes, asks the satisfaction sub-module to recompute, then
 * draws once through RefreshData; OnDisable removes the same three handlers. RefreshData fills the
 * header through RefreshAllSatisfactionModifyer, sets the sliders and numbers, then rebuilds the
 * student, teacher and other-staff lists with the generic RefreshSatisfactionModifyer, which sums
 * each modifier's effect over characters of one profession type. Clicking a list cell calls
 * TraceSatisfactionModifyer, which focuses the affected characters one per click through the
 * shared TraceIndex.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FrameworkNs;
using FrameworkNs.PoolNs;
using FrameworkNs.UINs;
using Zennerix;
using ProjectSchoolNs.InfluenceNs;
using ProjectSchoolNs.CharacterNs;
using ProjectSchoolNs.SchoolNs;
using ProjectSchoolNs.TimeNs;
using ProjectSchoolNs.UINs;
using TMPro;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;

namespace ProjectSchoolNs
{
    public class DataInfulencePanel:MonoBehaviour
    {
        public SampleSlider studentSlider;
        public SampleSlider employeeSlider;
        public TextMeshProUGUI studentsatis;
        public TextMeshProUGUI employeesatis;
        public TextMeshProUGUI studentsatis2;
        public TextMeshProUGUI teahcersatis2;
        public UnityEngine.UI.Image studentEmote;
        public UnityEngine.UI.Image employeeEmote;

        [SerializeField] private Transform StudentSatisfactionModifyerRoot;
        [SerializeField] private Transform TeacherSatisfactionModifyerRoot;

        public GameObject studentList;
        public GameObject studentNull;
        
        public SatisfactionGroupUI otherStaffSatis;
        
        /// <summary>
        /// Minute-tick listener; both tick arguments are ignored, and only the header widgets are
        /// redrawn, not the sliders or modifier lists.
        /// </summary>
        private void UpdateList(int pre, int cur)
        {
            RefreshAllSatisfactionModifyer();
        }
        
        /// <summary>
        /// Both containers are created lazily on the first list refresh, each with a factory that
        /// parents new cells under its own root transform.
        /// </summary>
        private SimpleElementContainer<ValueElementCell_Influence> studentElementContainer;
        private SimpleElementContainer<ValueElementCell_Influence> teacherElementContainer;

        public UnityEngine.UI.Image AllSatisfactionIcon;
        public TextMeshProUGUI AllSatisfactionText;
        
        /// <summary>
        /// The slider and the four threshold labels are null-checked, so they may be left
        /// unassigned; the icon, texts and emotes below are written unconditionally and must be
        /// wired.
        /// </summary>
        public void RefreshAllSatisfactionModifyer()
        {
            if (slider)
            {
                slider.value = Module<InfluenceModule>.Instance.InfluenceExpectRatio;
            }
            if (veryLow)
            {
                // The "0" format rounds the limit to a whole number with no decimals.
                veryLow.text = Module<InfluenceModule>.Instance.GetLimitValue(LevelRank.verylow).ToString("0");
            }

            if (low)
            {
                low.text = Module<InfluenceModule>.Instance.GetLimitValue(LevelRank.low).ToString("0");
            }
            if (middle)
            {
                middle.text = Module<InfluenceModule>.Instance.GetLimitValue(LevelRank.middle).ToString("0");
            }
            if (high)
            {
                high.text = Module<InfluenceModule>.Instance.GetLimitValue(LevelRank.high).ToString("0");
            }
            
            AllSatisfactionIcon.sprite = Module<CharacterModule>.Instance.SatisfactionSubModule.AllSatisfactionIcon;

            AllSatisfactionText.text = Module<CharacterModule>.Instance.SatisfactionSubModule.AllSatisfactionText;

            // The total text colour follows the influence rank rather than the satisfaction
            // values.
            AllSatisfactionText.color = ColorPlatteUtil.GetSatisfactionRankColor(Module<InfluenceModule>.Instance.InfluenceRank);
            RecruitSpeed.text = Module<SchoolModule>.Instance.curStudentSatisfactionLevel.studentRecruitSpeedText.GetText();
            studentEmote.sprite = Module<CharacterModule>.Instance.SatisfactionSubModule.StudentSatisfactionIcon;
            employeeEmote.sprite = Module<CharacterModule>.Instance.SatisfactionSubModule.EmployeeSatisfactionIcon;

        }

        /// <summary>
        /// Every subscription made here is removed in OnDisable, so the handlers run only while the
        /// panel is active.
        /// </summary>
        public void OnEnable()
        {
            Module<TimeModule>.Instance.OnMinuteChanged.AddListener(UpdateList);
            Module<CharacterModule>.Instance.SatisfactionSubModule.onSatisfactionChange+=RefreshData;
            Module<CharacterModule>.Instance.SatisfactionSubModule.OnModifyerChanged+=OnRefreshDataSatisfactionModifyerRoot;
            
            // The sub-module recomputes before RefreshData, so the first draw reads values after
            // that recompute.
            Module<CharacterModule>.Instance.SatisfactionSubModule.RefreshSatisfaction();
            
            RefreshData();
            

        }

        /// <summary>
        /// The set of changed modifier ids is ignored; any modifier change triggers a full redraw.
        /// </summary>
        private void OnRefreshDataSatisfactionModifyerRoot(HashSet<long> obj)
        {
            RefreshData();
        }

        public void OnDisable()
        {
            Module<TimeModule>.Instance.OnMinuteChanged.RemoveListener(UpdateList);
            Module<CharacterModule>.Instance.SatisfactionSubModule.onSatisfactionChange-=RefreshData;

            Module<CharacterModule>.Instance.SatisfactionSubModule.OnModifyerChanged-=OnRefreshDataSatisfactionModifyerRoot;
        }

        public Slider slider;
        public TextMeshProUGUI veryLow;
        public TextMeshProUGUI low;
        public TextMeshProUGUI middle;
        public TextMeshProUGUI high;
        private void Awake()
        {
           
        }

        private SimpleElementContainer<ValueElementCell_Influence> elementContainer;

        private List<ValueModifierHistory> modifierHistories=new List<ValueModifierHistory>();
        [SerializeField] private TextMeshProUGUI RecruitSpeed;
        /// <summary>
        /// Header first, then the empty-state switch, sliders, numbers, and finally the three
        /// modifier lists.
        /// </summary>
        private void RefreshData()
        {
            RefreshAllSatisfactionModifyer();

            // Exactly one of studentList and studentNull is active, depending on whether any
            // student exists.
            studentList.SetActive(Module<CharacterModule>.Instance.StudentSubModule.studentList.Count > 0);
            studentNull.SetActive(Module<CharacterModule>.Instance.StudentSubModule.studentList.Count <= 0);
            // Maps satisfaction from -100..100 onto the slider's 0..1 range; a value of 50 gives
            // 150 / 200 = 0.75.
            studentSlider.value =
                (Module<CharacterModule>.Instance.SatisfactionSubModule.StudentSatisfaction + 100) / 200f;
            employeeSlider.value =
                (Module<CharacterModule>.Instance.SatisfactionSubModule.EmployeeSatisfaction + 100) / 200;

            studentsatis.text = Module<CharacterModule>.Instance.SatisfactionSubModule.StudentSatisfaction.ToString("0");
            employeesatis.text = Module<CharacterModule>.Instance.SatisfactionSubModule.EmployeeSatisfaction.ToString("0");
            // Other-staff satisfaction is drawn by its own group widget, whose container and count
            // text are reused in the list refresh below.
            otherStaffSatis.SetData(Module<CharacterModule>.Instance.SatisfactionSubModule.EmployeeSatisfaction_OtherStaff);
            RefreshDataSatisfactionModifyerRoot();
        }

        /// <summary>
        /// Creates the student and teacher containers on first use, then fills all three lists; the
        /// other-staff list uses the container owned by otherStaffSatis.
        /// </summary>
        private void RefreshDataSatisfactionModifyerRoot()
        {
            studentElementContainer ??= new SimpleElementContainer<ValueElementCell_Influence>(CreateStudentSatisfactionModifyer);
            teacherElementContainer ??= new SimpleElementContainer<ValueElementCell_Influence>(CreateTeacherSatisfactionModifyer);

            RefreshSatisfactionModifyer<Student>(studentElementContainer,studentsatis2);
            RefreshSatisfactionModifyer<Teacher>(teacherElementContainer,teahcersatis2);
            RefreshSatisfactionModifyer<OtherStaff>(otherStaffSatis.elementContainer,otherStaffSatis.satis2);
        }

        private ValueElementCell_Influence CreateStudentSatisfactionModifyer()
        {
            // Fetches a cell by its key on the MiddleUI layer and reparents it; localScale is
            // reset because SetParent keeps world scale, which can leave a non-unit local scale
            // under the root.
            var valueElementCell_Influence = Zennerix.ObjectTable.GetUIDataInstanceComponment<ValueElementCell_Influence>("ValueElementCell_InfluenceBig",UILayer.MiddleUI);
            valueElementCell_Influence.transform.SetParent(StudentSatisfactionModifyerRoot);
            valueElementCell_Influence.transform.localScale=Vector3.one;
            return valueElementCell_Influence;
        }
        private ValueElementCell_Influence CreateTeacherSatisfactionModifyer()
        {
            var valueElementCell_Influence = Zennerix.ObjectTable.GetUIDataInstanceComponment<ValueElementCell_Influence>("ValueElementCell_InfluenceBig",UILayer.MiddleUI);
            valueElementCell_Influence.transform.SetParent(TeacherSatisfactionModifyerRoot);
            valueElementCell_Influence.transform.localScale=Vector3.one;
            return valueElementCell_Influence;
        }


        /// <summary>
        /// For each modifier id, counts only characters whose job is T, adds one cell when at least
        /// one of them gets a non-zero effect, and writes the signed total of all effects into
        /// countText.
        /// </summary>
        private void RefreshSatisfactionModifyer<T>(SimpleElementContainer<ValueElementCell_Influence> elementContainer,TextMeshProUGUI countText)
        where T:CharacterNs.CharacterProfession
        {
            using (var initElementScope = elementContainer.InitVisibleElementByScope())
            {
                int count = 0;
                // Starts as all and takes the job type of each character of type T as the loop
                // passes it.
                CharacterJobType jobType = CharacterJobType.all;
                // Each entry pairs a modifier id with the characters it currently applies to.
                foreach (var (id, characters) in Module<CharacterModule>.Instance.SatisfactionSubModule
                             .SatisfactionModifyerDic)
                {
                    // Modifiers without a config are skipped entirely: they get no cell and add
                    // nothing to the total.
                    if (Module<CharacterModule>.Instance
                        .SatisfactionSubModule.TryGetSatisfactionModifyerConfig(id,
                            out CharacterNs.SatisfactionNs.SatisfactionModifyerConfig table))
                    {
                        int sumEmoteValue = 0;
                        int realCount = 0;
                        foreach (var VARIABLE1 in characters)
                        {
                            // Type test: only characters whose job is T or derives from it are
                            // counted for this list.
                            if (VARIABLE1.CharacterInfo.Job is T)
                            {
                                jobType = VARIABLE1.CharacterInfo.Job.JobType;
                                if (VARIABLE1.CharacterInfo.satisfactionModifyer.TryGetValue(id,out var value))
                                {
                                    // Item1 of the stored tuple is the raw value, turned into an
                                    // emote effect by the modifier's config.
                                    var origin = value.Item1;
                                    var emoteModifyValue= table.GetmModifyValue(origin);
                                    // Zero effects are left out of realCount, so a modifier whose
                                    // matching characters all give 0 produces no cell.
                                    if (emoteModifyValue != 0)
                                    {
                                        sumEmoteValue += emoteModifyValue;
                                        realCount++;
                                    }
                                }
                            }
                        }

                        // Adds to the list total even when no cell is made; in that case the sum
                        // is 0.
                        count += sumEmoteValue;
                        if (realCount > 0)
                        {
                            var ele = initElementScope.TakeOne(true);
                            string text = "";
                            Color color=default;
                            // The two branches are exclusive; a sum of 0 with cells, such as +2
                            // and -2 from two students, goes to the second one and shows "+0" with
                            // a count of 2 in good colours.
                            if (sumEmoteValue < 0)
                            {
                                // Three students giving -2, 0 and -3 produce -5 with a count of 2,
                                // since the zero is not counted.
                                text =sumEmoteValue.ToString()+" ("+realCount.ToString()+ Framework.I18nMgr.GetText("人") + ")";
                                color = ColorPlatteUtil.GlobalTable.KeyColor_bad;
                                ele.bg.color = ColorPlatteUtil.GlobalTable.BlockBGColor_badColor;
                            }
                            if (sumEmoteValue >= 0)
                            {
                                text ="+"+ sumEmoteValue.ToString() + " (" + realCount.ToString() +Framework. I18nMgr.GetText("人") + ")";
                                color = ColorPlatteUtil.GlobalTable.KeyColor_good;
                                ele.bg.color = ColorPlatteUtil.GlobalTable.BlockBGColor_goodColor;
                            }

                            // The cell is labelled with the config's reason text for -1.
                            ele.SetData(table.GetReason(-1), "", text, color);
                            // Cells are reused across refreshes, so old click handlers are cleared
                            // before the new one is added.
                            ele.btn.onClick.RemoveAllListeners();
                            ele.btn.onClick.AddListener(() =>
                            {
                                TraceSatisfactionModifyer(id,jobType);
                            });
                        }

                        
                    }
                }

                // Positive totals get a "+" and the good colour, zero the normal colour, negative
                // totals the bad colour with their own minus sign.
                if (count > 0)
                {
                    countText.color = ColorPlatteUtil.GlobalTable.KeyColor_good;
                    countText.text = "+" + count.ToString();
                }
                else if (count == 0)
                {
                    countText.color = ColorPlatteUtil.GlobalTable.KeyColor_normal;
                    countText.text = count.ToString();
                }
                else
                {
                    countText.color = ColorPlatteUtil.GlobalTable.KeyColor_bad;
                    countText.text = count.ToString();
                }
                
            }
        }

        /// <summary>
        /// Position within the characters of the last traced modifier; it persists between clicks
        /// and is shared by all modifiers and job types.
        /// </summary>
        private int TraceIndex;
        /// <summary>
        /// Each call focuses one affected character and advances TraceIndex, so repeated clicks
        /// step through them and wrap to the first.
        /// </summary>
        public void TraceSatisfactionModifyer(long id, CharacterJobType characterJobType)
        {
            // An unknown modifier id resets the cycle to the start and focuses nothing.
            if (!Module<CharacterModule>.Instance.SatisfactionSubModule.SatisfactionModifyerDic.TryGetValue(id,out var dic))
            {
                TraceIndex = 0;
                return;
            }
            // The list comes from a pool and is returned when the using scope ends.
            using (var collection=CollectionPool.GetCollectionScope(out List<Zennerix.CharacterSystem.CharacterEntity> entities))
            {
                // Keeps entities whose job-type flags are a subset of characterJobType.
                entities.AddRange(dic.Where(t=> (t.Job.JobType&characterJobType)==t.Job.JobType));
                if (entities.Count <= 0)
                {
                    // When no entity matches, TraceIndex keeps its value.
                    return;
                }
                // Clamped because the list may have shrunk since the last click, or the index may
                // come from a different modifier.
                TraceIndex = Mathf.Clamp(TraceIndex, 0, entities.Count - 1);
                var entity = entities[TraceIndex];
                if (entity != null)
                {
                    if (characterJobType == 0 || ((entity.Job.JobType & characterJobType) == entity.Job.JobType))
                    {
                        entity.Focus();
                    }
                }

                // Advance and wrap: with 3 entities, index 2 focuses the third, then 3 exceeds 2
                // and the index returns to 0.
                TraceIndex++;
                if (TraceIndex > entities.Count-1)
                {
                    TraceIndex = 0;
                }
            }
        }
    }
}
