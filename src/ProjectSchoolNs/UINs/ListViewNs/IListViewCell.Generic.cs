/*
 * A typed list view cell, where the typed Data property also serves the untyped IListViewCell.Data
 * through a default interface implementation.
 */
using FrameworkNs.UINs;
using Zennerix.CommonUI;
using UnityEngine;

namespace ProjectSchoolNs.UINs.ListViewNs
{
    public interface IListViewCell<TItemData> : IListViewCell, IPutableComponent
    {
        TItemData Data { get; }
        object IListViewCell.Data => Data;

        void UpdateContent(TItemData itemData);
    }
}
