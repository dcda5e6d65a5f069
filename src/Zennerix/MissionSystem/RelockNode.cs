/*
 * Mission action that locks content again: each course in relockCourseNode is relocked through
 * LessonModule, and each placeable in reLockPlaceable is locked through SchoolModule's
 * LockFurniture. Courses are handled before placeables, and a null list throws when iterated.
 */
using System.Collections.Generic;
using FrameworkNs;

namespace Zennerix.MissionSystem
{
    using ProjectSchoolNs;
    using ProjectSchoolNs.SchoolNs;
    using ProjectSchoolNs.WorldNs;
    using ProjectSchoolNs.CourseNs;
    using ProjectSchoolNs.OrganizationalNs;

    [XNode.Node.NodeWidth(250)]
    public class RelockNode : MissionActionNode
    {
        public List<Organization> relockOrganization;
        public List<Zennerix.School.Subject.TechnologyNode> relockTechnologyNode;
        public List<Course> relockCourseNode;
        public List<PlaceableBase> reLockPlaceable;
        public List<Facility> relockFcility;

        protected override void OnAction(string portName, ref NodeStateType state)
        {
            foreach (var v in relockCourseNode)
            {
                Module<LessonModule>.Instance.RelockCourse(v);
            }

            foreach (var v in reLockPlaceable)
            {
                Module<SchoolModule>.Instance.LockFurniture(v);
            }
        }
    }
}
