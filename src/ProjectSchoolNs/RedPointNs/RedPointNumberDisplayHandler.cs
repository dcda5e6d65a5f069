/*
 * A display handler for a count badge. It reads the holder's GetRedPointCount(0), or zero for a
 * null holder. A positive count turns the target and text on; zero or less turns them off.
 */
using System;
using FrameworkNs.RedPointNs;
using TMPro;
using UnityEngine;

namespace ProjectSchoolNs.RedPointNs
{
    [Serializable]
    public class RedPointNumberDisplayHandler : IRedPointDisplayHandler
    {
        [SerializeField] private GameObject target;
        [SerializeField] private bool showSpecificValue;
        [SerializeField] private int clampCount;
        [SerializeField] private TMP_Text numText;

        public void UpdateState(IRedPointHolder redPointHolder)
        {
            if (redPointHolder == null) {
                UpdateState(0);
                return;
            }
            UpdateState(redPointHolder.GetRedPointCount(0));
        }

        public void UpdateState(int count)
        {
            if (count > 0) {
                if (target) target.SetActive(true);
                // Without a text component, only the target is shown.
                if (!numText) return;
                numText.gameObject.SetActive(true);
                if (showSpecificValue) {
                    numText.text = count.ToString();
                }
                else {
                    // A clamp of 0 or less means 99. For example, count 150 with that default
                    // shows "99+" and count 42 shows "42". When showSpecificValue is set, clamping
                    // is skipped entirely.
                    int max = clampCount <= 0 ? 99 : clampCount;
                    if (count > max) {
                        count = max;
                        numText.text = count + "+";
                    }
                    else {
                        numText.text = count.ToString();
                    }

                }

                return;
            }

            // A count of zero or less hides both.
            if (target) target.SetActive(false);
            if (numText) numText.gameObject.SetActive(false);
        }
    }
}
