/*
 * Drives the teaching pipeline screen: a tab per pipeline in a toggle group, a student source
 * area, three grade class slots and a status line. Turning a tab on calls Select, which shows that
 * pipeline's source, classes and graduate count. Creating a pipeline or changing its source opens
 * a chooser box whose confirm callback goes to TeachingPipelineModule. While enabled, the panel
 * keeps the object inspector locked, unlocks it only around opening a source's inspector, and
 * restyles the status from the pipeline's error check every 19 frames.
 */
using System;
using System.Collections.Generic;
using FrameworkNs;
using Zennerix;
using ProjectSchoolNs.AssetNs;
using ProjectSchoolNs.OrganizationalNs;
using ProjectSchoolNs.RedPointNs;
using ProjectSchoolNs.WorldNs;
using TMPro;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;

namespace ProjectSchoolNs.UINs
{
	public class TeachingPipelinePanel : MonoBehaviour
	{
		public TextMeshProUGUI studentSourceNameText;
		public Image studentSourceIcon;
		public TargetMajorUIBlock majorBlock;
		public StudentSourceSlot studentSourceSlot;
		public Button removeStudentSourceButton;
		public Button openInspectorButton;
		public Slider recruitCountSlider;
		public TextMeshProUGUI stateText;
		public TextMeshProUGUI graduateCountText;
		public Image stateBackground;
		public TeachingPipelineClassSlot[] classes;
		public Button createButton;
		public Button emptyButton;
		public Transform tabContainer;
		public GameObject main, empty;
		public GameObject emptyStudentSourceGO;
		public GameObject hasStudentSourceGO;
		public GameObject majorGO;
		public GameObject greenArrow;
		public GameObject redArrow;
		public GameObject yellowArrow;
		
		/// <summary>
		/// Null when no pipeline is shown, in which case Select(null) has switched to the empty
		/// view.
		/// </summary>
		private TeachingPipeline curPipeline;
		/// <summary>
		/// Maps each pipeline to its tab, so each tab is created once and can be turned on or
		/// removed later.
		/// </summary>
		private readonly Dictionary<TeachingPipeline, TeachingPipelineTab> tabDict = new ();
		private ChooseTargetMessageBox selectBox;
		private ToggleGroup toggleGroup;
		private void Awake()
		{
			toggleGroup = gameObject.AddComponent<ToggleGroup>();
			// With allowSwitchOff false, a tab that is on can't be turned off by clicking it
			// again, so the selection always points at some tab.
			toggleGroup.allowSwitchOff = false;
			createButton.onClick.AddListener(() =>
			{
				OpenSelectBox(CreatePipeline);
			});
			emptyButton.onClick.AddListener(() =>
			{
				OpenSelectBox(CreatePipeline);
			});
			
			openInspectorButton.onClick.AddListener(() =>
			{
				if (curPipeline == null) return;
				if(curPipeline.studentSource != null)
				{
					// The lock is lifted only for this OpenInspector call and restored right
					// after.
					ObjectInspectorPanel.Instance.Islock = false;
					curPipeline.studentSource.OpenInspector();
					ObjectInspectorPanel.Instance.Islock = true;
				}
				else
				{
					// Without a source, the button opens the source chooser, and the pick becomes
					// the pipeline's source.
					OpenSelectBox(ChangeStudentSource);
				}
			});
			
			//清除默认tab
			foreach (var tab in tabContainer.GetComponentsInChildren<TeachingPipelineTab>())
			{
				// Tabs placed in the container beforehand are removed so that only tabs tracked in
				// tabDict exist.
				tab.gameObject.DestroySelf();
			}
			
			for (int grade = 0; grade < this.classes.Length; grade++)
			{
				// Slot i gets grade i + 1, which matches the grade - 1 index used inside the slot.
				this.classes[grade].Init(grade +1);
			}
			
			// A right-click on the source slot and the remove button both clear the source through
			// ChangeStudentSource(null).
			studentSourceSlot.onRemove += RemoveStudentSource;
			removeStudentSourceButton.onClick.AddListener(RemoveStudentSource);
			
			Module<OrganizationModule>.Instance.ClassSubModule.OnChangeClassGradeManually += (c) =>
			{
				// The handler does nothing once the panel is destroyed, and skips refreshing while
				// the panel is hidden or has no pipeline.
				if (!this) return;
				if (!gameObject.activeInHierarchy)
					return;
				if (curPipeline == null)
					return;
				RefreshClasses();
			};
		}

		private void OnEnable()
		{
			ObjectInspectorPanel.Instance.Islock = true;
			// TryCreateTab skips pipelines that already have a tab, so re-enabling adds tabs only
			// for new pipelines.
			foreach (var pipeline in Module<TeachingPipelineModule>.Instance.pipelines)
			{
				TryCreateTab(pipeline);
			}
			SelectFirst();
			// Keeps the create button after all tabs.
			createButton.transform.SetAsLastSibling();
			//关闭红点
			Singleton<RedPointManager>.Instance.ClearAllRedPoint("Schedule.Class.UnlockPipeline");
		}

