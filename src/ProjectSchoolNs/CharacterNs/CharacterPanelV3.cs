/*
 * Shows a table of CharacterEntity cards supplied by a caller-provided function, with switchable
 * filter tabs, optional grouping and optional certificate columns. SetData stores the provider,
 * title and ClassifyType, registers this class's count, build and destroy callbacks with the
 * CommonTableBoxV2 base, and builds filter tabs from prefab names. Choosing a filter through
 * CurrentConfig shows that filter, makes its comparer the sort order and normally refreshes.
 * RefreshTable pulls the characters into TempCharacterGroup, splits them into TempClassifyGroup
 * when a ClassifyType is set, then the callbacks build one BlockContainer per group whose cards
 * come from OnBuildSubElement and are recorded in ElementDict. Selections reach
 * OnCharacterSelected as character lists.
 */
using Zennerix.CharacterSystem;
using FrameworkNs;
using FrameworkNs.UtilitiesNs;
using ProjectSchoolNs.UINs;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using CydaLin;
using Zennerix;
using Zennerix.School.CertificateSystem;
using CommonUI = Zennerix.CommonUI;

namespace ProjectSchoolNs.CharacterNs
{
    /// <summary>
    /// 根据筛选器生成角色组的表格
    /// </summary>
    public class CharacterPanelV3 : CommonUI.CommonTableBoxV2
    {
        /// <summary>
        /// Title must be assigned: Awake reads its color, and SetTitle rewrites its text.
        /// </summary>
        public TextMeshProUGUI Title;
        [NonSerialized] 
        public List<CharacterGroupFilter> FilterConfigs;
        /// <summary>
        /// Prefix for alias names: containers get it plus _Group and cards get it plus a {0}
        /// placeholder.
        /// </summary>
        public string ElementAliasEntities;
        [NonSerialized]
        public bool useIdleAliasEntities;

        /// <summary>
        /// The setter switches the active filter tab and expects a non-null value, since it
        /// dereferences it straight away.
        /// </summary>
        public CharacterGroupFilter CurrentConfig
        {
            get => currentConfig;
            set
            {
                // The previous tab is hidden, its button made clickable again and its OnShort
                // cleared so it can no longer refresh this panel.
                if (currentConfig != null)
                {
                    currentConfig.gameObject.SetActive(false);
                    currentConfig.buttonInstance.interactable = true;
                    currentConfig.OnShort = null;
                }

                currentConfig = value;
                currentConfig.gameObject.SetActive(true);
                // A non-interactable button marks the selected tab.
                currentConfig.buttonInstance.interactable = false;
                // A filter with no comparer chosen yet falls back to the first entry of
                // ComparePairs; the loop with break just reads that first element. If ComparePairs
                // is empty, currentCompare stays null.
                if (currentConfig.currentCompare == null)
                {
                    if (!currentConfig.ComparePairs.IsNullOrEmpty())
                    {
                        foreach (var p1 in currentConfig.ComparePairs)
                        {
                            currentConfig.currentCompare = p1.CharacterCompare;
                            break;
                        }
                    }
                }

                currentConfig.InitCompare();
                // When the filter invokes OnShort, the table rebuilds with GetComparison
                // re-pointed at the filter's comparer.
                currentConfig.OnShort = () =>
                {
                    GetComparison = () =>
                    {
                        return currentConfig.currentCompare;
                    };
                    RefreshTable();
                };
                // GetComparison reads the currentConfig field on each call, so it yields the
                // comparer of whichever filter is current at sort time.
                GetComparison = () =>
                {
                    return currentConfig.currentCompare;
                };
                // SetData raises SetCurrentConfigButNotRefresh before building tabs, so the first
                // selection after it skips this refresh; the flag is cleared right after, and
                // later tab clicks refresh.
                if (!SetCurrentConfigButNotRefresh)
                {
                    RefreshTable();
                }

                SetCurrentConfigButNotRefresh = false;
                // The filter's title area is hidden for filters that report IsEmpty.
                FilterTitleRoot.gameObject.SetActive(!currentConfig.IsEmpty);
                // With no certificates set, the certificate column and the new filter's
                // MeetCertificate sort buttons are hidden again.
                if (certificates.IsNullOrEmpty())
                {
                    if (CurrentConfig)
                    {
                        HideCertificateColumn();
                    }
                }
            }
        }

