/*
 * A behaviour-graph node that adds knowledge to a character whose job is a Student, then moves the
 * flow to its single output port. The node holds the course and category lists set in the
 * inspector. Its nested behaviour reads them through Node when the flow reaches it. Only one of
 * the two lists is used per run, chosen by useCourseList. Characters who are not students add
 * nothing but still end.
 */
namespace ProjectSchoolNs.CharacterNs
{
	using System.Collections.Generic;
	using ProjectSchoolNs.CharacterNs.BehaviourNs;
	using ProjectSchoolNs.CourseNs;
	using UnityEngine;
	using XNode;

	public class ModifySecondProperty : AbstractCharacterBehaviourNode
	{
		/// <summary>
		/// 调整Course
		/// </summary>
		[SerializeField] private List<CourseIdValuePair> courseIdValues = new List<CourseIdValuePair>();

		/// <summary>
		/// 调整课程类型
		/// </summary>
		[SerializeField] private List<CategoryTypeValuePair> categoryTypeValues = new List<CategoryTypeValuePair>();

		public CharacterBehaviour.Empty inNode;

		[Output(connectionType = ConnectionType.Override)]
		public CharacterBehaviour.Empty outOnEndWaite;

		/// <summary>
		/// Set in the inspector; when false (the default) the category list is used.
		/// </summary>
		[SerializeField] private bool useCourseList;

		protected override ICharacterBehaviorNodeBehaviour OnCreateBehaviour(
			ICharacterBehaviourGraphBehaviour characterBehaviourGraphBehaviour)
		{
			return new ModifySecondPropertyBehaviour();
		}

		public class ModifySecondPropertyBehaviour : GenericCharacterBehaviourFlowNodeBehaviour<ModifySecondProperty>
		{
			protected override void OnStart()
			{
				if (CharacterEntity.Job is Student student)
				{
					// With useCourseList false, the course list is ignored even if it has entries,
					// and the reverse also holds.
					if (Node.useCourseList)
					{
						student.AddKnowledge(Node.courseIdValues, true);
					}
					else
					{	
						student.AddKnowledge(Node.categoryTypeValues, true);
					}
				}

				// End is called outside the Student check, so a character without a Student job
				// passes straight through to the output.
				End();
			}

			protected override void OnEnd()
			{
				// Names the port the flow continues from after End; nameof keeps this string in
				// step with the outOnEndWaite field if the field is renamed.
				OutPutNodeName = nameof(Node.outOnEndWaite);
			}
		}
	}
}
