/*
 * Loads the assistant's schedule from the common module config and, once started, evaluates that
 * schedule for the assistant character on every real-time second change, except while the
 * organization module has a schedule override. OnStart subscribes to the time module's events and
 * OnStop removes both subscriptions. A registration flag is set by Register, cleared by Logout and
 * reset at the end of each game day. OnStart evaluates once right away with the current day time,
 * so the assistant's schedule applies without waiting for the next tick.
 */
using System.Collections.Generic;
using FrameworkNs;
using ProjectSchoolNs.CharacterNs;
using ProjectSchoolNs.OrganizationalNs;
using ProjectSchoolNs.ScheduleNs;
using ProjectSchoolNs.TimeNs;
using Sirenix.OdinInspector;

namespace ProjectSchoolNs
{
    public class AssistantModule : Module<AssistantModule>
    {
        public ScheduleInstance PresidentScheduleInstance;

        [SpecifiedCharacterSelecter]
        public string AssistantAssets;
        
        public Zennerix.CharacterSystem.CharacterEntity Assistant;

        public bool isRegister;
        
        protected override void OnLoad()
        {
            base.OnLoad();
            CommonModuleConfig cfg = Framework.ConfigMgr.GetConfig<CommonModuleConfig>();
            // This is built in OnLoad, so it exists before OnStart's first evaluation uses it.
            PresidentScheduleInstance = new ScheduleInstance(cfg.AssistantScheduleBase);

            AssistantAssets = cfg.AssistantAssets;
        }

        protected override void OnStart()
        {
            base.OnStart();
            Module<TimeModule>.Instance.OnGameDayEnd += OnGameDayEnd;
            Module<TimeModule>.Instance.OnRealTimeSecondChanged.AddListener(OnRealTimeSecondChanged);

            // The lookup relies on AssistantAssets, which OnLoad already copied from config.
            Assistant = Module<CharacterModule>.Instance.SpecifiedCharacterSubModule.GetCharacterEntity(AssistantAssets);
            
            // This is a direct call that passes 0 as the previous second.
            OnRealTimeSecondChanged(0, Module<TimeModule>.Instance.DayTime);
        }

        private void OnGameDayEnd(int day)
        {
            // Logout only clears the flag, so isRegister is false after every day end either way.
            if (isRegister)
            {
                Logout();
            }
            isRegister = false;
        }

        protected override void OnStop()
        {
            Module<TimeModule>.Instance.OnGameDayEnd -= OnGameDayEnd;
            Module<TimeModule>.Instance.OnRealTimeSecondChanged.RemoveListener(OnRealTimeSecondChanged);
            base.OnStop();
        }

        private void OnRealTimeSecondChanged(int pre, int realTimeSecond)
        {
            // While an override is set, no event or schedule evaluation happens for the assistant
            // in this tick.
            if (Module<OrganizationModule>.Instance.ScheduleOverWrider == null)
            {
                PresidentScheduleInstance.EvaluateEvent(realTimeSecond, null, null, true);
                PresidentScheduleInstance.EvaluateScheduleFromOrganization(realTimeSecond,
                    new List<Zennerix.CharacterSystem.CharacterEntity>()
                    {
                        Assistant,
                    }, null, true);
            }
        }

        public void Register()
        {
            isRegister = true;
        }
        
        public void Logout()
        {
            isRegister = false;
        }
    }
}
