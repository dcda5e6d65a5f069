/*
 * A grade entry in the exam-preparation view that can show and hide itself and acts as a tips
 * source. Show and Hide play a tween forward or backward when one is assigned, and otherwise
 * toggle the GameObject. When a tip is requested, it creates the ExamPreparationDetialPanel "V2"
 * prefab on the top UI layer and fills it with SetGrade for its grade. It destroys whatever object
 * the tips system hands back.
 */
using ProjectSchoolNs.CourseNs;
using ProjectSchoolNs.ExamNs;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using FrameworkNs;
using Zennerix;
using UnityExtensions.Tween;

namespace ProjectSchoolNs.UINs
{
	public class ExamPreparationGradeElement : MonoBehaviour, I_Tipsable
	{
		/// <summary>
		/// The grade handed to SetGrade when the tip panel is built.
		/// </summary>
		private int grade;
		[SerializeField]
		private Image bg;
		[SerializeField]
		private Image icon;
		[SerializeField]
		private TMP_Text passingRateTxt;
		[SerializeField]
		private TweenPlayer tweenPlayer;
		[SerializeField]
		private ExamPreparationDetialElement[] detialElements;

		public void SetData(int grade, int passingRate)
        { }
		private void SetEmpty()
		{
			float passLine = Module<ExaminationModule>.Instance.PassLine;
			// Categories are matched to detail elements by position, so CategoryTypeList needs an
			// entry for every element.
			for (int i = 0; i < detialElements.Length; i++)
			{
				CategoryType categoryType = Course.CategoryTypeList[i];
				detialElements[i].SetData(categoryType, passLine, 0);
			}
		}
		public void Show()
        {
			if (tweenPlayer)
            {
				tweenPlayer.SetForwardDirectionAndEnabled();
			}
            else
            {
				gameObject.SetActive(true);
			}
		}
		public void Hide()
        {
			if (tweenPlayer)
            {
				tweenPlayer.SetBackDirectionAndEnabled();
			}
			else
			{
				gameObject.SetActive(false);
			}
		}
	

		bool I_Tipsable.Tipsable => true;
		GameObject I_Tipsable.GetTipsData()
		{
			// Each request creates a fresh panel instance; DestoryTipsData destroys the object it
			// is given.
			ExamPreparationDetialPanel tips = ObjectTable.GetUIDataInstanceComponment<ExamPreparationDetialPanel>(nameof(ExamPreparationDetialPanel) + "V2", UILayer.TopUI);
			tips.SetGrade(grade);
			return tips.gameObject;
		}

		void I_Tipsable.DestoryTipsData(GameObject destoryObject)
		{
			Destroy(destoryObject);
		}
	}
}
