/*
 * Serializable pairing of a student count with a float factor.
 */
using System;
using UnityEngine;

namespace ProjectSchoolNs.CourseNs
{
    [Serializable]
    public struct StudentStudyFormulaFactor
    {
        public int StudentCount;
        public float Factor;
    }
}
