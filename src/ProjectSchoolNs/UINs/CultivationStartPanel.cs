/*
 * Lets the player choose a staff member, one of their abilities and a number of rounds, previews
 * the resulting ability values and cost, and then starts or clears the cultivation plan.
 * SetCultivationData is the entry point. It stores the plan and staff, sets up the character slot
 * and count bar, picks an ability, and then refreshes the ability list, info text and cost.
 * Changing the character, the ability toggle or the round count each re-runs the same refreshes.
 * Those refreshes read the shared fields staff, abilityType, count and plan. Confirm passes these
 * to plan.OnCultivationStart and cancel calls plan.OnCultivationClear, and both then pop the panel
 * state.
 */
using System.Collections.Generic;
using System.Linq;
using FrameworkNs;
using Zennerix.CharacterSystem;
using ProjectSchoolNs;
using ProjectSchoolNs.CertificateNs;
using ProjectSchoolNs.CharacterNs;
using ProjectSchoolNs.SchoolNs;
using ProjectSchoolNs.TimeNs;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityExtensions.Tween;

namespace ProjectSchoolNs.UINs
{
    public class CultivationStartPanel : UIPanelBase
    {
        [SerializeField] private UI_CharacterSlot_Single teacherSelectSlot;
        [SerializeField] private CultivationAbilityElement[] types;
        [SerializeField] private Button confirmBtn;
        [SerializeField] private GameObject costRoot;
        [SerializeField] private Button cancelBtn;
        [SerializeField] private TMP_Text infoTxt;
        [SerializeField] private TMP_Text moneyTxt;
        [SerializeField] private TMP_Text timeTxt;
        [SerializeField] private TweenPlayer abilityTweenPlayer;
        [SerializeField] private GameObject warningObject;
        [SerializeField] private GameObject recommendObject;
        [SerializeField] private ToggleGroup toggleGroup;
        [SerializeField] private QuantityBar cultivationCount;
        [SerializeField] private GameObject totalGroup;
        [SerializeField] private TMP_Text totalmoneyTxt;
        [SerializeField] private TMP_Text totaltimeTxt;
        /// <summary>
        /// Set only by SetCultivationData, and read by RefreshAbilities, RefreshCost, confirm and
        /// cancel, so that call must come first; SelectType skips writing to it while it is null.
        /// </summary>
        private CultivationPlan plan;
        private Staff staff;
        private StaffAbilityType abilityType;
        /// <summary>
        /// Price of a single round; the confirm button is enabled only when school money covers
        /// this value.
        /// </summary>
        private int needMoney;
        /// <summary>
        /// Sum of the per-round prices over all count rounds, shown in the total group.
        /// </summary>
        private int needTotalMoney;
        private float totaltime;
        /// <summary>
        /// Number of rounds, taken from the count bar, whose range is 1 to 10.
        /// </summary>
        private int count;
        private List<CharacterEntity> staffs = new List<CharacterEntity>();
        /// <summary>
        /// Static, so the ability picked last is remembered across every instance of this panel and
        /// reused on the next open if the new staff has it.
        /// </summary>
        private static StaffAbilityType lastSelectAbilityType;

        void Awake()
        {
            // Choosing a character in the slot re-targets the whole panel through
            // OnCharacterChanged.
            teacherSelectSlot.SetCallback(OnCharacterChanged);
            teacherSelectSlot.OnGetCharacterPool = GetStaffs;

            confirmBtn.onClick.AddListener(OnClickConfirmBtn);
            cancelBtn.onClick.AddListener(OnClickCancelBtn);
            cultivationCount.OnValueChanged += CultivationCountChanged;
            for (int i = 0; i < types.Length; i++)
            {
                // Putting every ability toggle in one ToggleGroup makes them a single choice
                // instead of independent switches.
                types[i].Toggle.group = toggleGroup;
            }

            // The pool is built here and rebuilt each time it is requested, so staff who start
            // cultivating while the panel object stays alive are left out.
            RefreshStaffs();
        }