		private void OnDisable()
		{
			ObjectInspectorPanel.Instance.Islock = false;
			if (curPipeline?.studentSource != null)
			{
				// On close, the current source's owner is deselected on the map.
				Module<MapModule>.Instance.MapSelecterSubModule.DeSelect(curPipeline.studentSource.owner);
			}
		}

		private void Update()
		{
			if (curPipeline == null) return;
			
			// IsError runs on one frame in 19 (frameCount % 19 == 7) rather than every frame.
			if (Time.frameCount % 19 == 7)
			{
				curPipeline.IsError(out var errorMessage, out var errorState);
				
				redArrow.SetActive(errorState == TeachingPipeline.ErrorType.error);
				yellowArrow.SetActive(errorState == TeachingPipeline.ErrorType.warning);
				greenArrow.SetActive(errorState == TeachingPipeline.ErrorType.none);
				
				switch (errorState)
				{
					case TeachingPipeline.ErrorType.none:
						this.stateBackground.color = ColorPlatteUtil.GlobalTable.BlockBGColor_commonColor;
						this.stateText.color = ColorPlatteUtil.GlobalTable.KeyColor_notgood;
						break;
					case TeachingPipeline.ErrorType.warning:
						this.stateBackground.color = ColorPlatteUtil.GlobalTable.BlockBGColor_notgoodColor;
						this.stateText.color = ColorPlatteUtil.GlobalTable.KeyColor_notgood;
						break;
					case TeachingPipeline.ErrorType.error:
						this.stateBackground.color = ColorPlatteUtil.GlobalTable.BlockBGColor_badColor;
						this.stateText.color = ColorPlatteUtil.GlobalTable.KeyColor_bad;
						break;
				}
				
				this.stateText.text = Framework.I18nMgr.GetText(errorMessage);
				// With no error, the IsError text is replaced. Zero or fewer students left to
				// generate gives a neutral message; otherwise a good-colored message shows the
				// remaining count.
				if (errorState == TeachingPipeline.ErrorType.none)
				{
					if (curPipeline.studentSource?.studentToGenerate <= 0)
					{
						this.stateBackground.color = ColorPlatteUtil.GlobalTable.BlockBGColor_commonColor;
						this.stateText.color = ColorPlatteUtil.GlobalTable.KeyColor_notgood;
						this.stateText.text = Framework.I18nMgr.GetText("本轮招生已无可录取学生");
					}
					else
					{
						this.stateBackground.color = ColorPlatteUtil.GlobalTable.BlockBGColor_goodColor;
						this.stateText.color = ColorPlatteUtil.GlobalTable.KeyColor_good;
						this.stateText.text = Framework.I18nMgr.GetFormartText("本轮招生预计还可录取x人", "本轮招生预计还可录取{0}人", curPipeline.studentSource.studentToGenerate);
					}
				}
			}
		}

		private void SelectFirst()
		{
			// Takes the first tab in hierarchy order; with no tab, Select(null) shows the empty
			// view.
			var firstTab = tabContainer.GetComponentInChildren<TeachingPipelineTab>();
			if (!firstTab)
			{
				Select(null);
			}
			else
			{
				// Setting isOn on a tab that is already on raises no event, so the listener is
				// invoked by hand to make Select run.
				if (firstTab.toggle.isOn)
					firstTab.toggle.onValueChanged?.Invoke(true);//强制调用事件
				else
					firstTab.toggle.isOn = true;
			}
		}

		public void Select(TeachingPipeline pipeline)
		{
			// The comparison happens before curPipeline is overwritten, so reselecting the same
			// pipeline only refreshes the classes.
			var isIdentical = curPipeline == pipeline; 
			curPipeline = pipeline;
			var isEmpty = pipeline == null;
			this.empty.SetActive(isEmpty);
			this.main.SetActive(!isEmpty);
			if (isEmpty) return;
			
			if (isIdentical)
			{
				RefreshClasses();
				return;
			}
			if (tabDict.TryGetValue(pipeline, out var tab))
			{
				// Turning the tab on calls Select again through its listener with the same
				// pipeline. That nested call takes the identical branch and only refreshes the
				// classes.
				tab.toggle.isOn = true;
			}
			//生源点
			RefreshStudentSource();
			//班级
			RefreshClasses();
			//毕业人数
			graduateCountText.text = Framework.I18nMgr.GetFormartText("当前计划已成功毕业x人", "当前计划已成功毕业{0}人", pipeline.graduateCount);
		}

		private void OpenSelectBox(Action<StudentSourceInstance> onConfirm)
		{
			var buttonConfigs = new CommonButton.CommonButtonConfig[]{
				new CommonButton.CommonButtonConfig(Framework.I18nMgr.GetText("确定"), ()=> onConfirm?.Invoke(selectBox.selected)),
				new CommonButton.CommonButtonConfig(Framework.I18nMgr.GetText("取消")),
			};
			var msgUI = CommonMessageBox.NewBox(Framework.I18nMgr.GetText("选择生源点"), 
				null, 
				(Sprite)null,
				buttonConfigs,
				true,
				null,
				"ChooseTargetMessageBox");
			this.selectBox = msgUI.GetComponent<ChooseTargetMessageBox>();
			this.selectBox.SetData();
		}
		
