/*
 * Scrolls a ScrollRect just far enough to keep the selected tab of the TabControl on the same
 * object in view. It listens to OnSelectChanged while enabled, and Focus clamps the current
 * normalized scroll position, on each enabled axis, into the range UIUtility.GetNormalizeValue
 * gives for the target.
 */
using FrameworkNs.UINs;
using FrameworkNs.UtilitiesNs;
using UnityEngine;
using UnityEngine.UI;

namespace ProjectSchoolNs
{
	[RequireComponent(typeof(TabControl))]
	public class TabControlAutoFocus : MonoBehaviour
	{
		[SerializeField] ScrollRect scrollRect;
		[SerializeField] bool vertical;
		[SerializeField] bool horizontal;

		TabControl tabControl;

		void OnEnable()
		{
			// Fetched on each enable, since the listener is added here and removed in OnDisable.
			this.tabControl = this.GetComponent<TabControl>();
			this.tabControl.OnSelectChanged.AddListener(this.OnSelectChanged);
		}

		void OnDisable()
		{
			if (this.tabControl)
			{
				this.tabControl.OnSelectChanged.RemoveListener(this.OnSelectChanged);
			}
		}

		void OnSelectChanged()
		{
			var tab = this.tabControl.GetCurrentSelectTab();
			if (tab != null && this.scrollRect)
			{
				this.Focus(tab.transform as RectTransform);
			}
		}

		public void Focus(RectTransform target)
		{
			// A missing viewport, content or target makes Focus do nothing.
			if (!this.scrollRect.viewport)
            {
				return;
			}

			if (!this.scrollRect.content)
            {
				return;
			}

			if (!target)
            {
				return;
			}

			if (this.horizontal)
			{
				Vector2 range = UIUtility.GetNormalizeValue(this.scrollRect.viewport, this.scrollRect.content, target, 0, 0f);
				// Min and Max accept the range's ends in either order; a position already inside
				// the range is left as it is.
				scrollRect.horizontalNormalizedPosition = Mathf.Clamp(scrollRect.horizontalNormalizedPosition, Mathf.Min(range.x, range.y), Mathf.Max(range.x, range.y));
			}
			if (this.vertical)
			{
				Vector2 range = UIUtility.GetNormalizeValue(this.scrollRect.viewport, this.scrollRect.content, target, 1, 0f);
				scrollRect.verticalNormalizedPosition = Mathf.Clamp(scrollRect.verticalNormalizedPosition, Mathf.Min(range.x, range.y), Mathf.Max(range.x, range.y));
			}
		}


	}
}
