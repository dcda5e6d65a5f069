/*
 * Drives an editor panel that builds a furniture mod asset and shows a live preview of it. Each
 * widget is bound to one field of the creator's data: ResetEdit pushes the stored value into the
 * widget, and the OnValueChanged handler added in InitWidget writes edits back. The preview shares
 * the camera handler's Pivot: the build grid comes from the selected template, and a copy of the
 * loaded model gets a fresh material. CalculateFurnitureDrawConfigs and ClearData rebuild and tear
 * down the grid, while RefreshMat rebuilds the model's material.
 */
using System;
using FrameworkNs;
using ProjectSchoolNs.UINs.DataEditNs.WidgetNs;
using ProjectSchoolNs.WorldNs.FurnitureNs;
using UnityEngine;
using Object = UnityEngine.Object;
using ProjectSchoolNs.WorldNs;

namespace ProjectSchoolNs.UINs.ModNs
{
    /// <summary>
    /// Edits a FurnitureModAsset.Creator held in the base class's data field; the base also
    /// supplies the TakeDataHandle and TakeHandle binding helpers.
    /// </summary>
    public class FurnitureModAssetCreatorPanel : ModAssetEditPanelBase<FurnitureModAsset.Creator>
    {
        [SerializeField] private InputFieldWidget furnitureNameWidget;
        [SerializeField] private InputFieldWidget furnitureDescWidget;
        [SerializeField] private ValueSelectWidget furnitureTemplateWidget;
        [SerializeField] private IntInputFieldWidget levelWidget;
        [SerializeField] private ModelWidget modelWidget;
        [SerializeField] private TextureSelectorWidget basicTextureWidget;
        [SerializeField] private TextureSelectorWidget smoothTextureWidget;
        [SerializeField] private SliderWidget augmentBrightWidget;
        [SerializeField] private SliderWidget augmentTmperatureWidget;
        [SerializeField] private IntInputFieldWidget beautifulWidget;
        [SerializeField] private IntInputFieldWidget levelPointWidget;
        [SerializeField] private IntInputFieldWidget buyPriceWidget;
        [SerializeField] private SliderWidget maxHpWidget;
        [SerializeField] private ToggleWidget unlockOnStartWidget;
        [SerializeField] private ToggleWidget translucentWidget;

        /// <summary>
        /// Its Pivot is the parent for both the preview model and the build grid, and ResetCamera
        /// is called whenever either one changes.
        /// </summary>
        [SerializeField] private SimpleCameraHandler simpleCameraHandler;

        /// <summary>
        /// Instantiated copy of the loaded model, so the widget's own object is never altered.
        /// </summary>
        private GameObject model;
        private GameObject buildGrid;
        private Material material;

