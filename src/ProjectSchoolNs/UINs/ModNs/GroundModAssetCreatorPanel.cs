/*
 * Binds each field of a ground mod asset creator to an editor widget, on top of the name and icon
 * setup of the base panel. Each binding follows one chain: ResetEdit copies the creator's current
 * value into the widget, InitWidget subscribes a handler that writes widget changes back, and
 * AddCompletedCheck registers the field for the completion check, with Optional marking fields
 * that may stay empty. The rule dropdown re-runs the bindings tagged "tile", which is how the
 * season toggle follows the chosen rule.
 */
using System.Collections.Generic;
using FrameworkNs;
using Zennerix;
using Zennerix.Map.Object;
using ProjectSchoolNs.UINs.DataEditNs.WidgetNs;
using ProjectSchoolNs.WorldNs.GroundNs;
using UnityEngine;
using UnityEngine.UI;

namespace ProjectSchoolNs.UINs.ModNs
{
    public class GroundModAssetCreatorPanel : ModAssetEditPanelBase<GroundModAsset.Creator>
    {
        [SerializeField] private InputFieldWidget groundNameWidget;
        [SerializeField] private TextureSelectorWidget basicTextureWidget;
        [SerializeField] private TextureSelectorWidget smoothTextureWidget;
        [SerializeField] private DropdownWidget ruleWidget;
        [SerializeField] private ToggleWidget useSeasonWidget;
        [SerializeField] private ToggleWidget canBuildOnGroundBuilderWidget;
        [SerializeField] private SliderWidget blendWidget;
        [SerializeField] private SliderWidget buyPriceWidget;
        [SerializeField] private SliderWidget cleanlinessRateWidget;


