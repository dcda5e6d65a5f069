/*
 * Lists recruitable students in a grid, with one tab per student source. OnEnable builds the tabs
 * once, subscribes Refresh to student-list changes, refreshes, and locks the object inspector
 * against closing; OnDisable undoes the lock and the subscription. Refresh shows or hides tabs,
 * keeps a visible tab selected, fills recruitableCharacters from it, and updates the per-level
 * counters. Update enables the auto-select button each frame, and RecruitAllStudent pays for and
 * recruits every eligible student in the list.
 */
#nullable enable
using System;
using System.Collections.Generic;
using System.Linq;
using FrameworkNs;
using FrameworkNs.UINs;
using FrameworkNs.UtilitiesNs;
using Helpers2;
using ProjectSchoolNs.CharacterNs;
using ProjectSchoolNs.FocusNs;
using ProjectSchoolNs.SchoolNs;
using ProjectSchoolNs.UINs;
using ProjectSchoolNs.UINs.ListViewNs.GridViewNs;
using ProjectSchoolNs.WorldNs;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

#nullable enable
namespace ProjectSchoolNs.UINs
{
	public class StudentRecruitPanel : BaseRecruitPanel
	{
		[SerializeField]
		private GridView gridView = null!;

		[SerializeField]
		private TextMeshProUGUI SelectCount1 = null!;

		[SerializeField]
		private TextMeshProUGUI SelectCount2 = null!;

		[SerializeField]
		private TextMeshProUGUI SelectCount3 = null!;

		[SerializeField]
		private Button AutoSelect = null!;

		[SerializeField]
		private Color color0;

		[SerializeField]
		private Color color1;

		[SerializeField]
		private GameObject nullObject = null!;

		[SerializeField]
		private CButton nullButton = null!;

		[SerializeField]
		private TabControl tabControl = null!;

		/// <summary>
		/// Filled only on the first OnEnable, so sources added later get no tab.
		/// </summary>
		private readonly Dictionary<StudentSourceInstance, StudentSourceTab> tabDict = new();

		/// <summary>
		/// This panel has no StaffRecruiter.
		/// </summary>
		protected override StaffRecruiter? recruiter { get; } = null;

		private void Awake()
		{
			if(this.AutoSelect)
				this.AutoSelect.onClick.AddListener(new UnityAction(this.RecruitAllStudent));
			// Any tab selection change rebuilds the list through Refresh.
			tabControl.OnSelectChanged.AddListener(this.Refresh);
			nullButton.RedPointDisplay.FullName = "RecruitPanel.NewStudentPanel.NASS";
		}

		private void OnEnable()
		{
			Module<CharacterModule>.Instance.StudentRecruitSubModule.OnStudentListChanged += this.Refresh;
			if (tabDict.Count == 0)
			{
				foreach (var studentSourceInstance in Module<StudentSourcesModule>.Instance.studentSourceInstanceDict.Values)
				{
					var studentSourceTab = Zennerix.ObjectTable
						.GetUIDataInstanceComponment<StudentSourceTab>(
							"Prefabs/UIPrefabs/RecruitPanels/StudentSource/StudentSourceTab",
							UILayer.MiddleUI);
					tabDict[studentSourceInstance] = studentSourceTab;
					studentSourceTab.SetData(studentSourceInstance);
					tabControl.AddTabTitle(studentSourceTab);
				}
			}

			this.Refresh();
			ObjectInspectorPanel.Instance.CloseLock.Lock(this);
		}

		void OnDisable()
		{
			ObjectInspectorPanel.Instance.CloseLock.Unlock(this);
			Module<CharacterModule>.Instance.StudentRecruitSubModule.OnStudentListChanged -= this.Refresh;
			
			if(Module<MapModule>.Instance?.MapSelecterSubModule.selectTarget is I_StudentSourceOwner)
				Module<MapModule>.Instance.MapSelecterSubModule.DeSelect();
		}

		private void RecruitAllStudent()
		{
			if(this.recruitableCharacters.Count <= 0)
				return;
			// A candidate qualifies when its job is not Student or its condition does not fail; a
			// missing condition counts as passing.
			var chosenCharacters = this.recruitableCharacters.Convert((rc => rc.RecruitableCharacter)).Where((tmp => tmp.Character.Job is not Student || tmp.Character.condition?.Check() != false)).ToArray();
			if(chosenCharacters.IsNullOrEmpty())
				return;
			// Each chosen price is deducted one by one before the whole batch goes to the
			// sub-module.
			foreach (var RecruitableCharacter in chosenCharacters)
				Module<SchoolModule>.Instance.ModifyCurrency(RecruitableCharacter.price.Negative(), MoneyUseType.other);
			Module<CharacterModule>.Instance.StudentRecruitSubModule.RecruitAllStudent(chosenCharacters);
			FrameworkNs.Singleton<UIManager>.Instance.ShowTips(Framework.I18nMgr.GetText("全部录取完毕", "已录取全部可录取的学生"));
		}