        [NonSerialized] 
        public Func<List<CharacterEntity>> GetCharacterGroups;
        [NonSerialized]
        public Action<List<CharacterEntity>> OnCharacterSelected;
        [NonSerialized] 
        public Action<CharacterCardV2, CharacterEntity> OnSetData;
        public RectTransform FilterButtonRoot;
        public RectTransform FilterTitleRoot;
        [NonSerialized] 
        public ClassifyType classifyType;
        [NonSerialized] 
        public List<CharacterGroup> TempClassifyGroup;
        [NonSerialized] 
        public CharacterGroup TempCharacterGroup;
        /// <summary>
        /// Handed to every BlockContainer as a function, so containers read the current filter's
        /// comparer instead of one fixed at build time.
        /// </summary>
        Func<IComparer<object>> GetComparison;
        /// <summary>
        /// Maps each shown character to its card; cleared at the start of RefreshTable and filled
        /// by OnBuildSubElement. A character that appears twice keeps only its last card.
        /// </summary>
        public Dictionary<CharacterEntity, CommonUI.CommonUIElement> ElementDict { get; set; } = new Dictionary<CharacterEntity, CommonUI.CommonUIElement>();

        [SerializeField]
        private GameObject EmptyMark;
        /// <summary>
        /// The empty-state object in use, shown when the table has no characters.
        /// </summary>
        private GameObject CurrentEmptyMark;
        [NonSerialized]
        public string titleText;
        /// <summary>
        /// Appends the character count, or current/max when getMaxCount is set, to a non-empty
        /// title.
        /// </summary>
        public bool ShowCountinTitle;
        /// <summary>
        /// Title's color as captured in Awake, restored whenever the count is back within the
        /// maximum.
        /// </summary>
        public Color normalColor { get; private set; }
        /// <summary>
        /// Chooses the filter's FilterButton_Big prefab over FilterButton for tab buttons.
        /// </summary>
        public bool useBigButton;

        /// <summary>
        /// Certificate ids given to the column and to each StaffCard; null or empty means no
        /// certificate column.
        /// </summary>
        private long[] certificates;
        public RectTransform certificateRoot;

        private void Awake()
        {
            // Removing before adding keeps OnSelectElement subscribed once.
            onSelectElementChanged -= OnSelectElement;
            onSelectElementChanged += OnSelectElement;
            CurrentEmptyMark = EmptyMark;
            normalColor = Title.color;
        }

        /// <summary>
        /// Raised for each card built by OnBuildSubElement, after its data and alias are set.
        /// </summary>
        public event Action<CharacterCardV2> onCreateElement;

        /// <summary>
        /// Last filters array used to build tabs, compared by reference in SetData.
        /// </summary>
        string[] cacheFilters;

        /// <summary>
        /// 设置表格数据，参数为一个函数 
        /// </summary>
        /// <param name="getCharacterGroups"></param>
        /// <param name="Filters"></param>
        /// <param name="titleText"></param>
        /// <param name="type"></param>
        public void SetData(Func<List<CharacterEntity>> getCharacterGroups, string[] Filters = null, string titleText = null, ClassifyType type = ClassifyType.None)
        {
            GetCharacterGroups = getCharacterGroups;
            classifyType = type;
            this.titleText = titleText;
            // GetCharacterGroups is assigned first because SetTitle may invoke it to show the
            // count.
            SetTitle(titleText);
            base.SetData(getTotalElementCount, onBuildGroupElement, onDestoryElement);
            showBroadcastWhenCanNotPut = true;
            onBuildDragElement = OnBuildDragElement;
            getDrageElementRoot = GetDrageElementRoot;
            // Passing the very same array instance again keeps the existing tabs and selected
            // filter; a different array with equal contents rebuilds them, and null always
            // rebuilds the single default portrait filter.
            if (cacheFilters == Filters && Filters != null)
                return;
            //清空之前的小按钮，重新建立筛选条件
            cacheFilters = Filters;
            if (!Filters.IsNullOrEmpty())
            {
                // Suppresses the refresh that selecting the first tab would otherwise trigger.
                SetCurrentConfigButNotRefresh = true;
                GenCharacterGroupFilter(Filters);
                
            }
            else
            {
                SetCurrentConfigButNotRefresh = true;
                GenCharacterGroupFilter(new[] { "CharacterFilter_Portrait", });
            }
        }