        /// <summary>
        /// base.OnInit runs first so that the creator is already reset and the name and icon are
        /// bound before these bindings read it.
        /// </summary>
        protected override void OnInit()
        {
            base.OnInit();
            
            // The null-conditional skips the whole chain when TakeDataHandle returns null.
            // ResetEdit lambdas read their own data parameter, while InitWidget handlers write to
            // the panel's data field as it stands when the event fires.
            TakeDataHandle(groundNameWidget)?
                .ResetEdit((data,widget)=>widget.SetData(data.SerializeData.Name.Value))
                .InitWidget(w =>
                {
                    w.OnValueChanged += value =>
                    {
                        // Each edit replaces the name with a new I18nText built from the typed
                        // text instead of changing the existing one.
                        data.SerializeData.Name = new I18nText(null,value);
                    };
                })
                .AddCompletedCheck();
            
            TakeDataHandle(basicTextureWidget)?
                .ResetEdit((data,widget)=>widget.SetData(data.BaseTexturePath, false))
                .InitWidget(w =>
                {
                    w.OnValueChanged += (widget, _) =>
                    {
                        // The stored value is taken from the selector's CurrentPath, and the
                        // event's second argument is ignored.
                        data.BaseTexturePath = widget.CurrentPath;
                    };
                })
                .AddCompletedCheck();
            
            // Unlike the base texture, the smooth texture is marked Optional, so it may be left
            // empty.
            TakeDataHandle(smoothTextureWidget)?
                .ResetEdit((data,widget)=>widget.SetData(data.SmoothTexturePath, false))
                .InitWidget(w =>
                {
                    w.OnValueChanged += (widget, _) =>
                    {
                        data.SmoothTexturePath = widget.CurrentPath;
                    };
                })
                .Optional()
                .AddCompletedCheck();
            
            TakeDataHandle(ruleWidget)?
                .ResetEdit(
                    (data, widget) =>
                    {
                        // Each option pairs an enum member name as its value with a localized
                        // label. The list is rebuilt on every reset, and SetDataByValue selects
                        // the option whose value equals the stored Rule string; for example, a
                        // stored "Tile" selects the last entry.
                        var list = new List<ElementOptionData<string>>()
                        {
                            new(Zennerix.Map.Object.GroundGenRuleEnum.Default.ToString(),
                                Framework.I18nMgr.GetText("默认")),
                            new(Zennerix.Map.Object.GroundGenRuleEnum.Checkerboard.ToString(),
                                Framework.I18nMgr.GetText("棋盘")),
                            new(Zennerix.Map.Object.GroundGenRuleEnum.IntervalX.ToString(),
                                Framework.I18nMgr.GetText("横向间隔")),
                            new(Zennerix.Map.Object.GroundGenRuleEnum.IntervalY.ToString(),
                                Framework.I18nMgr.GetText("纵向间隔")),
                            new(Zennerix.Map.Object.GroundGenRuleEnum.PointRandom.ToString(),
                                Framework.I18nMgr.GetText("随机")),
                            new(Zennerix.Map.Object.GroundGenRuleEnum.Surround.ToString(),
                                Framework.I18nMgr.GetText("环绕")),
                            new(Zennerix.Map.Object.GroundGenRuleEnum.Tatami.ToString(),
                                Framework.I18nMgr.GetText("榻榻米")),
                            new(Zennerix.Map.Object.GroundGenRuleEnum.FourTypeRandom.ToString(),
                                Framework.I18nMgr.GetText("四类型随机")),
                            new(Zennerix.Map.Object.GroundGenRuleEnum.Berlin8.ToString(),
                                Framework.I18nMgr.GetText("柏林噪声")),
                            new(Zennerix.Map.Object.GroundGenRuleEnum.Tile.ToString(),
                                Framework.I18nMgr.GetText("平铺")),
                        };
                        widget.SetDataByValue(data.SerializeData.Rule, list);
                    })
                .InitWidget(w =>
                {
                    w.OnValueChanged += (widget, _) =>
                    {
                        // Rule is kept as the enum member name string, which the season binding
                        // compares with nameof(GroundGenRuleEnum.Tile).
                        data.SerializeData.Rule = widget.GetCurrentSelectValue<string>();
                        // This must follow the assignment so that the tagged bindings see the new
                        // rule when they re-run.
                        ResetEditWithTag("tile");
                    };
                })
                .AddCompletedCheck();
            
            
            // The binding is registered under the "tile" tag with a condition that is false when
            // the rule is Tile, so switching the rule to or from Tile re-evaluates this toggle. It
            // goes through TakeRecordHandle, not TakeDataHandle.
            TakeRecordHandle(useSeasonWidget)?
                .ResetEdit(d=>d.SerializeData.Rule!=nameof(GroundGenRuleEnum.Tile),
                    (data, widget) => widget.SetData(data.SerializeData.UseSeason),"tile")
                .InitWidget(w =>
                {
                    w.OnValueChanged += value =>
                    {
                        data.SerializeData.UseSeason = value;
                    };
                })
                .AddCompletedCheck();

            TakeDataHandle(canBuildOnGroundBuilderWidget)?
                .ResetEdit((data,widget)=>widget.SetData(data.SerializeData.CanBuildOnGroundBuilder))
                .InitWidget(w =>
                {
                    w.OnValueChanged += value =>
                    {
                        data.SerializeData.CanBuildOnGroundBuilder = value;
                    };
                })
                .AddCompletedCheck();
            
            // The reset calls set the slider bounds: blend 0 to 10 here, whole-number price 0 to
            // 999, and cleanliness rate 0 to 1 below.
            TakeDataHandle(blendWidget)?
                .ResetEdit((data,widget)=>widget.SetData(data.SerializeData.Blend,0,10))
                .InitWidget(w =>
                {
                    w.OnValueChanged += value =>
                    {
                        data.SerializeData.Blend = value;
                    };
                })
                .AddCompletedCheck();
            
            TakeDataHandle(buyPriceWidget)?
                .ResetEdit((data,widget)=>widget.SetIntData(data.SerializeData.BuyPrice,0,999))
                .InitWidget(w =>
                {
                    // The integer event is used so that BuyPrice gets whole numbers, matching
                    // SetIntData.
                    w.OnIntValueChanged += value =>
                    {
                        data.SerializeData.BuyPrice = value;
                    };
                })
                .AddCompletedCheck();
            
            TakeDataHandle(cleanlinessRateWidget)?
                .ResetEdit((data,widget)=>widget.SetData(data.SerializeData.CleanlinessRate,0,1))
                .InitWidget(w =>
                {
                    w.OnValueChanged += value =>
                    {
                        data.SerializeData.CleanlinessRate = value;
                    };
                })
                .AddCompletedCheck();
           
        }
    }
}
