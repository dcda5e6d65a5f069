/*
 * Configures the shared staff recruit logic for non-teacher staff: it reads
 * otherStaffRecruitConfig, uses recruit panel tab 2, fills red-point keys from its template and
 * marks the job type as otherStaff.
 */
using ProjectSchoolNs.CertificateNs;
using ProjectSchoolNs.SchoolNs;
using UnityEngine;

namespace ProjectSchoolNs.CharacterNs
{
    public class OtherStaffRecruitSubModule : StaffRecruitSubModuleBase<OtherStaffRaceConfig>
    {
        public override StaffRecruitConfig recruitConfig => config.otherStaffRecruitConfig;
        protected override int recruitPanelTabIndex => 2;

        public override string redPointKey => "RecruitPanel.NewOtherStaffPanel.{0}";

        protected override CharacterJobType JobType => CharacterJobType.otherStaff;
        
    }
}
