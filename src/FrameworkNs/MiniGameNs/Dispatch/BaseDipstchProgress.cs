/*
 * Drives one timed leg of a dispatch mission. OnAction binds the node to the mission's
 * DispatchTask, resets Progress and registers MyUpdate with the UpdatableManager, which advances
 * Progress from game time until it reaches 1. Reaching 1 fires the onProgressReach link. When
 * needClick is set, the node then waits in the Waiting state until the player's click runs
 * OnClick, which follows onDispose or breaks the dispatch. savingState and Progress are written to
 * and read from node state data, and ResumeAfterLoading uses them after a load to re-register
 * either the update or the click handler. Subclasses choose through isPoint whether the step is a
 * point step, and can hook InitStep and OnUpdate.
 */
using System;
using static FrameworkNs.Framework;
using Zennerix.MissionSystem;
using ProjectSchoolNs;
using ProjectSchoolNs.AssetNs;
using ProjectSchoolNs.AudioNs;
using ProjectSchoolNs.DisasterNs;
using ProjectSchoolNs.DispatchNs;
using ProjectSchoolNs.TimeNs;
using ProjectSchoolNs.UINs;
using UnityEngine;
using XNode;

namespace FrameworkNs.MiniGameNs.Dispatch
{
    public abstract class BaseDipstchProgress : MissionActionNode
    {
        /// <summary>
        /// Saved with the node: None means no live step, InProgress means MyUpdate is ticking, and
        /// Waiting means progress hit 1 and a click is pending.
        /// </summary>
        public enum SavingState
        {
            None,
            InProgress,
            Waiting
        }

        public BaseDipstchProgress.SavingState savingState { get; private set; }

        /// <summary>
        /// Fraction of the step done, from 0 to 1; MyUpdate grows it by game time divided by
        /// Duration.
        /// </summary>
        public float Progress;

        public float Duration;

        [Node.OnlyLable]
        public MissionActionLink onProgressReach;

        [Node.OnlyLable]
        public MissionActionLink onDispose;

        public bool HideTips;
        /// <summary>
        /// needClick makes the step wait for a player click after progress completes;
        /// openDispatchPanel and HideTips are passed to SetDispose, and HideTips also suppresses
        /// the soft message box.
        /// </summary>
        public bool needClick = true;
        public bool openDispatchPanel = true;

        private CommonMessageBox softMessageBox;

        /// <summary>
        /// Read from the mission's property bag on every access, so it reflects whatever task is
        /// stored under that key at that moment.
        /// </summary>
        public DispatchTask CurrentTask
        {
            get
            {
                return (DispatchTask)CurrentMission.porperty.GetPorpertyValue("DispatchTask");
            }
        }

        protected abstract bool isPoint { get; }

        protected override void OnInitNode()
        {
            base.OnInitNode();
            this.savingState = BaseDipstchProgress.SavingState.None;
        }

        protected virtual void InitStep()
        {
            // Point steps show a filled progress icon and the in-progress marker; other steps use
            // a simple image and hide both.
            this.CurrentTask.point.dispatcherIcon.fillImage.type = this.isPoint ? UnityEngine.UI.Image.Type.Filled : UnityEngine.UI.Image.Type.Simple;
            this.CurrentTask.point.dispatcherIcon.fillImage.gameObject.SetActive(this.isPoint);
            this.CurrentTask.point.dispatcherIcon.inprogress.SetActive(this.isPoint);
        }

        protected override void OnAction(string port, ref NodeStateType state)
        {
            // A mission without a task logs and returns before any state changes, so the node
            // never starts ticking.
            if (this.CurrentTask == null)
            {
                Debug.LogError("No DispatchTask: " + this.CurrentMission.name);
                return;
            }
            this.CurrentTask.DipstchProgress = this;
            this.savingState = BaseDipstchProgress.SavingState.InProgress;
            this.Progress = 0f;
            this.AddUpdateCallback();
            // The first step of a task keeps the current step index. Each later non-point step
            // advances it before InitStep, so a subclass reading the index in InitStep sees the
            // new leg.
            if (this.CurrentTask.isFirst)
            {
                this.CurrentTask.isFirst = false;
            }
            else if (!this.isPoint)
            {
                this.CurrentTask.CurrentStepPoint++;
            }
            this.CurrentTask.isPoint = this.isPoint;
            this.InitStep();
            // The moving sound is started and immediately paused; MyUpdate unpauses it only while
            // game time runs and the dispatch panel is open.
            this.CurrentTask.movingAudio.setParameterByName("DispatchMC", 1f);
            this.CurrentTask.movingAudio.start();
            this.CurrentTask.movingAudio.setPaused(true);
            this.audioPaused = true;
        }

        private bool audioPaused = false;
        /// <summary>
        /// Runs each frame while registered. It re-assigns the task's progress owner, pauses or
        /// resumes the moving audio only when that state changes, and adds GameDeltaTime / Duration
        /// to Progress; with Duration 10 and a 0.5 step, each frame adds 0.05, so 20 frames finish
        /// the step.
        /// </summary>
        private void MyUpdate(float dt)
        {
            this.CurrentTask.DipstchProgress = this;
            if (this.CurrentMission.IsClose)
            {
                this.RemoveUpdateCallback();
            }
            // A rest period or a zero frame delta counts as stopped: nothing advances and no
            // progress event is raised.
            bool isStopped = TimeModule.Instance.IsRest || dt == 0;
            var shouldPause = isStopped || !UI_Main.Instance.dispatchPanel.isOpen;
            if (this.audioPaused != shouldPause) {
                this.audioPaused = shouldPause;
                this.CurrentTask.movingAudio.setPaused(this.audioPaused);
            }
            
            if (!isStopped)
            {
                // During a disaster Progress is frozen, but OnUpdate and OnProgressChanged still
                // run with the unchanged value.
                if (!DisasterModule.Instance.isInDisaster)
                {
                    Progress += (1f / Duration) * TimeModule.Instance.GameDeltaTime;
                    if (Progress >= 1f)
                    {
                        // Clamped to 1 before OnProgressReach, so listeners never see a value
                        // above 1.
                        Progress = 1f;
                        OnProgressReach();
                    }
                }
                this.OnUpdate();
                this.CurrentTask.CurrentStepPointProgress = Progress;
                this.CurrentTask.OnProgressChanged?.Invoke(Progress);
            }
        }

