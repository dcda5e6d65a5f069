/*
 * Builds a mod-editor sub-panel that binds a set of widgets to one OrganizationCompositionModData,
 * reached through the context's SerializeData. Each widget goes through the same TakeDataHandle
 * chain: ResetEdit pushes the stored value into the widget, InitWidget or HandleWidget subscribes
 * a handler that writes edits back, Optional marks some fields as not required, and
 * AddCompletedCheck registers the widget for completeness checks. Choosing a template also copies
 * the template's facility id into the facility part of the data and raises OnChangeTemplate.
 * FacilityLevelElementUI edits one level entry and rejects level points that do not rise above
 * every earlier level.
 */
using System.Linq;
using FrameworkNs;
using Zennerix.OrganizationSystem;
using ProjectSchoolNs.OrganizationalNs;
using ProjectSchoolNs.WorldNs;
using ProjectSchoolNs.WorldNs.FurnitureNs;
using ProjectSchoolNs.UINs.DataEditNs;
using ProjectSchoolNs.UINs.DataEditNs.WidgetNs;
using UnityEngine;

namespace ProjectSchoolNs.UINs.ModNs
{
    /// <summary>
    /// Holds the composition data being edited; every widget handler in the panel reads from and
    /// writes into this one SerializeData object.
    /// </summary>
    public class FacilityBasicEditContext
    {
        public OrganizationCompositionModData SerializeData;
    }

    public class FacilityBasicEditPanel: DataEditSubPanelBase<IOrganizationCompositionModAssetEditorPanel ,FacilityBasicEditContext>
    {
        [SerializeField] private InputFieldWidget nameWidget;
        [SerializeField] private InputFieldWidget descWidget;
        [SerializeField] private ValueSelectWidget templateWidget;
        [SerializeField] private TextureSelectorWidget smallIconWidget;
        [SerializeField] private TextureSelectorWidget largeIconWidget;
        [SerializeField] private TextureSelectorWidget previewIconWidget;
        [SerializeField] private SliderWidget maintenanceCostWidget;
        [SerializeField] private SliderWidget buyPriceWidget;
        [SerializeField] private ItemPanelWidget furnitureListWidget;
        [SerializeField] private ToggleWidget unlockOnStartWidget;
        [SerializeField] private FacilityLevelWidget facilityLevelWidget;

        /// <summary>
        /// Optional extra filter for the template picker; when unset, every mod template with a
        /// non-zero id is offered.
        /// </summary>
        public System.Func<Organization, bool> OnFilterTemplate;
        /// <summary>
        /// Raised only after a template change also resolved a facility template id.
        /// </summary>
        public System.Action OnChangeTemplate;
        
