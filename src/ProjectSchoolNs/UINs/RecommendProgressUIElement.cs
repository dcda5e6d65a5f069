/*
 * Shows progress toward a club recommendation school as fill bars with a done marker. Its tooltip
 * is built on demand from the stored school and point count.
 */
using ProjectSchoolNs.ClubNs;
using ProjectSchoolNs.WorldNs;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace ProjectSchoolNs.UINs
{
	public class RecommendProgressUIElement : MonoBehaviour
	{
		public Image icon;
		public Image progressFill;
		public Image oldProgressFill;
		public GameObject okGO;
		public GameObject currentTag;
		public TipsProxy TipsProxy;
		public TMP_Text ProgressTxt;
		
		ClubRecommendSchool school;
		int currentPoint;
		
		public void SetData(ClubRecommendSchool school, float progress,int currentPoint)
		{
			this.school = school;
			this.currentPoint = currentPoint;
			
			this.icon.sprite = school.icon;
			
			// Each SetData resets the secondary fill to 0; SetOldProgress skips this when that
			// image is not assigned.
			this.SetOldProgress(0);
			this.SetProgress(progress);
			
			TipsProxy.SetCallback(this.GetTips);
		}

		public void SetOldProgress(float progress)
		{
			if(oldProgressFill)
			    this.oldProgressFill.fillAmount = progress;
		}
		
		
		
		public void SetProgress(float progress)
		{
			this.progressFill.fillAmount = progress;
			// The done marker appears at progress 1 or above.
			this.okGO.SetActive(progress >= 1);
		}
		
		
		GameObject GetTips()
		{
			// With no school set yet, no tooltip is built.
			if (this.school == null)
			{
				return null;
			}
			TargetSchoolMajorTips tips = Zennerix.ObjectTable.GetUIDataInstanceComponment<TargetSchoolMajorTips>("",
				ProjectSchoolNs.UINs.UILayer.MiddleUI);
			tips.SetData(this.school, currentPoint);
			return tips.gameObject;
		}
	}
}
