/*
 * Unlocks game content in a fixed order when the node runs: organizations by id, technologies by
 * id through a forced unlock, courses, placeable furniture, and building styles by number.
 */
using System.Collections.Generic;
using FrameworkNs;
using ProjectSchoolNs;
using ProjectSchoolNs.CourseNs;
using ProjectSchoolNs.MissionNs;
using ProjectSchoolNs.OrganizationalNs;
using ProjectSchoolNs.SchoolNs;
using ProjectSchoolNs.TechnologyNs;
using ProjectSchoolNs.WorldNs;
using UnityEngine;
using XNode;

namespace Zennerix.MissionSystem
{
    [Node.NodeWidth(300)]
    public class UnlockNode : MissionActionNode
    {
        public List<Organization> unlockOrganization;
        [TechnologySelecter] public List<long> unlockTechnologyNode;
        public List<Course> unlockCourseNode;

        public List<PlaceableBase> unlockPlaceable;
        public List<Facility> unlockFcility;
        public List<int> unlockBuidingStyle;

        protected override void OnAction(string portName, ref NodeStateType state)
        {
            foreach (var b in unlockOrganization)
            {
                // Organization and furniture unlocks pass true, and building style unlocks pass
                // true twice.
                Module<OrganizationModule>.Instance.UnlockOrganization(b.Id, true);
            }

            foreach (var b in unlockTechnologyNode)
            {
                Module<TechnologyModule>.Instance.ForceUnlockTechnology(b);
            }

            foreach (var course in unlockCourseNode)
            {
                Module<LessonModule>.Instance.UnlockCourse(course);
            }

            // Each list is walked in order, so a duplicate entry calls its unlock again.
            foreach (var b in unlockPlaceable)
            {
                Module<SchoolModule>.Instance.UnlockFurniture(b, true);
            }

            if (unlockBuidingStyle != null)
            {
                foreach (var i in unlockBuidingStyle)
                {
                    Module<SchoolModule>.Instance.UnlockBuildingStyle(i, true, true);
                }
            }
        }
    }
}
