/*
 * Runs one staff member's ability-training course through start, timed progress, completion and
 * optional repeat rounds. A plan starts idle around a widget that supplies speed and growth.
 * OnCultivationStart loads the staff and ability type, registers the plan with CultivationModule
 * after clearing any other plan for the same character, charges the fee and shows messages.
 * Callers drive OnCultivationUpdate with elapsed time, and at progress 1 the growth is added to
 * the ability. The next round then starts if rounds remain and the school can pay; otherwise the
 * finish panel is shown and the plan is cleared to idle.
 */
using System;
using FrameworkNs;
using ProjectSchoolNs.AssetNs;
using ProjectSchoolNs.CharacterNs;
using ProjectSchoolNs.ExamNs;
using ProjectSchoolNs.OrganizationalNs;
using ProjectSchoolNs.SchoolNs;
using ProjectSchoolNs.UINs;
using UnityEngine;

namespace ProjectSchoolNs.CertificateNs
{
    /// <summary>
    /// 进修计划
    /// </summary>
    public class CultivationPlan
    {
        
        private CultivationWidget widget;
        private Staff staff;
        private CultivationPlanState state;
        /// <summary>
        /// totalTime uses the same units as the dt passed to OnCultivationUpdate. moneyCost is
        /// stored negated, so adding it to the school's money deducts the fee, and progress runs
        /// from 0 to 1.
        /// </summary>
        public float totalTime;
        public int moneyCost;
        public float progress;
        public float timeRemaining;
        /// <summary>
        /// count is the number of rounds completed and needCount the number wanted;
        /// OnCultivationFinish compares them to decide whether to continue.
        /// </summary>
        public int count;
        public int needCount=1;
        public StaffAbilityType type;
        
        public CultivationPlanState State => state;
        public float speed => widget.speed;
        /// <summary>
        /// A flat 3 when a staff member is set and IsCultivationRecommended returns false for the
        /// type. Otherwise, including when no staff is set, the widget's value is used.
        /// </summary>
        public float growUp => staff?.IsCultivationRecommended(type)==false? 3: widget.growUp;
        public Staff Staff => staff;
        public CultivationWidget Widget => widget;
        
        public Action OnStateChanged;

        public CultivationPlan(CultivationWidget widget)
        {
            this.widget = widget;
            this.state = CultivationPlanState.idle;
        }

        public void OnLoad(Staff staff, StaffAbilityType type, float progress = 0.0f)
        {
            if (staff == null)
            {
                return;
            }
            
            // Clears whatever plan the module holds for this character, which may be this same
            // instance, before the fields are overwritten and the plan is registered again.
            if (Module<CultivationModule>.Instance.TryGetCultivationPlan(staff.CharacterEntity.Id, out var plan))
            {
                plan.OnCultivationClear();
            }
            
            this.progress = progress;
            this.state = CultivationPlanState.cultivating;
            this.staff = staff;
            this.type = type;
            Module<CultivationModule>.Instance.RegisterCultivationPlan(this);
            
            
            var abilityNow = staff.GetEffecitiveCultivationAbility(type);
            var abilityCur = staff.GetAbilityValueFromType(this.type);

            (int cost, float time) = CalculateCost(abilityNow, abilityCur, growUp, staff);
            this.totalTime = time;
            this.moneyCost = -cost;
            // A zero step recomputes timeRemaining from the loaded progress and finishes at once
            // if that progress is already 1 or more.
            OnCultivationUpdate(0);
        }

        public (int cost,float time) CalculateCost(float cultivatingAbility,float curAbility, float curGrowUp,Staff curstaff)
        {
            // Example: growth 3, cultivating ability 50 and current ability 30 give a gap of 20;
            // times 0.1 that is 2, so time is 1.5 times speed before the LoopWeek and config
            // multipliers. A gap of 1 or less is clamped to 1, giving 30 times speed for the same
            // growth.
            float time = curGrowUp / (Mathf.Max(cultivatingAbility - curAbility, 1) * 0.1f) * speed;
            time *= Module<GameLoopSpeedModule>.Instance.LoopWeek;
            time *= Module<GameLoopSpeedModule>.Instance.Config.cultivationSpeedMul.GetConfig();
            return (curstaff.GetCultivationFee(time), time);
        }

