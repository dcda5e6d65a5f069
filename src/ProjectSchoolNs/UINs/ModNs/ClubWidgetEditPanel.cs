/*
 * Builds the club editing sub-panel of the mod creator by binding each serialized widget to one
 * field of the ClubModData record held in the inherited data field. Each TakeDataHandle chain has
 * two parts: ResetEdit pushes the current data into the widget, and InitWidget or HandleWidget
 * wires the widget's change events back into data. Recommended schools, positions and enemy
 * schools are edited in secondary panels pushed through UIManager, and their results return
 * through widget.SetNewData. The furniture/strategy list carries the "dependFurniture" tag, so the
 * position editor and the court editor both call ResetEditWithTag on it and it rebuilds from data
 * after they change things.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FrameworkNs;
using FrameworkNs.UtilitiesNs;
using Zennerix.CharacterSystem;
using ProjectSchoolNs.AssetNs;
using ProjectSchoolNs.CharacterNs.PropertyNs;
using ProjectSchoolNs.ClubNs;
using ProjectSchoolNs.CourseNs;
using ProjectSchoolNs.OrganizationalNs;
using ProjectSchoolNs.UINs.DataEditNs;
using ProjectSchoolNs.UINs.DataEditNs.WidgetNs;
using ProjectSchoolNs.WorldNs;
using ProjectSchoolNs.WorldNs.FurnitureNs;
using UnityEngine;
using UnityEngine.UI;
using UnityExtensions.Tween;

namespace ProjectSchoolNs.UINs.ModNs
{
    /// <summary>
    /// Editing sub-panel for ClubModData inside ClubCreatorPanel; every handler below reads and
    /// writes the inherited data field, so it acts on whichever record is current when the event
    /// fires.
    /// </summary>
    public class ClubWidgetEditPanel : DataEditSubPanelBase<ClubCreatorPanel, ClubModData>
    {
        [SerializeField] private DropdownWidget clubTypeWidget;
        [SerializeField] private ListWidget propertyListWidget;
        [SerializeField] private ValueSelectWidget recommendSchoolWidget;
        [SerializeField] private ValueSelectWidget positionEditWidget;
        [SerializeField] private ListWidget dependFurnitureWidget;
        [SerializeField] private ValueSelectWidget schoolEnemyWidget;
        [SerializeField] private TextureSelectorWidget matchImageWidget;
        [SerializeField] private CommonFileSelectorWidget matchFileSelectorWidget;

        /// <summary>
        /// Played forward when the court editor opens and backward when that editor closes.
        /// </summary>
        [SerializeField] private TweenPlayer tweenPlayer;
        /// <summary>
        /// Secondary editor for one strategy category, opened only through EditStrategyCategory.
        /// </summary>
        [SerializeField] private ClubCourtEditPanel clubCourtEditPanel;

        /// <summary>
        /// Registers every widget binding once; the ResetEdit lambdas run again whenever a handle
        /// is reset, while the event handlers stay attached.
        /// </summary>
        protected override void OnInit()
        {
            base.OnInit();

            TakeDataHandle(clubTypeWidget)?.ResetEdit((data, widget) =>
            {
                // Options come from every BasePropertyType value, and the cast fallback yields an
                // empty option list instead of null; each option is labelled with the text of the
                // category the type maps to, not with the base property's own name.
                widget.SetDataByValue(data.BasePropertyType, (Enum.GetValues(typeof(BasePropertyType)) as BasePropertyType[] ??
                                                             Array.Empty<BasePropertyType>())
                    .Select(t => new ElementOptionData<BasePropertyType>(t, TextTable.CategoryTypeText(t.BasePropertyToCagegory()),
                        SpriteTable.GetBasePropertyIcon(t)))
                    .ToList());
            }).InitWidget(w => w.OnValueChanged += (widget, _) =>
                {
                    data.BasePropertyType = (widget.GetCurrentSelectValue<BasePropertyType>());
                    // Changing the club type rewrites existing usages to match: base usages take
                    // the new type, second usages take its mapped category, and all other usage
                    // kinds are left unchanged.
                    foreach (var usage in data.ClubPropertyUsages)
                    {
                        switch (usage)
                        {
                            case BasePropertyUsage basePropertyUsage:
                                basePropertyUsage.basePropertyType = data.BasePropertyType;
                                break;
                            case SecondPropertyUsage secondPropertyUsage:
                                secondPropertyUsage.secondPropertyType = data.BasePropertyType.BasePropertyToCagegory();
                                break;
                        }
                    }
                })
                .AddCompletedCheck();

            TakeDataHandle(propertyListWidget)?.ResetEdit((data, widget) =>
            {
                // Adding is allowed only while fewer than five usages exist; at five the add
                // action is refused.
                widget.SetCanAdd<ClubPropertyEditElementUI>((datas) => datas.Count < 5);
                widget.SetData<ClubPropertyEditElementUI, ClubPropertyUsage>(data.ClubPropertyUsages, (datas, add) =>
                {
                    // Holds every value that must not be offered: the Undefined and Max sentinels,
                    // four extended types, CategoryType.other, and everything already used. Values
                    // of different enum types share this HashSet<object> without clashing, because
                    // a boxed BasePropertyType never equals a boxed CategoryType even when their
                    // numbers match.
                    var existSet = new HashSet<object>();
                    existSet.Add(InternalExtendedPropertyType.Undefined);
                    existSet.Add(InternalExtendedPropertyType.Max);

                    existSet.Add(InternalExtendedPropertyType.Attractive);
                    existSet.Add(InternalExtendedPropertyType.Management);
                    existSet.Add(InternalExtendedPropertyType.Weight);
                    existSet.Add(InternalExtendedPropertyType.Muscle);
                    existSet.Add(CategoryType.other);

                    // Only InternalPropertyUsage entries are excluded by value; custom definition
                    // usages add nothing to the set.
                    foreach (var usage in datas)
                    {
                        if (usage is InternalPropertyUsage internalPropertyUsage)
                        {
                            switch (internalPropertyUsage.UsageType)
                            {
                                case InternalPropertyUsage.Type.Base:
                                    existSet.Add(internalPropertyUsage.BasePropertyType);
                                    break;
                                case InternalPropertyUsage.Type.Second:
                                    existSet.Add(internalPropertyUsage.SecondPropertyType);
                                    break;
                                case InternalPropertyUsage.Type.Extended:
                                    existSet.Add(internalPropertyUsage.InternalExtendedPropertyType);
                                    break;
                            }
                        }
                    }

                    // The menu lists the remaining base types first, then categories, then
                    // extended types, and ends with the custom entry.
                    var menuElements = new List<CommonUIMenu.CommonUIMenuElement>();

                    foreach (BasePropertyType value in Enum.GetValues(typeof(BasePropertyType)))
                    {
                        if (!existSet.Contains(value))
                        {
                            menuElements.Add(new CommonUIMenu.CommonUIMenuElement(SpriteTable.GetBasePropertyIcon(value), TextTable.BasePropertyDicText(value), () =>
                            {
                                add(new InternalPropertyUsage()
                                    {BasePropertyType = value, UsageType = InternalPropertyUsage.Type.Base});
                            }));
                        }
                    }

                    foreach (CategoryType value in Enum.GetValues(typeof(CategoryType)))
                    {
                        if (!existSet.Contains(value))
                        {
                            menuElements.Add(new CommonUIMenu.CommonUIMenuElement(SpriteTable.GetCatgoryIcon(value), TextTable.CategoryTypeText(value), () =>
                            {
                                add(new InternalPropertyUsage()
                                    {SecondPropertyType = value, UsageType = InternalPropertyUsage.Type.Second});
                            }));
                        }
                    }

                    // Extended entries take their icon and name from
                    // InternalExtendedPropertyConfig; a type with no matching definition gets a
                    // null icon and null name.
                    var config = Framework.ConfigMgr.GetConfig<InternalExtendedPropertyConfig>();

                    foreach (InternalExtendedPropertyType value in Enum.GetValues(typeof(InternalExtendedPropertyType)))
                    {
                        if (!existSet.Contains(value))
                        {
                            var definition = config.definitions.Find(t => t.type == value);
                            menuElements.Add(new CommonUIMenu.CommonUIMenuElement(definition?.icon, definition?.nameI18n.GetText(), () =>
                            {
                                add(new InternalPropertyUsage()
                                    {InternalExtendedPropertyType = value, UsageType = InternalPropertyUsage.Type.Extended});
                            }));
                        }
                    }

                    // The custom entry bypasses existSet, so any number of custom properties can
                    // be added. Each gets a fresh unique id, a value range of 0 to 100, a grow
                    // value of 1 and a random range of 0 to 5.
                    menuElements.Add(new CommonUIMenu.CommonUIMenuElement(string.Empty, Framework.I18nMgr.GetText("自定义"), () =>
                    {
                        add(new ExtendedPropertyDefinitionUsage()
                        {
                            Id = Utilities.NewUniqueLongId(),
                            ValueRange = new Vector2Int(0, 100),
                            GrowValue = 1,
                            RandomValueRange = new Vector2Int(0, 5)
                        });
                    }));
                    // The chosen element's callback calls add, which appends the new usage to the
                    // list widget.
                    CommonUIMenu.NewMenu(string.Empty, menuElements, "CommonUIMenu");
                }, (value, del) =>
                {
                    // Removal happens immediately, with no confirmation step.
                    del();
                }, (itemUI, value) =>
                {
                    itemUI.SetData(value.Value);
                });
            }).HandleWidget(w =>
            {
                // Any state change makes the widget refresh its own state.
                w.OnStateChanged += () => { w.UpdateState(true); };
                w.OnValueChanged += (widget) =>
                {
                    // Replaces the stored usages with a new array built from the widget's current
                    // items, in list order.
                    data.ClubPropertyUsages = widget.GetDatas<ClubPropertyUsage>().ToArray();
                };
            }).AddCompletedCheck();

            var handle = TakeDataHandle(recommendSchoolWidget)?.ResetEdit((data, widget) =>
            {
                // The predicate is true for a null or empty array; the second function supplies
                // the label looked up by the i18n key "配置" together with a null second item.
                widget.SetDisplayMethod<ClubModData.ClubRecommendSchoolProxy[]>((l) => l is not {Length: > 0},
                    (arr) => (Framework.I18nMgr.GetText("配置", "配置"), null));
                widget.SetData(data.ClubRecommendSchoolProxies);
            }).InitWidget(w =>
            {
                w.OnClickSelect += widget =>
                {
                    // Opens the school picker with the current array; the edited array returns
                    // through widget.SetNewData, and OnValueChanged then copies it into data.
                    Singleton<UIManager>.Instance.PushPanel(new UIPanelContext<ClubRecommendSchoolPanel>("ModSchoolSelectPanel", Singleton<UIManager>.Instance.StaticUIRoot.PanelRoot))
                        .SetData(widget.GetCurrentSelectValue<ClubModData.ClubRecommendSchoolProxy[]>(),
                            widget.SetNewData); //设置数据
                };
                w.OnValueChanged += (widget) =>
                {
                    data.ClubRecommendSchoolProxies = widget.GetCurrentSelectValue<ClubModData.ClubRecommendSchoolProxy[]>();
                };
            });
            // The handle variable is reused for each widget; AddCompletedCheck runs only when a
            // handle was actually taken.
            handle?.AddCompletedCheck();

            handle = TakeDataHandle(positionEditWidget)?.ResetEdit((data, widget) =>
            {
                widget.SetDisplayMethod<ClubModData.MemberJobDefinitionProxy[]>((l) => l is not {Length: > 0},
                    (arr) => (Framework.I18nMgr.GetText("配置", "配置"), null));
                widget.SetData(data.MemberJobDefinitionProxies);
            }).InitWidget(w =>
            {
                w.OnClickSelect += widget =>
                {
                    // Besides the current positions, the position editor receives only the custom
                    // ExtendedPropertyDefinitionUsage entries from the property list.
                    Singleton<UIManager>.Instance
                        .PushPanel(new UIPanelContext<ClubStrategyPositionEditPanel>("ModPositionSelectPanel",
                            Singleton<UIManager>.Instance.StaticUIRoot.PanelRoot))
                        .SetData(widget.GetCurrentSelectValue<ClubModData.MemberJobDefinitionProxy[]>(),
                            data.ClubPropertyUsages.OfType<ExtendedPropertyDefinitionUsage>()
                                .ToArray(),
                            (newData) =>
                            {
                                widget.SetNewData(newData);
                                // After positions change, the furniture list is reset by its tag
                                // so its elements rebuild against the new data.
                                ResetEditWithTag("dependFurniture");
                            }
                        ); //设置数据
                };
                w.OnValueChanged += (widget) =>
                {
                    data.MemberJobDefinitionProxies = widget.GetCurrentSelectValue<ClubModData.MemberJobDefinitionProxy[]>();
                };
            });
            handle?.AddCompletedCheck();

            TakeDataHandle(dependFurnitureWidget)?.ResetEdit((data, widget) =>
            {
                widget.SetData<ClubCourtElementUI, ClubModData.ClubStrategyCategoryProxy>(data.StrategyCategoryProxies,
                    (datas, add) =>
                    {
                        // Furniture that a category already depends on is hidden. For example, if
                        // categories use furniture ids 3 and 7, the picker offers every mod-editor
                        // furniture except those two.
                        var filters = datas.Select(t => t.DependFurnitureId).ToHashSet();
                        ShowFurnitureSelect(f => !filters.Contains(f.Id),
                            (newFurniture) =>
                            {
                                // A new category gets a unique id and its furniture id; every
                                // other field keeps its default.
                                add(new ClubModData.ClubStrategyCategoryProxy
                                {
                                    Id = Utilities.NewUniqueLongId(),
                                    DependFurnitureId = newFurniture.Id,
                                });
                            }
                        );
                    }, (value, del) =>
                    {
                        del();
                    }, (itemUI, value) =>
                    {
                        // Label and icon are set only when the furniture id is still found in
                        // FurnitureAssetTable.
                        if (FrameworkNs.Singleton<FurnitureAssetTable>.Instance.TryGet(value.Value.DependFurnitureId, out var furniture))
                        {
                            itemUI.SetLabel(furniture.GetFurnitureName());
                            itemUI.SetLabelIcon(furniture.icon);
                        }

                        // EditStrategyCategory becomes the element's edit callback, so each row
                        // can open the court editor for its own category.
                        itemUI.SetData(value.Value, EditStrategyCategory);
                    });
            }, "dependFurniture").HandleWidget(w =>
            {
                var editBtn = w.transform.Find("GameObject/EditBtn").GetComponent<Button>();
                // The can-add predicate doubles as a hook that enables the edit button only while
                // at least one category exists. It always returns true, so adding is never blocked
                // here.
                w.SetCanAdd<ClubModData.ClubStrategyCategoryProxy>((datas) =>
                {
                    if (datas.Count > 0)
                    {
                        editBtn.interactable = true;
                    }
                    else
                    {
                        editBtn.interactable = false;
                    }

                    return true;
                });
                // The shared edit button always opens the first category in the list.
                editBtn.onClick.AddListener(EditFirstStrategyCategory);
                w.OnValueChanged += (widget) =>
                {
                    // Stores a new array copied from the widget's items, in list order.
                    data.StrategyCategoryProxies = widget.GetDatas<ClubModData.ClubStrategyCategoryProxy>().ToArray();
                };
            }).AddCompletedCheck();

            handle = TakeDataHandle(schoolEnemyWidget)?.ResetEdit((data, widget) =>
            {
                widget.SetDisplayMethod<ClubModData.ClubEnemySchoolProxy[]>((l) => l is not {Length: > 0},
                    (arr) => (Framework.I18nMgr.GetText("配置", "配置"), null));
                widget.SetData(data.ClubEnemySchoolProxies);
            }).InitWidget(w =>
            {
                w.OnClickSelect += widget =>
                {
                    Singleton<UIManager>.Instance.PushPanel(new UIPanelContext<ClubEnemySchoolPanel>("ModSchoolEnemySelectPanel",
                            Singleton<UIManager>.Instance.StaticUIRoot.PanelRoot))
                        .SetData(widget.GetCurrentSelectValue<ClubModData.ClubEnemySchoolProxy[]>(),
                            widget.SetNewData); //设置数据
                };
                w.OnValueChanged += (widget) =>
                {
                    data.ClubEnemySchoolProxies = widget.GetCurrentSelectValue<ClubModData.ClubEnemySchoolProxy[]>();
                };
            });
            handle?.AddCompletedCheck();

            TakeDataHandle(matchImageWidget)?.ResetEdit((data, widget) =>
            {
                widget.SetData(data.MatchImagePath, false);
            }).InitWidget(w => { w.OnValueChanged += (widget, path) => { data.MatchImagePath = path; }; })
                .Optional().AddCompletedCheck();

            TakeDataHandle(matchFileSelectorWidget)?.ResetEdit((data, widget) =>
            {
                widget.SetData(data.MatchFilePath);
            }).InitWidget(w =>
            {
                // Only files with these extensions can be picked for the match media.
                w.ExtensionFilter = new[] {"png", "jpg", "exr", "tag", "mp4", "avi", "mov", "wmv"};
                w.OnValueChanged += (widget, path) => { data.MatchFilePath = path; };
            }).Optional().AddCompletedCheck();
        }

        /// <summary>
        /// Pushes a CommonSelectPanel titled by the "选择家具" key, listing mod-editor furniture
        /// filtered by canShow. Each row shows the furniture name and icon, and onSelect receives
        /// the chosen item. The method is static and reads no panel state, so any caller can reuse
        /// it.
        /// </summary>
        public static void ShowFurnitureSelect(Func<Furniture, bool> canShow, Action<Furniture> onSelect)
        {
            var commonSelectPanel = Singleton<UIManager>.Instance.PushPanel(new UIPanelContext<CommonSelectPanel>("ModCommonSelectPanel",
                Singleton<UIManager>.Instance.StaticUIRoot.PanelRoot));
            commonSelectPanel.SetPanelInfo(Framework.I18nMgr.GetText("选择家具"));
            commonSelectPanel.SetData<Furniture>(null,
                FrameworkNs.Singleton<FurnitureAssetTable>.Instance.GetAllFurnituresInModEditor().Where(canShow),
                (ui, d) =>
                {
                    ui.NameTxt.text = d.GetFurnitureName();
                    ui.Icon.sprite = d.icon;
                }, onSelect, f => f.GetFurnitureName(), true);
        }

        /// <summary>
        /// Opens the court editor for one category; the null guard covers an empty list passed in
        /// by EditFirstStrategyCategory.
        /// </summary>
        void EditStrategyCategory(ClubModData.ClubStrategyCategoryProxy obj)
        {
            if (obj == null)
            {
                return;
            }

            // The tween plays forward before the court panel opens and backward in the close
            // callback, so the two transitions stay paired.
            tweenPlayer.SetForwardDirectionAndEnabled();
            clubCourtEditPanel.OpenPanel();
            // The save callback replaces the whole category array in data. The close callback
            // resets the tagged furniture list so it shows the edits.
            clubCourtEditPanel.SetData(data.MemberJobDefinitionProxies, data.StrategyCategoryProxies, obj,
                newDatas => { data.StrategyCategoryProxies = newDatas; }, () =>
                {
                    tweenPlayer.SetBackDirectionAndEnabled();
                    ResetEditWithTag("dependFurniture");
                });
        }

        void EditFirstStrategyCategory()
        {
            // FirstOrDefault yields null when there are no categories, and EditStrategyCategory
            // then returns without opening anything.
            EditStrategyCategory(data.StrategyCategoryProxies.FirstOrDefault());
        }

    }
}