        /// <summary>
        /// Null or empty hides the column, and only when a filter is current since hiding touches
        /// its compare buttons; anything else rebuilds the column.
        /// </summary>
        public void SetCertificates(long[] certificates)
        {
            this.certificates = certificates;
            if (certificates.IsNullOrEmpty())
            {
                if (CurrentConfig)
                {
                    HideCertificateColumn();
                }
            }
            else
            {
                ShowCertificateColumn();
            }
        }
        
        public void ShowCertificateColumn()
        {
            if (certificateRoot)
            {
                //生成证书相关的column
                foreach (var VARIABLE in certificateRoot.GetComponentsInChildren<TechnologyCertificateBlock>(true))
                {
                    Helpers.DestroySelf(VARIABLE.gameObject);
                }
                certificateRoot.gameObject.SetActive(true);
                // certificates must be non-null here; ids the CultivationModule cannot resolve get
                // no block.
                foreach (var certificate in certificates)
                {
                    if (Module<CertificateNs.CultivationModule>.Instance.TryGetCertificateData(certificate, out var certificateData))
                    {
                        ObjectTable
                            .GetUIDataInstanceComponment<TechnologyCertificateBlock>(
                                "TechnologyCertificateBlock2_Tiny", UILayer.MiddleUI, certificateRoot)
                            .SetData(certificateData);
                    }
                }
            }
            // Sort buttons for CharacterCompare_MeetCertificate are revealed only while
            // certificates are shown.
            if (CurrentConfig)
            {
                foreach (var pair in CurrentConfig.ComparePairs)
                {
                    if (pair.CharacterCompare is CharacterCompare_MeetCertificate)
                    {
                        pair.Btn.gameObject.SetActive(true);
                    }
                }
            }
        }

        /// <summary>
        /// Expects CurrentConfig to be set, since its ComparePairs are read without a check.
        /// </summary>
        public void HideCertificateColumn()
        {
            if (certificateRoot)
            {
                certificateRoot.gameObject.SetActive(false);
            }
            foreach (var pair in CurrentConfig.ComparePairs)
            {
                if (pair.CharacterCompare is CharacterCompare_MeetCertificate)
                {
                    pair.Btn.gameObject.SetActive(false);
                }
            }
        }

        private void SetTitle(string titleText)
        {
            // A null or empty title leaves the Title text, count and color as they were.
            if (!String.IsNullOrEmpty(titleText))
            {
                // Text is reset from titleText on each call, so the appended count never
                // accumulates across refreshes.
                if(Title)
                    Title.text = titleText;
                if (ShowCountinTitle)
                {
                    if (getMaxCount == null)
                    {
                        Title.text += Framework.I18nMgr.GetFormartText("key空格占位符", "{0}",
                            GetCharacterGroups.Invoke().Count);
                    }
                    else
                    {
                        var currentCount = GetCharacterGroups.Invoke().Count;
                        var maxCount = getMaxCount.Invoke();
                        // For example 5 characters with a maximum of 4 give (5/4) in the bad key
                        // color; 4 of 4 keeps normalColor.
                        var s = $"({currentCount}/{maxCount})";
                        Title.text += Framework.I18nMgr.GetFormartText("key空格占位符", "{0}", s);
                        Title.color = currentCount > maxCount
                            ? ColorPlatteUtil.GlobalTable.KeyColor_bad
                            : normalColor;
                    }
                }
                
            }
        }

        public override void RefreshTable(bool refreshOnDisable = false)
        {
            // Cards are about to be rebuilt, so stale card mappings are dropped.
            ElementDict.Clear();
            
            // Existing elements are unregistered from the idle alias before the rebuild; their
            // replacements register again in OnBuildSubElement.
            if (useIdleAliasEntities)
            {
                if (tableElement != null)
                {
                    foreach (var component in tableElement.OfType<Component>())
                    {
                        SceneObjectLibrary.RemoveAliasEntities(IdleAliasEntities, component.gameObject);
                    }
                }
            }
            // The select-all button shows only for multiple selection, and hideSelectAllBtn hides
            // it in every mode.
            switch (base.tableSelectType)
            {
                
                case TableSelectType.CanNotSelect:
                    SelectAllBTN?.gameObject.SetActive(false);
                    break;
                case TableSelectType.SingleSelect:
                    SelectAllBTN?.gameObject.SetActive(false);
                    break;
                case TableSelectType.MutipleSelect:
                    SelectAllBTN?.gameObject.SetActive(true);
                    break;
            }
            if (hideSelectAllBtn)
            {
                SelectAllBTN?.gameObject.SetActive(false);
            }
            // The group must be filled before base.RefreshTable, because the count and build
            // callbacks read it.
            TempCharacterGroup = new CharacterGroup(null, null, null,GetCharacterGroups?.Invoke());
            
            // With classifyType None, TempClassifyGroup keeps its old value but is not read.
            if (classifyType != ClassifyType.None)
            {
                TempClassifyGroup = CharacterFinder.ClassifyCharacter(TempCharacterGroup, classifyType);
            }

            if (CurrentEmptyMark)
            {
                CurrentEmptyMark.SetActive(TempCharacterGroup.Count == 0);
            }
            
            base.RefreshTable(refreshOnDisable);
            // SetTitle runs after the rebuild so the count reflects the latest provider result.
            SetTitle(titleText);
        }

