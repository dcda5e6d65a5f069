/*
 * Serializable saved knowledge value for one course id.
 */
using System;

namespace ProjectSchoolNs.CharacterNs
{
    [Serializable]
    public struct Knowledge_PO
    {
        public long CourseId;

        public float KnowledgeValue;
    }
}
