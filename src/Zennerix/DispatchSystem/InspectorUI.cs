/*
 * Inspector panels for dispatch targets on the map. DispatchInspectorBase holds the shared post
 * image, name, message and button, and records the selected target through SetDispatchTarget.
 * DispatchTargetInspector routes SetTarget to one of three SetData overloads: a regular target,
 * the home school, or a locked island; the last two disable the component so Update stops. For a
 * target with an event, it either shows the running task with a cancel button or lets the player
 * pick characters or a class and start a dispatch through DispatchModule. Update then refreshes
 * visibility, button state, progress, hp and the deadline countdown each frame.
 */
using System;
using System.Collections.Generic;
using FrameworkNs;
using Zennerix.CharacterSystem;
using ProjectSchoolNs;
using ProjectSchoolNs.DispatchNs;
using ProjectSchoolNs.MissionNs;
using ProjectSchoolNs.TimeNs;
using ProjectSchoolNs.UINs;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Zennerix.DispatchSystem
{
    public abstract class DispatchInspectorBase : UIPanelBase, IObjectInspector
    {
        public Image post;
        public TextMeshProUGUI DispatchTargetName;
        public TextMeshProUGUI DispatchMessage;
        public TextMeshProUGUI ButtonText;

        public Button DispatchBtn;

        /// <summary>
        /// Set through SetDispatchTarget. Update and UpdateButton read it every frame.
        /// </summary>
        protected DispatchTarget currentSelect;

        /// <summary>
        /// Holds the characters picked for a dispatch that has not started. It is cleared when a
        /// new selection begins and rebuilt from the class when a class dispatch starts.
        /// </summary>
        protected readonly List<CharacterEntity> DispatcherTemp = new();

        void IObjectInspector.OnHide()
        {
        }

        public void SetCloseCallback(Action onClickClose)
        {
        }

        void IObjectInspector.OnShow()
        {
        }

        protected void SetDispatchTarget(DispatchTarget target)
        {
            currentSelect = target;
            DispatchTargetName.text = target.DisplayNameI18n.GetText();
        }

        public abstract void SetTarget(object target);
    }

    public class DispatchTargetInspector : DispatchInspectorBase
    {
        public TextMeshProUGUI DispatchEventName;
        public TextMeshProUGUI timeRemainingCunter;
        public GameObject Progress;
        public Image filling;
        public Image full;
        public TextMeshProUGUI ProgressText;
        public Image DispatchProgress;

        public UI_CharacterSlot_Mutiply characterSlot;
        public ClassSelectSlotUI classSelector;

        public TextMeshProUGUI hp;
        public Image hpFill;

        public override void SetTarget(object target)
        {
            // Type checks run in order. An object of none of these types leaves the panel
            // unchanged.
            if (target is DispatchTarget t)
                SetData(t);
            else if (target is DispatchHomePoint p)
                SetData(p);
            else if (target is DispatchMapIsland m)
                SetData(m);
        }

        public override void OnPop()
        {
            base.OnPop();
        }

        public void SetData(DispatchTarget target)
        {
            // Re-enables Update, which the home and island overloads switch off.
            enabled = true;
            SetDispatchTarget(target);
            var curEvent = target.CurrentEvent;

            // With no current event, all dispatch controls are hidden and the target's close tips
            // are shown. Map zones also explain that earlier zones on the route must be explored
            // first.
            if (!curEvent)
            {
                classSelector.gameObject.SetActive(false);
                characterSlot.gameObject.SetActive(false);
                DispatchBtn.gameObject.SetActive(false);
                timeRemainingCunter.transform.parent.gameObject.SetActive(false);
                Progress.SetActive(false);
                SetButton(false);
                DispatchEventName.text = target.GetCloseTipsMessage();
                DispatchMessage.text = null;
                UpdateButton();
                post.sprite = target.defaultPost;
                if (target is DispatchMapZone)
                    DispatchMessage.text = Framework.I18nMgr.GetText("行进路线上还有未探索的区域，请先探索前置区域");
                return;
            }

            post.sprite = curEvent.Post;
            DispatchEventName.text = curEvent.GetDispatchName();
            DispatchMessage.text = curEvent.GetDispatchMessage();
            SetButton(false);

            // Both the slot title and its selection-box title get the event's staff title.
            characterSlot.Title = characterSlot.OverrideSelectBoxTitle = target.CurrentEvent.GetDispatchStaffTitle();
            characterSlot.offerCondition = curEvent.conditionV2;
            characterSlot.reverseFilter = CharacterFilter.InDispatch;

            // A task already exists for this target, so this branch shows its progress and its
            // locked-in characters or class, and turns the button into cancel.
            if (Module<DispatchModule>.Instance.taskDic.ContainsKey(currentSelect))
            {
                DispatchTask curTask = Module<DispatchModule>.Instance.taskDic[currentSelect];

                DispatchProgress.fillAmount = curTask.CurrentStepPointProgress;
                if (curEvent.useCharacter)
                {
                    // The slot gets the task's dispatcher list through a getter, with null add and
                    // remove callbacks, so no edits are wired back to the task.
                    characterSlot.SetData(() => curTask.Dispatchers, null, null, curEvent.count.y,false);
                }
                else if (curEvent.useClass)
                {
                    classSelector.Select(curTask._class);
                    classSelector.Lock(true);
                }

                // Listeners are cleared before adding, so repeated SetData calls never stack Start
                // and Break handlers on the same button.
                DispatchBtn.onClick.RemoveAllListeners();
                DispatchBtn.onClick.AddListener(BreakDispatch);
                ButtonText.text = Framework.I18nMgr.GetText("取消派遣");
            }
            else
            {
                const bool findInFactory = true;
                // For a fresh selection, the temp list starts empty and is filled by the slot's
                // add callback, which also refreshes the button. The remove callback does not
                // refresh it; Update does that each frame.
                DispatcherTemp.Clear();
                if (curEvent.useCharacter)
                    characterSlot.SetData(() => DispatcherTemp, c =>
                    {
                        DispatcherTemp.Add(c);
                        UpdateButton();
                    }, c => { DispatcherTemp.Remove(c); }, curEvent.count.y, findInFactory);
                else
                    classSelector.Lock(false);

                SetButton(true);

                DispatchBtn.onClick.RemoveAllListeners();
                DispatchBtn.onClick.AddListener(StartDispatch);
                ButtonText.text = Framework.I18nMgr.GetText("出发");
            }

            UpdateButton();
            // The slot contents changed above, so its layout is marked for rebuild.
            LayoutRebuilder.MarkLayoutForRebuild(characterSlot.transform as RectTransform);
        }

        public void SetData(DispatchHomePoint home)
        {
            // The home school is informational only: Update is disabled and every dispatch control
            // is hidden.
            enabled = false;
            DispatchTargetName.text = Framework.I18nMgr.GetText("学校");
            post.sprite = home.post;
            DispatchMessage.text = null;
            DispatchEventName.text = Framework.I18nMgr.GetText("派遣点描述：自己学校", "这是你的学校");

            characterSlot.gameObject.SetActive(false);
            classSelector.gameObject.SetActive(false);
            DispatchBtn.gameObject.SetActive(false);
            timeRemainingCunter.transform.parent.gameObject.SetActive(false);
            Progress.SetActive(false);
            SetButton(false);
        }

        public void SetData(DispatchMapIsland mapLock)
        {
            // A locked island likewise disables Update, and its text names what unlocks it.
            enabled = false;
            DispatchTargetName.text = Framework.I18nMgr.GetText("未解锁的地图");
            post.sprite = mapLock.post;
            DispatchMessage.text = null;
            DispatchEventName.text = Framework.I18nMgr.GetFormartText("派遣点描述：未解锁的地图", "需要：{0}", mapLock.unlockBy.GetName());

            characterSlot.gameObject.SetActive(false);
            classSelector.gameObject.SetActive(false);
            DispatchBtn.gameObject.SetActive(false);
            timeRemainingCunter.transform.parent.gameObject.SetActive(false);
            Progress.SetActive(false);
            SetButton(false);
        }

        /// <summary>
        /// Decides the button state in priority order. First comes no event. Next, with no running
        /// task, it checks capacity, character count, class selection and the dispatch condition.
        /// Last, for a running task, progress and state pick the status text.
        /// </summary>
        private void UpdateButton()
        {
            if (!currentSelect.hasEvent)
            {
                Progress.SetActive(false);
                DispatchBtn.interactable = false;
                ButtonText.text = Framework.I18nMgr.GetText("无法派遣");
                return;
            }

            if (!Module<DispatchModule>.Instance.taskDic.TryGetValue(currentSelect, out var task))
            {
                Progress.SetActive(false);
                var evt = currentSelect.CurrentEvent;

                if (!Module<DispatchModule>.Instance.canDispatch)
                {
                    DispatchBtn.interactable = false;
                    ButtonText.text = Framework.I18nMgr.GetText("无法派出更多派遣队");
                    return;
                }

                if (evt.useCharacter)
                {
                    // Example: with count.x = 2, picking one character keeps the button off. The
                    // Count == 0 test still blocks an empty pick when count.x is 0.
                    if (DispatcherTemp.Count < evt.count.x || DispatcherTemp.Count == 0)
                    {
                        DispatchBtn.interactable = false;
                        ButtonText.text = Framework.I18nMgr.GetText("未选择派遣人员");
                        return;
                    }
                }

                switch (evt.useClass)
                {
                    // A class event needs a selected class. Otherwise the button follows the
                    // dispatch condition, and a null condition counts as passed.
                    case true when !classSelector.selected:
                    {
                        DispatchBtn.interactable = false;
                        ButtonText.text = Framework.I18nMgr.GetText("未选择派遣班级");
                        return;
                    }
                    default:
                    {
                        var dispatchConditionState = currentSelect.CurrentEvent.dispatchConditionV2.Condition?.IsPassed() ?? true;
                        DispatchBtn.interactable = dispatchConditionState;
                        ButtonText.text = Framework.I18nMgr.GetText("出发");
                        return;
                    }
                }
            }

            DispatchBtn.interactable = true;
            Progress.SetActive(true);
            // Below a full bar, the task is still moving or auto-handling. At full, task.state
            // picks the waiting, ended or processing text.
            if (DispatchProgress.fillAmount < 1)
            {
                filling.gameObject.SetActive(true);
                full.gameObject.SetActive(false);
                ProgressText.text = task.isPoint ? Framework.I18nMgr.GetText("自动处理中") : Framework.I18nMgr.GetText("前进中");
            }
            else
            {
                filling.gameObject.SetActive(false);
                full.gameObject.SetActive(true);
                ProgressText.text = task.state == DispatchTaskState.WaitForDispose
                    ? Framework.I18nMgr.GetText("等待处理中")
                    : task.state == DispatchTaskState.End
                        ? Framework.I18nMgr.GetText("已结束")
                        : Framework.I18nMgr.GetText("处理中");
            }
        }

        private void StartDispatch()
        {
            // Character events send the picked list as it is. Class events rebuild the list from
            // the class dean, when present, plus all students.
            if (currentSelect.CurrentEvent.useCharacter)
            {
                Module<DispatchModule>.Instance.StartDispatch(currentSelect, DispatcherTemp);
            }
            else
            {
                DispatcherTemp.Clear();
                var _class = classSelector.selected;
                if (_class.ClassDean.Character != null)
                    DispatcherTemp.Add(classSelector.selected.ClassDean.Character);
                DispatcherTemp.AddRange(_class.GetAllStudents());
                // The third argument is the reciprocal of the class's dispatch time factor,
                // clamped at 0.01. A factor of 2 gives 0.5, and a zero factor gives 100 instead of
                // dividing by zero. The returned task records the class.
                Module<DispatchModule>.Instance.StartDispatch(currentSelect, DispatcherTemp, 1 / Mathf.Max(0.01f, _class.dispatchTimeFactor.Value)).SetClass(_class);
            }

            // SetData runs again so the panel switches to the running-task view with its cancel
            // button.
            SetData(currentSelect);
            UpdateButton();
        }

        private void BreakDispatch()
        {
            // The indexer needs an existing task; SetData only wires this handler when taskDic
            // holds the target.
            Module<DispatchModule>.Instance.BreakDispatch(Module<DispatchModule>.Instance.taskDic[currentSelect]);
            SetData(currentSelect);
            UpdateButton();
        }

        private void Update()
        {
            bool isOnGo = Module<DispatchModule>.Instance.taskDic.TryGetValue(currentSelect, out var curTask);
            // Selectors show while a task runs, or when a new dispatch is possible and the target
            // has an event.
            bool showPanel = isOnGo || (Module<DispatchModule>.Instance.canDispatch && currentSelect.hasEvent);
            bool showCharacter = showPanel && currentSelect.CurrentEvent.useCharacter;
            bool showClass = showPanel && currentSelect.CurrentEvent.useClass;

            characterSlot.gameObject.SetActive(showCharacter);
            classSelector.gameObject.SetActive(showClass);
            UpdateButton();

            if (currentSelect == null)
                return;
            if (isOnGo)
            {
                DispatchProgress.fillAmount = curTask.CurrentStepPointProgress;
                hp.text = curTask.hp.ToString("0") + "/100";
                // hp is shown against a fixed maximum of 100 with no decimals, e.g. "40/100".
                hpFill.fillAmount = curTask.hp / 100;
            }
            else
            {
                hp.text = "100/100";
                hpFill.fillAmount = 1;
            }

            // The button object is made visible every frame, overriding the hiding done in
            // SetData.
            SetButton(true);

            //计时 
            if (currentSelect.hasEvent && currentSelect.HasDeadline)
            {
                // Remaining hours: a deadline of 30 at TotalHours 27.5 gives 2.5, shown to one
                // decimal. A negative value shows the overtime text.
                float remainingTime = currentSelect.deadline - Module<TimeModule>.Instance.TotalHours;
                timeRemainingCunter.transform.parent.gameObject.SetActive(true);
                timeRemainingCunter.text = remainingTime >= 0
                    ? Framework.I18nMgr.GetFormartText("剩余时间：{0:0.0}小时", "剩余时间：{0:0.0}小时", remainingTime)
                    : Framework.I18nMgr.GetText("已超时");
            }
            else
            {
                timeRemainingCunter.transform.parent.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// This only toggles the button's visibility, not its interactable flag.
        /// </summary>
        public void SetButton(bool interactable)
        {
            DispatchBtn.gameObject.SetActive(interactable);
        }
    }
}
