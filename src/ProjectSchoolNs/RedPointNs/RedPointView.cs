/*
 * A serializable struct that renders a count on a target object and optional text, using the same
 * clamping rule as RedPointNumberDisplayHandler. The count comes from a name through
 * RedPointManager's Number count, from a holder's GetRedPointCount, or from a bool mapped to 1 or
 * 0.
 */
using FrameworkNs;
using FrameworkNs.RedPointNs;
using TMPro;
using UnityEngine;

namespace ProjectSchoolNs.RedPointNs
{
    [System.Serializable]
    public struct RedPointView
    {
        [Header("红点数字，可空")][SerializeField] public TMP_Text numText;
        [Header("红点触发后，开关的游戏物体")][SerializeField] public GameObject target;
        public bool ShowSpecificValue;
        public int ClampCount;

        public void UpdateState(string nodeFullName)
        {
            UpdateState(Singleton<RedPointManager>.Instance.GetRedPointNumber(nodeFullName));
        }

        public void UpdateState(IRedPointHolder redPointHolder)
        {
            // A null holder counts as zero, which hides the view.
            UpdateState(redPointHolder?.GetRedPointCount() ?? 0);
        }

        public void SetState(bool triggerd)
        {
            UpdateState(triggerd ? 1 : 0);
        }

        public void UpdateState(int count)
        {
            if (count > 0) {
                if (target) target.SetActive(true);
                if (!numText) return;
                numText.gameObject.SetActive(true);
                if (ShowSpecificValue) {
                    numText.text = count.ToString();
                }
                else {
                    // A ClampCount of 0 or less means 99. For example, 120 shows "99+" unless
                    // ShowSpecificValue is set.
                    int max = ClampCount <= 0 ? 99 : ClampCount;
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

            if (target) target.SetActive(false);
            if (numText) numText.gameObject.SetActive(false);
        }
    }
}
