/*
 * Binds the basic-property section of a character mod creator to its editor widgets, reading from
 * and writing to the shared creator data (`data`). Each widget gets a handle. Its `ResetEdit`
 * callback fills the widget from `SerializeData` or from the current profession object, and its
 * `HandleWidget` callback writes user changes back. Handles registered with the "job" key are tied
 * to the job dropdown, which replaces `ProfessionModData` and then calls
 * `ResetEditWithTag("job")`. That lets the commuting options and every profession-specific widget
 * refill for the new role. Lookup tables for tags, certificates and extended properties are built
 * once in `OnInit` and captured by the callbacks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FrameworkNs.AssetNs;
using FrameworkNs.Serializtion;
using FrameworkNs.UtilitiesNs;
using Zennerix.CharacterSystem;
using Zennerix.School.CertificateSystem;
using ProjectSchoolNs.AssetNs;
using ProjectSchoolNs.CertificateNs;
using ProjectSchoolNs.CharacterNs;
using FrameworkNs;
using ProjectSchoolNs.CharacterNs.PropertyNs;
using ProjectSchoolNs.ClubNs;
using ProjectSchoolNs.CourseNs;
using ProjectSchoolNs.OrganizationalNs;
using ProjectSchoolNs.TagBuffNs;
using ProjectSchoolNs.UINs.DataEditNs;
using ProjectSchoolNs.UINs.DataEditNs.WidgetNs;
using static FrameworkNs.Framework;
using UnityEngine;
using UnityEngine.UI;

namespace ProjectSchoolNs.UINs.ModNs
{
    public class CharacterBasicPropertyEditPanel : DataEditSubPanelBase<CharacterModAssetCreatorPanel, CharacterModAsset.Creator>
    {
        /// <summary>
        /// Widget references come from Unity serialization. `OnInit` and its helpers pair each one
        /// with a handle, and the `?.` on every handle means a null handle skips that widget's
        /// whole setup chain.
        /// </summary>
        [SerializeField] private DropdownWidget commutingWidget;
        [SerializeField] private DropdownWidget familyCircumstancesWidget;
        [SerializeField] private DropdownWidget unlockWidget;
        [SerializeField] private InputFieldWidget codeWidget;
        [SerializeField] private ItemPanelWidget tagWidget;
        [SerializeField] private ItemPanelWidget certificateWidget;
        [SerializeField] private DropdownWidget jobWidget;
        [SerializeField] private DropdownWidget gradeWidget;
        [SerializeField] private TitleWidget basePropertyWidget;
        [SerializeField] private SliderWidget memoryWidget;
        [SerializeField] private SliderWidget intelligenceWidget;
        [SerializeField] private SliderWidget perceptivityWidget;
        [SerializeField] private SliderWidget corporeityWidget;
        [SerializeField] private TitleWidget secondPropertyWidget;
        [SerializeField] private SliderWidget cultureWidget;
        [SerializeField] private SliderWidget scienceWidget;
        [SerializeField] private SliderWidget artsWidget;
        [SerializeField] private SliderWidget sportsWidget;
        [SerializeField] private ListWidget extendedPropertyWidget;
        [SerializeField] private IntInputFieldWidget salaryWidget;
        [SerializeField] private IntInputFieldWidget commissionWidget;
        [SerializeField] private ListWidget staffAbilityWidget;
        [SerializeField] private DropdownWidget categoryWidget;
        [SerializeField] private DropdownWidget staffRaceWidget;

        /// <summary>
        /// Registers the shared widgets (job, commuting, family, unlock type and code, tags) and
        /// then the per-profession groups. The job widget is set up first because the commuting
        /// options read its current selection.
        /// </summary>
        protected override void OnInit()
        {
            // Base initialisation runs before any handle is taken.
            base.OnInit();
            //角色类型
            TakeDataHandle(jobWidget)?.ResetEdit((data, widget) =>
            {

                // Option values are the strings "Student", "Teacher" and "Staff". The job change
                // handler feeds the selected string to `ProfessionModDataUtil`, and the commuting
                // filter compares against "Student", so the values must stay in step with both.
                widget.SetDataByValue(data.SerializeData.Job, new List<ElementOptionData<string>>()
                {
                    new("Student", FrameworkNs.Framework.I18nMgr.GetText("学生")),
                    new("Teacher", FrameworkNs.Framework.I18nMgr.GetText("教师")),
                    new("Staff", FrameworkNs.Framework.I18nMgr.GetText("职员")),
                });
            }).HandleWidget(w =>
            {
                // A job change discards the previous profession object and every field on it,
                // replacing it with a default one for the new role.
                w.OnValueChanged += (widget, _) =>
                {
                    this.data.ProfessionModData = ProfessionModDataUtil.CreateDefaultProfessionModData(widget.GetCurrentSelectValue<string>());
                    // Stay is only listed for students, so a non-student left on Stay is moved to
                    // Foot. Without this, the stored type could be missing from the refilled
                    // commuting dropdown.
                    if (this.data.ProfessionModData is not StudentModData
                        && this.data.SerializeData.CommutingType == CommutingType.Stay)
                    {
                        this.data.SerializeData.CommutingType = CommutingType.Foot;
                    }
                    // Runs after the data changes so that every handle registered under "job"
                    // rebuilds against the new profession and commuting type.
                    ResetEditWithTag("job");
                };
            }).AddCompletedCheck();

            //交通方式
            TakeDataHandle(commutingWidget)?.ResetEdit((data, widget) =>
            {
                // Indexes the vehicle config entries by commuting type. Building a `Dictionary`
                // from pairs throws if two entries share the same type.
                var commutingTypeConfigs = new Dictionary<CommutingType, CommutingTypeConfig>(
                    FrameworkNs.Framework.ConfigMgr.GetConfig<VehicleModuleConfig>().commutingTypeConfigs.Select(t => new KeyValuePair<CommutingType, CommutingTypeConfig>(t.type, t))
                );
                // Lists every `CommutingType` value, but drops Stay unless the job dropdown
                // currently holds "Student". For example, with job "Teacher" every type except
                // Stay is offered.
                widget.SetDataByValue(data.SerializeData.CommutingType, (Enum.GetValues(typeof(CommutingType)) as CommutingType[]).Where(t =>
                    jobWidget.GetCurrentSelectValue<string>() == "Student" || t != CommutingType.Stay
                ).Select(t =>
                {
                    // A type with no config entry leaves `config` null, so its option gets a null
                    // label and icon instead of being dropped.
                    commutingTypeConfigs.TryGetValue(t, out var config);
                    return new ElementOptionData<CommutingType>(t, config?.text.GetText(), config?.icon);
                }).ToList());
            }, "job").HandleWidget(w =>
            {
                w.OnValueChanged += (widget, _) =>
                {
                    // Stores the picked commuting type straight into the serialized data.
                    this.data.SerializeData.CommutingType = widget.GetCurrentSelectValue<CommutingType>();
                };
            }).AddCompletedCheck();

            //家庭类型
            TakeDataHandle(familyCircumstancesWidget)?.ResetEdit((data, widget) =>
            {
                // Offers every `FamilyCircumstancesType` value, with its text and its sprite
                // looked up by the integer value of the enum.
                widget.SetDataByValue(data.SerializeData.FamilyCircumstancesType, ((FamilyCircumstancesType[])Enum.GetValues(typeof(FamilyCircumstancesType)) ?? throw new InvalidOperationException()).Select(t =>
                {
                    return new ElementOptionData<FamilyCircumstancesType>(t, TextTable.GetFamilyText(t), SpriteTable.GetFamilySprite((int)t));
                }).ToList());
            }).HandleWidget(w =>
            {
                w.OnValueChanged += (widget, _) =>
                {
                    // Writes the chosen family type back into the serialized data.
                    this.data.SerializeData.FamilyCircumstancesType = widget.GetCurrentSelectValue<FamilyCircumstancesType>();
                };
            }).AddCompletedCheck();

            //解锁方式
            TakeDataHandle(unlockWidget)?.ResetEdit((data, widget) =>
            {
                // Only the Start and Recruit unlock types are offered here.
                widget.SetDataByValue(data.SerializeData.UnlockConfig.Type, new List<ElementOptionData<CharacterUnlockConfig.UnlockType>>()
                {
                    new(CharacterUnlockConfig.UnlockType.Start, FrameworkNs.Framework.I18nMgr.GetText("新游戏")),
                    new(CharacterUnlockConfig.UnlockType.Recruit, FrameworkNs.Framework.I18nMgr.GetText("招募")),
                });
            }).HandleWidget(w =>
            {
                w.OnValueChanged += (widget, _) =>
                {
                    // Updates the unlock type inside the nested `UnlockConfig` of the serialized
                    // data.
                    this.data.SerializeData.UnlockConfig.Type = widget.GetCurrentSelectValue<CharacterUnlockConfig.UnlockType>();
                };
            }).AddCompletedCheck();

            //解锁码
            TakeDataHandle(codeWidget)?.ResetEdit((data, widget) =>
            {
                // Shows the current unlock code string as-is.
                widget.SetData(data.SerializeData.UnlockConfig.Code);
            }).HandleWidget(w =>
            {
                w.OnValueChanged += (value) =>
                {
                    // Each edit of the code field overwrites `UnlockConfig.Code` with the new
                    // text.
                    this.data.SerializeData.UnlockConfig.Code = value;
                };
            }).AddCompletedCheck();

            //人物标签
            var tagConfig = FrameworkNs.Framework.ConfigMgr.GetConfig<TagAndBuffConfig>();
            // The tag lookup is built once here and captured by the closures below, so tag assets
            // are resolved through this one container whenever the widget refreshes.
            var tagDict = new AssetContainer<long, string, Tag, TagAndBuffConfig.AssetReference>(tagConfig.TagAssets, FrameworkNs.Framework.AssetMgr.AssetLoader);
            TakeDataHandle(tagWidget)?.ResetEdit((data, widget) =>
            {
                // Each tag item's style index is the integer value of its `tagType`; an id that
                // cannot be resolved falls back to style 0.
                widget.SetGetStyleIndexDel<long>(tagId => tagDict.TryGetAsset(tagId, out var tag) ? ((int)tag.tagType) : 0);
                // Items are drawn from the serialized tag ids. An id with no matching asset leaves
                // its item UI unfilled.
                widget.SetData<CharacterTagBlock, long>(data.SerializeData.Tags, (itemUI, tagId) =>
                {
                    if (tagDict.TryGetAsset(tagId, out var tag))
                    {
                        itemUI.SetData(tag);
                    }
                }, (values, confirmEdit) =>
                {
                    // The add/edit action opens a tag selection panel with the current ids and the
                    // `confirmEdit` callback, so the panel's result flows back into this widget.
                    FrameworkNs.Singleton<UIManager>.Instance.PushPanel<TagSelectPanel>(new UIPanelContext<TagSelectPanel>("ModTagSelectPanel", FrameworkNs.Singleton<UIManager>.Instance.StaticUIRoot.PanelRoot)).SetData(values, confirmEdit);
                });
            }).Optional().HandleWidget(w =>
            {
                w.OnValueChanged += (widget) =>
                {
                    // Rebuilds the tag array from the widget's current long ids after every
                    // change.
                    this.data.SerializeData.Tags = widget.GetData<long>().ToArray();
                };
            }).AddCompletedCheck();

            #region 学生属性

            // The region label and the call do not match here: this call covers the student
            // widgets.
            InitStudentWidgets();

            #endregion

            #region 职员属性

            // The region label and the call do not match here: this call covers certificates,
            // salary, commission and abilities, which are shared by every profession deriving from
            // `StaffBaseModData`.
            InitStaffBaseWidgets();

            #endregion

            #region 教师属性

            // Registers the teacher-only teaching category dropdown.
            InitTeacherWidgets();

            #endregion 教师属性

            #region 职员属性

            // Registers the dropdown that is specific to `StaffModData`.
            InitStaffWidgets();

            #endregion 职员属性
        }

        /// <summary>
        /// Sets up widgets for fields on `StaffBaseModData`. Each `ResetEdit` returns early when
        /// the current profession is not of that type, before `scope.Record` is called, so the
        /// widget is left unrecorded for that reset.
        /// </summary>
        private void InitStaffBaseWidgets()
        {
            //职员资质
            var cultivationConfig = FrameworkNs.Framework.ConfigMgr.GetConfig<CultivationModuleConfig>();
            // Collects every `CertificateData` node from every configured certificate graph into
            // one id-keyed table. When two graphs share an id, the graph loaded later wins.
            var certificateDict = new Dictionary<long, CertificateData>();
            foreach (var certificateGraphPath in cultivationConfig.CertificateGraphPaths)
            {
                var certificateGraph = FrameworkNs.Framework.AssetMgr.LoadAsset<CertificateGraph>(certificateGraphPath.Path);
                // Unity's bool check on the asset skips paths that failed to load.
                if (certificateGraph)
                {
                    foreach (var node in certificateGraph.nodes)
                    {
                        if (node is CertificateData certificateData)
                        {
                            certificateDict[certificateData.Id] = certificateData;
                        }
                    }
                }
            }
            // Registered under both "tag" and "job", so resets for either key rebuild the
            // certificate list.
            TakeRecordHandle(certificateWidget)?.ResetEdit((scope, data, widget) =>
            {
                var profession = data.GetProfession<StaffBaseModData>();
                if (profession == null)
                {
                    return;
                }
                // Items display certificates looked up by id. An id not found in any graph leaves
                // its item unfilled.
                scope.Record(widget).SetData<CertificateUIBlock_small, long>(profession.Certifications, (itemUI, id) =>
                {
                    if (certificateDict.TryGetValue(id, out CertificateData certificate))
                    {
                        itemUI.SetData(certificate);
                    }
                }, (values, confirmEdit) =>
                {
                    // Opens the certificate selection panel with the current ids and the
                    // `confirmEdit` callback.
                    FrameworkNs.Singleton<UIManager>.Instance.PushPanel<CertificateSelectPanel>(new UIPanelContext<CertificateSelectPanel>("ModCertificateSelectPanel", FrameworkNs.Singleton<UIManager>.Instance.StaticUIRoot.PanelRoot)).SetData(values, confirmEdit);
                });
            }, "tag", "job").Optional().HandleWidget(w =>
            {
                w.OnValueChanged += (widget) =>
                {
                    // Writes the edited id list back onto the current staff-based profession.
                    data.GetProfession<StaffBaseModData>().Certifications = widget.GetData<long>().ToArray();
                };
            }).AddCompletedCheck();

            //月薪
            TakeRecordHandle(salaryWidget)?.ResetEdit((scope, data, widget) =>
            {
                var profession = data.GetProfession<StaffBaseModData>();
                if (profession == null)
                {
                    return;
                }
                // Salary is bounded to the range 0 to 100,000.
                scope.Record(widget).SetData(profession.Salary, 0, 100_000);
            }, "job").HandleWidget(w =>
            {
                w.OnValueChanged += (widget, _) =>
                {
                    // Copies the widget's integer value into the profession's salary.
                    data.GetProfession<StaffBaseModData>().Salary = widget.Value;
                };
            }).AddCompletedCheck();

            //佣金
            TakeRecordHandle(commissionWidget)?.ResetEdit((scope, data, widget) =>
            {
                var profession = data.GetProfession<StaffBaseModData>();
                if (profession == null)
                {
                    return;
                }
                // Commission uses the same 0 to 100,000 bounds as salary.
                scope.Record(widget).SetData(profession.Commission, 0, 100_000);
            }, "job").HandleWidget(w =>
            {
                w.OnValueChanged += (widget, _) =>
                {
                    // Copies the widget's integer value into the profession's commission.
                    data.GetProfession<StaffBaseModData>().Commission = widget.Value;
                };
            }).AddCompletedCheck();

            //能力
            TakeRecordHandle(staffAbilityWidget)?.ResetEdit((scope, data, widget) =>
            {
                var profession = data.GetProfession<StaffBaseModData>();
                if (profession == null)
                {
                    return;
                }
                // Records the widget before configuring it, because the configuration below spans
                // several calls rather than one chained call.
                scope.Record(widget);
                //可扩展属性带上下限
                widget.SetCanAdd<SerializableValueTuple<StaffAbilityType, float>>(datas =>
                {
                    // The pooled hash set lives only until this lambda returns, because `using`
                    // disposes the scope.
                    using var t = FrameworkNs.Framework.PoolMgr.GetHashSetScope<StaffAbilityType>(out var targetDatas);
                    targetDatas.AddRange(datas.Select((t) => t.Item1));
                    // Adding stays allowed while the count of distinct ability types already
                    // present differs from the number of `StaffAbilityType` values. For example,
                    // once every type appears in the list, adding is disabled.
                    return targetDatas.Count != ((StaffAbilityType[])Enum.GetValues(typeof(StaffAbilityType))).Length;
                });
                // The second callback builds the add menu and the third sets up each existing
                // ability row as a slider.
                widget.SetData<SliderWidget, SerializableValueTuple<StaffAbilityType, float>>(profession.Abilities, (datas, add) =>
                {
                    using var t = FrameworkNs.Framework.PoolMgr.GetHashSetScope<StaffAbilityType>(out var targetDatas);
                    targetDatas.AddRange(datas.Select((t) => t.Item1));
                    //新建菜单
                    var menuElements = new List<CommonUIMenu.CommonUIMenuElement>();
                    // Only ability types not yet in the list appear in the menu, so the same type
                    // cannot be added twice through it.
                    foreach (var value in (Enum.GetValues(typeof(StaffAbilityType))))
                    {
                        if (!targetDatas.Contains((StaffAbilityType)value))
                        {
                            menuElements.Add(new CommonUIMenu.CommonUIMenuElement(SpriteTable.GetStaffAbilityIcon((StaffAbilityType)value, SpriteTable.Size.small), TextTable.StaffAbilityTypeDicText((StaffAbilityType)value), (() =>
                            {
                                // A newly added ability starts at level 5.
                                add.Invoke(new SerializableValueTuple<StaffAbilityType, float>((StaffAbilityType)value, 5));
                            }), true));
                        }
                    }
                    // Shows the menu of remaining abilities.
                    CommonUIMenu.NewMenu(null, menuElements);
                }, (itemUI, value) =>
                {
                // Each row's label and icon come from the ability type in the tuple's first item.
                itemUI.SetLabel(TextTable.StaffAbilityTypeDicText(value.Value.Item1));
                    itemUI.SetLabelIcon(SpriteTable.GetStaffAbilityIcon(value.Value.Item1, SpriteTable.Size.small));
                    // Ability levels are edited in the range 0 to 999.
                    itemUI.SetData(value.Value.Item2, 0, 999);
                    itemUI.OnValueChanged += (cv) =>
                    {
                        // A new tuple is stored with the same ability type and the new level,
                        // because the row's value is replaced as a whole rather than changed in
                        // place.
                        value.Value = new SerializableValueTuple<StaffAbilityType, float>(value.Value.Item1, cv);
                    };
                });
            }, "job").Optional().HandleWidget(w =>
            {
                w.OnValueChanged += (widget) =>
                {
                    // Rebuilds the profession's ability array from all rows after any add, removal
                    // or level change.
                    data.GetProfession<StaffBaseModData>().Abilities = widget.GetDatas<SerializableValueTuple<StaffAbilityType, float>>().ToArray();
                };
            }).AddCompletedCheck();
        }

        /// <summary>
        /// Sets up the teacher-only field, which is left unfilled for any profession other than
        /// `TeacherModData`.
        /// </summary>
        private void InitTeacherWidgets()
        {
            //教育方向
            TakeRecordHandle(categoryWidget)?.ResetEdit((scope, data, widget) =>
            {
                var profession = data.GetProfession<TeacherModData>();
                if (profession == null)
                {
                    return;
                }
                // Offers the four teaching categories with their localised names.
                scope.Record(widget).SetDataByValue(profession.CategoryType, new List<ElementOptionData<CategoryType>>()
                {
                    new(CategoryType.culture, TextTable.CategoryTypeText(CategoryType.culture)),
                    new(CategoryType.science, TextTable.CategoryTypeText(CategoryType.science)),
                    new(CategoryType.arts, TextTable.CategoryTypeText(CategoryType.arts)),
                    new(CategoryType.sports, TextTable.CategoryTypeText(CategoryType.sports))
                });
            }, "job").HandleWidget(w =>
            {
                w.OnValueChanged += (widget, _) =>
                {
                    // Stores the chosen category on the current teacher profession.
                    data.GetProfession<TeacherModData>().CategoryType = widget.GetCurrentSelectValue<CategoryType>();
                };
            }).AddCompletedCheck();
        }

        /// <summary>
        /// Sets up the field that exists only on `StaffModData`.
        /// </summary>
        private void InitStaffWidgets()
        {
            //人物种类
            TakeRecordHandle(staffRaceWidget)?.ResetEdit((scope, data, widget) =>
            {
                var profession = data.GetProfession<StaffModData>();
                if (profession == null)
                {
                    return;
                }
                var otherStaffSubModuleConfig = FrameworkNs.Framework.ConfigMgr.GetConfig<OtherStaffSubModuleConfig>();
                // One option per staff definition. The option's value is the id of the race config
                // whose type matches the definition's type, and this id is what gets saved as
                // `RaceId`.
                scope.Record(widget).SetDataByValue(profession.RaceId, otherStaffSubModuleConfig.otherStaffDefinitions.Select(t =>
                {
                    return new ElementOptionData<long>(
                        otherStaffSubModuleConfig.OtherStaffRaceConfigs.Find(r => r.type == t.type).id,
                        t.GetName(),
                        t.GetIcon(SpriteTable.Size.small));
                }).ToList());
            }, "job").HandleWidget(w =>
            {
                w.OnValueChanged += (widget, _) =>
                {
                    // Stores the selected race id on the staff profession.
                    data.GetProfession<StaffModData>().RaceId = widget.GetCurrentSelectValue<long>();
                };
            }).AddCompletedCheck();
        }

        /// <summary>
        /// Sets up the student grade, base properties, secondary properties and extended
        /// properties. All of these register under "job", so they refill when the role changes.
        /// </summary>
        private void InitStudentWidgets()
        {
            //学生年级
            TakeRecordHandle(gradeWidget)?.ResetEdit((scope, data, widget) =>
            {
                var profession = data.GetProfession<StudentModData>();
                if (profession == null)
                {
                    return;
                }
                // Grades 1 to 3 are the only values offered.
                scope.Record(widget).SetDataByValue(profession.Grade, new List<ElementOptionData<int>>()
                {
                    new(1, FrameworkNs.Framework.I18nMgr.GetText("一年级")),
                    new(2, FrameworkNs.Framework.I18nMgr.GetText("二年级")),
                    new(3, FrameworkNs.Framework.I18nMgr.GetText("三年级")),
                });
            }, "job").HandleWidget(w =>
            {
                w.OnValueChanged += (widget, _) =>
                {
                    // Stores the chosen grade on the student profession.
                    data.GetProfession<StudentModData>().Grade = widget.GetCurrentSelectValue<int>();
                };
            }).AddCompletedCheck();

            //基本属性
            TakeRecordHandle(basePropertyWidget)?.ResetEdit(d => d.GetProfession<StudentModData>() != null, "job");
            //记忆力
            TakeRecordHandle(memoryWidget)?.ResetEdit((d => d.GetProfession<StudentModData>() != null), (data, widget) =>
            {
                // The base properties live on `SerializeData.BaseProperty` rather than on the
                // profession object, and the student check gates them here. The stored value is
                // cast to int and edited in the range 0 to 999.
                widget.SetIntData((int)data.SerializeData.BaseProperty.Memory, 0, 999);
            }, "job").HandleWidget(w =>
            {
                w.OnIntValueChanged += (value) =>
                {
                    // Each integer change replaces the memory value.
                    data.SerializeData.BaseProperty.Memory = value;
                };
            }).AddCompletedCheck();
            //智力
            TakeRecordHandle(intelligenceWidget)?.ResetEdit((d => d.GetProfession<StudentModData>() != null), (data, widget) =>
            {
                // Uses the same cast and 0 to 999 range as memory.
                widget.SetIntData((int)data.SerializeData.BaseProperty.Intelligence, 0, 999);
            }, "job").HandleWidget(w =>
            {
                w.OnIntValueChanged += (value) =>
                {
                    // Each integer change replaces the intelligence value.
                    data.SerializeData.BaseProperty.Intelligence = value;
                };
            }).AddCompletedCheck();
            //洞察力
            TakeRecordHandle(perceptivityWidget)?.ResetEdit((d => d.GetProfession<StudentModData>() != null), (data, widget) =>
            {
                // Uses the same cast and 0 to 999 range as memory.
                widget.SetIntData((int)data.SerializeData.BaseProperty.Perceptivity, 0, 999);
            }, "job").HandleWidget(w =>
            {
                w.OnIntValueChanged += (value) =>
                {
                    // Each integer change replaces the perceptivity value.
                    data.SerializeData.BaseProperty.Perceptivity = value;
                };
            }).AddCompletedCheck();
            //魄力
            TakeRecordHandle(corporeityWidget)?.ResetEdit((d => d.GetProfession<StudentModData>() != null), (data, widget) =>
            {
                // Uses the same cast and 0 to 999 range as memory.
                widget.SetIntData((int)data.SerializeData.BaseProperty.Corporeity, 0, 999);
            }, "job").HandleWidget(w =>
            {
                w.OnIntValueChanged += (value) =>
                {
                    // Each integer change replaces the corporeity value.
                    data.SerializeData.BaseProperty.Corporeity = value;
                };
            }).AddCompletedCheck();
            //附加属性
            TakeRecordHandle(secondPropertyWidget)?.ResetEdit(d => d.GetProfession<StudentModData>() != null, "job");
            //文化
            TakeRecordHandle(cultureWidget)?.ResetEdit((scope, data, widget) =>
            {
                var profession = data.GetProfession<StudentModData>();
                if (profession == null)
                {
                    return;
                }
                // The secondary properties are read from the student profession's
                // `SecondProperty`, cast to int and bounded to 0 to 999.
                scope.Record(widget).SetIntData((int)profession.SecondProperty.Culture, 0, 999);
            }, "job").HandleWidget(w =>
            {
                w.OnIntValueChanged += (value) =>
                {
                    // Writes the culture value back onto the student profession.
                    data.GetProfession<StudentModData>().SecondProperty.Culture = value;
                };
            }).AddCompletedCheck();
            //科学
            TakeRecordHandle(scienceWidget)?.ResetEdit((scope, data, widget) =>
            {
                var profession = data.GetProfession<StudentModData>();
                if (profession == null)
                {
                    return;
                }
                scope.Record(widget).SetIntData((int)profession.SecondProperty.Science, 0, 999);
            }, "job").HandleWidget(w =>
            {
                w.OnIntValueChanged += (value) =>
                {
                    // Writes the science value back onto the student profession.
                    data.GetProfession<StudentModData>().SecondProperty.Science = value;
                };
            }).AddCompletedCheck();
            //艺术
            TakeRecordHandle(artsWidget)?.ResetEdit((scope, data, widget) =>
            {
                var profession = data.GetProfession<StudentModData>();
                if (profession == null)
                {
                    return;
                }
                scope.Record(widget).SetIntData((int)profession.SecondProperty.Arts, 0, 999);
            }, "job").HandleWidget(w =>
            {
                w.OnIntValueChanged += (value) =>
                {
                    // Writes the arts value back onto the student profession.
                    data.GetProfession<StudentModData>().SecondProperty.Arts = value;
                };
            }).AddCompletedCheck();
            //体育
            TakeRecordHandle(sportsWidget)?.ResetEdit((scope, data, widget) =>
            {
                var profession = data.GetProfession<StudentModData>();
                if (profession == null)
                {
                    return;
                }
                scope.Record(widget).SetIntData((int)profession.SecondProperty.Sports, 0, 999);
            }, "job").HandleWidget(w =>
            {
                w.OnIntValueChanged += (value) =>
                {
                    // Writes the sports value back onto the student profession.
                    data.GetProfession<StudentModData>().SecondProperty.Sports = value;
                };
            }).AddCompletedCheck();

            //课堂属性自定义编辑
            var extendedPropertyDefinitions = new Dictionary<long, IExtendedPropertyDefinition>();
            // Gathers extended property definitions from the club mod assets loaded at this point.
            // Clubs added after `OnInit` are not in this table.
            foreach (var item in FrameworkNs.Singleton<ProjectSchoolNs.ModNs.ModManager>.Instance.GameContext.OrganizationContext.ClubModAssets)
            {
                // Skips null items and clubs whose property usage array is missing or empty.
                if (item is not { SerializeData: { Club: { ClubPropertyUsages: { Length: > 0 } } } }) continue;
                var clubData = item.SerializeData.Club;
                // The usages are initialised on the club data before they are scanned for extended
                // property definitions.
                item.InitClubPropertyUsages(clubData);
                foreach (var targetClubPropertyUsage in clubData.ClubPropertyUsages){
                    if (targetClubPropertyUsage is ExtendedPropertyDefinitionUsage extendedPropertyDefinitionUsage)
                    {
                        // Keyed by definition id, so a later club reusing an id overwrites the
                        // earlier definition.
                        extendedPropertyDefinitions[extendedPropertyDefinitionUsage.Id] = extendedPropertyDefinitionUsage;
                    }
                }
            }
            TakeRecordHandle(extendedPropertyWidget)?.ResetEdit((scope, data, widget) =>
            {
                var profession = data.GetProfession<StudentModData>();
                if (profession == null)
                {
                    return;
                }
                // With no definitions known, the list widget is left unfilled for this reset.
                if (extendedPropertyDefinitions.Count <= 0)
                {
                    return;
                }
                scope.Record(widget);
                //可扩展属性带上下限
                widget.SetCanAdd<ExtendedPropertyItem_PO>(datas =>
                {
                    using var t = FrameworkNs.Framework.PoolMgr.GetHashSetScope<long>(out var targetDatas);
                    targetDatas.AddRange(datas.Select((t) => t.Id));
                    // Adding stays allowed while the number of distinct ids present differs from
                    // the number of known definitions.
                    return targetDatas.Count != extendedPropertyDefinitions.Count;
                });
                // These entries are stored on `SerializeData.ExtendedProperties`, not on the
                // profession, even though only students show the widget.
                widget.SetData<SliderWidget, ExtendedPropertyItem_PO>(data.SerializeData.ExtendedProperties, (datas, add) =>
                {
                    using var t = FrameworkNs.Framework.PoolMgr.GetHashSetScope<long>(out var targetDatas);
                    targetDatas.AddRange(datas.Select((t) => t.Id));
                    //新建菜单
                    var menuElements = new List<CommonUIMenu.CommonUIMenuElement>();
                    // Each menu entry is built from a known definition not already in the list.
                    // The loop variable is captured per iteration, so each entry adds its own id.
                    foreach (var value in extendedPropertyDefinitions)
                    {
                        if (!targetDatas.Contains(value.Key))
                        {
                            menuElements.Add(new CommonUIMenu.CommonUIMenuElement(value.Value.Icon, value.Value.Name, (() =>
                            {
                                // A new extended property starts at the lower bound of its
                                // definition's range.
                                add.Invoke(new ExtendedPropertyItem_PO(value.Key, value.Value.Range.x));
                            }), true));
                        }
                    }
                    // Shows the menu of definitions not yet added.
                    CommonUIMenu.NewMenu(null, menuElements);
                }, (itemUI, value) =>
                {
                    // Known ids use the definition's name, icon and range for the slider.
                    if (extendedPropertyDefinitions.TryGetValue(value.Value.Id, out var extendedPropertyDefinition))
                    {
                        itemUI.SetLabel(extendedPropertyDefinition.Name);
                        itemUI.SetLabelIcon(extendedPropertyDefinition.Icon);
                        itemUI.SetData(value.Value.Value, extendedPropertyDefinition.Range.x, extendedPropertyDefinition.Range.y);
                    }
                    else
                    {
                        // An id with no definition is still shown and kept, with a localised
                        // "unknown" label, an error icon and a 0 to 999 range.
                        itemUI.SetLabel(I18nMgr.GetText("未知"));
                        itemUI.SetLabelIcon(SpriteTable.GetSprite("I_icon_orgBlockState_wrong"));
                        itemUI.SetData(value.Value.Value, 0, 999);
                    }
                    itemUI.OnValueChanged += (cv) =>
                    {
                        // Replaces the item with a new one carrying the same id and the slider's
                        // new value.
                        value.Value = new ExtendedPropertyItem_PO(value.Value.Id, cv);
                    };
                });
            }, "job").Optional().HandleWidget(w =>
            {
                w.OnValueChanged += (widget) =>
                {
                    // Rebuilds the serialized extended property array from all rows after each
                    // change.
                    data.SerializeData.ExtendedProperties = widget.GetDatas<ExtendedPropertyItem_PO>().ToArray();
                };
            }).AddCompletedCheck();
        }
    }
}
