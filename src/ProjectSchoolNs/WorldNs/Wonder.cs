/*
 * Runs one wonder organization through its paid build stages and its repeatable activity. On each
 * update the wonder sub-module calls UpdateBuilding while isBuilding is set, and
 * UpdateActivityCoolDown always. Finishing a stage advances through SetStage and prompts AskBuild,
 * whose confirm button calls StartBuilding to pay and continue. Stage and building state are
 * mirrored into the sub-module's oldWonderRecords, keyed by template id, so that OnPut can restore
 * them. OnWriteWidgetData and OnReadWidgetData store the full state as JSON. Progress is pushed to
 * every WonderBuildingProgress behaviour found on the room's furniture.
 */
using System;
using System.Collections.Generic;
using ProjectSchoolNs.OrganizationalNs;
using ProjectSchoolNs.UINs;
using ProjectSchoolNs.SchoolNs;
using ProjectSchoolNs.CharacterNs;
using Helpers2;
using FrameworkNs;
using CharacterBehaviour;
using TimerScope = FrameworkNs.TimerScope;

namespace ProjectSchoolNs.WorldNs
{
    public class Wonder : OrganizationWidget
    {
        #region Const
        public const int classCount = 4;
        #endregion

        #region Data

        [Serializable]
        private class PO
        {
            public int stage;
            public float time;
            public bool isBuilding;
            public bool completelyFinished;
            public int stageTweenCounter;
            public float activityProgress;
        }

        #endregion

        #region Public Field

        public WonderConfig config;
        public int stage { get; private set; }
        public float time { get; private set; }
        /// <summary>
        /// Fraction of the current stage that is done; for example, 30 of a stage with time 120
        /// gives 0.25. With no current stage the divisor falls back to 1.
        /// </summary>
        public float currentStageProgress => time / (currentStage?.time ?? 1);
        public int stageToDisplay => stage + 1;
        /// <summary>
        /// stage runs from 0 to stageCount inclusive; reaching stageCount means every stage is
        /// built.
        /// </summary>
        public bool isFinished => stage >= config.stageCount;
        public bool isWaitingForCompletelyFinished => isFinished && !isCompletelyFinished;
        public bool isCompletelyFinished { get; private set; } = false;
        /// <summary>
        /// Gives 0 when there is no current stage.
        /// </summary>
        public float timeLeft => currentStage?.time - time ?? 0;
        public event Action<float> onProgressChange;
        public event Action onStageFinish;
        public event Action onStageStartBuild;
        public event Action onCompletelyFinish;
        public WonderStage currentStage => config.stages.TryGet(stage);

        #endregion

        #region Private Field

        private List<WonderBuildingProgress> buildingProgresses;
        public bool isBuilding { get; private set; }

        [NonSerialized]
        public int stageTweenCounter = 0;

        /// <summary>
        /// Counts down to 0; the activity is ready at 0.
        /// </summary>
        public float activityCoolDownProgress = 0;
        public float activityCoolDownTime => config.activityCoolDownTime;
        /// <summary>
        /// Set only between starting a cut scene and its end callback, so OnEndActivity acts once
        /// per started activity.
        /// </summary>
        private bool isActivity = false;
        #endregion

        protected override void OnInit()
        {
            base.OnInit();
            Module<MapModule>.Instance.wonderSubModule.AddWonder(this);
            InitWonder();
        }

        public override void GetInspectorWidgetProviders(List<IInspectorWidgetProvider> inspectorWidgetProviders)
        {
            base.GetInspectorWidgetProviders(inspectorWidgetProviders);
            // Only finished wonders show the activity bar.
            if (!isFinished) return;
            inspectorWidgetProviders.Add(
                new InspectorWidgetProvider<WonderBar>(0)
                {
                    OnCreated = t =>
                    {
                        t.SetData(this); // 设置data
                    }
                });
        }

        /// <summary>
        /// Rescans the room's furniture for progress behaviours and links each one to this wonder.
        /// It then refills the activity cooldown and resets to stage 0 with zero time.
        /// </summary>
        private void InitWonder()
        {
            buildingProgresses = new List<WonderBuildingProgress>();

            foreach (var furnitureInstance in organization.MapFacility.Room.FurnitureInstances)
            {
                foreach (var furnitureBehaviour in furnitureInstance.behaviourList)
                {
                    if (furnitureBehaviour is WonderBuildingProgress progressBehaviour)
                    {
                        buildingProgresses.Add(progressBehaviour);
                        progressBehaviour.wonder = this;
                    }
                }
            }

            activityCoolDownProgress = activityCoolDownTime;

            SetStage(0);
        }

