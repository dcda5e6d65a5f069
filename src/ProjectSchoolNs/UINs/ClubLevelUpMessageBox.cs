/*
 * A message box that shows a large title and one UI item per reward event, clearing any earlier
 * reward items first, and that always offers a single close button whatever button configs are
 * passed.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;

namespace ProjectSchoolNs.UINs
{
	public class ClubLevelUpMessageBox : CommonMessageBox
	{
		[SerializeField]
		private TextMeshProUGUI bigTitleTMP;

		[SerializeField]
		private Transform RewardRoot;

		public void SetClubData(string title, IList<GameEvent> rewards)
		{
			bigTitleTMP.text = title;
			Helpers.DestroyAllChild(RewardRoot);
			if (rewards == null)
			{
				return;
			}
			foreach (GameEvent reward in rewards)
			{
				reward.CreateUIItem(RewardRoot, "CommonRewardBlock");
			}
		}

		protected override void OnProcessButton(IList<CommonButton.CommonButtonConfig> buttonConfig)
		{
			NewCloseButton();
		}
	}
}
