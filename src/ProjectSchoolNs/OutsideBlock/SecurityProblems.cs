/*
 * Models a security problem on an outside map block that the player investigates and then reports
 * to the police. Investigators are sent out in an event circle, and evidence grows by dt on each
 * update. Once progress passes InformRatio, the player is told a report is possible. A report runs
 * a second event circle whose finish callback rolls success against progress and the police
 * relation. Progress, the informing flag, the state and the investigator list live in the parent
 * block's property store, and OnResume restarts whatever they show was running. Initialize must
 * run before the other calls, since it creates those stores, and OnClose disposes them.
 */
using FrameworkNs;
using System;
using System.Collections.Generic;
using Zennerix;
using Zennerix.CharacterSystem;
using ProjectSchoolNs.OtherForcesNs;
using ProjectSchoolNs.UINs;
using ProjectSchoolNs.WorldNs;
using UnityEngine;
using ProjectSchoolNs.EventCircleNs;
using ProjectSchoolNs.AssetNs;
using Zennerix.Common;
using Sirenix.OdinInspector;
using Sirenix.Serialization;
using UnityEngine.UI;
using static FrameworkNs.Framework;
namespace ProjectSchoolNs.OutsideBlock
{
    public class SecurityProblems : OutAreaEffect
    {
        /// <summary>
        /// Stored as its int value in stateIndex, so the order of these members decides what a
        /// stored number means.
        /// </summary>
        public enum State
        {
            idle,
            evidencing,
            destroy
        }
        public override string describe1
        {
            get
            {
                return describe1Text.GetText();
            }
        }
        public override string describe2
        {
            get
            {
                return describe2Text.GetText();
            }
        }
        public bool CanInform;
        [NonSerialized]
        public DynamicPorpertyAgent<float> evidence;
        [NonSerialized]
        public DynamicPorpertyAgent<bool> IsInforming;
        [NonSerialized]
        public DynamicPorpertyAgent<int> stateIndex;
        [NonSerialized]
        public DynamicPorpertyAgent<List<CharacterEntity>> EvidenceMember;
        public ConditionSelecter EvidencerCondition;
        public float evidenceNeeded = 20;
        public int MaxEvidencerCount;
        public float evidenceProgress
        {
            get
            {
                // Normally between 0 and 1, since UpdateEvidence and InformSucceed cap evidence at
                // evidenceNeeded and InformFailed floors it at zero; for example, 12 of 20 gives
                // 0.6.
                return evidence.value / evidenceNeeded;
            }
        }
        [NonSerialized]
        public Action onStateChange;
        public State state
        {
            get
            {
                return (State)stateIndex.value;
            }
            set
            {
                // Every assignment raises onStateChange, even when the value is unchanged.
                stateIndex.value = (int)value;
                onStateChange?.Invoke();
            }
        }
        public I18nText describe1Text;
        public I18nText describe2Text;
        public EventCircle.EventCircleInstanceV2 EvidenceCircle;
        public string EvidenceCirclePointName;
        public string Evidenceractor;
        public EventCircle.EventCircleInstanceV2 InformCircle;
        public string InformCirclePointName;
        [NonSerialized]
        public EventCircle.EventCircleInstanceV2 EvidenceCircleInstance;
        [NonSerialized]
        public EventCircle.EventCircleInstanceV2 InformCircleInstance;
        public float InformRatio = 0.6f;
        public Sprite InformPost;
        public Sprite InformSucceedPost;
        public Sprite InformFailedPost;
        public override void Initialize(OutsideBlock block)
        {
            base.Initialize(block);
            CanInform = false;
            // Each store name includes the effect id, so several effects on one block keep
            // separate values.
            evidence = new(parient.porperty, $"SecurityProblems{id}_Evidence", 0f);
            IsInforming = new(parient.porperty, $"SecurityProblems{id}_IsInforming", false);
            stateIndex = new(parient.porperty, $"SecurityProblems{id}_stateIndex", 0);
            EvidenceMember = new(parient.porperty, $"SecurityProblems{id}_EvidenceMember", new List<CharacterEntity>());
        }
        public override void OnOpen()
        {
            base.OnOpen();
            CanInform = false;
        }
        public override void OnResume()
        {
            base.OnResume();
            // Only evidencing needs restarting, and the investigator list saved in EvidenceMember
            // is handed back to StartEvidence.
            switch (state)
            {
                case State.evidencing:
                    StartEvidence(EvidenceMember.value);
                    break;
                case State.idle:
                    break;
                case State.destroy:
                    break;
            }
            if (IsInforming.value)
            {
                StartInform();
            }
        }
        public override void OnUpdate(float dt)
        {
            base.OnUpdate(dt);
            if (state == State.evidencing)
            {
                UpdateEvidence(dt);
            }
            // The test is strictly greater. With evidenceNeeded 20 and InformRatio 0.6, evidence
            // 12 gives exactly 0.6 and does not unlock, while 12.5 does. The message shows only
            // when the flag turns on, but onStateChange fires on both transitions.
            var TempCanInform = evidenceProgress > InformRatio;
            if (CanInform != TempCanInform)
            {
                CanInform = TempCanInform;
                if (CanInform)
                {
                    CommonMessageBox.NewSoftMessageBoxV2(I18nMgr.GetText("校外信息"), I18nMgr.GetFormartText("地块举报解锁", "调查员对于{0}治安问题收集的证据已经足以进行举报了，点击转跳", parient.blockName.GetText()), SpriteTable.GetSprite("UITiled_65"),
                     () =>
                     {
                         Module<MapModule>.Instance.MapSelecterSubModule.SetSelectObject(parient);
                         parient.Focus(0.1f);
                     }
                    , null, 5f);
                }
                onStateChange?.Invoke();
            }
        }
        public override void OnClose()
        {
            base.OnClose();
            evidence.Dispose();
            IsInforming.Dispose();
            stateIndex.Dispose();
            EvidenceMember.Dispose();
        }
        #region 调查
        public void StartEvidence(List<CharacterEntity> evidencer)
        {
            Dictionary<string, List<CharacterEntity>> actors = new Dictionary<string, List<CharacterEntity>>();
            // The list is copied first because OnResume passes EvidenceMember.value itself, which
            // is cleared on the next line; iterating the original would then add nobody.
            var members = new List<CharacterEntity>(evidencer);
            EvidenceMember.value.Clear();
            foreach (CharacterEntity item in members)
            {
                EvidenceMember.value.Add(item);
                // Characters already out keep their current state. The others are woken, marked as
                // out and off attendance, and made visible.
                if (!item.IsGoOut)
                {
                    item.SetIsSleep(false);
                    item.IsGoOut = true;
                    item.IsAttendance = false;
                    item.SetVisable(true);
                }
            }
            // All investigators fill the single actor role named by Evidenceractor.
            actors.Add(Evidenceractor, EvidenceMember.value);
            EvidenceCircleInstance = CreateEventCircle(EvidenceCircle, actors, EvidenceCirclePointName);
            // Evidence is not reset here, so a new investigation continues from the current
            // progress.
            state = State.evidencing;
            CommonMessageBox.NewSoftMessageBoxV2(I18nMgr.GetText("校外信息"), I18nMgr.GetFormartText("地块调查开始", "对{0}的调查开始了", parient.blockName.GetText()), SpriteTable.GetSprite("UITiled_65"),
                 () =>
                 {
                     Module<MapModule>.Instance.MapSelecterSubModule.SetSelectObject(parient);
                     parient.Focus(0.1f);
                 }
            , null, 5f);
        }
        private EventCircle.EventCircleInstanceV2 CreateEventCircle(EventCircle.EventCircleInstanceV2 EventCircle, Dictionary<string, List<CharacterEntity>> actor, string pointName)
        {
            Transform transform = null;
            // An empty point name places the circle at the block itself; otherwise it is placed at
            // the named descendant transform.
            if (!string.IsNullOrEmpty(pointName))
            {
                transform = parient.transform.DeepFindChild(pointName);
            }
            else
            {
                transform = parient.transform;
            }
            EventCircle.EventCircleInstanceV2 eventCircleInstance = Module<EventCircleModule>.Instance.CreateEventCircleFromCharacterList(EventCircle, actor);
            eventCircleInstance.transform.position = transform.position;
            eventCircleInstance.transform.rotation = transform.rotation;
            return eventCircleInstance;
        }
        public void UpdateEvidence(float dt)
        {
            evidence.value += dt;
            // Overshoot is clamped after finishing: with a target of 20, reaching 20.03 finishes
            // the investigation and stores 20. FinishEvidence sets the state to idle, so OnUpdate
            // stops calling this method.
            if (evidence.value >= evidenceNeeded)
            {
                FinishEvidence();
                evidence.value = evidenceNeeded;
            }
        }
        public void AbortEvidence()
        {
            // Unlike FinishEvidence, this shows no message, and the evidence gathered so far is
            // kept.
            EvidenceMember.value.Clear();

            if (EvidenceCircleInstance != null)
            {
                EvidenceCircleInstance.Stop();
            }
            state = State.idle;
        }
        public void FinishEvidence()
        {
            EvidenceMember.value.Clear();
            if (EvidenceCircleInstance != null)
            {
                EvidenceCircleInstance.Stop();
            }
            CommonMessageBox.NewSoftMessageBoxV2(I18nMgr.GetText("校外信息"), I18nMgr.GetFormartText("地块调查完成", "对{0}的调查完成了", parient.blockName.GetText()), SpriteTable.GetSprite("UITiled_65"),
          () =>
          {
              Module<MapModule>.Instance.MapSelecterSubModule.SetSelectObject(parient);
              parient.Focus(0.1f);
          }
         , null, 5f);
            state = State.idle;
        }
        #endregion
        #region 举报
        /// <summary>
        /// IsInforming is set so that OnResume can restart the report. The circle gets no actors,
        /// and its target position, rotation and finish callback are passed through its property
        /// store.
        /// </summary>
        public void StartInform()
        {
            Dictionary<string, List<CharacterEntity>> actors = new Dictionary<string, List<CharacterEntity>>();
            Transform transform = null;
            if (!string.IsNullOrEmpty(InformCirclePointName))
            {
                transform = parient.transform.DeepFindChild(InformCirclePointName);
            }
            else
            {
                transform = parient.transform;
            }
            IsInforming.value = true;
            InformCircleInstance = Module<EventCircleModule>.Instance.CreateEventCircleFromCharacterList(InformCircle, actors);
            InformCircleInstance.SetPosition(new Vector3(-40.14f, 0, 26.36f));
            InformCircleInstance.porperty.SetPorperty("targetPos", transform.position);
            InformCircleInstance.porperty.SetPorperty("targetRot", transform.rotation.eulerAngles.y);
            onFinishInform += () =>
            {
                // The callback clears its own field first, so the next StartInform builds a fresh
                // delegate instead of adding to this one.
                onFinishInform = null;
                IsInforming.value = true;
                CalculateInformResualt();
                onStateChange?.Invoke();
            };
            InformCircleInstance.porperty.SetPorperty("OnFinish", onFinishInform);
        }
        /// <summary>
        /// Succeeds when progress is at least a random 0.5–1 minus the police relation. For example,
        /// with progress 0.7 and relation 0.1, the threshold is 0.4–0.9. A high relation lowers the
        /// bar because the bonus is taken from it.
        /// </summary>
        public void CalculateInformResualt()
        {
            float relationBonus = 0;
            OtherForces force = Module<OtherForcesModule>.Instance.GetForceByName("警察局");
            if (force != null)
            {
                relationBonus += force.Relation;
            }
            var value = UnityEngine.Random.Range(0.5f, 1f) - relationBonus;
            if (evidenceProgress >= value)
            {
                InformSucceed();
            }
            else
            {
                InformFailed();
            }
            // Both outcomes end the report here, so IsInforming is cleared and listeners are
            // notified whatever the result.
            IsInforming.value = false;
            onStateChange?.Invoke();
        }
        public void InformSucceed()
        {
            // Success fills evidence and replaces the block's content with the configured clear
            // content for its duration. It also ends any running investigation, with that
            // investigation's message, and leaves the effect in the destroy state.
            evidence.value = evidenceNeeded;
            var clearContent = Module<MapModule>.Instance.OutSideBlockSubModule.config.AucitionContent;
            parient.SetContent(clearContent, clearContent.duration);
            if (state == State.evidencing) FinishEvidence();
            CommonButton.CommonButtonConfig[] button = { CommonButton.NewConfirmConfig() };
            CommonMessageBox.NewBox(I18nMgr.GetText("举报成功"), 
                I18nMgr.GetText("由于证据确凿，警察搜查了该区域立刻发现了几处可疑的线索。由于你的举报这个区域被查封了。"),
                InformSucceedPost, button, false, null, "CommonMessageBox3", true, true, 999);
            state = State.destroy;
        }
        public void InformFailed()
        {
            // Failure costs 30 percent of the target, floored at zero: with a target of 20,
            // evidence 13 drops to 7 and evidence 4 drops to 0.
            evidence.value -= evidenceNeeded * 0.3f;
            evidence.value = Mathf.Max(evidence.value, 0);
            CommonButton.CommonButtonConfig[] button = { CommonButton.NewConfirmConfig() };
            CommonMessageBox.NewBox(I18nMgr.GetText("举报失败"), 
                I18nMgr.GetText("警察搜查了该区域但是由于证据不足并没有发现可疑的线索，只能就此返回。很可惜有效的证据减少了，再调查一段时间吧。"),
                InformFailedPost, button, false, null, "CommonMessageBox3", true, true, 999);
            IsInforming.value = false;
        }
        #endregion
        private Action focus;
        private Action onFinishInform;
        public override GameObject OnGetInspectorUI()
        {
            // Creates the inspector widget on the middle UI layer and binds it to this effect.
            SecurityProblemsWidgetUI ui = ObjectTable.GetUIDataInstanceComponment<SecurityProblemsWidgetUI>("SecurityProblemsWidgetUI", UILayer.MiddleUI);
            ui.SetData(this);
            return ui.gameObject;
        }
    }
}
