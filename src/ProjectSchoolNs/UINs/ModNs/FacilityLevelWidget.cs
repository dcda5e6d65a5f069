/*
 * Edits a list of facility levels whose length follows the point count of a point handler, growing
 * or shrinking the list whenever the points change. Awake registers the point callback, and
 * SetData seeds the handler with the list length so that later callbacks only add or remove the
 * difference. Each level is shown by a pooled element. The widget's validity combines a non-empty
 * list with the error state of every visible element.
 */
using System.Collections.Generic;
using System.Linq;
using Zennerix.OrganizationSystem;
using ProjectSchoolNs.UINs.DataEditNs.WidgetNs;
using FrameworkNs.UINs;
using UnityEngine;

namespace ProjectSchoolNs.UINs.ModNs
{
    /// <summary>
    /// 设置根据点控制的设施等级, 并显示相应的信息
    /// </summary>
    public class FacilityLevelWidget : BaseWidget<List<OrganizationLevel>>
    {
        [SerializeField] private PointHandler pointHandler;
        [SerializeField] private SimpleElementContainerPreset<FacilityLevelElementUI> elementPreset;

        protected override void Awake()
        {
            base.Awake();
            pointHandler.SetCallback(OnPointChanged);
        }

        private void OnPointChanged()
        {
            bool changed = false;
            // Appends one level per missing point, and each new level copies the previous one with
            // 10 more level points and 0.25 more efficiency buff. For example, going from 2 to 4
            // points after a level of 20 points and 1.0 buff adds levels of 30/1.25 and 40/1.5.
            // The very first level keeps the defaults of a new OrganizationLevel.
            for (int i = data.Count; i < pointHandler.CurPoint; i++)
            {
                var newData = new OrganizationLevel();
                if (data.Count > 0)
                {
                    var previous = data[i - 1];
                    newData.requirement.LevelPoints = previous.requirement.LevelPoints + 10;
                    newData.efficiencyBuff = previous.efficiencyBuff + 0.25f;
                    newData.maintenanceCostFactor = 1f;
                }

                data.Add(newData);

                changed = true;
            }

            // Drops the tail when the points fall; for example, 4 levels at 2 points removes
            // indices 2 and 3.
            if (data.Count > pointHandler.CurPoint)
            {
                data.RemoveRange(pointHandler.CurPoint, Mathf.Max(data.Count - pointHandler.CurPoint, 0));
                changed = true;
            }

            if (changed)
            {
                //element增删
                RefreshElements();
                //总体状态刷新
                UpdateState();
                //数据变更了
                NotifyValueChanged();
            }
        }

        public override void SetData(List<OrganizationLevel> data)
        {
            base.SetData(data);
            pointHandler.SetData(data.Count, 1, 5);
            RefreshElements();
            UpdateState();
        }

        private void RefreshElements()
        {
            using var elementScope = elementPreset.Container.InitVisibleElementByScope();
            for (int i = 0; i < data.Count; i++)
            {
                var one = data[i];
                var element = elementScope.TakeOne();
                // Unsubscribing first keeps a reused element from raising the handler twice.
                element.OnStateChanged -= OnElementStateChanged;
                element.SetData(i + 1, one, data);
                element.OnStateChanged += OnElementStateChanged;
            }
        }

        private void OnElementStateChanged()
        {
            UpdateState();
        }

        protected override bool IsValid(out bool hasBeenConfigured)
        {
            // The out value is set before any early return, so callers learn whether levels exist
            // even when an element is in error.
            hasBeenConfigured = data.Count > 0;

            //检查element
            foreach (var element in elementPreset.Container.Elements.Where(t => t.Visible))
            {
                if (element.State == ConfigState.Error)
                {
                    return false;
                }
            }

            return hasBeenConfigured;
        }
    }
}
