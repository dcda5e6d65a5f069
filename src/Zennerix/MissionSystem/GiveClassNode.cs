/*
 * Calls GiveKnowledge on the Lesson stored under "CurrentLesson" in the mission property, read
 * fresh each time the node runs.
 */
using ProjectSchoolNs.CourseNs;

namespace Zennerix.MissionSystem
{
	public class GiveClassNode : MissionActionNode
	{
		private Lesson curCourse => (Lesson) CurrentMission.porperty.GetPorpertyValue("CurrentLesson");

		protected override void OnAction(string portName, ref NodeStateType state)
		{
			curCourse.GiveKnowledge();
		}
	}
}