        protected virtual void OnUpdate()
        {
        }

        /// <summary>
        /// Stops ticking first so the step completes once. A closed mission ends here with the
        /// state None. Otherwise the onProgressReach link fires, and with needClick the node waits
        /// for OnClick registered through SetDispose, plays the encounter sound and sets the audio
        /// parameter to 0.
        /// </summary>
        private void OnProgressReach()
        {
            this.savingState = BaseDipstchProgress.SavingState.None;
            this.RemoveUpdateCallback();
            if (this.CurrentMission.IsClose)
            {
                return;
            }
            Activate("onProgressReach");
            if (this.needClick)
            {
                this.savingState = BaseDipstchProgress.SavingState.Waiting;
                this.CurrentTask.SetDispose(new Action(this.OnClick), this.openDispatchPanel, !this.HideTips);
                if (!this.HideTips)
                {
                    string text = I18nMgr.GetText("派遣队遇到事件", "派遣队遇到了一些事情，打开派遣地图进行处理！");
                    softMessageBox = CommonMessageBox.NewSoftMessageBoxV2(I18nMgr.GetText("派遣", "派遣"), text, SpriteTable.GetSprite("I_btn_Main_dispatch_nor"), new Action(this.CurrentTask.ClickFromExternal), "CommonSoftMessageBoxV2", 6f, true);
                }
                Singleton<AudioManager>.Instance.PlayOneShot(Module<DispatchModule>.Instance.Config.Audio_EncounterEvent);
                this.CurrentTask.movingAudio.setParameterByName("DispatchMC", 0f);
            }
        }

        /// <summary>
        /// Removes before adding, so repeated calls such as the resume after load never register
        /// MyUpdate twice; a new delegate for the same method and target compares equal, so removal
        /// matches.
        /// </summary>
        private void AddUpdateCallback()
        {
            this.RemoveUpdateCallback();
            Singleton<UpdatableManager>.Instance.AddUpdateCallback(new Action<float>(this.MyUpdate));
        }

        private void RemoveUpdateCallback()
        {
            Singleton<UpdatableManager>.Instance.RemoveUpdateCallback(new Action<float>(this.MyUpdate));
        }

        protected override void OnReleaseNode()
        {
            base.OnReleaseNode();
            this.RemoveUpdateCallback();
        }

        /// <summary>
        /// Clears the waiting state. On an open mission it follows onDispose only when
        /// ValidateMembers passes; otherwise it shows a failure box and breaks the dispatch. The
        /// tip box is closed in every case if it still exists.
        /// </summary>
        private void OnClick()
        {
            this.savingState = BaseDipstchProgress.SavingState.None;
            if (!this.CurrentMission.IsClose)
            {
                if (this.CurrentTask.ValidateMembers(true))
                {
                    TryActionConnectNode("onDispose");
                }
                else
                {
                    CommonMessageBox.NewSoftMessageBoxV2(I18nMgr.GetText("派遣", "派遣"), I18nMgr.GetText("派遣由于成员变动而失败", "派遣由于成员变动而失败"), SpriteTable.GetSprite("I_btn_Main_dispatch_nor"), null, null, 5f, true);
                    DispatchModule.Instance.BreakDispatch(CurrentTask);
                }
            }
            if (this.softMessageBox)
            {
                this.softMessageBox.ClosePanel();
            }
        }

        /// <summary>
        /// Only the state and Progress are saved; Duration is not, and ResumeAfterLoading calls
        /// InitStep, which subclasses use to rebuild it.
        /// </summary>
        protected override void OnWriteToStateData()
        {
            base.OnWriteToStateData();
            this.NodeStateData.SetValue<int>("savingState", (int)this.savingState);
            this.NodeStateData.SetValue<float>("Progress", this.Progress);
            
        }

        protected override void OnReadFromStateData()
        {
            base.OnReadFromStateData();
            // Missing keys fall back to None and 0.
            this.savingState = (BaseDipstchProgress.SavingState)this.NodeStateData.GetValue<int>("savingState", (int)BaseDipstchProgress.SavingState.None);
            this.Progress = this.NodeStateData.GetValue<float>("Progress", 0);
        }

        /// <summary>
        /// Call after state data is read. InitStep rebuilds the icon and subclass data. InProgress
        /// re-registers MyUpdate, which continues from the loaded Progress. Waiting re-registers
        /// the click handler without firing onProgressReach again. None is logged as an error.
        /// </summary>
        public virtual void ResumeAfterLoading()
        {
            this.InitStep();
            switch (this.savingState)
            {
                case BaseDipstchProgress.SavingState.None:
                    {
                        Debug.LogError("派遣存档错误");
                        break;
                    }
                case BaseDipstchProgress.SavingState.InProgress:
                    {
                        this.AddUpdateCallback();
                        break;
                    }
                case BaseDipstchProgress.SavingState.Waiting:
                    {
                        if (this.needClick)
                        {
                            this.CurrentTask.SetDispose(new Action(this.OnClick), this.openDispatchPanel, !this.HideTips);
                        }
                        break;
                    }
            }
        }
    }
}
