/*
 * A display handler that shows only a type icon. It sorts the holder's red points by priority. If
 * the top one is Prompt, Warnning or Important, it shows the target with that type's configured
 * icon. A Number point on top, any other type, no points or a null holder hide the target and
 * icon.
 */
using System;
using System.Collections.Generic;
using FrameworkNs;
using FrameworkNs.PoolNs;
using FrameworkNs.RedPointNs;
using UnityEngine;
using UnityEngine.UI;

namespace ProjectSchoolNs.RedPointNs
{
    [Serializable]
    public class RedPointTypeDisplayHandler : IRedPointDisplayHandler
    {
        [SerializeField] private GameObject target;
        [SerializeField] private Image icon;

        public void UpdateState(IRedPointHolder redPointHolder)
        {
            if (redPointHolder == null) {
                Hide();
                return;
            }

            // A pooled list, given back when the scope ends at method exit.
            using var _ = CollectionPool.GetCollectionScope(out List<IRedPoint> redPoints);
            redPointHolder.GetRedPoints(redPoints);
            if (redPoints.Count <= 0) {
                Hide();
                return;
            }

            Singleton<RedPointManager>.Instance.SortRedPoint(redPoints);
            RedPointType redPointType = (RedPointType)redPoints[0].TypeId;
            // A Number point on top hides everything even when lower-priority typed points exist.
            // For example, Number ranked above Warnning shows nothing.
            if (redPointType == RedPointType.Number) {
                Hide();
                return;
            }

            if (redPointType is RedPointType.Prompt or RedPointType.Warnning or RedPointType.Important) {
                Show();
                RedPointTypeConfig config = Singleton<RedPointManager>.Instance.GetRedPointTypeConfig(redPointType);
                if (icon) icon.sprite = config.Icon;
            }
            else {
                Hide();
            }
        }

        private void Hide()
        {
            if (target) target.SetActive(false);
            if (icon) icon.gameObject.SetActive(false);
        }

        private void Show()
        {
            if (target) target.SetActive(true);
            if (icon) icon.gameObject.SetActive(true);
        }
    }
}