        /// <summary>
        /// A new round count changes the projected values, the info and both prices; passing true
        /// snaps the ability tween rather than animating it.
        /// </summary>
        private void CultivationCountChanged(int newCount)
        {
            count = newCount;
            RefreshInfo();
            RefreshCost();
            RefreshAbilities(true);
        }

        /// <summary>
        /// The static field is updated even without a plan, so the choice is still remembered for
        /// the next open.
        /// </summary>
        private void SelectType(StaffAbilityType currentType)
        {
            lastSelectAbilityType = currentType;
            abilityType = currentType;
            if (plan == null) return;
            plan.type = currentType;

            RefreshInfo();
            RefreshCost();
        }

        void OnClickConfirmBtn()
        {
            // Uses the staff, ability and round count currently shown, then closes the panel.
            plan.OnCultivationStart(staff, abilityType, 0, count, 0, true);

            PopState();
        }

        void OnClickCancelBtn()
        {
            // Cancelling clears the plan before the panel closes.
            plan.OnCultivationClear();

            PopState();
        }

        /// <summary>
        /// Rebuilds the pool from every staff member, skipping any that CultivationModule reports
        /// as already cultivating.
        /// </summary>
        private void RefreshStaffs()
        {
            staffs.Clear();
            foreach (var staff in Module<CharacterModule>.Instance.StaffSubModule.allStaffList)
            {
                if (!Module<CultivationModule>.Instance.IsCultivating(staff))
                {
                    staffs.Add(staff);
                }
            }
        }

        private List<CharacterEntity> GetStaffs()
        {
            RefreshStaffs();
            return staffs;
        }

        void OnCharacterChanged(CharacterEntity characterEntity)
        {
            // Null when the slot is cleared or the chosen character's job is not a Staff, which
            // puts every refresh into its empty state.
            staff = characterEntity?.Job as Staff;

            RefreshAbilities(false);
            RefreshInfo();
            RefreshCost();

            // RefreshAbilities has just rebound the elements to the new staff, so the first toggle
            // now stands for the first shown ability; setting it false first makes the true
            // assignment a change rather than a no-op.
            types[0].Toggle.isOn = false;
            types[0].Toggle.isOn = true;
        }

        /// <summary>
        /// When staff is null the plan's own Staff is used, so plan must not be null here.
        /// </summary>
        public void SetCultivationData(CultivationPlan plan, Staff staff, StaffAbilityType? type = null)
        {
            this.plan = plan;
            if (staff==null)
            {
                staff = plan.Staff;
            }
            this.staff = staff;

            teacherSelectSlot.SetData(staff?.CharacterEntity);
            // The bar starts at one round and asks GetCountRange for its limits.
            cultivationCount.SetData(1, CultivationCountChanged, GetCountRange);

            if (staff != null)
            {
                if (type is null)
                {
                    // The remembered ability is reused only when this staff has it; otherwise the
                    // staff's default ability is selected.
                    if (this.staff.abilityDict.ContainsKey(lastSelectAbilityType))
                    {
                        // The element index follows the shown ability order, which skips
                        // CultivatingAbility.
                        types[GetAbilityElementIndex(lastSelectAbilityType)].Select();
                    }
                    else
                    {
                        SelectType(staff.defaultAbilityType);
                    }
                }
                else
                {
                    SelectType(type.Value);
                }
            }

            RefreshAbilities(true); //隐藏通过更新时判断
            RefreshInfo();
            RefreshCost();
        }

        /// <summary>
        /// Returns the position among the shown elements by counting only non-cultivating
        /// abilities, e.g. order A, CultivatingAbility, B gives B index 1; an ability not found
        /// gives 0.
        /// </summary>
        private int GetAbilityElementIndex(StaffAbilityType type)
        {
            int i = 0;
            foreach (var (orderedType, _) in staff.GetAbilitysInOrder())
            {
                if (orderedType == StaffAbilityType.CultivatingAbility) continue;
                if (orderedType == type) return i;
                i++;
            }
            return 0;
        }

