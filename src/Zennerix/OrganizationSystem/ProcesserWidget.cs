/*
 * Base for organization widgets that run a timed process through a small state machine, paired
 * with a facility state object that shows the current state name and progress on the facility.
 * Subclasses supply UpdateProcess, the titles and the manualReset and autoStart rules. The base
 * calls UpdateProcess each frame only while in process. The transition methods pass through
 * intermediate states, so listeners see each step. The selection and drag members exist for the
 * interfaces and do nothing.
 */
using System;
using System.Collections.Generic;
using FrameworkNs.UtilitiesNs;
using Sirenix.OdinInspector;
using UnityEngine;
using ProjectSchoolNs;
using ProjectSchoolNs.UINs;
using ProjectSchoolNs.WorldNs;
using ProjectSchoolNs.WorldNs.FacilityNs;

namespace Zennerix.OrganizationSystem
{
    public abstract class ProcesserWidget : ProjectSchoolNs.OrganizationalNs.OrganizationWidget, I_SecondCustomInspectorObject, I_SelectableOctreeAgent
    {
        [HideInInspector]
        public State _state;
        public enum State
        { 
            idle, process, pausing, pause, resuming, finish, canceling, reseting, 
        }
        public float normalizeProgress;
        public float remingTime;
        [HideInInspector]
        public Action<State> onStateChanged;
        /// <summary>
        /// Every assignment raises onStateChanged, even when the value is unchanged, so the paired
        /// assignments below raise two events in a row.
        /// </summary>
        public State state
        {
            get => _state;
            set
            {
                _state = value;
                onStateChanged?.Invoke(_state);
            }
        }

        [PostI18nText] public abstract string barTitle { get; }
        [UIPrefabAsset(typeof(UI_ProcessWidgetBar))]
        public virtual string barPath => "UI_ProcessWidgetBar";
        [UIPrefabAsset(typeof(UI_ProcessWidgetDetialPanel))]
        public virtual string detialInspectorPath => "UI_ProcessWidgetDetialPanel";


        [PostI18nText] public abstract string PorcessingStateName { get; }

        public ProcesserState facilityState;
        public abstract bool manualReset { get; }//完成生产后是否需要玩家手动点击重置进程
        public abstract bool autoStart { get; }//完成生产后是否自动开始下一次生产

        public Sprite GetTitleIcon() => null;
        
        public override void GetInspectorWidgetProviders(List<IInspectorWidgetProvider> inspectorWidgetProviders)
        {
            base.GetInspectorWidgetProviders(inspectorWidgetProviders);

            // The bar is built from barPath each time the provider is invoked and bound to this
            // widget.
            inspectorWidgetProviders.Add(new InspectorWidgetProvider<GameObject>(() =>
            {
                var bar = ObjectTable.GetUIDataInstanceComponment<UI_ProcessWidgetBar>(barPath);
                bar.SetData(this);
                return bar.gameObject;
            }));
        }


        public void OpenDetialPanel()
        {
            ObjectInspectorPanel.Instance.Instance2.SetData(this);
        }
        public string GetCustomInspectorPath => detialInspectorPath;
        /// <summary>
        /// The panel must be a UI_ProcessWidgetDetialPanel, since the cast throws otherwise.
        /// </summary>
        public void SetPanelData(UIPanelBase panel)
        {
            ((UI_ProcessWidgetDetialPanel)panel).SetData(this);
        }

        protected override void OnStart()
        {
            // facilityState must exist before ResetProcess runs, because ResetProcess hands it to
            // the facility.
            facilityState = new(this);
            base.OnStart();
            ResetProcess();
            organization.MapFacility.SetOverrideState(facilityState);
        }
        protected override void OnUpdate(float deltaTime)
        {
            base.OnUpdate(deltaTime);

            // Progress advances only in process; pause, finish and idle freeze it.
            if (state == State.process)
            {
                UpdateProcess(deltaTime);
            }
        }
        protected override void OnEnd()
        {
            base.OnEnd();
            organization.MapFacility.SetOverrideState(null);
        }

        public abstract void UpdateProcess(float deltaTime);

        public virtual void StartProcess()
        {
            state = State.process;
        }
        public virtual void PauseProcess()
        {
            // pausing is raised and at once replaced by pause, so it never persists between
            // frames.
            state = State.pausing;
            state = State.pause;
        }
        public virtual void ResumeProcess()
        {
            state = State.resuming;
            state = State.process;
        }
        public virtual void CancelProcess()
        {
            // Cancelling from idle, finish or any transitional state does nothing; otherwise
            // listeners see canceling, reseting, then idle.
            if (state == State.process || state == State.pause)
            {
                state = State.canceling;
                ResetProcess();
            }
        }
        public virtual void FinishProcess()
        {

            state = State.finish;
            // With manualReset false and autoStart true, a finish runs finish, reseting, idle,
            // process; with manualReset true the state stays finish unless autoStart moves it
            // straight to process.
            if (!manualReset)
            {
                ResetProcess();
            }
            if (autoStart)
            {
                StartProcess();
            }
        }
        public virtual void ResetProcess()
        {
            state = State.reseting;
            // This sets the facility's override state back to ProcesserState.
            organization.MapFacility.SetOverrideState(facilityState);
            state = State.idle;
        }


        /// <summary>
        /// The selection and drag members are empty; CanDrag is false and debug is always off.
        /// </summary>
        public MapLayer SelectedType => MapLayer.All;


        public void Select()
        {
        }

        public void DeSelect()
        {
        }

        public void OnOverTarget()
        {
        }

        public void OnLeaveOverTarget()
        {
        }

        public void Focus(float speed = 0.1F)
        {
        }

        public void DebugMode(bool mode)
        {
        }
        public bool GetDebug() => false;
        public bool CanDrag => false;
        public void BeginDrag(Vector3 screenPos)
        {
        }

        public void Draging(Vector3 screenPos)
        {
        }

        public void EndDrag(Vector3 screenPos)
        {
        }
    }

    /// <summary>
    /// Handed to the facility as its override state; it holds the widget and reads its values live
    /// on each call.
    /// </summary>
    public class ProcesserState : IFacilityState
    {
        ProcesserWidget currentWidget;
        public ProcesserState(ProcesserWidget processerWidget)
        {
            currentWidget = processerWidget;
        }
        public string GetName()
        {
            // While processing, the subclass's own name is shown; other states use the shared text
            // table.
            if (currentWidget._state == ProcesserWidget.State.process)
            {
                return currentWidget.PorcessingStateName;
            }
            return TextTable.GetProcessStateText(currentWidget._state);
        }

        public float Getprogress()
        {
            return currentWidget.normalizeProgress;
        }
    }

}
