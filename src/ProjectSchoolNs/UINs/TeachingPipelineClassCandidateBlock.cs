/*
 * Shows a class as a selectable candidate: its icon, its long name, and its members over capacity.
 * It also shows one ambition element per target major found among its student members, with how
 * many students aim at it.
 */
using System.Collections.Generic;
using FrameworkNs.UtilitiesNs;
using Zennerix;
using ProjectSchoolNs.CharacterNs;
using ProjectSchoolNs.MajorNs;
using ProjectSchoolNs.OrganizationalNs;
using ProjectSchoolNs.WorldNs;
using TMPro;
using UnityEngine.UI;
using UnityEngine;

namespace ProjectSchoolNs.UINs
{
	public class TeachingPipelineClassCandidateBlock : MonoBehaviour
	{
		public Image classIcon;
		public TextMeshProUGUI classNameText;
		public TextMeshProUGUI studentCountText;
		public Toggle toggle;
		public Transform majorContainer;
		public GameObject recommonGO;
		
		public Class curClass;
		
		/// <summary>
		/// Static and shared by every instance. It works only because each SetData clears it, fills
		/// it and reads it within one call.
		/// </summary>
		private static readonly Dictionary<TargetMajorItem, int> tempDict = new Dictionary<TargetMajorItem, int>();
		public void SetData(Class c)
		{
			// A class that tests false returns early and leaves the previous contents shown.
			if (!c) return;
			this.curClass = c;
			this.classIcon.sprite = c.GetIcon();
			this.classNameText.text = c.GetLongName();
			this.studentCountText.text = $"{c.ClassMember.MemberCount}/{c.ClassMember.Capacity}";
			majorContainer.DestroyAllChild();
			tempDict.Clear();
			foreach (var m in c.ClassMember.GetMembers())
			{
				// Only members whose job is Student are tallied; their target major becomes the
				// key whose value later passes as the count to each ambition element.
				if (m.Job is Student student)
				{
					tempDict.AddValue(student.TargetMajor);
				}
			}

			foreach (var (major, count) in tempDict)
			{
				var ambition = ObjectTable.GetUIDataInstanceComponment<AmbitionUIElement>("", UILayer.MiddleUI, majorContainer);
				ambition.SetTargetMajor(major, count);
			}
		}

		private void Update()
		{
			// Each frame, the toggle state is mirrored into selected or deselected visuals.
			if (toggle.isOn)
			{
				toggle.OnSelect(null);
			}
			else
			{
				toggle.OnDeselect(null);
			}
		}
	}
}
