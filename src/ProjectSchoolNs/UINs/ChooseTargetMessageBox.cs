/*
 * Fills a message box with one toggle block for each active student source that has no teaching
 * pipeline yet, and keeps the player's pick in selected so the caller's confirm callback can read
 * it.
 */
using System.Linq;
using FrameworkNs;
using Zennerix;
using UnityEngine.UI;
using UnityEngine;

namespace ProjectSchoolNs.UINs
{
	public class ChooseTargetMessageBox : MonoBehaviour
	{
		public Transform studentSourceContainer;
		public GameObject empty;
		private ToggleGroup toggleGroup;

		[System.NonSerialized]
		public StudentSourceInstance selected;
		
		public void SetData()
		{
			studentSourceContainer.DestroyAllChild();
			// The query is lazy, so Any and the loop each re-evaluate it against the pipeline
			// dictionary's keys.
			var studentSourceList = Module<StudentSourcesModule>.Instance.activeStudentSources.Where(ss => !Module<TeachingPipelineModule>.Instance.pipelineDict.ContainsKey(ss));

			empty.SetActive(!studentSourceList.Any());
			
			toggleGroup = studentSourceContainer.gameObject.AddComponent<ToggleGroup>();
			// allowSwitchOff lets the player turn every toggle off, which leaves selected null.
			toggleGroup.allowSwitchOff = true;

			foreach (var ss in studentSourceList)
			{
				var studentSourceCandidateBlock = ObjectTable.GetUIDataInstanceComponment<StudentSourceCandidateBlock>("", UILayer.MiddleUI, studentSourceContainer);
				studentSourceCandidateBlock.toggle.group = toggleGroup;
				studentSourceCandidateBlock.toggle.onValueChanged.AddListener((on) =>
				{
					// An off event clears selected only when it still holds this source, so
					// another toggle turning off never erases a newer pick.
					if (on) this.selected = ss;
					else if (this.selected == ss) this.selected = null;
				});
				studentSourceCandidateBlock.SetData(ss);
			}
		}
	}
}
