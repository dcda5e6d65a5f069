/*
 * Serializable container that holds a list of course id and knowledge capacity pairs, one entry
 * per course.
 */
using System;
using System.Collections.Generic;

namespace ProjectSchoolNs.CourseNs
{
    public class KnowledgeCapacitDataGetter
    {
        [Serializable]
        public class OutPutData
        {
            [Serializable]
            public struct CourseData
            {
                public long id;
                public int KnowledgeCapacity;
            }

            public List<CourseData> data = new();
        }
    }
}