		//------------创建-------------
		private void CreatePipeline(StudentSourceInstance studentSource)
		{
			// A null result means no pipeline was created, and the panel stays as it was.
			var newPipeline = Module<TeachingPipelineModule>.Instance.AddPipeline(studentSource);
			if (newPipeline == null) return;
			
			TryCreateTab(newPipeline);
			Select(newPipeline);
			// The create button is moved back after the new tab.
			this.createButton.transform.SetAsLastSibling();
		}

		private void TryCreateTab(TeachingPipeline pipeline)
		{
			if (pipeline == null) return;
			// A pipeline that already has a tab is skipped.
			if (tabDict.ContainsKey(pipeline)) return;
			
			var tab = ObjectTable.GetUIDataInstanceComponment<TeachingPipelineTab>("", UILayer.MiddleUI, tabContainer);
			this.tabDict[pipeline] = tab;
			tab.SetData(pipeline);
			tab.redPoint.FullName = pipeline.redPointName;
			tab.toggle.onValueChanged.AddListener((b) =>
			{
				// Only on events select a pipeline; off events from the group are ignored.
				if (b)
				{
					Select(pipeline);
				}
			});
			tab.toggle.group = toggleGroup;
			tab.deleteButton.onClick.AddListener(() =>
			{
				var buttonConfigs = new CommonButton.CommonButtonConfig[]{
					new CommonButton.CommonButtonConfig(Framework.I18nMgr.GetText("确定"), ()=>
					{
						// Confirming the delete destroys the tab, drops it from tabDict and
						// removes the pipeline from the module. If it was the current pipeline,
						// SelectFirst chooses again.
						tab.gameObject.DestroySelf();
						tabDict.Remove(pipeline);
						Module<TeachingPipelineModule>.Instance.RemovePipeline(pipeline);
						if (pipeline == this.curPipeline)
						{
							SelectFirst();
						}
					}),
					new CommonButton.CommonButtonConfig(Framework.I18nMgr.GetText("取消")),
				};
				CommonMessageBox.NewBox(Framework.I18nMgr.GetText("删除计划"), 
					Framework.I18nMgr.GetText("确定要删除该教学计划吗？"), 
					(Sprite)null,
					buttonConfigs,
					false,
					null);
			});
		}
		
		//------------生源点-------------
		
		private void ChangeStudentSource(StudentSourceInstance studentSource)
		{
			if (this.curPipeline == null) return;
			// If the module refuses the change, nothing is updated; otherwise the tab and the
			// source area are refreshed.
			if (!Module<TeachingPipelineModule>.Instance.ChangeStudentSource(this.curPipeline, studentSource)) return;
			if (tabDict.TryGetValue(this.curPipeline, out var tab))
			{
				tab.SetStudentSource(studentSource);
			}
			RefreshStudentSource();
		}
		private void RemoveStudentSource()
		{
			ChangeStudentSource(null);
		}
		/// <summary>
		/// Requires curPipeline to be non-null; both of its callers check that first.
		/// </summary>
		private void RefreshStudentSource()
		{
			var studentSource = curPipeline.studentSource;
			var hasStudentSource = studentSource != null;
			hasStudentSourceGO.SetActive(hasStudentSource);
			majorGO.SetActive(hasStudentSource);
			emptyStudentSourceGO.SetActive(!hasStudentSource);
			removeStudentSourceButton.gameObject.SetActive(hasStudentSource);
			if (hasStudentSource)
			{
				studentSourceNameText.text = studentSource.config.siteNameI18n.GetText();
				studentSourceIcon.sprite = studentSource.config.characterPost;
				majorBlock.SetData(studentSource.targetMajor);

				// Opens the source's inspector unless the inspector is locked on a Class, so a
				// class opened from a slot stays shown.
				if (!ObjectInspectorPanel.Instance.Islock || ObjectInspectorPanel.Instance.lastTarget is not Class)
				{
					ObjectInspectorPanel.Instance.Islock = false;
					studentSource.OpenInspector();
					ObjectInspectorPanel.Instance.Islock = true;
				}
			}
			else if (Module<MapModule>.Instance.MapSelecterSubModule.selectTarget is I_StudentSourceOwner)
			{
				// Without a source, the map selection is cleared only when it is a student source
				// owner.
				Module<MapModule>.Instance.MapSelecterSubModule.DeSelect();
			}
		}
		private void RefreshClasses()
		{
			// Refreshes exactly three slots, grades 1 to 3, so classes must hold at least three
			// entries.
			for (int grade = 0; grade < 3; grade++)
			{
				this.classes[grade].SetData(curPipeline);
			}
		}
	}
}