        void OnSelectElement(List<CommonUI.ICommonUIElement> selectList)
        {
            // Elements whose data is not a CharacterEntity are dropped; an empty list is still
            // forwarded.
            List<CharacterEntity> characters = new List<CharacterEntity>();
            foreach (var VARIABLE in selectList)
            {
                if (VARIABLE.GetDataObject() is CharacterEntity)
                {
                    characters.Add((CharacterEntity) VARIABLE.GetDataObject());
                }
            }
            OnCharacterSelected?.Invoke(characters);
        }

        void GenCharacterGroupFilter(string[] filters)
        {
            // Existing tabs and buttons are destroyed and FilterConfigs replaced, so earlier
            // filters are discarded.
            Kit.DestoryAllChild(FilterTitleRoot);
            Kit.DestoryAllChild(FilterButtonRoot);
            FilterConfigs = new List<CharacterGroupFilter>();
            foreach (var VARIABLE in filters)
            {
                CharacterGroupFilter Filter;
                // Blank or whitespace names are logged and skipped.
                if (string.IsNullOrWhiteSpace(VARIABLE))
                {
                    Debug.LogError("charcter filter 空配置");
                    continue;
                }
                else
                {
                    FilterTitleRoot.gameObject.SetActive(FilterTitleRoot.transform.childCount != 0);
                    // The filter is instantiated from a UI prefab named by the filter string.
                    Filter = ObjectTable.GetUIDataInstanceComponment<CharacterGroupFilter>(VARIABLE, UILayer.MiddleUI);

                    FilterConfigs.Add(Filter);
                    Button b = null;
                    if (useBigButton)
                    {
                        b = ObjectTable.GetUIDataInstanceComponment<Button>(Filter.FilterButton_Big, UILayer.MiddleUI);
                    }
                    else
                    {
                        b = ObjectTable.GetUIDataInstanceComponment<Button>(Filter.FilterButton, UILayer.MiddleUI);
                    }

                    Filter.buttonInstance = b;
                    b.transform.SetParent(FilterButtonRoot);
                    // Filter is declared inside the loop, so each button's closure selects its own
                    // filter.
                    b.onClick.AddListener(() => { CurrentConfig = Filter; });
                    // Parented without keeping world position, hidden until selected, then
                    // stretched with zero offsets to fill FilterTitleRoot.
                    Filter.transform.SetParent(FilterTitleRoot, false);
                    Filter.gameObject.SetActive(false);
                    Filter.transform.GetComponent<RectTransform>().anchorMin = Vector2.zero;
                    Filter.transform.GetComponent<RectTransform>().anchorMax = Vector2.one;
                    Filter.transform.GetComponent<RectTransform>().offsetMax = Vector2.zero;
                    Filter.transform.GetComponent<RectTransform>().offsetMin = Vector2.zero;
                    Filter.InitCompare();
                }
            }

            // Selects the first filter; at least one non-blank name is needed, otherwise indexing
            // the empty list throws.
            CurrentConfig = FilterConfigs[0];
        }
        
        
        /// <summary>
        /// One container holds every character when unclassified; otherwise one per group, e.g. 3
        /// classified groups give indices 0 to 2.
        /// </summary>
        int getTotalElementCount()
        {
            if (classifyType == ClassifyType.None)
            {
                return 1;
            }

            return TempClassifyGroup.Count;
        }

