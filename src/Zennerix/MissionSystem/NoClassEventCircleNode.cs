/*
 * Registers this node in the current mission's porperty under a key, and gives the editor an
 * inspector view that shows why the event circle's lesson cannot take place.
 */
using EventCircle;
using ProjectSchoolNs.CourseNs;
using UnityEngine;
using XNode;

namespace Zennerix.MissionSystem
{
    /// <summary>
    /// 显示无课事件的
    /// </summary>
    [Node.NodeWidth(500)]
    public class NoClassEventCircleNode : MissionActionNode, I_CustomInspectorProvider
    {
        /// <summary>
        /// 没有实际作用, 但是要避免重名
        /// </summary>
        [SerializeField, Tooltip("没有实际作用, 但是要避免重名")]
        string key;
        /// <summary>
        /// Filled on each GetInspector call from the graph's "EventCircle" property.
        /// </summary>
        EventCircleInstanceV2 ec;

        /// <summary>
        /// An empty key is replaced with the current frame count and stored in the serialized
        /// field, so later actions reuse that same key.
        /// </summary>
        protected override void OnAction(string portName, ref NodeStateType state)
        {
            if (string.IsNullOrEmpty(key))
            {
                key = Time.frameCount.ToString();
            }
            CurrentMission.porperty.SetPorperty(key, this);
        }

        /// <summary>
        /// Builds a NoClassRoomUIWidget and fills it from the event circle's "lesson" LessonSlot.
        /// The widget is returned even when no lesson is found, in which case SetData is never
        /// called.
        /// </summary>
        GameObject I_CustomInspectorProvider.GetInspector()
        {
            var missionGraph = graph as MissionGrph;
            ec = missionGraph.porperty.GetPorpertyValue("EventCircle", (EventCircleInstanceV2)null);
            var widget = ObjectTable.GetUIDataInstanceComponment<NoClassRoomUIWidget>("NoClassRoomUIWidget", ProjectSchoolNs.UINs.UILayer.MiddleUI, null);
            NoClassRoomUIWidget.IssueData issueData = default;
            issueData.lessonSlot = ec.porperty.GetPorpertyValue<LessonSlot>("lesson", null);
            if (issueData.lessonSlot != null)
            {
                widget.SetData(issueData);
            }

            return widget.gameObject;
        }
    }


}
