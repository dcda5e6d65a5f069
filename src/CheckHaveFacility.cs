/*
 * Global condition that passes when the map's facility submodule reports the configured
 * FacilityType present; otherwise it appends a localized missing-facility line followed by the
 * type's text. The hidden facility field is read only after deserialization, to fill
 * FacilityType's id while it is still 0.
 */
using ProjectSchoolNs.WorldNs;
using FrameworkNs;
using UnityEngine;

public class CheckHaveFacility : GlobalCondition, ISerializationCallbackReceiver
{
    [HideInInspector]
    public FacilityTypeSelector facility;
    public FacilityTypeSelectorV2 FacilityType;

    public override void CheckCondition(ConditionContext conditionContext, ConditionResult conditionResult)
    {
        if (Module<MapModule>.Instance.FacilitySubModule.HasMapFacilityType(FacilityType, true))
        {
            conditionResult.IsPassed = true;
        }
        else
        {
            conditionResult.IsPassed = false;
            conditionResult.Sb?.AppendLine(Framework.I18nMgr.GetText("缺少必要设施或家具")+": "+ FacilityType.FacilityTypeBlock.GetText());
        }

    }

    public void OnBeforeSerialize()
    {
    }

    public void OnAfterDeserialize()
    {
        if (FacilityType.FacilityTypeID == 0)
        {
            FacilityType.FacilityTypeID = facility.FacilityTypeID;
        }
    }
}
