/*
 * Holds one student's estimated course outcome: a normal flag, a progress value and four
 * per-category estimated point totals that an int indexer exposes, so callers can loop over
 * category indexes 0 to 3.
 */
using System;
using Zennerix.CharacterSystem;
using ProjectSchoolNs.ExamNs;
using Sirenix.OdinInspector;
using UnityEngine;

namespace ProjectSchoolNs.CourseNs {
    public struct CharacterCourseState {
        // ReSharper disable once NotAccessedField.Global
        /// <summary>
        /// 此学生是否正常
        /// </summary>
        public bool IsNormal;

        // ReSharper disable once NotAccessedField.Global
        /// <summary>
        /// 估算的进度
        /// </summary>
        public float Progress;

        // ReSharper disable once NotAccessedField.Global
        public float EstimatedPoint0;

        // ReSharper disable once NotAccessedField.Global
        public float EstimatedPoint1;

        // ReSharper disable once NotAccessedField.Global
        public float EstimatedPoint2;

        // ReSharper disable once NotAccessedField.Global
        public float EstimatedPoint3;

        /// <summary>
        /// Indexes 0 to 3 map to EstimatedPoint0 to EstimatedPoint3. Any other index reads as 0,
        /// and a write to it is ignored.
        /// </summary>
        public float this[int categoryType] {
            readonly get => categoryType switch {
                0 => EstimatedPoint0,
                1 => EstimatedPoint1,
                2 => EstimatedPoint2,
                3 => EstimatedPoint3,
                _ => default
            };
            // This is a struct, so a write through the indexer changes only the copy held by the
            // caller. A copy taken from a dictionary has to be stored back for the change to last.
            set {
                switch (categoryType) {
                    case 0:
                        EstimatedPoint0 = value;
                        break;
                    case 1:
                        EstimatedPoint1 = value;
                        break;
                    case 2:
                        EstimatedPoint2 = value;
                        break;
                    case 3:
                        EstimatedPoint3 = value;
                        break;
                }
            }
        }
    }
}
