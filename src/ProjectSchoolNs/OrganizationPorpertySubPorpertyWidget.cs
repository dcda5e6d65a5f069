/*
 * Lists an organization's properties as a row of OrganizationPorpertyBlock elements under root.
 * While enabled, the widget listens to the organization's OnScoreChanged event. The event only
 * marks a DirtyFlag, and the next Update clears the flag and rebuilds, so several score changes in
 * one frame cause a single rebuild. Refresh hides the whole widget when the organization has no
 * MapFacility and otherwise shows one block per distinct property type. SetData rebuilds at once
 * and also marks the flag dirty, so the first view appears without waiting for Update.
 */
using System.Collections.Generic;
using Zennerix.OrganizationSystem;
using FrameworkNs.PoolNs;
using FrameworkNs.UINs;
using ProjectSchoolNs.OrganizationalNs;
using UnityEngine;

namespace ProjectSchoolNs
{
    public class OrganizationPorpertySubPorpertyWidget : UIInfoWidget<Organization>
    {
        public  RectTransform                                    root;
        private SimpleElementContainer<OrganizationPorpertyBlock> organizationPorpertyBlock;
        private DirtyFlag                                        dirtyFlag = new DirtyFlag();

        void Update()
        {
            if (dirtyFlag.IsDirty)
            {
                dirtyFlag.Wash();
                Refresh();
            }
        }

        public override void SetData(Organization data)
        {
            // Removing the handler before adding it keeps it from being attached twice when
            // SetData is called again with the same organization.
            data.OnScoreChanged -= OnFacilityDetailChanged;
            base.SetData(data);
            data.OnScoreChanged -= OnFacilityDetailChanged;
            data.OnScoreChanged += OnFacilityDetailChanged;
            SetDirtyFlag();
            Refresh();
        }

        /// <summary>
        /// Refresh runs here because score events are not received while disabled, so the display
        /// may be out of date when the widget is enabled again.
        /// </summary>
        private void OnEnable()
        {
            if (data != null)
            {
                data.OnScoreChanged -= OnFacilityDetailChanged;
                data.OnScoreChanged += OnFacilityDetailChanged;
            }

            Refresh();
        }

        private void OnDisable()
        {
            if (data)
            {
                data.OnScoreChanged -= OnFacilityDetailChanged;
            }
        }

        private void OnFacilityDetailChanged()
        {
            dirtyFlag.SetDirty();
        }

        private void Refresh()
        {
            // Refresh also runs from OnEnable before any SetData, and with no data bound it leaves
            // the widget as it is.
            if (data == null) return;
            if (data.MapFacility == null)
            {
                gameObject.SetActive(false);
                return;
            }

            if (organizationPorpertyBlock == null)
            {
                organizationPorpertyBlock =
                    new SimpleElementContainer<OrganizationPorpertyBlock>(CreateOrganizationPorpertyBlock);
            }

            gameObject.SetActive(true);

            var list = CollectionPool.GetCollection<List<OrganizationPorpertyType>>();
            var dict = CollectionPool.GetCollection<Dictionary<OrganizationPorpertyType, float>>();
            // Entries are keyed by type, so if the same type appears twice, the later portion's
            // Value replaces the earlier one; for example, values 3 then 5 for one type give a
            // single block showing 5.
            foreach (var portion in data.organizationPorperty)
            {
                dict[portion.Type] = portion.Value;
            }

            if (dict.Count > 0)
            {
                using (var scope = organizationPorpertyBlock.InitVisibleElementByScope())
                {
                    foreach (var (propertyType, value) in dict)
                    {
                        var block = scope.TakeOne(true);
                        // The value is rounded up to a whole number, so 2.1 shows as 3 and -0.5
                        // shows as 0.
                        block.SetData(propertyType, Mathf.CeilToInt(value));
                    }

                }
            }

            // Both pooled collections go back to the pool so later calls can reuse them.
            CollectionPool.Recycle(list);
            CollectionPool.Recycle(dict);
        }

        /// <summary>
        /// Factory passed to the container: it loads the element named OrganizationPorpertyBlock
        /// from ObjectTable and parents it under root.
        /// </summary>
        private OrganizationPorpertyBlock CreateOrganizationPorpertyBlock()
        {
            var block = Zennerix.ObjectTable.GetUIDataInstanceComponment<OrganizationPorpertyBlock>(
                "OrganizationPorpertyBlock");
            block.transform.SetParent(root);
            return block;
        }

        void SetDirtyFlag()
        {
            dirtyFlag.SetDirty();
        }
    }
}
