/*
 * Manages one grade's column of a teaching pipeline. It lists that grade's classes, lets the
 * player change them through a class chooser or per-class delete buttons, and rates seating every
 * frame. Init must run first because grade indexes pipeline.classes as grade - 1. SetData binds
 * the pipeline, and every change goes through the pipeline's AddClass or RemoveClass before the
 * list is rebuilt. Update compares seats filled plus expected intake with capacity, then colors
 * the arrows, red point and texts to match.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FrameworkNs;
using ProjectSchoolNs.AssetNs;
using ProjectSchoolNs.CharacterNs;
using ProjectSchoolNs.OrganizationalNs;
using ProjectSchoolNs.RedPointNs;
using ProjectSchoolNs.WorldNs;
using TMPro;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;

namespace ProjectSchoolNs.UINs
{
	public class TeachingPipelineClassSlot : MonoBehaviour
	{
		public Image gradeIcon;
		public GameObject emptyGo;
		public GameObject listGo;
		public Button AddButton1;
		public Button AddButton2;
		public GameObject redPoint;
		public GameObject redArrow;
		[FormerlySerializedAs("yellowArrow")]
		public GameObject greenArrow;
		[FormerlySerializedAs("yellowArrow")]
		public GameObject yellowArrow;
		public Transform listroot;
		public TextMeshProUGUI currentCountText;
		public TextMeshProUGUI addCountText;
		public GameObject addCountRoot;
		public Image seatCountBg;
		public TextMeshProUGUI seatSubtitleText;
		/// <summary>
		/// Grade is 1-based, so grade 1 reads index 0 of pipeline.classes.
		/// </summary>
		private int grade;
		/// <summary>
		/// Refers to the list that the pipeline holds, so Update sees changes made through the
		/// pipeline.
		/// </summary>
		private List<Class> curClass;
		public TeachingPipeline pipeline;
		public event Action<List<Class>> onSelect;
		public void Init(int grade)
		{
			this.grade = grade;
			this.gradeIcon.sprite = SpriteTable.GetStudentGradeSmallSprite(grade);
			// Both add buttons open the same chooser.
			AddButton1.onClick.AddListener(()=>
			{
				OpenSelectBox();
			});
			AddButton2.onClick.AddListener(()=>
			{
				OpenSelectBox();
			});
		}

		public FrameworkNs.UINs.SimpleElementContainer<ClassElementUI> container;
		public ClassElementUI classElementPrefab;
		public void SetData(TeachingPipeline pipeline)
		{
			// The container is built lazily on the first SetData, from the prefab under listroot.
			if (container == null)
				container = new FrameworkNs.UINs.SimpleElementContainer<ClassElementUI>(classElementPrefab, listroot);
			curClass = pipeline.classes[grade - 1];
			this.pipeline = pipeline;
			using (var scope = container.InitVisibleElementByScope())
			{
				emptyGo.SetActive(pipeline.classes[grade-1].Count == 0);
				listGo.SetActive(pipeline.classes[grade-1].Count != 0);
				foreach (var _class in pipeline.classes[grade-1])
				{
					// One element is taken from the scope per class in this grade.
					var ui = scope.TakeOne(true);
					ui.SetData(_class);
					// slot is set after SetData, and the element's delete listener reads it only
					// when clicked.
					ui.slot = this;
				}
			}
		}

		private ChooseClassMessageBox selectBox;
		private void OpenSelectBox()
		{
			var buttonConfigs = new CommonButton.CommonButtonConfig[]{
				new CommonButton.CommonButtonConfig(Framework.I18nMgr.GetText("确定"), ConfirmSelectBox),
				new CommonButton.CommonButtonConfig(Framework.I18nMgr.GetText("取消")),
			};
			var msgUI = CommonMessageBox.NewBox(Framework.I18nMgr.GetText("选择班级"), 
				null, 
				(Sprite)null,
				buttonConfigs,
				true,
				null,
				"ChooseClassMessageBox");
			this.selectBox = msgUI.GetComponent<ChooseClassMessageBox>();
			// The chooser receives this grade, its current class list, the pipeline and the
			// message box.
			this.selectBox.SetData(this.grade, pipeline.classes[this.grade-1], this.pipeline, msgUI);
		}

		private void ConfirmSelectBox()
		{
			// Returns if no chooser was opened or if it has been destroyed.
			if (!this.selectBox) return;
			// onSelect listeners see the chosen list before the pipeline is changed.
			this.onSelect?.Invoke(this.selectBox.selected);
			UpdateClass(this.selectBox.selected);
		}
		/// <summary>
		/// Makes this grade's classes match the given list: it removes classes that are not in it,
		/// adds the missing ones, then rebuilds. For example, current {A,B} and selected {B,C}
		/// remove A and add C.
		/// </summary>
		public void UpdateClass(List<Class> selectBoxSelected)
		{
			// Removals are collected first because RemoveClass may change the list being
			// enumerated.
			var removed = new List<Class>();
			foreach (var class1 in pipeline.classes[grade - 1])
			{
				if (!selectBoxSelected.Contains(class1))
				{
					removed.Add(class1);
				}
			}

			foreach (var class1 in removed)
			{
				pipeline.RemoveClass(class1);
			}
			
			foreach (var class1 in selectBoxSelected)
			{
				if (!pipeline.classes[grade-1].Contains(class1))
				{
					pipeline.AddClass(class1);
				}
			}
			SetData(pipeline);
		}

		private void AddClass(Class selectBoxSelected, TeachingPipeline teachingPipeline)
		{
			teachingPipeline.AddClass(selectBoxSelected);
			SetData(pipeline);
		}

		public void RemoveClass(Class data)
		{
			pipeline.RemoveClass(data);
			SetData(pipeline);
		}
		private void Update()
		{
			// A source and a class list are required. With no classes, the texts and colors keep
			// their last values.
			if(pipeline?.studentSource == null || this.curClass == null) return;
			if (curClass.Count == 0) return;
			int ccount = 0;
			int cap = 0;
			// Null entries are skipped in both sums.
			foreach (var _class in curClass)
			{
				if (_class != null)
				{
					ccount += _class.ClassMember.MemberCount;
					cap += _class.ClassMember.Capacity;
				}
			}
			currentCountText.text = ccount.ToString() + "/" + cap.ToString();

			int addCount = 0;
			// Grade 1's intake is the source's studentToGenerate. Higher grades instead count
			// students from the same source in the previous grade's classes (index grade - 2), and
			// hide addCountRoot.
			if (this.grade == 1)
			{
				addCount = this.pipeline.studentSource.studentToGenerate;
				this.addCountRoot.SetActive(true);
			}
			else
			{
				foreach (var _class in this.pipeline.classes[this.grade-2])
				{
					if (_class != null)
					{
						foreach (var m in _class.ClassMember.GetMembers())
						{
							if (m.Job is Student student && student.studentSource == this.pipeline.studentSource)
							{
								addCount ++;
							}
						}
					}
				}
				this.addCountRoot.SetActive(false);
			}
			addCountText.text = "+" + addCount.ToString();

			var error = TeachingPipeline.ErrorType.none;
			// A warning means filled plus incoming exceeds capacity, and an error means no seat is
			// free at all. For example, cap 40, current 35 and add 10 give 45 > 40 with 5 free, so
			// warning; current 40 gives error.
			if (ccount + addCount > cap)
			{
				error = TeachingPipeline.ErrorType.warning;
				if (cap - ccount <= 0)
				{
					error = TeachingPipeline.ErrorType.error;
				}
			}

			// The arrows are optional and null-checked, while redPoint is always set.
			if (redArrow)
				redArrow.SetActive(error == TeachingPipeline.ErrorType.error);
			if (yellowArrow)
				yellowArrow.SetActive(error == TeachingPipeline.ErrorType.warning);
			if (greenArrow)
				greenArrow.SetActive(error == TeachingPipeline.ErrorType.none);

			redPoint.SetActive(error == TeachingPipeline.ErrorType.error);

			Color color2 = default;
			Color color1 = default;
			Color color3 = default;
			switch (error)
			{
				case TeachingPipeline.ErrorType.none:
					color1 = ColorPlatteUtil.GlobalTable.KeyColor_good;
					color2 = ColorPlatteUtil.GlobalTable.BlockBGColor_goodColor;
					color3 = ColorHelper.ReplateA(ColorPlatteUtil.GlobalTable.KeyColor_normal, 0.8f);
					break;
				case TeachingPipeline.ErrorType.warning:
					color1 = ColorPlatteUtil.GlobalTable.KeyColor_notgood;
					color2 = ColorPlatteUtil.GlobalTable.ModuleBG;
					color3 = ColorHelper.ReplateA(ColorPlatteUtil.GlobalTable.KeyColor_bad, 0.8f);
					break;
				case TeachingPipeline.ErrorType.error:
					color1 = ColorPlatteUtil.GlobalTable.KeyColor_bad;
					color2 = ColorPlatteUtil.GlobalTable.BlockBGColor_badColor;
					color3 = ColorHelper.ReplateA(ColorPlatteUtil.GlobalTable.KeyColor_bad, 0.8f);
					break;
			}
			currentCountText.color = color1;
			seatCountBg.color = color2;
			seatSubtitleText.color = color3;
		}
	}
}
