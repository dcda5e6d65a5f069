/*
 * A serializable pair of a furniture Id and a float value. Course keeps a list of these in
 * SubjectProgressModifies.
 */
using System;
using ProjectSchoolNs.WorldNs;
using Sirenix.OdinInspector;
using UnityEngine;

namespace ProjectSchoolNs.CourseNs {
    [Serializable]
    public class SubjectProgressModify {
        [FurnitureSelector]
        public long FurnitureId;
        public float Value;
    }
}
