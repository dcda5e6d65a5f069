/*
 * A tab entry for one strategy category. It shows the furniture name and icon and marks whether
 * the category has any positions, both through its status objects and through IsValid.
 */
using System;
using FrameworkNs;
using FrameworkNs.UINs;
using static ProjectSchoolNs.OrganizationalNs.ClubModData;
using ProjectSchoolNs.UINs.DataEditNs.WidgetNs;
using ProjectSchoolNs.WorldNs.FurnitureNs;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace ProjectSchoolNs.UINs.ModNs
{
    public class ClubCourtElementUI : BaseWidget
    {
        [SerializeField]
        private Button editBtn;

        [SerializeField]
        private GameObject[] statusGos;

        public TabTitle TabTitle;

        private Action<ClubStrategyCategoryProxy> editAction;

        private ClubStrategyCategoryProxy data;

        protected override void Awake()
        {
            base.Awake();
            if ((bool)editBtn)
            {
                editBtn.onClick.AddListener(delegate
                {
                    // Calls editAction with this entry's data; it does nothing when no action was
                    // given.
                    editAction?.Invoke(data);
                });
            }
        }

        public void SetData(ClubStrategyCategoryProxy data, Action<ClubStrategyCategoryProxy> editAction)
        {
            this.data = data;
            this.editAction = editAction;
            RefreshInfo();
            UpdateStatus();
        }

        public void RefreshInfo()
        {
            // If the furniture id is unknown, the label and icon keep their previous values.
            if (Singleton<FurnitureAssetTable>.Instance.TryGet(data.DependFurnitureId, out var resule))
            {
                SetLabel(resule.GetFurnitureName());
                SetLabelIcon(resule.icon);
            }
        }

        public void UpdateStatus()
        {
            for (int i = 0; i < statusGos.Length; i++)
            {
                // The first object is active when the category has positions; all the others are
                // active when it has none. For example, with three objects and two positions the
                // result is [on, off, off]; with zero positions it is [off, on, on].
                statusGos[i].SetActive(i == 0 == (data.Positions.Length != 0));
            }
            UpdateState();
        }

        protected override bool IsValid(out bool hasBeenConfigured)
        {
            // A category counts as both configured and valid exactly when it has at least one
            // position.
            hasBeenConfigured = data.Positions.Length != 0;
            return hasBeenConfigured;
        }
    }
}