        public void OnCultivationStart(Staff staff, StaffAbilityType type,float progress=0f,int needcount = 1,int count=0,bool notify = true)
        {
            if (staff == null)
            {
                return;
            }
            
            OnLoad(staff, type, progress);

            // Charges the fee computed in OnLoad. count and needCount are set only after OnLoad
            // and the charge.
            Module<SchoolModule>.Instance.AddMoney(moneyCost, MoneyUseType.Cultivation);
            Module<CultivationModule>.Instance.TriggerCultivationStart(this);
            this.count = count;
            this.needCount = needcount;
            OnStateChanged?.Invoke();
            Module<CultivationModule>.Instance.NotifyStateChanged(this);

            // notify suppresses only the tip; the soft message box below is shown regardless.
            if (notify)
            {
                Singleton<UIManager>.Instance.ShowTips(Framework.I18nMgr.GetText("进修已开始"));
            }

            CommonMessageBox.NewSoftMessageBoxV2(
                Framework.I18nMgr.GetText("进修"),
                Framework.I18nMgr.GetFormartText("x开始进修", "<color=#3278A0>{0}</color>已经开始进修。", staff.CharacterEntity.Name),
                SpriteTable.GetSprite("I_icon_TeacherProperty_CultivatingAbility_middle")
                );
        }

        public void OnCultivationUpdate(float dt)
        {
            // Example: with totalTime 20, a dt of 5 adds 0.25 to progress, and at progress 0.25
            // timeRemaining is 15.
            progress += dt * (1f / totalTime);
            timeRemaining = totalTime * (1-progress);
            if (progress >= 1)
            {
                OnCultivationFinish();
            }
        }

        private void OnCultivationContinue()
        {
            OnCultivationStart(staff, type,0,needCount,count,false);
        }

        public void OnCultivationFinish()
        {
            if (staff == null)
            {
                OnCultivationClear();
                return;
            }
            
            staff.ModifyStaffAbility(growUp, type);
            state = CultivationPlanState.finish;
            count++;
            // Example: with needCount 3, the first two completions try to continue and the third
            // shows the finish panel, which also clears the plan.
            if (count >= needCount)
            {
                ShowFinishPanel();
                OnStateChanged?.Invoke();
                Module<CultivationModule>.Instance.NotifyStateChanged(this);
            }
            else
            {
                // Affordability is checked against the fee for the round that just ended.
                if (Module<SchoolModule>.Instance.money >= staff.GetCultivationFee(totalTime))
                {
                    // The message runs before the restart, so it shows the incremented count, such
                    // as 1/3, and the ability gain just applied.
                    ShowContinueMessage();
                    OnCultivationContinue();
                }
                else
                {
                    ShowFinishPanel(true);
                }
            }
            // Runs after all three branches, so the final-round path reports its change twice.
            OnStateChanged?.Invoke();
            Module<CultivationModule>.Instance.NotifyStateChanged(this);
        }

        private void ShowContinueMessage()
        {
            var teacherName = staff.CharacterEntity.CharacterInfo.CharacterName;
            var content = Framework.I18nMgr.GetFormartText("{0}教师的进修任务已完成", "{0}的进修任务已完成", teacherName);
            var reward = CheckReward();
            content = content + "\n" + reward+"\n";
            content += Framework.I18nMgr.GetFormartText("继续进修（{0}/{1}）", "继续进修（{0}/{1}）", count, needCount);
            CommonMessageBox.NewSoftMessageBoxV2(
                "",
                content,
                staff.CharacterEntity.CharacterInfo.Icon
                );
        }

