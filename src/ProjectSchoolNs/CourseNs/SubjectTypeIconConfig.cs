/*
 * Serializable pairing of a subject type with its big and small icon sprites.
 */
using System;
using UnityEngine;

namespace ProjectSchoolNs.CourseNs
{
    [Serializable]
    public struct SubjectTypeIconConfig
    {
        public SubjectType Type;
        public Sprite BigIcon;
        public Sprite SmallIcon;
    }
}
