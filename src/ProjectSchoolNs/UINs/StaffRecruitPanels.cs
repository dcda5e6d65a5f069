/*
 * Panels for hiring staff from market tabs. A per-frame update shows the recruiter's progress
 * toward the next application as a fill and a percent text. The staff panel base ties each tab to
 * a market and refreshes on tab change and, while enabled, on the sub-module's staff list event.
 * Each refresh hides tabs of locked markets and rebuilds the grid for the selected market.
 * Subclasses supply the sub-module and their own per-tab refresh.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FrameworkNs;
using FrameworkNs.Serializtion;
using FrameworkNs.UINs;
using FrameworkNs.UtilitiesNs;
using Helpers2;
using Zennerix.CharacterSystem;
using ProjectSchoolNs.CharacterNs;
using ProjectSchoolNs.UtilitiesNs;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace ProjectSchoolNs.UINs
{
	public abstract class BaseRecruitPanel : MonoBehaviour
	{
		
		[SerializeField]
		private Image progressBar;
		[SerializeField]
		private TextMeshProUGUI progressText;

		protected readonly List<RecruitableUIInfo> recruitableCharacters =new List<RecruitableUIInfo>();

		protected abstract StaffRecruiter recruiter { get; }

		/// <summary>
		/// Runs every frame and does nothing when the bar or recruiter is missing; e.g. progress
		/// 0.25 fills a quarter of the bar and writes the percentage into the text.
		/// </summary>
		protected virtual void Update()
		{
			if (this.progressBar && this.recruiter != null)
			{
				float current = this.recruiter.progress;
				this.progressBar.fillAmount = current;
				if (this.progressText)
					this.progressText.text = FrameworkNs.Framework.I18nMgr.GetFormartText("key下次申请还有", 
						"下次申请还有：{0}", 
						TextUtil.Percent(current)
					);
			}
		}
	}

	public class OtherStaffRecruitPanel : StaffRecruitPanelBase
	{public SerializableTuple<OtherStaffType, TextMeshProUGUI>[] counters;
		protected override StaffRecruitSubModuleBase subModule =>
			Module<CharacterModule>.Instance.otherStaffRecruitSubModule;


		protected override void Refresh(StaffMarketTab tab)
		{
			foreach (var item in this.counters)
			{
				OtherStaffType type = item.item1;
				TextMeshProUGUI txt = item.item2;

				int count = Module<CharacterModule>.Instance.OtherStaffSubModule.staffList.Count(
					tmp => (tmp.Job is OtherStaff job) && (job.otherStaffType == type)
				);
				txt.text = count.ToString();
				// color0 marks a type with no staff; color1 marks any nonzero count.
				txt.color = count == 0 ? this.color0 : this.color1;
			}
		}
	}

	public abstract class StaffRecruitPanelBase : BaseRecruitPanel
	{
		[SerializeField]
		protected Color color0;
		[SerializeField]
		protected Color color1;

		[SerializeField]
		private TabControl tabControl;

		protected abstract StaffRecruitSubModuleBase subModule { get; }

		protected abstract void Refresh(StaffMarketTab tab);

		protected sealed override StaffRecruiter recruiter => subModule.recruiter;

		void Awake()
		{
			this.tabControl.OnSelectChanged.AddListener(this.Refresh);
			foreach (var item in this.tabControl.TabTitles)
			{
				if (item is StaffMarketTab tab)
				{
					// Binds each market tab to the market found at its index.
					tab.SetData(this.subModule.markets.TryGet(tab.marketIndex));
				}
			}
		}

		private void OnEnable()
		{
			// Subscribed only while enabled; refreshing on enable lets the view catch up on
			// changes made while it was hidden.
			this.subModule.OnStaffListChanged += this.Refresh;
			this.Refresh();
		}

		private void OnDisable()
		{
			this.subModule.OnStaffListChanged -= this.Refresh;
		}
		protected void Refresh()
		{
			var currentTab = this.tabControl.GetCurrentSelectTab() as StaffMarketTab;
			if(!currentTab)
				return;
			// Index of the first tab whose market is unlocked. Tabs with no market entry stay
			// visible but are not counted. E.g. with tabs [locked, unlocked] and the first one
			// selected, the first is hidden and selection moves to index 1.
			int validIndex = -1;
			for(int i=0;i<this.tabControl.TabTitles.Count;i++)
			{
				if(this.tabControl.TabTitles[i] is StaffMarketTab tab)
				{
					if (this.subModule.markets.TryGetValue(tab.marketIndex, out var market))
					{
						tab.gameObject.SetActive(market.IsUnlocked());
						if (market.IsUnlocked()&&validIndex==-1)
						{
							validIndex = i;
						}
					}
					else
					{
						tab.gameObject.SetActive(true);
					}
				}
			}

			if (!currentTab.gameObject.activeSelf)
			{
				this.tabControl.SelectTab(validIndex);	
				currentTab = this.tabControl.GetCurrentSelectTab() as StaffMarketTab;
			}

			// The list is rebuilt from the market of the currently selected tab.
			this.recruitableCharacters.Clear();
			var list=this.subModule.RecruitableStaffList.Where(t =>t.marketIndex == currentTab.marketIndex);
			this.recruitableCharacters.AddRange(list
			                     .Select(tmp => new RecruitableUIInfo() { RecruitableCharacter = tmp }));
			this.Refresh(currentTab);
			currentTab.page.gridView.UpdateContents(this.recruitableCharacters);
			currentTab.page.empty.SetActive(this.recruitableCharacters.Count == 0);
		}
	}
}
