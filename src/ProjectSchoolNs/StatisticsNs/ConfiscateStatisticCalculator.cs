/*
 * Adds up items confiscated through SchoolBagModule. It counts either all of them or only those
 * whose template Id equals itemId. Each confiscation event adds its matching count in one AddValue
 * call.
 */
using System;
using System.Collections.Generic;
using FrameworkNs;
using Zennerix.GameItemSystem;
using UnityEngine;

namespace ProjectSchoolNs.StatisticsNs
{
    [Serializable]
    public class ConfiscateStatisticCalculator : StatisticCalculator
    {
        [SerializeField] private bool anyItems;

        [SerializeField] private long itemId;
        
        protected override void OnSetup()
        {
            Module<SchoolBagModule>.Instance.OnConfiscateItems += OnConfiscateItems;
        }

        protected override void OnShutdown()
        {
            Module<SchoolBagModule>.Instance.OnConfiscateItems -= OnConfiscateItems;
        }

        private void OnConfiscateItems(IReadOnlyList<GameItemInstance> obj)
        {
            // A null or empty list adds nothing.
            if (obj == null || obj.Count <= 0)
            {
                return;
            }

            if (anyItems)
            {
                AddValue(obj.Count);
                return;
            }

            var cur = 0;
            // Null items and items without a template are skipped. For example, if a batch holds
            // three items and two have template Id equal to itemId, AddValue receives 2. A batch
            // with no match passes 0.
            for (int i = 0; i < obj.Count; i++)
            {
                var o = obj[i];
                if (o != null && o.template != null && o.template.Id == itemId)
                {
                    cur++;
                }
            }

            AddValue(cur);
        }
    }
}