        /// <summary>
        /// Swaps the empty-state object: the old one's visibility is read, the old one hidden, and
        /// the new one given that visibility, so if the table was showing its empty mark the new
        /// mark appears at once. Null restores the serialized EmptyMark.
        /// </summary>
        public void SetEmptyMark(GameObject go)
        {
            var active = false;
            if (CurrentEmptyMark)
            {
                active = CurrentEmptyMark.activeSelf;
                CurrentEmptyMark.SetActive(false);
            }
            CurrentEmptyMark = go ?? EmptyMark;
            if (!CurrentEmptyMark.IsNull())
            {
                CurrentEmptyMark?.SetActive(active);
            }
        }

        void onDestoryElement(CommonUI.ICommonUIElement elemen)
        {
            // Only Component elements are handled: each is removed from the idle alias, then
            // destroyed.
            if (elemen is Component co)
            {
                SceneObjectLibrary.RemoveAliasEntities(IdleAliasEntities, co.gameObject);
                Helpers.DestroySelf(co.gameObject);
            }
        }

        CommonUI.ICommonUIElement onBuildGroupElement(int index)
        {
            if (classifyType == ClassifyType.None)
            {
                // Both branches instantiate the current filter's BlockContainer prefab, so the
                // container prefab follows the selected filter.
                var container = ObjectTable.GetUIDataInstanceComponment<BlockContainer>(currentConfig.BlockContainer ,UILayer.MiddleUI);
                container.SetData(TempCharacterGroup, OnBuildSubElement, GetComparison, ElementAliasEntities + "_Group");
                // With a single ungrouped container, its title is hidden.
                container.title.SetActive(false);
                return container;
            }
            else
            {
                var container = ObjectTable.GetUIDataInstanceComponment<BlockContainer>(currentConfig.BlockContainer ,UILayer.MiddleUI);
                container.SetData(TempClassifyGroup[index], OnBuildSubElement, GetComparison, ElementAliasEntities + "_Group");
                return container;

            }

        }

        CommonUI.CommonUIElement OnBuildSubElement(object arg)
        {
            var character = arg as CharacterEntity;
            // The card prefab comes from the current filter's Block.
            var _card = ObjectTable.GetUIDataInstanceComponment<CharacterCardV2>(currentConfig.Block, UILayer.MiddleUI);
            ElementDict[character] = _card;
            if (OnSetData != null)
            {
                OnSetData(_card, character);
            }
            else
            {
                _card.SetData(character);
            }
            // StaffCard instances also receive the certificate ids, null included.
            if (_card is StaffCard card)
            {
                card.SetCertificates(certificates);
            }
            
            _card.AliasEntities = ElementAliasEntities + "{0}";
            if (useIdleAliasEntities)
            {
                // Only characters whose Job has no MainJobSlot count as idle.
                if (character.Job.MainJobSlot == null)
                {
                    SceneObjectLibrary.AddAliasEntities(IdleAliasEntities, _card.gameObject);
                }
            }
            onCreateElement?.Invoke(_card);
            return _card;
        }

        /// <summary>
        /// Alias under which idle-character cards are added in OnBuildSubElement and removed on
        /// refresh or destroy.
        /// </summary>
        string IdleAliasEntities = "idleCharacter";
        /// <summary>
        /// Set by SetData to skip exactly one refresh in the CurrentConfig setter, which then
        /// clears it.
        /// </summary>
        private bool SetCurrentConfigButNotRefresh;

        CommonUI.ICommonUIElement OnBuildDragElement(CommonUI.ICommonUIElement arg)
        {
            // Non-character data yields no drag preview.
            var source = arg.GetDataObject();
            if (source is CharacterEntity character)
            {
                // The drag preview is a separate small card with an emptied alias, not the table
                // card itself.
                var dragCard = ObjectTable.GetUIDataInstanceComponment<CharacterCardV2>("CharacterCardSmall", UILayer.MiddleUI);
                dragCard.SetData(character);
                dragCard.AliasEntities = "";
                return dragCard;
            }

            return null;
        }

        GameObject GetDrageElementRoot()
        {
            // A new root instance is created from the UI prefab on each call.
            return ObjectTable.GetUIDataInstance("CharacterCardSmallDragRoot", UILayer.MiddleUI);
        }

        /// <summary>
        /// Backing field of CurrentConfig; null until the first filter is selected.
        /// </summary>
        private CharacterGroupFilter currentConfig;
    }
}
