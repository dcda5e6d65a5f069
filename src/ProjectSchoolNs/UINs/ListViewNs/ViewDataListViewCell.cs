/*
 * Composite cell that shows either a group header or a single item in the same slot. It hands the
 * shared context to both child cells, and on each update it hides one child and fills the other,
 * depending on whether the row is a group.
 */
using UnityEngine;
using Sirenix.OdinInspector;

namespace ProjectSchoolNs.UINs.ListViewNs
{
    public class ViewDataListViewCell<TGroupUI, TDataUI, TData, TViewDataContext>
        : ListViewCell<IViewData<TData>>
        where TGroupUI : ListViewCell<IViewDataGroup<TData, TViewDataContext>>
        where TDataUI : ListViewCell<TData>
        where TViewDataContext : IViewDataGroupContext, new()
    {
        [SerializeField]
        protected TGroupUI groupUI;

        [SerializeField]
        protected TDataUI dataUI;

        public TGroupUI GroupUI { get => groupUI; set => groupUI = value; }
        public TDataUI DataUI { get => dataUI; set => dataUI = value; }

        public override void SetContext(ListViewContext context)
        {
            base.SetContext(context);

            groupUI.SetContext(context);
            dataUI.SetContext(context);
        }

        protected override void OnSetData(IViewData<TData> data)
        {
            if (data.IsGroup)
            {
                dataUI.SetVisible(false);
                groupUI.SetVisible(true);
                // The cast yields null when the group's context type differs from
                // TViewDataContext.
                groupUI.SetData(data as IViewDataGroup<TData, TViewDataContext>);
            }
            else
            {
                groupUI.SetVisible(false);
                dataUI.SetVisible(true);
                dataUI.SetData(data.Data);
            }
        }

        public override object GetDataObject()
        {
            // Returns the item list for group rows, the item for item rows, and null before any
            // data is set.
            if (GenericData == null)
            {
                return null;
            }
            if (GenericData.IsGroup)
            {
                return GenericData.Datas;
            }
            return GenericData.Data;
        }
    }
}