        protected override void OnInit()
        {
            base.OnInit();
            // The null-conditional after TakeDataHandle skips the whole chain when no handle is
            // returned for the widget.
            TakeDataHandle(nameWidget)
                ?.ResetEdit((data, widget) =>
                {
                    widget.SetData(data.SerializeData.NameI18n.Value);
                })
                .InitWidget(w =>
                {
                    // Replaces NameI18n with a new I18nText built from the raw typed text, passing
                    // null as the first argument, rather than changing the existing object.
                    w.OnValueChanged += (value) => data.SerializeData.NameI18n = new I18nText(null, value);
                })
                .AddCompletedCheck();
            
            TakeDataHandle(descWidget)
                ?.ResetEdit((data, widget) =>
                {
                    widget.SetData(data.SerializeData.DescI18n.Value);
                })
                .InitWidget(w =>
                {
                    w.OnValueChanged += (value) => data.SerializeData.DescI18n = new I18nText(null, value);
                })
                .AddCompletedCheck();
            
            TakeDataHandle(templateWidget)
                ?.ResetEdit((data, widget) => {
                    // The first lambda flags id 0 as a distinct case; the second turns an id into
                    // a name and icon, and a lookup that fails gives an empty name and a null icon
                    // through the bool test on org.
                    widget.SetDisplayMethod<long>(l => l == 0,
                        id =>
                        {
                            Singleton<OrganizationAssetTable>.Instance.IdIndex.TryGet(id, out Organization org);
                            return org ?
                                (org.GetOrganizationTemplateName(), org.GetIcon(true))
                                : ("", null);
                        });
                    widget.SetData<long>(data.SerializeData.Organization.TemplateId);
                })
                .InitWidget(w => {
                    w.OnClickSelect += (widget) => {
                        var panel = Singleton<UIManager>.Instance
                            .PushPanel<CommonSelectPanel>(
                                new UIPanelContext<CommonSelectPanel>("ModCommonSelectPanel", Singleton<UIManager>.Instance.StaticUIRoot.PanelRoot));
                        panel.SetPanelInfo(FrameworkNs.Framework.I18nMgr.GetText("选择设施"));
                        // The current selection is read so the picker can open with that template
                        // preselected.
                        var templateId = widget.GetCurrentSelectValue<long>();
                        // Offered candidates must have ModTemplate set, a non-zero Id and pass
                        // OnFilterTemplate; with a null filter the ?? true accepts every such
                        // template.
                        panel.SetData(Singleton<OrganizationAssetTable>.Instance.IdIndex.Get(templateId),
                            Singleton<OrganizationAssetTable>.Instance.GetAssetsWhenAsset(t =>
                                t.ModTemplate && t.Id != 0 && (OnFilterTemplate?.Invoke(t) ?? true)),
                            (ui, data) => {
                                ui.Icon.sprite = data.RawIcon;
                                ui.NameTxt.text = data.GetOrganizationTemplateName();
                            },
                            organization => {
                                // Hands the picked organization's id back to the widget rather
                                // than writing the data directly.
                                widget.SetNewData(organization.Id);
                            },
                            data => data.GetOrganizationTemplateName());
                    };
                    w.OnValueChanged += (widget) => {
                        var confOverride = data.SerializeData.Organization;
                        // TemplateId is stored even when the lookup below fails, so an unknown id
                        // still ends up in the data.
                        confOverride.TemplateId = widget.GetCurrentSelectValue<long>();
                        if (!Singleton<OrganizationAssetTable>.Instance.IdIndex.TryGet(confOverride.TemplateId, out Organization org))
                            return;
                        // Only an organization whose BuildFacility holds a Facility carries on;
                        // otherwise Facility.TemplateId keeps its old value and OnChangeTemplate
                        // is not raised.
                        if (org?.BuildFacility?.facility is not Facility fac)
                            return;
                        data.SerializeData.Facility.TemplateId = fac.Id;
                        OnChangeTemplate?.Invoke();
                    };
                })
                .AddCompletedCheck();
            
            // The three texture widgets store only a path string and are marked Optional, so an
            // empty icon does not block completion.
            TakeDataHandle(smallIconWidget)?
                .ResetEdit((data, widget) =>
                {
                    widget.SetData(data.SerializeData.SmallTexturePath, false);
                })
                .InitWidget(w =>
                {
                    w.OnValueChanged += (widget, _) => data.SerializeData.SmallTexturePath = widget.CurrentPath;
                })
                .Optional()
                .AddCompletedCheck();
            
            TakeDataHandle(largeIconWidget)?
                .ResetEdit((data, widget) =>
                {
                    widget.SetData(data.SerializeData.LargeTexturePath, false);
                })
                .InitWidget(w =>
                {
                    w.OnValueChanged += (widget, _) => data.SerializeData.LargeTexturePath = widget.CurrentPath;
                })
                .Optional()
                .AddCompletedCheck();
            
            TakeDataHandle(previewIconWidget)?
                .ResetEdit((data, widget) =>
                {
                    widget.SetData(data.SerializeData.PreviewTexturePath, false);
                })
                .InitWidget(w =>
                {
                    w.OnValueChanged += (widget, _) => data.SerializeData.PreviewTexturePath = widget.CurrentPath;
                })
                .Optional()
                .AddCompletedCheck();
            
            TakeDataHandle(maintenanceCostWidget)?
                .ResetEdit((data, widget)=>
                {
                    // Maintenance cost is limited to whole numbers from 0 to 9999.
                    widget.SetIntData(data.SerializeData.Facility.Override.MaintenanceCost, 0, 9999);
                })
                .InitWidget(w=>
                {
                    w.OnIntValueChanged += (value) => data.SerializeData.Facility.Override.MaintenanceCost = value;
                })
                .Optional()
                .AddCompletedCheck();
            
            TakeDataHandle(buyPriceWidget)?
                .ResetEdit((data, widget)=>
                {
                    // Buy price has a narrower range, 0 to 999.
                    widget.SetIntData(data.SerializeData.Facility.Override.BuyPrice, 0, 999);
                })
                .InitWidget(w=>
                {
                    w.OnIntValueChanged += (value) => data.SerializeData.Facility.Override.BuyPrice = value;
                })
                .Optional()
                .AddCompletedCheck();
            
            TakeDataHandle(furnitureListWidget)?
                .ResetEdit((data, widget) => {
                    // Renders each stored furniture id; an id missing from FurnitureAssetTable
                    // leaves its item UI untouched instead of failing.
                    widget.SetData<SimpleContentUI, long>(data.SerializeData.Facility.Override.FurnitureIds, (itemUI, id) => {
                        if (Singleton<FurnitureAssetTable>.Instance.TryGet(id, out var furniture))
                            itemUI.SetData(furniture.GetFurnitureName(), furniture.icon);
                    }, (values, confirmEdit) => {
                        // The edit callback opens the shared selection panel; its result reaches
                        // the list only through confirmEdit.
                        var selectPanel = Singleton<UIManager>.Instance
                            .PushPanel<CommonSelectPanel>(
                                new UIPanelContext<CommonSelectPanel>("ModCommonSelectPanel", Singleton<UIManager>.Instance.StaticUIRoot.PanelRoot));
                        selectPanel.SetPanelInfo(FrameworkNs.Framework.I18nMgr.GetText("选择家具"));
                        // Current ids are turned into furniture assets and the Where drops entries
                        // whose lookup gave a false value, so stale ids are not preselected.
                        selectPanel.SetData(values.Select(t => Singleton<FurnitureAssetTable>.Instance.Get(t)).Where( t => t),
                             Singleton<FurnitureAssetTable>.Instance.GetAllFurnituresInModEditor(),
                            (ui, d) => {
                                ui.SetData(d.GetFurnitureName(), d.icon);
                            },
                            ds => confirmEdit?.Invoke(ds.Select(t => t.Id).ToList()),
                            f => f.GetFurnitureName());
                    });
                })
                .HandleWidget(w =>
                {
                    // Stores a fresh array taken from the widget's current list each time it
                    // changes.
                    w.OnValueChanged += (widget) => data.SerializeData.Facility.Override.FurnitureIds = widget.GetData<long>().ToArray();
                } )
                .AddCompletedCheck();
            
            TakeDataHandle(unlockOnStartWidget)?
                .ResetEdit((data, widget)=>{
                    widget.SetData(data.SerializeData.UnlockOnStart);
                })
                .InitWidget(w=>{
                    w.OnValueChanged += (value) => data.SerializeData.UnlockOnStart = value;
                })
                .AddCompletedCheck();
            
            TakeDataHandle(facilityLevelWidget)?
                .ResetEdit((data, widget) =>{
                    // A new list is built from LevelConfig, so adding or removing entries in the
                    // widget does not alter the stored array until OnValueChanged assigns a new
                    // one.
                    widget.SetData(new System.Collections.Generic.List<OrganizationLevel>(data.SerializeData.Organization.Override.LevelConfig));
                })
                .InitWidget((w) =>{
                    // The whole level array is replaced on each change, keeping its order as the
                    // widget holds it.
                    w.OnValueChanged += (value) => data.SerializeData.Organization.Override.LevelConfig = value.ToArray();
                })
                .AddCompletedCheck();
        }
        
    }
    