        public void ShowFinishPanel(bool canNotContimue = false)
        {
            if (staff == null)
            {
                return;
            }
            
            string reward = CheckReward();
            string title = Framework.I18nMgr.GetText("进修完成", "进修完成");
            string name = staff.CharacterEntity.CharacterInfo.CharacterName;
            string content = Framework.I18nMgr.GetFormartText("{0}教师的进修任务已完成", "{0}的进修任务已完成", name);
            content = content + "\n" + reward;
            if (canNotContimue)
            {
                content += "\n+" + TextTable.SetRichTextColor(ColorPlatteUtil.GlobalTable.KeyColorImage_bad,
                    Framework.I18nMgr.GetText("资金不足无法继续进修"));
            }
            
            // Kept because OnCultivationClear below nulls staff, while the continue button's
            // callback runs later.
            var oldStaff = staff;
            if (canNotContimue)
            {
                var btns = new[]
                {
                    CommonButton.NewConfirmConfig(),
                };
                CommonMessageBox.NewBox(
                    title: title,
                    content: content,
                    titleSprite: "I_icon_dispatch_00",
                    commonButtonConfigs: btns);
            }
            else
            {
                var btns = new[]
                {
                    CommonButton.NewConfigPositive(Framework.I18nMgr.GetText("继续进修"), () =>
                    {
                        UI_CultivationPlanBlock.ShowStartPanel(this, oldStaff);
                    }),
                    CommonButton.NewConfirmConfig(),
                };
                CommonMessageBox.NewBox(
                    title: title,
                    content: content,
                    titleSprite: "I_icon_dispatch_00",
                    commonButtonConfigs: btns);
            }
            OnCultivationClear();
        }

        private string CheckReward()
        {
            var abilityNow = staff.GetAbilityValueFromType(type);
            // Assumes the growth was just added: ability 42.5 with growth 3 shows 39→42.
            var advance = Mathf.FloorToInt(abilityNow-growUp)  + "→" + Mathf.FloorToInt(abilityNow);
            switch (type)
            {
                case StaffAbilityType.TeachingAbility:
                    advance = "<style=Emoji>21</style>  " + advance;
                    break;
                case StaffAbilityType.ResearchingAbility:
                    advance = "<style=Emoji>22</style>  " + advance;
                    break;
                case StaffAbilityType.CultivatingAbility:
                    advance = "<style=Emoji>23</style>  " + advance;
                    break;
                case StaffAbilityType.ManagingAbility:
                    advance = "<style=Emoji>24</style>  " + advance;
                    break;
            }
            return advance;
        }

        public void OnCultivationClear()
        {
            state = CultivationPlanState.idle;
            // Each step has its own try/catch, so an exception from unregistering or from a
            // listener is logged without skipping the later steps. staff is nulled before the
            // listeners run.
            try
            {
                Module<CultivationModule>.Instance.UnregisterCultivationPlan(this);
            }
            catch(Exception e)
            {
                UnityEngine.Debug.LogException(e);
            }
            staff = null;
            try
            {
                OnStateChanged?.Invoke();
            }
            catch (Exception e)
            {
                UnityEngine.Debug.LogException(e);
            }
            try
            {
                Module<CultivationModule>.Instance.NotifyStateChanged(this);
            }
            catch (Exception e)
            {
                UnityEngine.Debug.LogException(e);
            }
        }

        public void OnCultivationCancel()
        {
            OnCultivationClear();
        }

        public void OnCultivationPause()
        {
            // Only a cultivating plan pauses, but listeners are notified either way.
            if (state == CultivationPlanState.cultivating)
            {
                state = CultivationPlanState.pause;
            }
            OnStateChanged?.Invoke();
            Module<CultivationModule>.Instance.NotifyStateChanged(this);
        }

        public void OnCultivationResuame()
        {
            // Sets cultivating whenever a staff member is present, whatever the previous state,
            // and notifies no listeners.
            if (staff != null)
            {
                state = CultivationPlanState.cultivating;
            }
            else
            {
                state = CultivationPlanState.idle;
            }
        }
    }
}
