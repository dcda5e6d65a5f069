/*
 * A display handler that shows the highest-priority red point in a holder. A Number type shows its
 * configured icon plus the count of every collected red point. Prompt, Warnning and Important show
 * their icon with empty text. Any other type, an empty holder or a null holder hides the target,
 * icon and text. The points are gathered into a pooled list that is given back when the method
 * exits.
 */
using System;
using System.Collections.Generic;
using FrameworkNs;
using FrameworkNs.PoolNs;
using FrameworkNs.RedPointNs;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace ProjectSchoolNs.RedPointNs
{
    [Serializable]
    public class RedPointAllTypeDisplayHandler : IRedPointDisplayHandler
    {
        [SerializeField] private GameObject target;
        [SerializeField] private Image icon;
        [SerializeField] private TMP_Text txt;

        public void UpdateState(IRedPointHolder redPointHolder)
        {
            if (redPointHolder == null) {
                Hide();
                return;
            }

            using var _ = CollectionPool.GetCollectionScope(out List<IRedPoint> redPoints);
            redPointHolder.GetRedPoints(redPoints);
            if (redPoints.Count <= 0) {
                Hide();
                return;
            }

            Singleton<RedPointManager>.Instance.SortRedPoint(redPoints);
            // After the descending-priority sort, index 0 is the point that decides what is shown.
            // For example, if Number has the highest configured priority, two Number points and
            // one Prompt show "3", because the text counts all points and not just Number ones.
            RedPointType redPointType = (RedPointType)redPoints[0].TypeId;
            if (redPointType == RedPointType.Number) {
                Show();
                RedPointTypeConfig config = Singleton<RedPointManager>.Instance.GetRedPointTypeConfig(redPointType);
                if (icon) icon.sprite = config.Icon;
                if (txt) txt.text = redPoints.Count.ToString();
            }
            else if (redPointType is RedPointType.Prompt or RedPointType.Warnning or RedPointType.Important) {
                Show();
                RedPointTypeConfig config = Singleton<RedPointManager>.Instance.GetRedPointTypeConfig(redPointType);
                if (icon) icon.sprite = config.Icon;
                if (txt) txt.text = null;
            }
            else {
                Hide();
            }
        }

        private void Hide()
        {
            if (target) target.SetActive(false);
            if (icon) icon.gameObject.SetActive(false);
            if (txt) txt.gameObject.SetActive(false);
        }

        private void Show()
        {
            if (target) target.SetActive(true);
            if (icon) icon.gameObject.SetActive(true);
            if (txt) txt.gameObject.SetActive(true);
        }
    }
}