		private void Update()
		{
			var canAutoSelect = false;
			// The button is enabled only if the selected tab has at least one qualifying candidate
			// and the school can afford the summed price of every listed candidate, not only the
			// qualifying ones.
			if (tabControl.GetCurrentSelectTab() is StudentSourceTab tab)
			{
				// look for a student whose condition passes
				foreach (var gridViewCell in tab.studentSource.GetRecruitableStudents())
				{
					if (canAutoSelect)
						break;
					if(gridViewCell.Character.Job is not Student)
						canAutoSelect = true;
					else
						canAutoSelect = gridViewCell.Character.condition?.Check() ?? true;
				}
				// we check if the amount of the character is within budget
				if (canAutoSelect)
				{
					var costCurrency = new CurrencyPacket();
					foreach (var recruitable in recruitableCharacters)
						costCurrency += recruitable.RecruitableCharacter.price;
					canAutoSelect = Module<SchoolModule>.Instance.CanConsume(costCurrency);
				}
			}
			AutoSelect.interactable = canAutoSelect;
		}

		private void Refresh()
		{
			foreach ((var instance, StudentSourceTab stabTab) in tabDict)
			{
				var recruitable = instance.GetRecruitableStudents().ToArray();
				// A tab stays visible when it has candidates or when the player has a stake in
				// that source, even with zero candidates.
				var active = recruitable.Length != 0 || instance.playerHasStake;
				stabTab.gameObject.SetActive(active);
				stabTab.countTxt.text = recruitable.Length.ToString();
				stabTab.countTxt.color = recruitable.Length != 0
					? ColorPlatteUtil.GlobalTable.KeyColor_notgood
					: ColorPlatteUtil.GlobalTable.KeyColor_normal.ReplateA(0.8f);
			}
			// Keeps the null button after the tab titles in sibling order.
			nullButton.transform.SetAsLastSibling();
			recruitableCharacters.Clear();
			var tab = tabControl.GetCurrentSelectTab() as StudentSourceTab;
			// A selected tab that is hidden is treated as having no selection.
			if (tab && !tab!.gameObject.activeSelf)
				tab = null; // StudentSourceTab null if the tab is not active

			if (!tab)
			{
				tab = tabDict.Values.FirstOrDefault((t => t.gameObject.activeSelf));
				if (tab)
				{
					// Returns without filling the list; the OnSelectChanged listener added in
					// Awake routes the new selection to Refresh.
					tabControl.SelectTab(tab);
					return;
				}
			}
			if (tab)
			{
				foreach (var recruitableCharacter in tab!.studentSource.GetRecruitableStudents())
				{
					recruitableCharacters.Add(new RecruitableUIInfo()
					{
						RecruitableCharacter = recruitableCharacter
					});
				}
				PushObjectInspectorFC.DisableOnceAutoPush();
				tab.studentSource.OpenInspector();
			}
			RefreshCountShower();
			gridView.UpdateContents(this.recruitableCharacters);
		}

		private void RefreshCountShower()
		{
			float level0Count = 0.0f;
			float level1Count = 0.0f;
			float level2Count = 0.0f;
			float level3Count = 0.0f;
			// Counts cover the sub-module's whole recruitable list, not just the selected tab.
			// Levels 1 to 3 are displayed, for example 3 candidates show "3" followed by the
			// localized "人".
			foreach (var recruitableCharacter in Module<CharacterModule>.Instance.StudentRecruitSubModule.RecruitableStudentList)
			{
				var job = recruitableCharacter.Character.Job as Student;
				if (job.Level == 0)
					++level0Count;
				if (job.Level == 1)
					++level1Count;
				if (job.Level == 2)
					++level2Count;
				if (job.Level == 3)
					++level3Count;
			}
			// The empty-state object follows the selected tab's list, not these totals.
			nullObject.SetActive(this.recruitableCharacters.Count <= 0);
			this.SelectCount1.color = (double) level1Count == 0.0 ? this.color0 : this.color1;
			this.SelectCount2.color = (double) level2Count == 0.0 ? this.color0 : this.color1;
			this.SelectCount3.color = (double) level3Count == 0.0 ? this.color0 : this.color1;
			this.SelectCount1.text = $"{level1Count}{Framework.I18nMgr.GetText("人")}";
			this.SelectCount2.text = $"{level2Count}{Framework.I18nMgr.GetText("人")}";
			this.SelectCount3.text = $"{level3Count}{Framework.I18nMgr.GetText("人")}";
		}

		public void SetTab(StudentSourceInstance studentSource)
		{
			// The dictionary indexer throws KeyNotFoundException for a source that has no tab.
			tabControl.SelectTab(tabDict[studentSource]);
		}
	}
}
