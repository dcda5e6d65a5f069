/*
 * Shows an exhibition's used and total exhibit points, with a slider and one row per exhibited
 * furniture instance. The widget subscribes to OnExhibitsChanged of whichever exhibition it holds,
 * moving the subscription in BeforeChangeData and AfterChangeData. As a result, any change to the
 * exhibits redraws the widget through RefreshUI.
 */
namespace ProjectSchoolNs.UINs
{
    using System.Linq;
    using FrameworkNs;
    using FrameworkNs.PoolNs;
    using FrameworkNs.UINs;
    using ProjectSchoolNs.GameItemNs;
    using ProjectSchoolNs.OrganizationalNs;
    using ProjectSchoolNs.WorldNs;
    using UnityEngine;

    public class ExhibitionUIWidget : DataUIWidgetBase<ExhibitionWidget>
    {
        [SerializeField]
        TMPro.TMP_Text capacityTxt;

        [SerializeField]
        Transform widgetParent;

        [SerializeField]
        ExhibitionItemUIWidget widgetPrefab;

        [SerializeField]
        SampleSlider capacitySlider;

        [SerializeField]
        GameObject nullObject;

        /// <summary>
        /// Colour of the capacity text as first seen, cached so it can be restored after the
        /// over-capacity colour has been applied.
        /// </summary>
        private Color? defaultColor = null;

        private SimpleElementContainer<ExhibitionItemUIWidget> widgets;

        protected override void BeforeChangeData(ExhibitionWidget oldData)
        {
            base.BeforeChangeData(oldData);
            // Unsubscribing here, before the data changes, keeps an exhibition that is no longer
            // shown from refreshing this widget.
            if (oldData is null)
            {
                return;
            }

            oldData.OnExhibitsChanged -= this.OnExhibitsChanged;
        }

        protected override void AfterChangeData(ExhibitionWidget newData)
        {
            base.AfterChangeData(newData);
            if (newData is null)
            {
                return;
            }

            newData.OnExhibitsChanged += this.OnExhibitsChanged;
        }

        private void OnExhibitsChanged()
        {
            RefreshUI();
        }

        protected override void RefreshUI(ExhibitionWidget data)
        {
            if (data is null)
            {
                return;
            }

            if (this.defaultColor is null)
            {
                this.defaultColor = this.capacityTxt.color;
            }

            this.capacityTxt.text = $"{data.ExhibitsPoint}/{data.Capacity}";
            // At or over capacity the text turns the palette's bad colour. For example, 10/10 and
            // 12/10 turn it, while 9/10 keeps the cached default.
            if (data.ExhibitsPoint >= data.Capacity)
            {
                this.capacityTxt.color = ColorPlatteUtil.GlobalTable.KeyColor_bad;
            }
            else
            {
                this.capacityTxt.color = this.defaultColor.Value;
            }

            this.capacitySlider.value = data.ExhibitsPoint / data.Capacity;

            // The row container is created on the first refresh that has data.
            this.widgets ??= new(this.widgetPrefab, this.widgetParent);

            // Rows are bound inside the scope returned by InitVisibleElementByScope, and each
            // TakeOne call supplies the row for one furniture instance.
            using (var bindScope = this.widgets.InitVisibleElementByScope())
            {
                nullObject.SetActive(data.FurnitureInstances.Count <= 0);
                foreach (var i in data.FurnitureInstances)
                {
                    // A row is taken only for furniture whose GameItemId resolves in
                    // GameItemModule, while nullObject depends on the unfiltered count.
                    if (Module<GameItemModule>.Instance.TryGetGameItemById(i.furniture.GameItemId, out var gameItem))
                    {
                        bindScope.TakeOne().SetData(i);
                    }
                }
            }
        }
    }
}