        public void OnPut()
        {
            // InitWonder resets to stage 0 first; a stored record then raises the stage back.
            InitWonder();

            //创建或读取Po
            if (Module<MapModule>.Instance.wonderSubModule.oldWonderRecords.TryGetValue(organization.TemplateId, out var old))
            {
                SetStage(old.stage);
                // A stage that was already paid for resumes building without a new prompt.
                if (old.isBuilding)
                {
                    isBuilding = true;
                    return;
                }
            }

            AskBuild();
        }

        protected override void OnRelease()
        {
            base.OnRelease();
            Module<MapModule>.Instance.wonderSubModule.RemoveWonder(this);
        }

        /// <summary>
        /// Does nothing when the wonder is finished or the price is unaffordable. Otherwise it pays
        /// the current stage price, starts building and updates the record.
        /// </summary>
        public void StartBuilding()
        {
            if (isFinished) return;
            if (!Module<SchoolModule>.Instance.CanConsume(currentStage.price)) return;
            Module<SchoolModule>.Instance.ModifyCurrency(currentStage.price.Negative(), MoneyUseType.Build);
            isBuilding = true;
            onStageStartBuild?.Invoke();
            UpdateRecord();
        }

        public void TriggerActivity()
        {
            // Nothing happens without a cut scene. With one, the cost is paid, the cooldown
            // restarts, and OnEndActivity runs when the scene ends or is skipped.
            if(config.CutSceneObject != null)
            {
                var cutScene = UnityEngine.Object.Instantiate(config.CutSceneObject);
                cutScene.gameObject.SetActive(true);
                cutScene.OnEndOrSkipCutScene += OnEndActivity;
                activityCoolDownProgress = activityCoolDownTime;
                isActivity = true;
                Module<SchoolModule>.Instance.ModifyCurrency(config.wonderActivityCost.Negative(), MoneyUseType.Event);
            }
        }

        private void OnEndActivity()
        {
            // Ignores end callbacks when no activity is running.
            if (!isActivity) return;
            if(config.activityEffect != null)
            {
                foreach(var student in Module<CharacterModule>.Instance.StudentSubModule.studentList)
                {
                    config.activityEffect.Invoke(student);
                }
            }
            var btns = new CommonButton.CommonButtonConfig[] { CommonButton.NewConfirmConfigPositive(null) };
            CommonMessageBox.NewBox(Framework.I18nMgr.GetFormartText("{0}结束了", "{0}结束了", config.activityName.GetText()),
                config.activityEndText.GetText(),
                "Subsidy", btns);

            isActivity = false;

            // The background change waits 0.5 seconds of unscaled time, so game time scaling does
            // not stretch the delay.
            Singleton<TimerManager>.Instance.AddDelayCall(0.5f, TimeMode.Unscale, () =>
            {
                if(SingletonMonoBehaviour<BackGroundManager>.Instance != null)
                {
                    SingletonMonoBehaviour<BackGroundManager>.Instance.ModifyBackground(BackGroundManager.BackGroundType.BlackScreen, false, 2f);
                }
            }, TimerScope.Global);
        }

        /// <summary>
        /// Advances the current stage by dt; once its time is reached the stage is done, the next
        /// one starts unbuilt and the player is asked to build it.
        /// </summary>
        public void UpdateBuilding(float dt)
        {
            if (isFinished || currentStage == null) return;
            time += dt;
            if (time < currentStage.time)
            {
                // Furniture gets the overall progress, while onProgressChange gets only the stage
                // fraction. For example, stage 1 at 40 of 100 gives 1.4 to furniture and 0.4 to
                // the event.
                SetBuildingProgress(stage + currentStageProgress);
                return;
            }

            // SetStage zeroes time, so any amount over the stage time is not carried into the next
            // stage.
            isBuilding = false;
            SetStage(stage + 1);
            onStageFinish?.Invoke();
            AskBuild();
        }

        public void UpdateActivityCoolDown(float dt)
        {
            activityCoolDownProgress -= dt;
            // Clamped at 0 so the cooldown never goes negative.
            if (activityCoolDownProgress <= 0)
            {
                activityCoolDownProgress = 0;
            }
        }

        public void SetStage(int newStage)
        {
            time = 0;
            // Clamping keeps the stage in 0..stageCount; for example, 5 with 3 stages becomes 3,
            // which counts as finished. Time is reset on every call.
            newStage = UnityEngine.Mathf.Clamp(newStage, 0, config.stageCount);
            stage = newStage;
            // Furniture is set to the whole stage number, with no partial progress.
            SetBuildingProgress(newStage);
            UpdateRecord();
        }