        protected override void OnInit()
        {
            Singleton<FurnitureAssetTable>.Instance.RemapDlcFurnitures(); //防止物体失效

            base.OnInit();
            // The null-conditional skips a binding when no handle comes back. Edited names are
            // stored as a new I18nText built from the typed string.
            TakeDataHandle(furnitureNameWidget)?
                .ResetEdit((data, widget) => { widget.SetData(data.SerializeData.Override.FurnitureNameI18n.Value); })
                .InitWidget(w =>
                {
                    w.OnValueChanged += value => data.SerializeData.Override.FurnitureNameI18n = new I18nText(null, value);
                })
                .AddCompletedCheck();
            TakeDataHandle(furnitureDescWidget)?
                .ResetEdit((data, widget) => { widget.SetData(data.SerializeData.Override.CommentsI18n.Value); })
                .InitWidget(w =>
                {
                    w.OnValueChanged += value => data.SerializeData.Override.CommentsI18n = new I18nText(null, value);
                })
                .AddCompletedCheck();
            // SetData is given the range 0 to 5 for the level.
            TakeDataHandle(levelWidget)?
                .ResetEdit((data, widget) => { widget.SetData(data.SerializeData.Override.Level, 0, 5); })
                .InitWidget(w =>
                {
                    w.OnValueChanged += (_, value) => data.SerializeData.Override.Level = value;
                })
                .AddCompletedCheck();
            TakeDataHandle(furnitureTemplateWidget)?
                .ResetEdit((data, widget) =>
                {
                    // Id 0 goes to the first delegate. An id missing from IdIndex shows an empty
                    // name and a null icon.
                    widget.SetDisplayMethod<long>(l => l == 0,
                        id =>
                        {
                            Singleton<FurnitureAssetTable>.Instance.IdIndex.TryGet(id, out var fur);
                            return fur ? (fur.GetFurnitureName(), fur.icon) : ("", null);
                        });
                    widget.SetData(data.SerializeData.TemplateId);
                    CalculateFurnitureDrawConfigs();
                })
                .InitWidget(w =>
                {
                    // Opens the selection panel with the current id; the chosen id comes back
                    // through widget.SetNewData.
                    w.OnClickSelect += widget =>
                    {
                        Singleton<UIManager>.Instance
                            .PushPanel<FurnitureSelectPanel>(new UIPanelContext<FurnitureSelectPanel>("ModFurnitureSelectPanel", Singleton<UIManager>.Instance.StaticUIRoot.PanelRoot))
                            .SetData(widget.GetCurrentSelectValue<long>(), widget.SetNewData);
                    };
                    w.OnValueChanged += widget =>
                    {
                        // Picking a known template copies its Level into the override, replacing
                        // any level typed earlier.
                        data.SerializeData.TemplateId = widget.GetCurrentSelectValue<long>();

                        if (Singleton<FurnitureAssetTable>.Instance.IdIndex.TryGet(data.SerializeData.TemplateId, out var v))
                            data.SerializeData.Override.Level = v.Level;

                        // The grid is rebuilt from the new template and the camera reframed to fit
                        // it.
                        CalculateFurnitureDrawConfigs();
                        simpleCameraHandler.ResetCamera();
                    };
                })
                .AddCompletedCheck();
            TakeDataHandle(modelWidget)?
                .ResetEdit((data, widget) => { widget.SetData(data.ModelFilePath, ModelWidget.Filter.Transform, false); })
                .InitWidget(w =>
                {
                    w.OnValueChanged += value => this.data.ModelFilePath = value;
                    // Acts only once loading reaches Loaded and a GameObject exists; other states
                    // leave the current preview in place.
                    w.OnLoadStateChanged += () =>
                    {
                        if (modelWidget.ModelState == ModelWidget.LoadState.Loaded)
                        {
                            if (modelWidget.Go)
                            {
                                // Clears everything under the pivot, which removes the previous
                                // model and the old build grid together.
                                Helpers.DestroyAllChild(simpleCameraHandler.Pivot);
                                model = UnityEngine.Object.Instantiate(modelWidget.Go, simpleCameraHandler.Pivot);
                                model.SetActive(true);
                                // Resets the local transform so the copy sits at the pivot origin
                                // whatever transform the source had.
                                model.transform.localPosition = Vector3.zero;
                                model.transform.localRotation = Quaternion.identity;
                                model.transform.localScale = Vector3.one;
                                // The grid must be rebuilt here because DestroyAllChild removed
                                // it.
                                CalculateFurnitureDrawConfigs();
                                simpleCameraHandler.ResetCamera();

                                // Runs after CalculateFurnitureDrawConfigs because its ClearData
                                // destroys any stored material.
                                RefreshMat();
                            }
                        }
                    };
                })
                .AddCompletedCheck();
            TakeDataHandle(basicTextureWidget)?
                .ResetEdit((data, widget) => { widget.SetData(data.BaseTexturePath, false); })
                .InitWidget(w =>
                {
                    // Stores the widget's CurrentPath rather than the second event argument.
                    w.OnValueChanged += (widget, _) => this.data.BaseTexturePath = widget.CurrentPath;
                })
                .Optional()
                .AddCompletedCheck();
            TakeDataHandle(smoothTextureWidget)?
                .ResetEdit((data, widget) => { widget.SetData(data.SmoothTexturePath, false); })
                .InitWidget(w =>
                {
                    w.OnValueChanged += (widget, _) => this.data.SmoothTexturePath = widget.CurrentPath;
                })
                .Optional()
                .AddCompletedCheck();
            TakeDataHandle(augmentBrightWidget)?
                .ResetEdit((data, widget) => { widget.SetData(data.SerializeData.Override.AugmentBright, 0, 1); })
                .InitWidget(w =>
                {
                    w.OnValueChanged += value => this.data.SerializeData.Override.AugmentBright = value;
                })
                .AddCompletedCheck();
            TakeDataHandle(augmentTmperatureWidget)?
                .ResetEdit((data, widget) => { widget.SetData(data.SerializeData.Override.AugmentTmperature, -1, 1); })
                .InitWidget(w =>
                {
                    w.OnValueChanged += value => this.data.SerializeData.Override.AugmentTmperature = value;
                })
                .AddCompletedCheck();
            TakeDataHandle(beautifulWidget)?
                .ResetEdit((data, widget) => { widget.SetData(data.SerializeData.Override.Beautiful, 0, 99); })
                .InitWidget(w =>
                {
                    w.OnValueChanged += (_, value) => this.data.SerializeData.Override.Beautiful = value;
                })
                .AddCompletedCheck();
            TakeDataHandle(levelPointWidget)?
                .ResetEdit((data, widget) => { widget.SetData(data.SerializeData.Override.LevelPoints, 0, 99); })
                .InitWidget(w =>
                {
                    w.OnValueChanged += (_, value) => this.data.SerializeData.Override.LevelPoints = value;
                })
                .AddCompletedCheck();
            TakeDataHandle(buyPriceWidget)?
                .ResetEdit((data, widget) => { widget.SetData((int)data.SerializeData.Override.BuyPrice, 0, 99999); })
                .InitWidget(w =>
                {
                    w.OnValueChanged += (_, value) => this.data.SerializeData.Override.BuyPrice = value;
                })
                .AddCompletedCheck();
            TakeDataHandle(maxHpWidget)?
                .ResetEdit((data, widget) => { widget.SetData((int)data.SerializeData.Override.MaxHp, 0, 100); })
                .InitWidget(w =>
                {
                    w.OnValueChanged += value => this.data.SerializeData.Override.MaxHp = value;
                })
                .AddCompletedCheck();
            TakeDataHandle(unlockOnStartWidget)?
                .ResetEdit((data, widget) => { widget.SetData(data.SerializeData.UnlockOnStart); })
                .InitWidget(w =>
                {
                    w.OnValueChanged += value => this.data.SerializeData.UnlockOnStart = value;
                })
                .AddCompletedCheck();
            // The translucency toggle is bound with TakeHandle, not to any data field; its only
            // effect is to rebuild the preview material.
            TakeHandle(translucentWidget)?.HandleWidget(t =>
            {
                t.OnValueChanged += _ => RefreshMat();
            });
        }

