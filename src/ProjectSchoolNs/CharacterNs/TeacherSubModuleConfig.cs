/*
 * Config asset made from the editor menu holding a research value, salary satisfaction settings
 * and the teacher race list that TeacherSubModule indexes by id.
 */
using System.Collections.Generic;
using FrameworkNs.ConfigNs;
using ProjectSchoolNs.CharacterNs.SatisfactionNs;
using UnityEngine;

namespace ProjectSchoolNs.CharacterNs
{
    [CreateAssetMenu(menuName = "DataTable/Character/TeacherSubModuleConfig")]
    public class TeacherSubModuleConfig : ScriptableObject, IConfig, IBeforeBuildConfig
    {
        public float ResearchPropertyValue;
        public SatisfactionModifyerSelecterV2 SalaryModifyer;
        [I18nText]
        public SimpleCharacterState[] ModifySalaryState;
        public List<TeacherRaceConfig> TeacherRaceConfigs;
    }
}