        private Vector2Int GetCountRange()
        {
            int min = 1;
            int max = 10;
            return new Vector2Int(min, max);
        }

        /// <summary>
        /// Fills one element per ability in the staff's order, skipping CultivatingAbility, so
        /// types needs at least as many elements as shown abilities; with no staff it hides every
        /// element and reverses the tween.
        /// </summary>
        private void RefreshAbilities(bool immediate = false)
        {
            if (staff != null)
            {
                int i = 0;
                foreach (var (abilityType, ability) in staff.GetAbilitysInOrder())
                {
                    //如果是进修
                    if (abilityType == StaffAbilityType.CultivatingAbility)
                    {
                        continue;
                    }

                    var element = types[i];
                    var value = ability.Value;

                    element.TypeText.text = TextTable.StaffAbilityTypeDicText(abilityType);
                    element.TypeIcon.sprite = AssetNs.SpriteTable.GetStaffAbilityIcon(abilityType, AssetNs.SpriteTable.Size.middle);
                    element.UpAbilityGo.SetActive(true);

                    element.CurTxt.text = value.ToString("0");

                    var isRecommended = staff.IsCultivationRecommended(abilityType);
                    // A recommended ability grows by plan.growUp per round and any other by a flat
                    // 3; RefreshCost uses the same rule for its prices.
                    float upValue = isRecommended ? plan.growUp : 3;
                    var upText = TextTable.GetTwoColorNumber(Mathf.Round(value + upValue));
                    element.UpTxt.text = upText;
                    
                    // Value after all rounds, floored, e.g. value 40, step 3, count 3 gives 49;
                    // the extra arrow and text appear only for more than one round.
                    var finalValue = Mathf.Floor(value + upValue * count);
                    if (count > 1)
                    {
                        element.finalArrow.gameObject.SetActive(true);
                        element.FinalUpTxt.gameObject.SetActive(true);
                        element.FinalUpTxt.text = finalValue.ToString();
                    }
                    else
                    {
                        element.finalArrow.gameObject.SetActive(false);
                        element.FinalUpTxt.gameObject.SetActive(false);
                    }

                    // Value before the last round, e.g. 40 + 3 × 2 = 46; the warning shows when
                    // that already reaches the staff's effective cultivation ability, or when the
                    // ability is not recommended.
                    var caluculateBeforeValue = Mathf.Floor(value + upValue * (count - 1));
                    element.WarningGo.SetActive(IsCultivationWarning(caluculateBeforeValue, abilityType) || !isRecommended);

                    element.gameObject.SetActive(true);
                    // Each iteration declares its own abilityType, so each element's callback
                    // selects its own ability.
                    element.OnSelect = () => { SelectType(abilityType); };

                    i++;
                }

                //隐藏多余元素
                for (int j = i; j < types.Length; j++)
                {
                    types[j].gameObject.SetActive(false);
                }

                abilityTweenPlayer.SetForwardDirectionAndEnabled();
                if (immediate)
                {
                    // Immediate refreshes jump the tween to its end instead of playing it.
                    abilityTweenPlayer.normalizedTime = 1;
                }
            }
            else
            {
                abilityTweenPlayer.SetBackDirectionAndEnabled();
                if (immediate)
                {
                    abilityTweenPlayer.normalizedTime = 0;
                }

                for (int i = 0; i < types.Length; i++)
                {
                    var element = types[i];
                    // The Unity bool check skips elements whose objects were destroyed.
                    if (element)
                    {
                        element.gameObject.SetActive(false);
                    }
                }
            }
        }

        /// <summary>
        /// True when the value has reached the staff's effective cultivation ability for that type.
        /// </summary>
        public bool IsCultivationWarning(float ability, StaffAbilityType type)
        {
            return ability >= staff.GetEffecitiveCultivationAbility(type);
        }

