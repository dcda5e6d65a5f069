using FrameworkNs.DataTableNs;
using Zennerix;
using Zennerix.AISystem;
using Zennerix.GameItemSystem;
using Zennerix.OrganizationSystem;
using ProjectSchoolNs.AsyncTasks;
using ProjectSchoolNs.BrainNs;
using ProjectSchoolNs.CharacterItemSystemNs;
using ProjectSchoolNs.CourseNs;
using ProjectSchoolNs.GameItemNs;
using ProjectSchoolNs.LegacyUiNs;
using ProjectSchoolNs.PawnNs;
using ProjectSchoolNs.ScheduleNs;
using ProjectSchoolNs.UINs;
using ProjectSchoolNs.UtilitiesNs;
using Sirenix.Utilities;
using UnityEngine;
using FrameworkNs.LogNs;
using ProjectSchoolNs.BrainNs.Objective;
using UnityEngine.Assertions;
using GameEventSystemNs.Event;
using Zennerix.UINs;
using Zennerix.WorldObjectNs;
using System;
using Cinemachine;
using FrameworkNs.TimerSystem;
using Zennerix.Common;
using Zennerix.Map;
using Zennerix.SpaceSystem;
using ProjectSchoolNs.EcosystemNs;
using ProjectSchoolNs.LogicNs;
using ProjectSchoolNs.WorldNs;
using FrameworkNs;
using FrameworkNs.DataArchitectureNs;
using Cyrivan.TutorialNs;
using ProjectSchoolNs.LogNs;

namespace ProjectSchoolNs.OrganizationalNs
{
    /// <summary>
    /// Asset holding only the category type of an exhibition area.
    /// </summary>
    [CreateAssetMenu(menuName = "DataTable/Organization/ExhibitionAreaConfig")]
    public class ExhibitionAreaConfig : ScriptableObject
    {
        public CategoryType Type;
    }
}
