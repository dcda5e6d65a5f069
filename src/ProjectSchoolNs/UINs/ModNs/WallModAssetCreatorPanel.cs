/*
 * Edits a wall mod asset through four widgets: name, base texture, smooth texture and a toggle.
 * Each binding copies the asset value into its widget on reset and writes widget changes straight
 * back into the asset. All four bindings join the completion check, and the smooth texture is
 * marked optional.
 */
using ModFrameworkNs.Publish;
using ProjectSchoolNs.UINs.DataEditNs;
using ProjectSchoolNs.UINs.DataEditNs.WidgetNs;
using ProjectSchoolNs.WorldNs.WallNs;
using UnityEngine;
using UnityEngine.UI;

namespace ProjectSchoolNs.UINs.ModNs
{
    public class WallModAssetCreatorPanel : ModAssetEditPanelBase<WallModAsset.Creator>
    {
        [SerializeField] private InputFieldWidget wallNameWidget;
        [SerializeField] private TextureSelectorWidget basicTextureWidget;
        [SerializeField] private TextureSelectorWidget smoothTextureWidget;
        [SerializeField] private ToggleWidget canBuildOnGroundBuilderWidget;

        protected override void OnInit()
        {
            base.OnInit();

            this.TakeDataHandle(wallNameWidget)?
                .ResetEdit((data, widget) => { widget.SetData(data.SerializeData.WallName.Value); })
                .InitWidget(w =>
                {
                    // The typed name is wrapped as an I18nText with a null first argument,
                    // replacing the previous text object.
                    w.OnValueChanged += value => { this.data.SerializeData.WallName = new I18nText(null, value); };
                })
                .AddCompletedCheck();
            this.TakeDataHandle(basicTextureWidget)?
                .ResetEdit((data, widget) => { widget.SetData(data.BaseTexturePath); })
                .InitWidget(w =>
                {
                    w.OnValueChanged += (widget, _) => { this.data.BaseTexturePath = widget.CurrentPath; };
                })
                .AddCompletedCheck();
            this.TakeDataHandle(smoothTextureWidget)?
                .ResetEdit((data, widget) => { widget.SetData(data.SmoothTexturePath); })
                .InitWidget(w =>
                {
                    w.OnValueChanged += (widget, _) => { this.data.SmoothTexturePath = widget.CurrentPath; };
                })
                .Optional()
                .AddCompletedCheck();
            this.TakeDataHandle(canBuildOnGroundBuilderWidget)?
                .ResetEdit((data, widget) =>
                {
                    widget.SetData(data.SerializeData.CanBuildOnWallBuilder);
                })
                .InitWidget(w =>
                {
                    // Writes the toggle value to CanBuildOnWallBuilder, the same field that is
                    // read on reset.
                    w.OnValueChanged += value => { this.data.SerializeData.CanBuildOnWallBuilder = value; };
                })
                .AddCompletedCheck();
        }
    }
}