        void RefreshInfo()
        {
            if (staff != null)
            {
                var staffName = staff.CharacterEntity.Name;
                var abilityName = TextTable.StaffAbilityTypeDicText(abilityType);
                infoTxt.text = FrameworkNs.Framework.I18nMgr.GetFormartText("key确定进修2", "确定安排<color=#3278A0>{0}</color>进修<color=#DC5A5A>{1}</color>吗？", staffName, abilityName);
                warningObject.SetActive(staff.IsCultivationWarning(abilityType));
                // This object is active when the ability is not recommended.
                recommendObject.SetActive(!staff.IsCultivationRecommended(abilityType));
            }
            else
            {
                infoTxt.text = FrameworkNs.Framework.I18nMgr.GetText("选择需要进修的教师");
                warningObject.SetActive(false);
                recommendObject.SetActive(false);
            }
        }

        void RefreshCost()
        {
            if (staff != null)
            {
                costRoot.SetActive(true);
                if (count > 1)
                {
                    totalGroup.SetActive(true);
                }
                else
                {
                    totalGroup.SetActive(false);
                }

                // Every round is priced from the staff's effective cultivation ability together
                // with the ability's current value and the per-round step.
                var beforeValue = staff.GetEffecitiveCultivationAbility(abilityType);
                var value = staff.GetAbilityValueFromType(abilityType);
                var isRecommended = staff.IsCultivationRecommended(abilityType);

                float upValue = isRecommended ? plan.growUp : 3f;

                (int m, float t) = plan.CalculateCost(beforeValue, value, upValue, staff);
                this.needMoney = m;
                moneyTxt.text = string.Format("￥{0}", needMoney);
                moneyTxt.color = SchoolModule.Instance.money >= needMoney ? ColorPlatteUtil.GlobalTable.DialogueColor_moneyColor : ColorPlatteUtil.GlobalTable.KeyColor_bad;
                timeTxt.text = TextTable.GetTimeByRealSecond(t);

                // Confirm depends only on the single-round price; the total price only changes the
                // colour of totalmoneyTxt.
                confirmBtn.interactable = SchoolModule.Instance.money >= needMoney;

                var roundBeforeValue = staff.GetEffecitiveCultivationAbility(abilityType);
                var roundValue = staff.GetAbilityValueFromType(abilityType);
                totaltime = 0f;
                needTotalMoney = 0;

                // Each round is priced from the value reached by the rounds before it, so later
                // rounds may cost more: roundValue goes 40, 43, 46 for three rounds at +3, while
                // roundBeforeValue stays the same.
                for (int i = 0; i < count; i++)
                {
                    upValue = isRecommended ? plan.growUp : 3f;

                    (int roundMoney, float roundTime) = plan.CalculateCost(roundBeforeValue, roundValue, upValue, staff);

                    // Advances the value so the next round is priced from where this one ends.
                    roundValue = roundValue + upValue;
                    totaltime += roundTime;
                    needTotalMoney += roundMoney;
                }

                totalmoneyTxt.text = string.Format("￥{0}", needTotalMoney);
                totalmoneyTxt.color = SchoolModule.Instance.money >= needTotalMoney ? ColorPlatteUtil.GlobalTable.DialogueColor_moneyColor : ColorPlatteUtil.GlobalTable.KeyColor_bad;
                totaltimeTxt.text = TextTable.GetTimeByRealSecond(totaltime);
            }
            else
            {
                // With no staff, every cost text is cleared and confirm is disabled, so the plan
                // cannot be started.
                costRoot.SetActive(false);
                totalGroup.SetActive(false);
                needMoney = 0;
                totaltime = 0;

                moneyTxt.text = "";
                timeTxt.text = "";
                totalmoneyTxt.text = "";
                totaltimeTxt.text = "";
                confirmBtn.interactable = false;
            }
        }
    }
} //end of namespace