        /// <summary>
        /// Does nothing until a model has been instantiated.
        /// </summary>
        private void RefreshMat()
        {
            if (model)
            {
                // Any material held in the field is destroyed first, including asset data, and the
                // field is reset to null.
                if (material)
                {
                    DestroyImmediate(material, true);
                    material = null;
                }

                // Copies the translucent or the opaque template from FurnitureSubModuleConfig,
                // depending on the toggle, so the shared config material is never edited.
                var mat = new Material(translucentWidget.IsOn
                    ? Framework.ConfigMgr.GetConfig<FurnitureSubModuleConfig>().materialTranslucentTemplete
                    : Framework.ConfigMgr.GetConfig<FurnitureSubModuleConfig>().materialTemplete);
                // Both texture slots are cleared, so the preview shows the untextured template.
                mat.SetTexture("_MainTex", null);
                mat.SetTexture("_MainTex_s", null);
                // Passing true includes inactive children, and every renderer is given the same
                // material through sharedMaterial.
                foreach (var m in model.GetComponentsInChildren<Renderer>(true))
                    m.sharedMaterial = mat;
            }
        }

        protected override void OnDestroy()
        {
            // The base teardown runs first, and then the preview objects this panel created are
            // released.
            base.OnDestroy();
            ClearData();
        }

        /// <summary>
        /// The grid is removed with a deferred Destroy; the material is removed at once with
        /// DestroyImmediate, which may also destroy asset data.
        /// </summary>
        void ClearData()
        {
            if (buildGrid)
            {
                Destroy(buildGrid);
                buildGrid = null;
            }

            if (material)
            {
                DestroyImmediate(material, true);
                material = null;
            }
        }

        public void CalculateFurnitureDrawConfigs()
        {
            ClearData();
            // Reads the id from the widget rather than from the data, so it reflects what the
            // widget currently shows.
            Singleton<FurnitureAssetTable>.Instance.IdIndex.TryGet(furnitureTemplateWidget.GetCurrentSelectValue<long>(), out var fur);
            // For id 0 or an id missing from the table, the old grid is still cleared and no new
            // one is built, leaving the preview without a grid.
            if (!fur)
                return;

            buildGrid = Furniture.GenerateBuildGUI(fur);
            // Passing false to SetParent keeps local values, which are then reset so the grid sits
            // at the pivot origin just as the model does.
            buildGrid.transform.SetParent(simpleCameraHandler.Pivot,false);
            buildGrid.transform.localPosition = Vector3.zero;
            buildGrid.transform.localRotation = Quaternion.identity;
            buildGrid.transform.localScale = Vector3.one;
        }
    }
}
