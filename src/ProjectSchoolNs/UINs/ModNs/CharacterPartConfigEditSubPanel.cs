/*
 * Edits a single part config entry inside the mod asset creator panel. OnInit binds each widget to
 * a handle. The ResetEdit callback copies the current data into the widget, and HandleWidget
 * writes widget changes back into the shared data object. The module dropdown builds its options
 * from the moduleNames field, so SetModuleNames should run before that handle is reset or
 * RefreshModuelName is called. The complete-character flag feeds the part mask handle. The remove
 * button reports this panel and its data through OnRemove.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FrameworkNs;
using ProjectSchoolNs.CharacterNs;
using static ProjectSchoolNs.CharacterNs.CharacterPartModData;
using ProjectSchoolNs.UINs.DataEditNs;
using ProjectSchoolNs.UINs.DataEditNs.WidgetNs;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace ProjectSchoolNs.UINs.ModNs
{
    public class CharacterPartConfigEditSubPanel : DataEditSubPanelBase<CharacterPartModAssetCreatorPanel, PartConfig>
    {
        /// <summary>
        /// Starts as an empty list so a reset before SetModuleNames produces an empty option list
        /// instead of failing on null.
        /// </summary>
        private List<string> moduleNames = new List<string>();

        public event Action<CharacterPartConfigEditSubPanel, PartConfig> OnRemove;

        [SerializeField]
        private InputFieldWidget nameWidget;

        [SerializeField]
        private DropdownWidget moduleNameWidget;

        [SerializeField]
        private TextureSelectorWidget iconWidget;

        [SerializeField]
        private TextureSelectorWidget portraitWidget;

        [SerializeField]
        private DropdownWidget adaptiveSexWidget;

        [SerializeField]
        private HorizontalSelectWidget partMaskWidget;

        [SerializeField]
        private ToggleWidget unlockWidget;

        [SerializeField]
        private Button removeBtn;

        private bool isCompleteCharacter;

        /// <summary>
        /// These are bit positions, not flag values. Each one is turned into a PartMask flag with 1
        /// &lt;&lt; value, so 9 becomes 512.
        /// </summary>
        private static List<int> partMaskValue = new List<int>
        {
            1,
            2,
            3,
            4,
            9,
            10
        };

        protected override void Awake()
        {
            base.Awake();

            if (removeBtn)
            {
                // The lambda reads data when the click happens, so listeners get whatever record
                // the panel holds at that moment, not the one it held during Awake.
                removeBtn.onClick.AddListener(() => OnRemove?.Invoke(this, data));
            }
        }

        public void SetIsCompleteCharacter(bool isCompleteCharacter, bool notify)
        {
            this.isCompleteCharacter = isCompleteCharacter;
            if (notify)
            {
                // The tag string matches the one given to the part mask handle in OnInit, so this
                // re-runs that handle's reset with the new flag.
                ResetEditWithTag(nameof(isCompleteCharacter));
            }
        }

        public void SetModuleNames(List<string> moduleNames)
        {
            // Stores the caller's list reference. Later changes to that list show up on the next
            // refresh without calling this again.
            this.moduleNames = moduleNames;
        }

        public void RefreshModuelName()
        {
            // Rebuilds the options and reselects data.ModuleName. Call it after the module list
            // changes.
            moduleNameWidget.SetDataByValue(data.ModuleName, moduleNames.Select(t => new ElementOptionData<string>(t)).ToList());
        }

        protected override void OnInit()
        {
            base.OnInit();

            TakeDataHandle(this.nameWidget)?.ResetEdit(
                (data, widget) =>
                {
                    // Name is a wrapper, so edits assign Name.Value rather than replacing Name
                    // itself.
                    widget.SetData(data.Name.Value);
                })
                .HandleWidget(w => w.OnValueChanged += value => this.data.Name.Value = value)
                .AddCompletedCheck();

            TakeDataHandle(this.moduleNameWidget)?.ResetEdit(
                (data, widget) =>
                {
                    widget.SetDataByValue(data.ModuleName, moduleNames.Select(t => new ElementOptionData<string>(t)).ToList());
                })
                .HandleWidget(w => w.OnValueChanged += (widget, _) => this.data.ModuleName = widget.GetCurrentSelectValue<string>())
                .AddCompletedCheck();

            // Icon, portrait, sex and unlock handles are marked Optional. Name, module and part
            // mask handles are not.
            TakeDataHandle(this.iconWidget)?.ResetEdit(
                (data, widget) =>
                {
                    widget.SetData(data.IconPath);
                })
                .Optional()
                .HandleWidget(w => w.OnValueChanged += (widget, _) => this.data.IconPath = widget.CurrentPath)
                .AddCompletedCheck();

            TakeDataHandle(this.portraitWidget)?.ResetEdit(
                (data, widget) =>
                {
                    widget.SetData(data.PortraitPath);
                })
                .Optional()
                .HandleWidget(w => w.OnValueChanged += (widget, _) => this.data.PortraitPath = widget.CurrentPath)
                .AddCompletedCheck();

            TakeDataHandle(this.adaptiveSexWidget)?.ResetEdit(
                (data, widget) =>
                {
                    // The options list and its localized labels are rebuilt on every reset.
                    widget.SetDataByValue(data.AdaptiveSex,
                        new List<ElementOptionData<AdaptiveSex>>
                        {
                            new ElementOptionData<AdaptiveSex>(AdaptiveSex.Male , Framework.I18nMgr.GetText("男")),
                            new ElementOptionData<AdaptiveSex>(AdaptiveSex.Female, Framework.I18nMgr.GetText("女")),
                            new ElementOptionData<AdaptiveSex>(AdaptiveSex.Both, Framework.I18nMgr.GetText("通用")),
                        });
                })
                .Optional()
                .HandleWidget(w => w.OnValueChanged += (widget, _) => this.data.AdaptiveSex = widget.GetCurrentSelectValue<AdaptiveSex>())
                .AddCompletedCheck();

            // The first callback returns false while isCompleteCharacter is set. The trailing tag
            // lets SetIsCompleteCharacter re-run this reset.
            TakeRecordHandle(partMaskWidget)?.ResetEdit( _ => !isCompleteCharacter,
                (data, widget) =>
                {
                    // Preselects every position whose bit is set. A PartMask of 6 (bits 1 and 2)
                    // selects the values 1 and 2.
                    widget.SetData(partMaskValue.Where(t => ((int)data.PartMask & 1 << t) != 0).ToList(), partMaskValue,
                        (isEmpty, value, itemUI) =>
                        {
                            // Maps the position back to its flag to choose a label. Any position
                            // with no matching case gets null text.
                            PartMask item = (PartMask)(1 << value);
                            string text;
                            switch (item)
                            {
                                case PartMask.Hair:   text = Framework.I18nMgr.GetText("头发"); break;
                                case PartMask.upper:  text = Framework.I18nMgr.GetText("上身"); break;
                                case PartMask.lower:  text = Framework.I18nMgr.GetText("下身"); break;
                                case PartMask.shoe:   text = Framework.I18nMgr.GetText("鞋子"); break;
                                case PartMask.coat:   text = Framework.I18nMgr.GetText("外套"); break;
                                case PartMask.hat:    text = Framework.I18nMgr.GetText("帽子"); break;
                                default:              text = null; break;
                            }
                            itemUI.SetData(text);
                        });
                }, nameof(isCompleteCharacter)).HandleWidget(w => w.OnSelectChanged += widget =>
                {
                    // Rebuilds the mask from zero, so deselected bits are cleared and an empty
                    // selection leaves 0.
                    this.data.PartMask = 0;
                    foreach (var item in widget.GetSelectDatas<int>())
                    {
                        // Selecting 1 and 9 gives 2 | 512 = 514.
                        this.data.PartMask |= (PartMask)(1 << item);
                    }
                }).AddCompletedCheck();

            TakeDataHandle(unlockWidget)?.ResetEdit(
                (data, widget) =>
                {
                    // Unlike Name, UnlockOnStart is a plain value read and written directly.
                    widget.SetData(data.UnlockOnStart);
                })
                .Optional()
                .HandleWidget(w => w.OnValueChanged += value => this.data.UnlockOnStart = value)
                .AddCompletedCheck();
        }
    }
}
