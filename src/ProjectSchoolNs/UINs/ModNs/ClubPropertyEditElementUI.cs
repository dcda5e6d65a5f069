/*
 * Edits one club property entry whose UI depends on the runtime type of the usage. An extended
 * definition gets editable name, icon, value range, random range and grow value widgets, and each
 * edit is written straight back into it. An internal usage hides all of those widgets and shows
 * only its name and sprite, read-only. Validity comes from the name input's state and is passed up
 * through UpdateState, so an extended entry with a bad name marks this widget invalid.
 */
using UnityEngine;
using ProjectSchoolNs.ClubNs;
using ProjectSchoolNs.UINs.DataEditNs.WidgetNs;

namespace ProjectSchoolNs.UINs.ModNs
{
    public class ClubPropertyEditElementUI : BaseWidget<ClubPropertyUsage>
    {
        [SerializeField] private SimpleContentUI internalPropertyUI;
        [SerializeField] private InputFieldWidget propertyNameInput;
        [SerializeField] private TextureSelectorWidget propertyIconWidget;
        [SerializeField] private IntRangeInputWidget propertyValueRangeWidget;

        [SerializeField] private IntRangeInputWidget randomValueRangeWidget;
        [SerializeField] private IntInputFieldWidget growValueWidget;
        
        protected override void Awake()
        {
            base.Awake();
            // Only the name, icon and value range widgets forward state changes. Edits to the
            // random range or grow value do not trigger revalidation.
            propertyNameInput.OnStateChanged += SubStateChanged;
            propertyIconWidget.OnStateChanged += SubStateChanged;
            propertyValueRangeWidget.OnStateChanged += SubStateChanged;
            
            // Each handler checks the data type before writing. Widget events therefore have no
            // effect while an internal usage is bound.
            propertyNameInput.OnValueChanged += arg =>
            {
                if (Data is ExtendedPropertyDefinitionUsage extendedPropertyDefinition)
                    extendedPropertyDefinition.Name = I18nText.NewRawValue(arg);
            };
            propertyIconWidget.OnValueChanged += (widget, arg) =>
            {
                if (Data is ExtendedPropertyDefinitionUsage extendedPropertyDefinition)
                    extendedPropertyDefinition.IconPath = arg;
            };
            propertyValueRangeWidget.OnValueChanged += (widget, min, max) =>
            {
                // Minimum and maximum are packed into a Vector2Int as x and y, matching how
                // SetData reads ValueRange back.
                if (Data is ExtendedPropertyDefinitionUsage extendedPropertyDefinition)
                    extendedPropertyDefinition.ValueRange = new Vector2Int(min, max);
            };
            
            randomValueRangeWidget.OnValueChanged += (widget, min, max) =>
            {
                if (Data is ExtendedPropertyDefinitionUsage extendedPropertyDefinition)
                    extendedPropertyDefinition.RandomValueRange = new Vector2Int(min, max);
            };
            
            growValueWidget.OnValueChanged += (widget, value) =>
            {
                if (Data is ExtendedPropertyDefinitionUsage extendedPropertyDefinition)
                    extendedPropertyDefinition.GrowValue = value;
            };

        }

        private void SubStateChanged()
        {
            UpdateState(true);
        }

        public override void SetData(ClubPropertyUsage data)
        {
            base.SetData(data);
            // Any usage that is neither an extended definition nor an internal one changes no
            // widget visibility. Whatever the previous data left visible stays on screen.
            switch (data)
            {
                case ExtendedPropertyDefinitionUsage extendedPropertyDefinition:
                    propertyNameInput.gameObject.SetActive(true);
                    propertyIconWidget.gameObject.SetActive(true);
                    propertyValueRangeWidget.gameObject.SetActive(true);
                    
                    randomValueRangeWidget.gameObject.SetActive(true);
                    growValueWidget.gameObject.SetActive(true);
                    
                    internalPropertyUI.gameObject.SetActive(false);
                    propertyNameInput.SetData(extendedPropertyDefinition.Name.Value);
                    // The icon is optional here, so an empty icon path does not count as an error
                    // for this widget.
                    propertyIconWidget.IsOptional = true;
                    propertyIconWidget.SetData(extendedPropertyDefinition.IconPath, false);
                    // Both ranges accept 0 to 1000000, while the grow value is limited to 0 to 10.
                    propertyValueRangeWidget.SetData(extendedPropertyDefinition.ValueRange, 0, 1000000);
                    
                    randomValueRangeWidget.SetData(extendedPropertyDefinition.RandomValueRange, 0, 1000000);
                    growValueWidget.SetData(extendedPropertyDefinition.GrowValue, 0, 10);
                    
                    // Children refresh their state without notifying, so this widget does not get
                    // one SubStateChanged call per child. The single UpdateState(true) after the
                    // switch then re-evaluates the whole entry once.
                    propertyNameInput.UpdateState(false);
                    propertyIconWidget.UpdateState(false);
                    propertyValueRangeWidget.UpdateState(false);
                    
                    randomValueRangeWidget.UpdateState(false);
                    growValueWidget.UpdateState(false);
                    break;
                case InternalPropertyUsage internalPropertyUsage:
                    propertyNameInput.gameObject.SetActive(false);
                    propertyIconWidget.gameObject.SetActive(false);
                    propertyValueRangeWidget.gameObject.SetActive(false);

                    randomValueRangeWidget.gameObject.SetActive(false);
                    growValueWidget.gameObject.SetActive(false);
                    
                    internalPropertyUI.gameObject.SetActive(true);
                    internalPropertyUI.SetData(internalPropertyUsage.GetPropertyName(), internalPropertyUsage.GetSprite());
                    break;
            }
            UpdateState(true);
        }

        /// <summary>
        /// hasBeenConfigured is always true. Only extended definitions can be invalid, and only
        /// when the name input is in any state other than Normal. Internal usages are always valid.
        /// </summary>
        protected override bool IsValid(out bool hasBeenConfigured)
        {
            switch (Data)
            {
                case ExtendedPropertyDefinitionUsage _:
                    hasBeenConfigured = true;
                    return propertyNameInput.State == ConfigState.Normal;
                default:
                    hasBeenConfigured = true;
                    return hasBeenConfigured;
            }
        }
    }
}
