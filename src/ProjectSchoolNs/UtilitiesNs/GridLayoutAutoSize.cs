/*
 * Sets a GridLayoutGroup's constraintCount to the number of cells that fit between a left rect and
 * the nearest active right rect. The value is checked again after a random number of real seconds.
 */
namespace ProjectSchoolNs.UtilitiesNs
{
    using UnityEngine;
    using UnityEngine.UI;
    using FrameworkNs;

    public class GridLayoutAutoSize : MonoBehaviour
    {
        /// <summary>
        /// Range in real seconds for the random delay between checks, given as x = min and y = max.
        /// </summary>
        [SerializeField]
        private Vector2 cdTime = new Vector2(5, 10);
        [SerializeField]
        private int minCount = 1;
        [SerializeField]
        private int maxCount = 99;
        private float nextUpdateTime = 0f;

        [SerializeField]
        private GridLayoutGroup gridLayoutGroup;
        [SerializeField]
        private RectTransform left;
        [SerializeField]
        private RectTransform[] right;

        private void LateUpdate()
        {
            if (nextUpdateTime > Time.realtimeSinceStartup)
            {
                return;
            }

            // A fresh random delay in [cdTime.x, cdTime.y] is drawn each time, and the check uses
            // unscaled real time.
            nextUpdateTime = Time.realtimeSinceStartup + Random.Range(cdTime.x, cdTime.y);

            ReCalc();
        }

        private void ReCalc()
        {
            if (this.right == null || this.left == null)
            {
                return;
            }

            // The left edge of the space is the left rect's world xMin, taken from the
            // GetWorldRect extension.
            var left = this.left.GetWorldRect().xMin;

            var right = float.MaxValue;
            var hasRight = false;
            // Takes the smallest world xMin among the assigned right rects that are active in the
            // hierarchy, so the nearest visible one is the limit. Null entries are skipped.
            for (int i = 0; i < this.right.Length; i++)
            {
                if (this.right[i] && this.right[i].gameObject.activeInHierarchy)
                {
                    right = Mathf.Min(this.right[i].GetWorldRect().xMin, right);
                    hasRight = true;
                }
            }

            if (!hasRight)
            {
                return;
            }

            // A negative right edge, or a space that is not positive, leaves the current count
            // unchanged.
            if (right < 0f)
            {
                return;
            }

            var space = right - left;

            if (space <= 0)
            {
                return;
            }

            // Padding and cell sizes are in local units, so they are scaled by the left rect's
            // lossy x scale to match the world-space width.
            var scale = this.left.lossyScale;

            space -= (gridLayoutGroup.padding.left + gridLayoutGroup.padding.right) * scale.x;

            // Each cell but the last needs its width plus the spacing. With a space of 590, cell
            // 100 and spacing 20 at scale 1, the base is 120 and floor gives 4.
            var baseSpace = (gridLayoutGroup.cellSize.x + gridLayoutGroup.spacing.x) * scale.x;
            var count = Mathf.FloorToInt(space / baseSpace);

            // A final cell needs no trailing spacing. In the example, 4*120+100 = 580 < 590, so
            // the count becomes 5.
            if (count * baseSpace + (gridLayoutGroup.cellSize.x * scale.x) < space)
            {
                count++;
            }

            // Whatever the result, the count is kept between minCount and maxCount.
            gridLayoutGroup.constraintCount = Mathf.Clamp(count, minCount, maxCount);
        }
    }
}
