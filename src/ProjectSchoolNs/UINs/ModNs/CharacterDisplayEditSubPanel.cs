/*
 * Binds the mod editor's appearance widgets to the edited character's appearance. Sliders and
 * color widgets edit skin color, hair color, physique and fat, a toggle switches between a whole
 * suit and separate clothing parts, and horizontal selectors pick the suit, the hair and each
 * clothing slot. OnInit first builds lookup tables of part groups and parts from the loaded
 * character config, leaving out entries hidden from mod editing, then lets mod asset parts add or
 * replace entries by Id. Each edit reads the appearance from the data, changes one field, writes
 * it back and asks the owner panel to refresh. Widgets tagged "suit" are rebuilt together when the
 * suit toggle, the ignore-sex toggle or the sex changes.
 */
using System.Collections.Generic;
using System.Linq;
using FrameworkNs;
using FrameworkNs.UtilitiesNs;
using Zennerix;
using Zennerix.CharacterSystem;
using ProjectSchoolNs.CharacterNs;
using ProjectSchoolNs.UINs.DataEditNs.WidgetNs;
using UnityEngine;

namespace ProjectSchoolNs.UINs.ModNs
{
    /// <summary>
    /// Sub-panel of the character appearance editor; its widgets are wired once in OnInit, and all
    /// later work happens in widget callbacks and SetSex.
    /// </summary>
    public class CharacterDisplayEditSubPanel : DataEditNs.DataEditSubPanelBase<ICharacterAppearanceEditorPanel,
        CharacterDisplayEditContext>
    {
        [SerializeField] SliderWidget statureWidget;
        [SerializeField] SliderWidget fatWidget;
        [SerializeField] ColorWidget skinColorWidget;
        [SerializeField] ColorWidget hairColorWidget;
        [SerializeField] ToggleWidget ignoreSexWidget;
        [SerializeField] ToggleWidget useSuitWidget;
        [SerializeField] HorizontalSelectWidget suitWidget;
        [SerializeField] HorizontalSelectWidget hairWidget;
        [SerializeField] HorizontalSelectWidget upperWidget;
        [SerializeField] HorizontalSelectWidget lowerWidget;
        [SerializeField] HorizontalSelectWidget shoeWidget;
        [SerializeField] HorizontalSelectWidget coatWidget;
        [SerializeField] HorizontalSelectWidget hatWidget;
        [SerializeField] HorizontalSelectWidget attachmentWidget;

        /// <summary>
        /// Cached in OnInit from ResourcesLoader; its DefaultCharacterAppearance decides which
        /// option comes first in each selector.
        /// </summary>
        CharacterPartConfigV2 characterPartConfigV2;
        /// <summary>
        /// Parts by Id, for the hair and clothing-slot selectors and their item labels; config
        /// entries first, then mod asset parts with the same Id overwrite them.
        /// </summary>
        readonly Dictionary<long, CharacterPart> partGuidDic = new Dictionary<long, CharacterPart>();
        /// <summary>
        /// Part groups by Id, used as the suit option list and for suit item labels; filled the
        /// same way as partGuidDic.
        /// </summary>
        readonly Dictionary<long, CharacterPartGroup> characterPartGroupDic = new Dictionary<long, CharacterPartGroup>();


        /// <summary>
        /// Order matters: both lookup tables must be complete before any widget reset runs, because
        /// the reset lambdas enumerate them.
        /// </summary>
        protected override void OnInit()
        {
            base.OnInit();
            characterPartConfigV2 = ResourcesLoader.characterConfig.characterPartConfigV2;

            characterPartGroupDic.AddRange(
                characterPartConfigV2.CharacterPartGroupDic.Where(t => !t.Value.HideInModEdit));
            partGuidDic.AddRange(characterPartConfigV2.partGUIDDic.Where(t => !t.Value.HideInModEdit));
            
            // The mod asset user is initialized here so its part dictionaries are filled before
            // they are merged below.
            Singleton<CharacterPartModAssetUser>.Instance.Init();
            foreach (var part in Singleton<CharacterPartModAssetUser>.Instance.CharacterPartDict.Values)
            {
                // The indexer overwrites, so a mod part whose Id matches a config part replaces it
                // instead of throwing on a duplicate key.
                partGuidDic[part.Id] = part;
            }

            foreach (var part in Singleton<CharacterPartModAssetUser>.Instance.CharacterPartGroupDict.Values)
            {
                characterPartGroupDic[part.Id] = part;
            }

            var createCharacterConfig = ResourcesLoader.characterConfig.createCharacterConfig;
            {
                // The chain is null-conditional: when TakeDataHandle returns null, neither the
                // reset nor the change handler is registered for that widget.
                TakeDataHandle(skinColorWidget)?.ResetEdit((data, widget) =>
                    {
                        var appearance = data.AppearanceProp.Get();
                        widget.SetData(appearance.SkinColor);
                    })
                    .HandleWidget(widget => { widget.OnValueChanged += (value) => { RefreshAppearance(ChangeValueHandle); return; void ChangeValueHandle(ref Appearance appearance) {
                            appearance.SkinColor = value;
                        } }; });
                TakeDataHandle(hairColorWidget)?.ResetEdit((data, widget) =>
                    {
                        var appearance = data.AppearanceProp.Get();
                        widget.SetData(appearance.hairColor);
                    })
                    .HandleWidget(widget => {  widget.OnValueChanged += (value) => { RefreshAppearance(ChangeValueHandle); return; void ChangeValueHandle(ref Appearance appearance) {
                            appearance.hairColor = value;
                        } }; });
                TakeDataHandle(statureWidget)?.ResetEdit((data, widget) =>
                    {
                        var appearance = data.AppearanceProp.Get();
                        // The slider is limited to physiqueRange from the create-character config,
                        // x as minimum and y as maximum.
                        widget.SetData(appearance.Physique, createCharacterConfig.physiqueRange.x,
                            createCharacterConfig.physiqueRange.y);
                    })
                    .HandleWidget(widget => {  widget.OnValueChanged += (value) => { RefreshAppearance(ChangeValueHandle); return; void ChangeValueHandle(ref Appearance appearance) {
                            appearance.Physique = value;
                        } }; });
                TakeDataHandle(fatWidget)?.ResetEdit((data, widget) =>
                    {
                        var appearance = data.AppearanceProp.Get();
                        widget.SetData(appearance.fat, createCharacterConfig.fatRange.x,
                            createCharacterConfig.fatRange.y);
                    })
                    .HandleWidget(widget => {  widget.OnValueChanged += (value) => { RefreshAppearance(ChangeValueHandle); return; void ChangeValueHandle(ref Appearance appearance) {
                            appearance.fat = value;
                        } }; });

                // Toggling ignore-sex only rebuilds the "suit"-tagged selectors so their option
                // lists are filtered again; it changes no appearance data itself.
                TakeHandle(ignoreSexWidget)?.HandleWidget(widget => {  widget.OnValueChanged += (a) => ResetEditWithTag("suit"); });
                // InitWidget sets the toggle from the data; a Suit id above zero counts as wearing
                // a suit.
                TakeDataHandle(useSuitWidget)?.InitWidget((data, widget) =>
                    {
                        var appearance = data.AppearanceProp.Get();
                        widget.SetData(appearance.Suit > 0);
                    })
                    .ResetEdit()
                    .HandleWidget(widget => 
                    {  widget.OnValueChanged += (isOn) =>
                    {
                        // This handler does not go through RefreshAppearance because it also has
                        // to rebuild the tagged widgets after writing the data.
                        var appearance = data.AppearanceProp.Get();
                        if (isOn)
                        {
                            // useSuitId holds the last suit picked in suitWidget, so turning the
                            // toggle off and on again restores that suit; CleanBody is then
                            // applied to the body parts.
                            appearance.Suit = useSuitId;
                            appearance.CleanBody();
                        }
                        else
                        {
                            // Turning the toggle off hands the suit removal to
                            // AppearanceUtil.UnsetSuit on the local copy, which is written back
                            // below.
                            AppearanceUtil.UnsetSuit(ref appearance);
                        }

                        data.AppearanceProp.Set(appearance);
                        owner.RefreshAppearance();
                        // Rebuilding the tagged widgets re-evaluates their reset conditions:
                        // suitWidget's needs the toggle on, and the clothing-slot selectors need
                        // it off or missing.
                        ResetEditWithTag("suit");
                    }; });
                // The first ResetEdit argument is a condition, the reset lambda is second, and
                // "suit" is the tag that ResetEditWithTag uses to rebuild this widget.
                TakeRecordHandle(suitWidget)?
                    .ResetEdit(t=>useSuitWidget && useSuitWidget.IsOn,
                        (data, widget) =>
                        {
                            var appearance = data.AppearanceProp.Get();
                            // Options are all part groups matching the current sex, or every group
                            // when the ignore-sex toggle is missing or on. The default suit is
                            // moved to the front, and ids of zero or below are dropped. Example:
                            // default 5 and groups 3, 5, 7 give 5, 3, 7; default 0 gives 3, 5, 7.
                            widget.SetData(appearance.Suit,
                                characterPartGroupDic.Values.Where(t => !ignoreSexWidget
                                                                        || ignoreSexWidget.IsOn ||
                                                                        (isMale && t.male) ||
                                                                        (!isMale && t.female))
                                    .Where(t => t.Id != characterPartConfigV2.DefaultCharacterAppearance.Suit)
                                    .Select(t => t.Id)
                                    .Prepend(characterPartConfigV2.DefaultCharacterAppearance.Suit).Where(t=>t > 0),
                                (isEmpty, suitId, itemUI) =>
                                {
                                    itemUI.SetIsEmpty(isEmpty);
                                    if (isEmpty)
                                    {
                                        return;
                                    }

                                    // An id missing from the table leaves the item marked
                                    // non-empty but without a label or icon.
                                    if (characterPartGroupDic.TryGetValue(suitId, out var part))
                                    {
                                        itemUI.SetData(part.DebugNameI18n.GetText(), part.Icon);
                                    }
                                });
                        }, "suit")
                    .Optional()
                    .HandleWidget(w => { w.OnSelectChanged += (widget) =>
                    {
                        // Picking a suit writes it, applies CleanBody to the body parts and
                        // remembers the id in useSuitId for the suit toggle.
                        RefreshAppearance(ChangeValueHandle);
                        return;
                        void ChangeValueHandle(ref Appearance appearance)
                        {
                            appearance.Suit = widget.GetSelectData<long>();
                            appearance.CleanBody();
                            useSuitId = appearance.Suit;
                        }
                    }; });
                // Hair has no reset condition, so unlike the clothing slots it is offered with or
                // without a suit; it still carries the "suit" tag so sex changes refilter it.
                TakeDataHandle(hairWidget)?.ResetEdit((data, widget) =>
                    {
                        var appearance = data.AppearanceProp.Get();
                        widget.SetData(appearance.HairID,
                            partGuidDic.Values.Where(t => t.partMask == PartMask.Hair)
                                .Where(t => !ignoreSexWidget || ignoreSexWidget.IsOn ||
                                            (isMale && t.male) || (!isMale && t.female))
                                .Where(t => t.Id != characterPartConfigV2.DefaultCharacterAppearance.HairID)
                                .Select(t => t.Id)
                                .Prepend(characterPartConfigV2.DefaultCharacterAppearance.HairID).Where(t=>t > 0),
                            InitCharacterPartItemUI);
                    },"suit").Optional()
                    .HandleWidget(w => { w.OnSelectChanged += (widget) =>
                    {
                        RefreshAppearance(ChangeValueHandle);
                        return;
                        void ChangeValueHandle(ref Appearance appearance)
                        {
                            appearance.HairID = widget.GetSelectData<long>();
                        }
                    }; });
                // The clothing-slot selectors (upper, lower, shoe, coat, hat) all follow one
                // pattern: they are active only when the suit toggle is off or missing. Parts are
                // filtered by their partMask slot and by sex, with the slot's default first and
                // non-positive ids removed.
                TakeRecordHandle(upperWidget)?.ResetEdit(a=>!useSuitWidget || !useSuitWidget.IsOn, (data, widget) =>
                    {
                        var appearance = data.AppearanceProp.Get();
                        widget.SetData(appearance.Upper,
                            partGuidDic.Values.Where(t => t.partMask == PartMask.upper)
                                .Where(t => !ignoreSexWidget || ignoreSexWidget.IsOn ||
                                            (isMale && t.male) || (!isMale && t.female))
                                .Where(t => t.Id != characterPartConfigV2.DefaultCharacterAppearance.Upper)
                                .Select(t => t.Id)
                                .Prepend(characterPartConfigV2.DefaultCharacterAppearance.Upper).Where(t=>t > 0),
                            InitCharacterPartItemUI);
                    },"suit").Optional()
                    .HandleWidget(w => { w.OnSelectChanged += (widget) =>
                    {
                        RefreshAppearance(ChangeValueHandle);
                        return;
                        void ChangeValueHandle(ref Appearance appearance)
                        {
                            appearance.Upper = widget.GetSelectData<long>();
                        }
                    }; });
                TakeRecordHandle(lowerWidget)?.ResetEdit(a=>!useSuitWidget || !useSuitWidget.IsOn, (data, widget) =>
                    {
                        var appearance = data.AppearanceProp.Get();
                        widget.SetData(appearance.Lower,
                            partGuidDic.Values.Where(t => t.partMask == PartMask.lower)
                                .Where(t => !ignoreSexWidget || ignoreSexWidget.IsOn ||
                                            (isMale && t.male) || (!isMale && t.female))
                                .Where(t => t.Id != characterPartConfigV2.DefaultCharacterAppearance.Lower)
                                .Select(t => t.Id)
                                .Prepend(characterPartConfigV2.DefaultCharacterAppearance.Lower).Where(t=>t > 0),
                            InitCharacterPartItemUI);
                    },"suit").Optional()
                    .HandleWidget(w => { w.OnSelectChanged += (widget) =>
                    {
                        RefreshAppearance(ChangeValueHandle);
                        return;
                        void ChangeValueHandle(ref Appearance appearance)
                        {
                            appearance.Lower = widget.GetSelectData<long>();
                        }
                    }; });
                TakeRecordHandle(shoeWidget)?.ResetEdit(a=>!useSuitWidget || !useSuitWidget.IsOn, (data, widget) =>
                    {
                        var appearance = data.AppearanceProp.Get();
                        widget.SetData(appearance.Shoe,
                            partGuidDic.Values.Where(t => t.partMask == PartMask.shoe)
                                .Where(t => !ignoreSexWidget || ignoreSexWidget.IsOn ||
                                            (isMale && t.male) || (!isMale && t.female))
                                .Where(t => t.Id != characterPartConfigV2.DefaultCharacterAppearance.Shoe)
                                .Select(t => t.Id)
                                .Prepend(characterPartConfigV2.DefaultCharacterAppearance.Shoe).Where(t=>t > 0),
                            InitCharacterPartItemUI);
                    },"suit").Optional()
                    .HandleWidget(w => { w.OnSelectChanged += (widget) =>
                    {
                        RefreshAppearance(ChangeValueHandle);
                        return;
                        void ChangeValueHandle(ref Appearance appearance)
                        {
                            appearance.Shoe = widget.GetSelectData<long>();
                        }
                    }; });
                TakeRecordHandle(coatWidget)?.ResetEdit(a=>!useSuitWidget || !useSuitWidget.IsOn, (data, widget) =>
                    {
                        var appearance = data.AppearanceProp.Get();
                        widget.SetData(appearance.Coat,
                            partGuidDic.Values.Where(t => t.partMask == PartMask.coat)
                                .Where(t => !ignoreSexWidget || ignoreSexWidget.IsOn ||
                                            (isMale && t.male) || (!isMale && t.female))
                                .Where(t => t.Id != characterPartConfigV2.DefaultCharacterAppearance.Coat)
                                .Select(t => t.Id)
                                .Prepend(characterPartConfigV2.DefaultCharacterAppearance.Coat).Where(t=>t > 0),
                            InitCharacterPartItemUI);
                    },"suit").Optional()
                    .HandleWidget(w => { w.OnSelectChanged += (widget) =>
                    {
                        RefreshAppearance(ChangeValueHandle);
                        return;
                        void ChangeValueHandle(ref Appearance appearance)
                        {
                            appearance.Coat = widget.GetSelectData<long>();
                        }
                    }; });
                TakeRecordHandle(hatWidget)?.ResetEdit(a=>!useSuitWidget || !useSuitWidget.IsOn, (data, widget) =>
                    {
                        var appearance = data.AppearanceProp.Get();
                        widget.SetData(appearance.Hat,
                            partGuidDic.Values.Where(t => t.partMask == PartMask.hat)
                                .Where(t => !ignoreSexWidget || ignoreSexWidget.IsOn ||
                                            (isMale && t.male) || (!isMale && t.female))
                                .Where(t => t.Id != characterPartConfigV2.DefaultCharacterAppearance.Hat)
                                .Select(t => t.Id)
                                .Prepend(characterPartConfigV2.DefaultCharacterAppearance.Hat).Where(t=>t > 0),
                            InitCharacterPartItemUI);
                    },"suit").Optional()
                    .HandleWidget(w => { w.OnSelectChanged += (widget) =>
                    {
                        RefreshAppearance(ChangeValueHandle);
                        return;
                        void ChangeValueHandle(ref Appearance appearance)
                        {
                            appearance.Hat = widget.GetSelectData<long>();
                        }
                    }; });
                return;

                // Shared write path for plain field edits. The change is made on a local copy, and
                // the edit takes effect only through AppearanceProp.Set, followed by a preview
                // refresh on the owner.
                void RefreshAppearance(ChangeValueHandle changeHandle)
                {
                    var appearance = data.AppearanceProp.Get();
                    changeHandle(ref appearance);
                    data.AppearanceProp.Set(appearance);
                    owner.RefreshAppearance();
                }
            }
        }

        /// <summary>
        /// Item renderer for the part selectors; looks ids up in partGuidDic, while the suit
        /// selector uses characterPartGroupDic instead.
        /// </summary>
        void InitCharacterPartItemUI(bool isEmpty, long value, HorizontalSelectItem itemUI)
        {
            itemUI.SetIsEmpty(isEmpty);
            if (isEmpty)
            {
                return;
            }

            // An unknown id returns early, so the item stays non-empty but keeps whatever label
            // and icon it showed before.
            if (!partGuidDic.TryGetValue(value, out var part))
            {
                return;
            }
            itemUI.SetData(part.DebugNameI18n.GetText(), part.Icon);
        }

        /// <summary>
        /// Records the character's sex for the option filters. Example: switching from female to
        /// male with the ignore-sex toggle off and updatePanel true rebuilds every "suit"-tagged
        /// selector. With updatePanel false, the new sex only shows at the next rebuild.
        /// </summary>
        public void SetSex(bool isMale, bool updatePanel = false)
        {
            if (this.isMale == isMale)
            {
                return;
            }

            this.isMale = isMale;
            // When the toggle is missing (Unity's null test) or on, the filters ignore sex, so a
            // rebuild would change nothing.
            if (!ignoreSexWidget || ignoreSexWidget.IsOn)
            {
                return;
            }

            if (updatePanel)
            {
                ResetEditWithTag("suit");
            }
        }

        /// <summary>
        /// Starts false, so until SetSex is called the filters offer parts flagged female.
        /// </summary>
        bool isMale;
        /// <summary>
        /// Starts at 0 and is only set by a suit selection in suitWidget.
        /// </summary>
        long useSuitId;

        /// <summary>
        /// The ref parameter lets each local change function modify the caller's appearance in
        /// place before RefreshAppearance writes it back.
        /// </summary>
        delegate void ChangeValueHandle(ref Appearance appearance);
    }
}