    /// <summary>
    /// One row of the level editor: shows a level number and edits that level's experience
    /// requirement and efficiency buff.
    /// </summary>
    public class FacilityLevelElementUI : BaseWidget
    {
        public TMPro.TMP_Text Title;
        public IntInputFieldWidget Exp;
        public FloatInputFieldWidget Eff;

        /// <summary>
        /// One-based level number; the entry itself sits at datas[level - 1].
        /// </summary>
        private int level;
        private OrganizationLevel organizationLevel;
        /// <summary>
        /// The full level list, kept so validation can compare this entry against the levels before
        /// it.
        /// </summary>
        private System.Collections.Generic.List<OrganizationLevel> datas;

        protected override void Awake()
        {
            base.Awake();
            // Handlers are attached once in Awake, so SetData must assign organizationLevel before
            // the first edit arrives.
            Exp.OnValueChanged += OnExpChanged;
            Eff.OnValueChanged += OnEffChanged;
        }
        
        void OnEffChanged(FloatInputFieldWidget widget, float value)
        {
            // Writes into the same OrganizationLevel passed to SetData, with no copy made here.
            organizationLevel.efficiencyBuff = value;
            UpdateState();
        }
        
        void OnExpChanged(IntInputFieldWidget widget,int value)
        {
            // A new requirement can make this row invalid if it no longer exceeds every earlier
            // level.
            organizationLevel.requirement.LevelPoints = value;
            UpdateState();
        }
        
        public void SetData(int level, OrganizationLevel organizationLevel,System.Collections.Generic.List<OrganizationLevel> datas)
        {
            this.level = level;
            this.organizationLevel = organizationLevel;
            this.datas = datas;
            
            // The title is the localized level label followed by the level number, e.g. the label
            // plus "3".
            Title.text = FrameworkNs.Framework.I18nMgr.GetText("等级", "等级") + level.ToString();
            // LevelPoints is cast to int for the field, which accepts 0 to 100000.
            Exp.SetData((int)organizationLevel.requirement.LevelPoints, 0, 100000);
            // Efficiency buff is limited to 0 to 10.
            Eff.SetData(organizationLevel.efficiencyBuff, 0f, 10f);
            UpdateState();
        }
        
        protected override bool IsValid(out bool hasBeenConfigured)
        {
            // Always reports the row as configured; only the ordering rule below can fail it.
            hasBeenConfigured = true;
            // Walks every earlier entry: for level 3 it checks datas[1] then datas[0], and for
            // level 1 the loop does not run, so the first level is always valid.
            for (int i = level - 2; i >= 0; i--)
            {
                // Requirements must rise strictly, e.g. earlier 500 against this 500 fails, while
                // this 501 passes.
                if (datas[i].requirement.LevelPoints >= organizationLevel.requirement.LevelPoints)
                    return false; 
            }
            return true;
        }
    }
}
