/*
 * A slot that holds at most one character and lets the player choose one from a select box.
 * Clicking the slot or its empty button opens the box, which gets its list from GetCharacterPool.
 * Choosing an entry runs the optional offer condition, stores the character, refreshes the name,
 * icon and colors, and calls onSetCharacter. Clicking the box's empty area opens the recruit panel
 * for the slot's group, and closing that panel reopens the box. Callers can change the pool, the
 * title and the cell updates through the public delegates, and subclasses through the virtual
 * members.
 */
using System;
using System.Collections.Generic;
using FrameworkNs;
using Zennerix;
using Zennerix.CharacterSystem;
using Zennerix.CommonUI;
using ProjectSchoolNs.HighlightFrameNs;
using ProjectSchoolNs.UINs.CharacterNs;
using ProjectSchoolNs.UINs.SelectBoxNs;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace ProjectSchoolNs.UINs
{
    public class SingleCharacterSlotUI : CommonUIElementNoOdin, I_Tipsable, IHighlightFrameTarget
    {
        /// <summary>
        /// This static flag is shared by every slot: while it is true, enabling a slot does not
        /// refresh it automatically.
        /// </summary>
        public static bool DisableRefresh;

        public Transform SelectBoxPovit;

        [NonSerialized]
        public Action<Zennerix.CharacterSystem.CharacterEntity> onSetCharacter;

        [NonSerialized]
        public Action<List<CharacterEntity>> OnGetCharacters;
        [NonSerialized]
        public Func<List<CharacterEntity>> OnGetCharacterPool;

        [NonSerialized]
        public Action onClickCharacter;
        [NonSerialized]
        public Action onClickEmptySlot;
        [NonSerialized]
        public Action onOpenSelectList;
        [NonSerialized]
        public Action<CharacterSelectBoxV2> OnAfterCreateSelectBox;

        /// <summary>
        /// box 的proxy,选中的人发生变化之后
        /// </summary>
        [NonSerialized]
        public Action<CharacterListViewCellProxy, Zennerix.CharacterSystem.CharacterEntity> OnSelectBoxAfterUpdateContent;
        [NonSerialized]
        public Func<ICommonUIElement, bool> GetSelectable;

        [PostI18nText]
        public string OverrideSelectBoxTitle { get; set; }

        /// <summary>
        /// The localized title used when OverrideSelectBoxTitle is null or empty.
        /// </summary>
        [SerializeField]
        protected I18nText SelectBoxTitleI18n = new I18nText("选择成员", "选择成员");

        public TextMeshProUGUI CharacterName;
        public Image CharacterIcon;

        [NonSerialized]
        public CharacterEntity currentCharacter;

        public ConditionSelecterV2 OfferCondition;

        public SuitableGroupType suitableGroupType;
        public ClassifyType classifyType;
        [UIPrefabAsset(typeof(CharacterGroupFilter))]
        public string[] SelecterFilters;

        public Button EmptyButton;
        public Button CharacterSlotPanel;

        /// <summary>
        /// 角色选择接口的prefab
        /// </summary>
        [UIPrefabAsset(typeof(CharacterSelectBoxV2))]
        public string SelectBoxPath;

        /// <summary>
        /// The slot button's colors as they were in Awake. They are put back once a character fills
        /// the slot.
        /// </summary>
        protected ColorBlock cacheColorBlock;
        /// <summary>
        /// True while the empty-slot warning color is applied. Refresh checks it so each color
        /// change happens only once per switch between empty and filled.
        /// </summary>
        protected bool isChangeColor;

        protected virtual void Awake()
        {
            // Both buttons open the select list and clear any highlight frame on this slot; only
            // the empty button also calls onClickEmptySlot.
            if (CharacterSlotPanel)
            {
                // The colors are captured in Awake, before OnEnable's Refresh can apply the
                // empty-slot color.
                cacheColorBlock = CharacterSlotPanel.colors;
                CharacterSlotPanel.onClick.AddListener(() =>
                {
                    OpenSelectList();
                    HighlightUtility.CleanHeightLightFrame(this);
                });
            }

            if (EmptyButton)
            {
                EmptyButton.onClick.AddListener(() =>
                 {
                     OpenSelectList();
                     HighlightUtility.CleanHeightLightFrame(this);
                     onClickEmptySlot?.Invoke();
                 });
            }
        }
        protected virtual void OnEnable()
        {
            if (DisableRefresh == false)
                Refresh();
        }

        protected virtual void OnDisable()
        {
            // Closing the select box on disable stops it from staying open after its slot is
            // hidden.
            CloseSelectBox();
        }

        /// <summary>
        /// This only replaces the callback; the slot is not refreshed.
        /// </summary>
        public void SetCallback(Action<CharacterEntity> onSelectChanged)
        {
            this.onSetCharacter = onSelectChanged;
        }
        public void SetData(CharacterEntity currentCharacter, Action<CharacterEntity> onSelectChanged)
        {
            this.currentCharacter = currentCharacter;
            this.onSetCharacter = onSelectChanged;
            Refresh();
        }

        public void SetData(CharacterEntity currentCharacter)
        {
            this.currentCharacter = currentCharacter;
            Refresh();
        }

        /// <summary>
        /// Pool priority: OnGetCharacterPool, then OnGetCharacters, then the suitableGroupType group filtered by
        /// OfferCondition. Without a condition the full group is returned, including the
        /// current character; with one, the current character is excluded.
        /// </summary>
        protected virtual List<CharacterEntity> GetCharacterPool()
        {
            //优先
            if (OnGetCharacterPool != null)
                return OnGetCharacterPool();
            if (OnGetCharacters != null)
            {
                var characterEntities = new List<Zennerix.CharacterSystem.CharacterEntity>();
                // OnGetCharacters fills an empty list that this method creates.
                OnGetCharacters(characterEntities);
                return characterEntities;
            }

            ConditionnGroup condition = OfferCondition.Condition;
            if (condition == null)
            {
                return CharacterFinder.GetSuitableGroup(suitableGroupType);
            }

            var result = new List<Zennerix.CharacterSystem.CharacterEntity>();
            foreach (var chara in CharacterFinder.GetSuitableGroup(suitableGroupType))
            {
                if (currentCharacter == chara)
                    continue;

                if (condition.IsPassed(chara))
                {
                    result.Add(chara);
                }
            }

            return result;
        }

        public void OpenSelectList()
        {
            onOpenSelectList?.Invoke();
            // An empty path falls back to the "CharacterSelectBox" prefab and is stored, so later
            // calls use the same path.
            if (string.IsNullOrEmpty(SelectBoxPath))
            {
                SelectBoxPath = "CharacterSelectBox";
            }
            // A false result means the box for this slot already exists, so it is only refreshed.
            // The handlers and setup below run only when the box is first created, so each is
            // attached once per box.
            if (SelectBox.GetOrCreateSelectBox<CharacterSelectBoxV2>(this, SelectBoxPath, out var selectBox) == false)
            {
                selectBox.RefreshBox();
                return;
            }
            // A non-empty OverrideSelectBoxTitle takes priority over the localized default title.
            var boxTitle = string.IsNullOrEmpty(OverrideSelectBoxTitle) ? SelectBoxTitleI18n.GetText() : OverrideSelectBoxTitle;

            selectBox.OnClickEmpty += OpenRecruitPanel;
            selectBox.OnSelectItems += OnSelectBoxCharacter;
            selectBox.OnInitCell += OnInitCell;
            selectBox.Init(SelecterFilters);
            selectBox.UpdateTitle(boxTitle);

            selectBox.OnAfterUpdateContent += OnAfterUpdateContent;
            // GetCharacterPool is passed as a method, not as a list built now. certificates stays
            // null unless a caller sets it.
            selectBox.SetData(GetCharacterPool, classifyType, certificates);
            selectBox.SetTarget(SelectBoxPovit);
            OnAfterCreateSelectBox?.Invoke(selectBox);
        }

        public event Action<Zennerix.CharacterSystem.CharacterEntity> onShowCharacterTips;
        protected virtual void OnInitCell(CharacterListViewCellProxy characterListViewCellProxy)
        {
            // Each cell's tips request is passed on through this slot's onShowCharacterTips event.
            characterListViewCellProxy.CharacterCard.onShowCharacterTips += OnShowCharacterTips;
        }

        private void OnShowCharacterTips(Zennerix.CharacterSystem.CharacterEntity obj)
        {
            onShowCharacterTips?.Invoke(obj);
        }

        protected virtual void OnAfterUpdateContent(CharacterListViewCellProxy arg1)
        {
            // Group header rows do not hold a single character, so only character rows reach
            // OnSelectBoxAfterUpdateContent.
            if (arg1.Data.IsGroup)
                return;
            OnSelectBoxAfterUpdateContent?.Invoke(arg1, arg1.Data.Data);
        }

        protected virtual void OnSelectBoxCharacter(IReadOnlyList<Zennerix.CharacterSystem.CharacterEntity> obj)
        {
            // Only the first selected entry is used, and it is placed only if it passes
            // CheckCharacterCanPut and is not null. The box is closed in every case, even when
            // nothing was placed.
            if (obj != null)
            {
                if (obj.Count > 0)
                    if(CheckCharacterCanPut(obj[0]))
                        if(obj[0]!=null)
                        {
                            PutCharacter(obj[0]);
                        }
            }

            SelectBox.CloseSelectBox(this);
        }

        protected virtual bool CheckCharacterCanPut(CharacterEntity character)
        {
            // With no offer condition, any character may be placed; otherwise the condition
            // decides. GetCharacterPool filters the list with the same condition.
            ConditionnGroup condition = OfferCondition.Condition;
            if (condition == null)
            {
                return true;
            }

            return condition.IsPassed(character);
        }
        protected UIPanelBase RucruitPanel;
        protected virtual void OpenRecruitPanel()
        {
            // Only Students, Teachers and OtherStaff open a recruit panel; All and any other group
            // type do nothing.
            switch (suitableGroupType)
            {
                case SuitableGroupType.Students:
                    {
                        RucruitPanel = UI_Main.OpenStudentRecruitPanel();
                        // OnRucruitPanellClose removes this listener, so it runs once for each
                        // time the panel is opened.
                        RucruitPanel.OnClose.AddListener(OnRucruitPanellClose);
                    }
                    break;
                case SuitableGroupType.Teachers:
                    {
                        RucruitPanel = UI_Main.OpenTeacherRecruitPanel();
                        RucruitPanel.OnClose.AddListener(OnRucruitPanellClose);
                    }
                    break;
                case SuitableGroupType.OtherStaff:
                    {
                        RucruitPanel = UI_Main.OpenOtherStaffRecruitPanel();
                        RucruitPanel.OnClose.AddListener(OnRucruitPanellClose);
                    }
                    break;
                case SuitableGroupType.All:
                    break;
                default:
                    break;
            }
        }
        [NonSerialized]
        public long[] certificates = null;

        private void OnRucruitPanellClose()
        {
            RucruitPanel.OnClose.RemoveListener(OnRucruitPanellClose);
            // The select list is reopened after a 0.01 second delay on scaled time, instead of
            // inside the panel's close callback.
            Singleton<TimerManager>.Instance.AddDelayCall(0.01f, TimeMode.Scale, OpenSelectList);
        }

        public override GameObject GetUIPanel()
        {
            return gameObject;
        }

        public override object GetDataObject()
        {
            // For an empty slot this returns null.
            return currentCharacter;
        }

        public virtual void Refresh()
        {
            // For a filled slot, the name and icon are shown. If the empty-slot color was applied,
            // the cached colors are restored.
            if (currentCharacter != null)
            {
                if (CharacterName)
                {
                    CharacterName.text = currentCharacter.CharacterInfo.CharacterName;
                }

                if (CharacterIcon)
                {
                    CharacterIcon.sprite = currentCharacter.CharacterInfo.Icon;
                }

                if (CharacterSlotPanel && isChangeColor)
                {
                    isChangeColor = false;
                    CharacterSlotPanel.colors = cacheColorBlock;
                    //这个是为了强行刷新颜色
                    CharacterSlotPanel.enabled = false;
                    CharacterSlotPanel.enabled = true;
                }
            }
            else
            {
                // For an empty slot, the icon is left as it was. The name shows the localized
                // unassigned text, and the button's normal color becomes the palette's bad key
                // color.
                if (CharacterName)
                {
                    CharacterName.text = Framework.I18nMgr.GetText("未分配");
                }

                if (CharacterSlotPanel && !isChangeColor)
                {
                    isChangeColor = true;
                    var colors = CharacterSlotPanel.colors;
                    colors.normalColor = ColorPlatteUtil.GlobalTable.KeyColorImage_bad;
                    CharacterSlotPanel.colors = colors;
                    //这个是为了强行刷新颜色
                    CharacterSlotPanel.enabled = false;
                    CharacterSlotPanel.enabled = true;
                }
            }
        }

        protected virtual void PutCharacter(CharacterEntity currentCharacter)
        {
            // The slot is stored and refreshed before the callback runs, so listeners see the slot
            // already updated.
            this.currentCharacter = currentCharacter;
            Refresh();
            onSetCharacter?.Invoke(currentCharacter);
        }
        /// <summary>
        /// 关闭下拉选择框的方法
        /// </summary>
        public void CloseSelectBox()
        {
            // !this is Unity's check for a destroyed object; a destroyed slot returns without
            // touching the select box.
            if (!this)
                return;
            SelectBox.CloseSelectBox(this);
        }

        public virtual GameObject GetTipsData()
        {
            // A filled slot fills in and activates the shared CharacterTips instance and returns
            // it; an empty slot returns a plain text tip.
            if (currentCharacter != null)
            {
                CharacterTips.Instance.SetData(currentCharacter);
                CharacterTips.Instance.gameObject.SetActive(true);
                return CharacterTips.Instance.gameObject;
            }
            else
                return TipsUtility.GetTextTips(Framework.I18nMgr.GetText("未分配"));
        }

        public virtual void DestoryTipsData(GameObject obj)
        {
            // The tip object is hidden and moved under UI_Main's TopGroup rather than destroyed,
            // so the shared CharacterTips instance can be shown again later.
            obj.gameObject.SetActive(false);
            obj.transform.SetParent(UI_Main.Instance.TopGroup);
        }


    }
}