        private void SetBuildingProgress(float totalProgress)
        {
            foreach (var buildingProgress in buildingProgresses)
            {
                buildingProgress.SetProgress(totalProgress);
            }

            onProgressChange?.Invoke(currentStageProgress);
        }

        public void AskBuild()
        {
            // Skipped when the wonder is finished or already building. The confirm button is
            // enabled only while the current price is affordable, and StartBuilding checks again
            // when it is pressed.
            if (isFinished || isBuilding) return;
            var btns = new CommonButton.CommonButtonConfig[2]
            {
                new CommonButton.CommonButtonConfig(Framework.I18nMgr.GetText("确定"), "applyIcon", () =>
                {
                    StartBuilding();
                })
                {
                    CanInteract=()=>Module<SchoolModule>.Instance.CanConsume(currentStage.price),
                },
                new CommonButton.CommonButtonConfig(Framework.I18nMgr.GetText("取消"), "cancelIcon", null),
            };

            // Stage 0 uses the start-building text. Later stages also report the stage just
            // completed; for example, stage 2 offers stage 3 next and reports stage 2 done.
            bool firstStage = stage == 0;
            var title = firstStage ? Framework.I18nMgr.GetText("建设奇观") : Framework.I18nMgr.GetText("建造完成");
            var message = firstStage ? Framework.I18nMgr.GetFormartText("key确定开始建设奇观?", "您确定要开始{0}的{1}期建造吗？", organization.GetName(), stageToDisplay)
                : Framework.I18nMgr.GetFormartText("key确定开始建设奇观2?", "{0}第{2}期建造完成！您确定要开始{0}的{1}期建造吗？", organization.GetName(), stageToDisplay, stageToDisplay - 1);
            var box = CommonMessageBox.NewBox(title, message, "removeIcon", btns, false, templateKey: "CommonMessageBox_cost");
            // The cost template may hold a currency panel; when present, it shows the stage price.
            var account = box.GetComponentInChildren<SchoolCurrencyGroupUI>();
            if (account)
            {
                account.SetData(currentStage.price);
            }
        }

        public void FinishCompletely()
        {
            // Runs only once, after the last stage is finished. It raises the wonder's own event
            // first, then the sub-module's.
            if (!isWaitingForCompletelyFinished) return;

            isCompletelyFinished = true;
            onCompletelyFinish?.Invoke();
            Module<MapModule>.Instance.wonderSubModule.onWonderFinishCompletely?.Invoke(this);
        }

        /// <summary>
        /// The record only moves forward. A finished wonder stores stageCount and not building. A
        /// higher stage is copied along with its building flag. At the same stage, building can be
        /// set but is never cleared here. A lower stage leaves the record unchanged.
        /// </summary>
        private void UpdateRecord()
        {
            var old = Module<MapModule>.Instance.wonderSubModule.oldWonderRecords.GetOrAddNew(organization.TemplateId);

            if (isFinished)
            {
                old.stage = config.stageCount;
                old.isBuilding = false;
                return;
            }

            if (old.stage < stage)
            {
                old.stage = stage;
                old.isBuilding = isBuilding;
                return;
            }

            if (old.stage == stage && isBuilding)
            {
                old.isBuilding = true;
                return;
            }
        }

        #region Debug

        [JetBrains.Annotations.UsedImplicitly]
        public void FinishCurrentStage()
        {
            // Skips the current stage without paying or prompting.
            SetStage(stage + 1);
        }

        [JetBrains.Annotations.UsedImplicitly]
        public void FinishAllStages()
        {
            SetStage(config.stageCount);
        }

        #endregion

        #region 保存和加载部分

        public override bool NeedSaveData => true;

        public override void OnWriteWidgetData(ref WidgetData widgetData)
        {
            var data = new PO
            {
                stage = stage,
                time = time,
                isBuilding = isBuilding,
                completelyFinished = isCompletelyFinished,
                stageTweenCounter = stageTweenCounter,
                activityProgress = activityCoolDownProgress,
            };

            // JsonUtility.ToJson serializes the PO's public fields.
            widgetData.Json = UnityEngine.JsonUtility.ToJson(data);
        }

        public override void OnReadWidgetData(WidgetData widgetData)
        {
            var data = UnityEngine.JsonUtility.FromJson<PO>(widgetData.Json);
            if (data == null) return;

            // SetStage comes first because it zeroes time; time is then restored from the data.
            // UpdateRecord runs again at the end because SetStage wrote the record before
            // isBuilding was restored.
            SetStage(data.stage);
            time = data.time;
            isBuilding = data.isBuilding;
            isCompletelyFinished = data.completelyFinished;
            stageTweenCounter = data.stageTweenCounter;
            activityCoolDownProgress = data.activityProgress;
            UpdateRecord();
        }

        #endregion
    }
}
