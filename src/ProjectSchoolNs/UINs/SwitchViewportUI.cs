/*
 * Pages through the rows of a FlexibleLayoutGroup by shifting a viewport one row at a time, hiding
 * each switch behind a visibility tween. Update gives every child horizontal preferred sizing and
 * restarts at the first row whenever the row count changes. After duration seconds of unscaled
 * time it plays the tween forward; OnForwardArrived then moves the viewport to the next row, and
 * ChangePageTo plays the tween back from its end. With a single row it never cycles.
 */
using FrameworkNs.UINs;
using ProjectSchoolNs.UtilitiesNs;
using UnityEngine;
using UnityEngine.UI;
using UnityExtensions;
using UnityExtensions.Tween;

namespace ProjectSchoolNs.UINs
{
    public class SwitchViewportUI : MonoBehaviour
    {
        [SerializeField]
        private TweenPlayer visibilityTween;

        [SerializeField]
        private FlexibleLayoutGroup layoutGroup;

        [SerializeField]
        private RectTransform viewport;

        [SerializeField]
        private float duration;

        [SerializeField]
        private float offset;

        private int pageIndex;
        private int toPageIndex;
        private int pageCount;

        private float time;

        private void Awake()
        {
            visibilityTween.onForwardArrived += OnForwardArrived;
            visibilityTween.onBackArrived += OnBackArrived;
        }

        private void OnForwardArrived()
        {
            ChangePageTo(toPageIndex);
        }

        private void OnBackArrived()
        {
        }

        /// <summary>
        /// Setting the counts to -1 makes the first Update treat the layout as changed and start at
        /// row 0.
        /// </summary>
        private void OnEnable()
        {
            toPageIndex = -1;
            pageIndex = -1;
            pageCount = -1;
        }

        private void Update()
        {
            var listRoot = layoutGroup.transform;
            for (int i = 0, cnt = listRoot.childCount; i < cnt; i++)
            {
                var element = listRoot.GetChild(i);
                // Children get a ContentSizeFitter when needed, so elements added at runtime also
                // fit their preferred width.
                if (!element.TryGetComponent<ContentSizeFitter>(out _))
                {
                    element.gameObject.AddComponent<ContentSizeFitter>().horizontalFit = ContentSizeFitter.FitMode.PreferredSize;
                }
            }
            var currentPageCount = layoutGroup.RowCount;
            if (currentPageCount <= 0)
            {
                return;
            }
            if (currentPageCount == pageCount)
            {
                // The timer does not run while the tween component is enabled or when there is
                // only one row.
                if (pageCount <= 1 || visibilityTween.enabled)
                {
                    return;
                }
                time += Time.unscaledDeltaTime;
                if (time >= duration)
                {
                    time = 0;
                    // Wraps to the first row: with 3 rows, page 2 moves to (2 + 1) % 3 = 0.
                    toPageIndex = (pageIndex + 1) % currentPageCount;
                    TweenUtil.PlayForwardFromStart(visibilityTween);
                }
            }
            else
            {
                pageCount = currentPageCount;
                pageIndex = -1;
                toPageIndex = 0;
                time = 0;
                // On a row-count change the tween is started and forced to its end, then
                // ChangePageTo(0) places the viewport and plays the tween backward from the end.
                TweenUtil.PlayForwardFromStart(visibilityTween);
                visibilityTween.normalizedTime = 1;
                if(pageIndex != toPageIndex)
                {
                    ChangePageTo(0);
                }
            }
        }

        private void ChangePageTo(int pageIndex)
        {
            // Returns early for the page already shown, so the tween is not replayed.
            if (this.pageIndex == pageIndex)
            {
                return;
            }
            this.pageIndex = pageIndex;
            // Example: padding top 10, cell height 40, spacing 5 and page 2 give 10 + 80 + 10 =
            // 100 as the viewport's y position.
            float offset = layoutGroup.padding.top + layoutGroup.CellHeight * pageIndex;
            if (pageIndex > 0)
            {
                offset += layoutGroup.Spacing.y * pageIndex;
            }
            viewport.anchoredPosition = new Vector2(viewport.anchoredPosition.x, offset);
            TweenUtil.PlayBackwardFromEnd(visibilityTween);
        }

        private void OnDisable()
        {
            visibilityTween.enabled = false;
        }
    }
}
