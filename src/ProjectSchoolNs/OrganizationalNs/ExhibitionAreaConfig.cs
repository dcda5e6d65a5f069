/*
 * An asset, created from the DataTable/Organization menu, that holds a single CategoryType for an
 * exhibition area. It has no logic; its only job is to carry that category to whatever references
 * the asset.
 */
using Zennerix;
using Zennerix.GameItemSystem;
using Zennerix.OrganizationSystem;
using ProjectSchoolNs.CourseNs;
using ProjectSchoolNs.GameItemNs;
using ProjectSchoolNs.ScheduleNs;
using ProjectSchoolNs.UINs;
using ProjectSchoolNs.UtilitiesNs;
using Sirenix.Utilities;
using UnityEngine;
using FrameworkNs.LogNs;
using UnityEngine.Assertions;
using System;
using Cinemachine;
using Zennerix.Common;
using Zennerix.Map;
using ProjectSchoolNs.WorldNs;
using FrameworkNs;
using ProjectSchoolNs.LogNs;

namespace ProjectSchoolNs.OrganizationalNs
{
    [CreateAssetMenu(menuName = "DataTable/Organization/ExhibitionAreaConfig")]
    public class ExhibitionAreaConfig : ScriptableObject
    {
        public CategoryType Type;
    }
}
