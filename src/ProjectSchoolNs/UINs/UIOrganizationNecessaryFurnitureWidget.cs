/*
 * Shows the necessary conditions of an organization's map facility as pooled requirement blocks,
 * and opens or closes the section with a pair of toggles. Facility change events only mark the
 * widget dirty, and Update refreshes at most once per frame, while a language change refreshes at
 * once. BeforeChangeData and AfterChangeData move the event subscriptions from the old facility to
 * the new one and set the red point key. That key must match the one given by
 * GetRedPointFullNames.
 */
using System.Collections.Generic;
using FrameworkNs;
using UnityEngine;
using UnityEngine.UI;
namespace ProjectSchoolNs.UINs
{
	public class UIOrganizationNecessaryFurnitureWidget : DataUIWidgetBase<OrganizationalNs.Organization>, IInspectorWidget<OrganizationalNs.Organization>
	{
		[SerializeField]
		private RectTransform root;

		[SerializeField]
		private Toggle closebtn;

		[SerializeField]
		private Toggle otherBtn;

		[SerializeField]
		private UnityExtensions.Tween.TweenPlayer TweenPlayer;

		private FrameworkNs.UINs.SimpleElementContainer<FurnitureRequirementBlock> pool;

		public readonly List<FurnitureRequirementBlock> currentBlocks = new List<FurnitureRequirementBlock>();

		private bool refreshOpenState;

		private bool dirty;

		/// <summary>
		/// Created once and reused, so the same instance can be both added to and removed from the
		/// facility events, and OnEnable and AfterChangeData each create it if the other has not.
		/// </summary>
		private System.Action dirtyUI;

		protected override bool DisableRefreshWhenNotActivated => true;

		protected override void OnEnable()
		{
			base.OnEnable();
			dirtyUI = dirtyUI ?? delegate
			{
				dirty = true;
			};
			FrameworkNs.Framework.I18nMgr.OnLanguageChanged += OnLanguageChanged;
		}

		private void OnLanguageChanged(FrameworkNs.LocalizationNs.Language language)
		{
			RefreshUI();
		}

		protected override void OnDisable()
		{
			FrameworkNs.Framework.I18nMgr.OnLanguageChanged -= OnLanguageChanged;
			base.OnDisable();
		}

		protected override void BeforeChangeData(OrganizationalNs.Organization oldData)
		{
			base.BeforeChangeData(oldData);
			if (!(oldData == null) && oldData.MapFacility != null)
			{
				if (dirtyUI != null)
				{
					oldData.MapFacility.OnFacilityDetailChanged -= dirtyUI;
					oldData.MapFacility.OnFacilityLvChanged -= dirtyUI;
					oldData.MapFacility.OnFacilityOperationProgressChanged -= dirtyUI;
				}
				// The red point key is cleared only when no new organization follows, because
				// otherwise AfterChangeData replaces it.
				if (!base.hasNewValue)
				{
					RedPointDisplay.FullName = null;
				}
			}
		}

		protected override void AfterChangeData(OrganizationalNs.Organization newData)
		{
			base.AfterChangeData(newData);
			if (!(newData == null) && newData.MapFacility != null)
			{
				RedPointDisplay.FullName = $"Organization.State.{newData.Id}.3.{"NecessaryProblem"}";
				// Makes the next RefreshUI set the open state from scratch for the new
				// organization.
				refreshOpenState = true;
				dirtyUI = dirtyUI ?? delegate
				{
					dirty = true;
				};
				newData.MapFacility.OnFacilityDetailChanged += dirtyUI;
				newData.MapFacility.OnFacilityLvChanged += dirtyUI;
				newData.MapFacility.OnFacilityOperationProgressChanged += dirtyUI;
			}
		}

		private void Update()
		{
			if (dirty)
			{
				dirty = false;
				RefreshUI();
			}
		}

		protected override void RefreshUI(OrganizationalNs.Organization data)
		{
			if (data == null)
			{
				return;
			}
			if (data.MapFacility == null)
			{
				base.gameObject.SetActive(value: false);
				return;
			}
			base.gameObject.SetActive(value: true);
			bool hasBadCondition = false;
			foreach (WorldNs.FacilityNs.FacilityOpenConditions necessaryProblem in data.MapFacility.NecessaryProblemList)
			{
				// A condition counts as bad when it both holds and is not good, and any one such
				// condition stops the facility from counting as problem-free.
				if (necessaryProblem.IsTrue && necessaryProblem.IsNotGood)
				{
					hasBadCondition = true;
				}
			}
			bool noProblem = !data.MapFacility.HaveNecessaryProblem && !hasBadCondition;
			// Right after a data change, the toggles and tween are snapped open when there is any
			// problem and closed otherwise. After that, a necessary problem can only force the
			// section open, never close it.
			if (refreshOpenState)
			{
				bool shouldOpen = !noProblem;
				if (shouldOpen != closebtn.isOn)
				{
					if (shouldOpen)
					{
						closebtn.isOn = true;
						otherBtn.isOn = false;
					}
					else
					{
						closebtn.isOn = false;
						otherBtn.isOn = true;
					}
				}
				if ((bool)TweenPlayer)
				{
					TweenPlayer.normalizedTime = (shouldOpen ? 1 : 0);
				}
				refreshOpenState = false;
			}
			else if (data.MapFacility.HaveNecessaryProblem)
			{
				closebtn.isOn = true;
			}
			// The block list is rebuilt only while the section is open.
			if (closebtn.isOn)
			{
				ShowProblemList();
			}
		}

		public void ShowProblemList()
		{
			if (!GenericData || GenericData.MapFacility == null)
			{
				return;
			}
			currentBlocks.Clear();
			pool = pool ?? new FrameworkNs.UINs.SimpleElementContainer<FurnitureRequirementBlock>(Zennerix.ObjectTable.GetUIData<FurnitureRequirementBlock>("FurnitureRequirementBlock"), root);
			// Inside the scope, one block per condition is taken from the pool, and currentBlocks
			// is rebuilt to match.
			using (FrameworkNs.UINs.SimpleElementContainer<FurnitureRequirementBlock>.InitElementScope initElementScope = pool.InitVisibleElementByScope())
			{
				foreach (WorldNs.FacilityNs.FacilityOpenConditions necessaryProblem in GenericData.MapFacility.NecessaryProblemList)
				{
					FurnitureRequirementBlock furnitureRequirementBlock = initElementScope.TakeOne();
					furnitureRequirementBlock.SetData(necessaryProblem);
					furnitureRequirementBlock.gameObject.SetActive(value: true);
					currentBlocks.Add(furnitureRequirementBlock);
				}
			}
		}

		public void GetRedPointFullNames(OrganizationalNs.Organization data, ICollection<string> fullNames)
		{
			fullNames.Add($"Organization.State.{data.Id}.3.{"NecessaryProblem"}");
		}
	}
}
