#if PSC
using System;
using System.Linq;
using ModFrameworkNs.Publish;
using ProjectSchoolNs.ModNs;
using ProjectSchoolNs.UINs.DataEditNs.WidgetNs;
using ProjectSchoolNs.UINs.ModNs;
using UnityEngine;

namespace ProjectSchoolNs.UINs.ModNs
{
    public class EmptyModAssetCreatorPanel : ModAssetEditPanelBase<EmptyModAsset.Creator>
    {
        [SerializeField] private DropdownWidget assetTypeWidget;
        
        protected override void OnInit()
        {
            base.OnInit();
            TakeDataHandle(assetTypeWidget)?.ResetEdit((data, widget) =>
                    widget.SetDataByValue(
                        data.Type,
                        ((ModAssetType[])Enum.GetValues(typeof(ModAssetType))).Where(t =>
                                ModAssetCreatorFactory.TryGetModAssetCreator(t.ToString(), out _))
                            .Select(t => new ElementOptionData<string>(t.ToString(), TextTable.GetModAssetType(t)))
                            .ToList()))
                .HandleWidget(w => this.data.Type = w.GetCurrentSelectValue<string>());
        }
    }
}
#endif
