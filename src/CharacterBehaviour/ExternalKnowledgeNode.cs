/*
 * Adds knowledge to a student from a furniture piece. It reads a furniture instance from memory,
 * looks up its template Id in the lesson module's furniture-to-course map, and passes the found
 * entry to the student's AddKnowledge. outSuccess is used only when all of these steps succeed. A
 * non-student, a missing memory entry, a missing map entry or an exception before AddKnowledge
 * returns leads to outFailed.
 */
using ProjectSchoolNs.CharacterNs.BehaviourNs;
using UnityEngine;

namespace CharacterBehaviour
{
    [XNode.Node.NodeWidth(300)]
    public class ExternalKnowledgeNode : AbstractCharacterBehaviourNode
    {
        public Empty inNode;
        [XNode.Node.Output(connectionType = XNode.Node.ConnectionType.Override)] public Empty outSuccess;
        [XNode.Node.Output(connectionType = XNode.Node.ConnectionType.Override)] public Empty outFailed;

        /// <summary>
        /// Memory key of the furniture instance, "InteractiveTarget" by default.
        /// </summary>
        public string TargetKey = "InteractiveTarget";

        protected override ICharacterBehaviorNodeBehaviour OnCreateBehaviour(ICharacterBehaviourGraphBehaviour characterBehaviourGraphBehaviour)
        {
            return new ExternalKnowledgeNodeBehaviour() { };
        }

        public class ExternalKnowledgeNodeBehaviour : GenericCharacterBehaviourFlowNodeBehaviour<ExternalKnowledgeNode>
        {
            /// <summary>
            /// Set true only after AddKnowledge returns, and read in OnEnd to pick the port.
            /// </summary>
            bool knowledgeAdded = false;
            protected override string OnGetState()
            {
                return "正在增加外部知识";
            }

            protected override void OnStart()
            {
                // Reset on each start so that an earlier run's result does not carry over.
                knowledgeAdded = false;
                try
                {
                    var job = CharacterEntity.Job as ProjectSchoolNs.CharacterNs.Student;
                    if (job != null)
                    {
                        if (TryGetMemoryValue(Node.TargetKey, out ProjectSchoolNs.WorldNs.FurnitureInstance furniture))
                        {
                            if (FrameworkNs.Module<ProjectSchoolNs.CourseNs.LessonModule>.Instance.FurnitureCourseMap
                                .TryGetValue(furniture.TempleteId, out var pairs))
                            {
                                job.AddKnowledge(pairs, true);
                                knowledgeAdded = true;
                            }
                        }
                    }
                }
                catch (System.Exception e)
                {
                    Debug.LogException(e);
                }
                this.End();
            }

            protected override void OnEnd()
            {
                OutPutNodeName = knowledgeAdded ? nameof(outSuccess) : nameof(outFailed);
            }
        }
    }
}
