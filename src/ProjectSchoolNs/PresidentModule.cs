/*
 * Loads the president's base schedule and character key from CommonModuleConfig in OnLoad. OnStart
 * then finds the president character and its work-stress property. On each real-time second
 * change, it evaluates the schedule's events and the organization schedule for the president
 * alone, unless the organization module has a schedule override. Saving writes only the
 * president's name; archive loading and OnUpdate do nothing.
 */
using FrameworkNs;
using FrameworkNs.ArchiveNs;
using ProjectSchoolNs.CharacterNs;
using ProjectSchoolNs.OrganizationalNs;
using ProjectSchoolNs.ScheduleNs;
using ProjectSchoolNs.TimeNs;
using Zennerix.CharacterSystem;
using System.Collections.Generic;

namespace ProjectSchoolNs
{
    public class PresidentModule : Module<PresidentModule>, IArchiveableModule, IUpdatable
    {
        public ScheduleInstance PresidentScheduleBase;
        [ProjectSchoolNs.CharacterNs.SpecifiedCharacterSelecter]
        public string PresidentAssets;
        public CharacterEntity President;

#region
        private WorkStress stress;

        public bool isRegister => President.IsAttendance;

        protected override void OnLoad()
        {
            base.OnLoad();
            var commonModuleConfig = Framework.ConfigMgr.GetConfig<CommonModuleConfig>();
            PresidentScheduleBase = new ScheduleInstance(commonModuleConfig.PresidentScheduleBase);
            PresidentAssets = commonModuleConfig.PresidentAssets;
        }

        protected override void OnStart()
        {
            base.OnStart();
            // The listener added here is removed in OnStop, so schedule updates only run between
            // start and stop.
            TimeModule.Instance.OnRealTimeSecondChanged.AddListener(OnRealTimeSecondChanged);
            // Relies on OnLoad having already set PresidentAssets.
            President = CharacterModule.Instance.SpecifiedCharacterSubModule.GetCharacterEntity(PresidentAssets);
            stress = (WorkStress)President.GetCharacterCustomProperty(CharacterCustomPropertyType.WorkStress);
        }

        protected override void OnStop()
        {
            TimeModule.Instance.OnRealTimeSecondChanged.RemoveListener(OnRealTimeSecondChanged);
            base.OnStop();
        }
#endregion
        private void OnRealTimeSecondChanged(int pre, int realTimeSecond)
        {
            // When an override is set, the president's base schedule is not evaluated at all for
            // that second.
            if (OrganizationModule.Instance.ScheduleOverWrider == null)
            {
                PresidentScheduleBase.EvaluateEvent(realTimeSecond, null);
                PresidentScheduleBase.EvaluateScheduleFromOrganization(realTimeSecond, new List<CharacterEntity> { President }, null);
            }
        }

        void IArchiveableModule.OnLoadArchive(ArchiveContext archiveContext)
        {
        }

        void IArchiveableModule.OnSaveArchive(ArchiveContext archiveContext)
        {
            // With no president found, nothing is written to the archive.
            if (President == null)
                return;

            archiveContext.GetData<ArchiveDetailArchiveData>().PresidentName = President.Name;
        }

        public void OnUpdate(float dt)
        {
        }
    }
}
