/*
 * Builds a tabbed panel: each CommonPagePanelPage is one page's content and owns a PanelTag button
 * in a tab strip, and CommonPagePanelV2 holds the ordered page list and switches between pages. A
 * page's tag is created through GenTag and linked back to the page, and the page is linked to its
 * owning panel through SetData. Clicks on a tag, the Last/Next buttons or a NavigateFC controller
 * all reach SetPage. SetPage records CurrentChoose, leaves the page as the only state on
 * StateMachine and refreshes the Last, Next and close buttons. Pages report changes to their
 * visible and interactable flags back to the panel, which then checks whether the current page
 * must change.
 */
using FrameworkNs;
using FrameworkNs.UtilitiesNs;
using ProjectSchoolNs;
using ProjectSchoolNs.FocusNs;
using ProjectSchoolNs.InputNs.ActionBindNs;
using ProjectSchoolNs.InputNs.PresetNs;
using ProjectSchoolNs.UINs;
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityExtensions;
using static CydaLin.Kit;
using Application = UnityEngine.Application;
using Object = UnityEngine.Object;

namespace Zennerix.CommonUI
{
    public class CommonPagePanelPage : UIPanelBase
    {
        [UIPrefabAsset(typeof(PanelTag))]
        public string TagPrefab;

        [HideInInspector]
        public Sprite _Icon;

        /// <summary>
        /// Setting the icon writes it to the tag straight away if the tag already exists; otherwise
        /// GenTag passes the page to the tag's SetData.
        /// </summary>
        public Sprite Icon
        {
            get => _Icon;
            set
            {
                _Icon = value;
                if (tagInstance != null)
                {
                    tagInstance.icon.sprite = _Icon;
                }
            }
        }
        public bool IgnoreI18n;
        [UniqueId]
        public string _PageNameI18nKey;
        [I18nText(IsTrueCondition = nameof(NeedCollectI18n))]
        [HideInInspector]
        public string _PageName;
        public string PageName
        {
            // In play mode both text fields show the text I18nMgr returns for the stored key. In
            // the editor, tagNameT shows the raw stored value instead.
            set
            {
                _PageName = value;
                if (tagInstance != null)
                {
                    if (tagInstance.tagNameT)
                    {
                        if (UnityEngine.Application.isPlaying)
                        {
                            tagInstance.tagNameT.text = FrameworkNs.Framework.I18nMgr.GetText(_PageName, null);
                        }
                        else
                        {
                            tagInstance.tagNameT.text = _PageName;
                        }

                    }
                    if (tagInstance.tagName)
                    {
                        tagInstance.tagName.text = FrameworkNs.Framework.I18nMgr.GetText(_PageName, null);
                    }
                }

            }
            get => _PageName;
        }
        public bool NeedCollectI18n() => !IgnoreI18n;

        public CommonPagePanelPage parentPage;

        [HideInInspector]
        public bool _interactable;

        public bool interactable
        {
            get => _interactable;
            // parent is used here without a null check, so SetData or CollectAllState must assign
            // it before this setter runs. The call lets the panel move away from the current page
            // if it was just disabled.
            set
            {
                _interactable = value;
                if (tagInstance != null)
                {
                    tagInstance.button.interactable = _interactable;
                }
                parent.IneractableCheck();
            }
        }
        [HideInInspector]
        public bool _visable;
        public CommonPagePanelV2 parent;
        public PanelTag tagInstance;

        public bool visable
        {
            get=>_visable;
            // Unlike interactable, this setter tolerates a missing parent, so visibility can be
            // set before the page is linked to a panel.
            set
            {
                _visable=value;
                if (tagInstance != null)
                {
                    tagInstance?.gameObject.SetActive(_visable);                 
                }
                parent?.VisableCheck();
            }
        }

        public virtual PanelTag GenTag()
        {
            // Creates the tag on the MiddleUI layer and links it back to this page. GenPanelTag
            // then moves the tag under TagRoot.
            tagInstance = ObjectTable.GetUIDataInstanceComponment<PanelTag>(TagPrefab, UILayer.MiddleUI);
            tagInstance.SetData(this);
            return tagInstance;
        }
        public void SetData(CommonPagePanelV2 parent)
        {
            this.parent = parent;
            if (tagInstance)
            {
                tagInstance.SetData(this);
            }
        }

        protected override void Awake()
        {
            base.Awake();
            tagInstance?.SetData(this);
        }
        /// <summary>
        /// Clicks on a disabled page are ignored, so the current page stays unchanged.
        /// </summary>
        public void OnClickPage()
        {
            if (interactable)
            {
                parent.SetPage(this);
            }
        }
    }
    public class CommonPagePanelV2 : UIPanelBase
    {
        public RectTransform TagRoot;
        public RectTransform PanelRoot;
        public List<CommonPagePanelPage> Pages;
        /// <summary>
        /// Pairs each tag with its page so SelectPanel can find a page's tag. Awake fills it from
        /// tags that already exist, and GenPanelTag rebuilds it.
        /// </summary>
        List<(PanelTag, CommonPagePanelPage)> map = new List<(PanelTag, CommonPagePanelPage)>();
        private void Awake()
        {
            foreach (var p in Pages)
            {
                p.SetData(this);
                map.Add((p.tagInstance, p));
            }
            if (Last)
            {
                Last.onClick.AddListener(LastPage);
            }
            if (Next)
            {
                Next.onClick.AddListener(NextPage);
            }
            InitNavigateFE();
        }

        /// <summary>
        /// Adds keyboard or gamepad paging with Last and Next. It does nothing when NoNavigateFE is
        /// set, when either button is missing, or when this object already has a NavigateFC. It
        /// also does nothing when a NavigateFC above Next has this panel as its nearest
        /// CommonPagePanelV2.
        /// </summary>
        void InitNavigateFE()
        {
            if (NoNavigateFE || !Last || !Next)
            {
                return;
            }

            if (gameObject.TryGetComponent<NavigateFC>(out var navigateFC))
            {
                return;
            }

            navigateFC = Next.GetComponentInParent<NavigateFC>();
            if (navigateFC && navigateFC.GetComponentInParent<CommonPagePanelV2>() == this)
            {
                return;
            }

            navigateFC = gameObject.GetOrAddComponent<NavigateFC>();
            // The controller stays disabled while its handles and key config are assigned and is
            // enabled only afterwards. The negative action presses Last and the positive action
            // presses Next.
            navigateFC.enabled = false;
            navigateFC.NegativeButtonInvokeHandle = new DefaultButtonInvokeHandle { Button = Last };
            navigateFC.PositiveButtonInvokeHandle = new DefaultButtonInvokeHandle { Button = Next };
            navigateFC.KeyConfig = new KeyConfigRef<NavigateKeyConfig>()
            {
                KeyConfig = new NavigateKeyConfig(NavigateKeyType.Nav2)
            };
            navigateFC.RegisterControllerOnActivation = true;
            navigateFC.enabled = true;
        }
        /// <summary>
        /// Takes only direct children of PanelRoot, inactive ones included, so pages nested inside
        /// another page's content are not added to this panel.
        /// </summary>
        public void CollectAllState()
        {
            Pages = new List<CommonPagePanelPage>();
            foreach (var p in new List<CommonPagePanelPage>(PanelRoot.GetComponentsInChildren<CommonPagePanelPage>(true)))
            {

                if (p.transform.parent == PanelRoot.transform)
                {
                    p.parent = this;
                    Pages.Add(p);
                }
            }
        }
        public void GenPanelTag()
        {
            // In the editor, old tags are destroyed at once and the page list is rebuilt from the
            // hierarchy. At runtime the existing Pages list is kept and old tags are destroyed
            // without the immediate call.
            if (!Application.isPlaying)
            {
                TagRoot.DestoryAllChildImmediate();
                CollectAllState();
            }
            else
            {
                TagRoot.DestoryAllChild();
            }
            map.Clear();
            foreach (var p in Pages)
            {
                var tag = p.GenTag();
                tag.transform.SetParent(TagRoot);
                // Assigning the value to itself runs the setter again, which copies the
                // interactable state onto the new tag's button.
                p.interactable = p.interactable;
                map.Add((tag, p));
            }

            // This runs in a second loop because a sub-page's tag can only move under its parent's
            // SubTabRoot once every tag exists.
            foreach (var p in Pages)
            {
                if (p.parentPage!=null)
                {
                    p.tagInstance.transform.parent = p.parentPage.tagInstance.SubTabRoot;
                }
            }

        }
        public UnityExtensions.StackStateMachine<CommonPagePanelPage> StateMachine = new StackStateMachine<CommonPagePanelPage>();
        public bool RememberChoose;
        public CommonPagePanelPage CurrentChoose;
        public Button Last;
        public Button Next;
        public bool AutoHideButton;
        public bool ShowClosebutton;
        public Button Closebutton;
        public bool NoNavigateFE;
        public override void OpenPanel()
        {
            // Only the first open chooses a page. A repeated call on an open panel just refreshes
            // the buttons.
            if (!isOpen)
            {
                base.OpenPanel();
                RePutPanel();
                // The remembered page is used only if it is still visible and interactable.
                // Otherwise the first page in list order that is both is shown. If no page
                // qualifies, no page is set.
                if (RememberChoose && CurrentChoose != null && CurrentChoose.visable && CurrentChoose.interactable)
                {
                    SetPage(CurrentChoose);
                }
                else
                {
                    foreach (var p in Pages)
                    {
                        if (p.interactable && p.visable)
                        {
                            SetPage(p);
                            break;
                        }
                    }
                }
                IneractableCheck();
            }
            RefreshLastNextButton();
        }

        public void IneractableCheck()
        {
            if (StateMachine.stateCount > 0 && !StateMachine.currentState.interactable)
            {
                foreach (var p in Pages)
                {
                    if (p.interactable)
                    {
                        SetPage(p);
                    }
                }
            }
        }
        /// <summary>
        /// Like the interactable check, but triggered by visibility and choosing a page that is
        /// both interactable and visible.
        /// </summary>
        internal void VisableCheck()
        {
            if (StateMachine.stateCount > 0 && !StateMachine.currentState.visable)
            {
                foreach (var p in Pages)
                {
                    if (p.interactable && p.visable)
                    {
                        SetPage(p);
                    }
                }
            }
        }
        /// <summary>
        /// Selects the tag and invokes its onClick, so the tag's own click handling runs instead of
        /// calling SetPage directly. Every entry that matches is handled.
        /// </summary>
        public void SelectPanel(CommonPagePanelPage page)
        {
            for (int i = 0; i < map.Count; i++)
            {
                if (map[i].Item2 == page)
                {
                    if (map[i].Item1 && map[i].Item1.button)
                    {
                        map[i].Item1.button.Select();
                        map[i].Item1.button.onClick?.Invoke();
                    }
                }
            }
        }
        public void SelectPanel(string pageName)
        {
            for (int i = 0; i < map.Count; i++)
            {
                if (map[i].Item2 && map[i].Item2.PageName == pageName)
                {
                    if (map[i].Item1 && map[i].Item1.button)
                    {
                        map[i].Item1.button.Select();
                        map[i].Item1.button.onClick?.Invoke();
                    }
                }
            }
        }
        /// <summary>
        /// Stretches each page to fill its parent and sets its sibling index to its place in Pages.
        /// At runtime each page is also deactivated.
        /// </summary>
        public void RePutPanel()
        {
            int index = 0;
            foreach (var p in Pages)
            {
                p.SetData(this);
                if (Application.isPlaying)
                {
                    p.gameObject.SetActive(false);
                }
                p.gameObject.GetComponent<RectTransform>().offsetMax = Vector2.zero;
                p.gameObject.GetComponent<RectTransform>().offsetMin = Vector2.zero;
                p.gameObject.GetComponent<RectTransform>().anchorMax = Vector2.one;
                p.gameObject.GetComponent<RectTransform>().anchorMin = Vector2.zero;
                p.transform.SetSiblingIndex(index);
                index++;
            }
        }
        public override void ClosePanel()
        {
            base.ClosePanel();
            StateMachine.PopAllStates();
        }
        /// <summary>
        /// Steps backward from the current page and wraps from the first page to the last, skipping
        /// pages that are hidden or not interactable. For example, with 4 pages on index 1 and
        /// index 0 hidden, it checks 0 and then 3. It stops after more than Pages.Count checks, so
        /// if no page qualifies nothing changes.
        /// </summary>
        public void LastPage()
        {
            if (Pages.Count == 0)
            {
                return;
            }
            int index = Pages.IndexOf(CurrentChoose);
            bool terminate = false;
            int count = 0;
            while (!terminate)
            {
                index--;
                if (index >= 0)
                {
                    if (Pages[index].interactable && Pages[index].visable)
                    {
                        SetPage(index);
                        terminate = true;
                    }
                }
                else
                {
                    index = Pages.Count;
                    continue;
                }
                count++;
                if (count > Pages.Count)
                {
                    terminate = true;
                }
            }
        }

        /// <summary>
        /// Mirrors LastPage going forward, wrapping from the last page to the first. If
        /// CurrentChoose is not in the list, IndexOf returns -1, so the search starts at index 0.
        /// </summary>
        public void NextPage()
        {
            if (Pages.Count == 0)
            {
                return;
            }
            int index = Pages.IndexOf(CurrentChoose);
            bool terminate = false;
            int count = 0;
            while (!terminate)
            {
                index++;
                if (index < Pages.Count)
                {
                    if (Pages[index].interactable && Pages[index].visable)
                    {
                        SetPage(index);
                        terminate = true;
                    }
                }
                else
                {
                    index = -1;
                    continue;
                }
                count++;
                if (count > Pages.Count)
                {
                    terminate = true;
                }
            }
        }
        public void SetPage(CommonPagePanelPage page)
        {
            CurrentChoose = page;
            // Popping every state before pushing keeps at most one state on the stack, so
            // currentState is always the chosen page.
            StateMachine.PopAllStates();
            StateMachine.PushState(page);
            if (page.tagInstance.button != null)
            {
                page.tagInstance.button.Select();
            }
            if (page.tagInstance.toggle != null)
            {
                page.tagInstance.toggle.Select();
            }
            // Moving the page to the last sibling index draws it above the other pages under the
            // same parent.
            page.transform.SetAsLastSibling();

            RefreshLastNextButton();
        }
        public void SetPage(string pageName)
        {
            foreach (var p in Pages)
            {
                if (p.PageName == pageName)
                {
                    SetPage(p);
                    break;
                }
            }
        }
        public void SetPage(int pageIndex)
        {
            if (pageIndex >= 0 && pageIndex < Pages.Count)
            {
                SetPage(Pages[pageIndex]);
            }
            else
            {
                Debug.LogError("通用页签组件错误,设置的index超出页签数量");
            }
        }
        private void OnEnable()
        {
            RefreshLastNextButton();
        }

        /// <summary>
        /// Reads the position of CurrentChoose in Pages, whether or not that page is visible. With
        /// AutoHideButton, Last is hidden on index 0 and Next on the last index. For example, with
        /// 3 pages at index 2, Next is hidden and Last is shown. The close button is shown only on
        /// the last page and only when ShowClosebutton is set.
        /// </summary>
        void RefreshLastNextButton()
        {
            if (!CurrentChoose)
            {
                return;
            }
            int index = Pages.IndexOf(CurrentChoose);
            if (AutoHideButton)
            {
                if (Next&&Last)
                {
                    Next.gameObject.SetActive(index < Pages.Count - 1);
                    Last.gameObject.SetActive(index != 0);
                }
            }
            if (Closebutton)
            {
                Closebutton.gameObject.SetActive(ShowClosebutton && index == Pages.Count - 1);
            }
        }

        /// <summary>
        /// 在指定位置添加一个Page,默认添加到末尾
        /// </summary>
        /// <param name="page"></param>
        /// <param name="index"></param>
        public void AddPage(CommonPagePanelPage page,int index=-1)
        {
            // Adding a page rebuilds every tag and re-lays out every page. In the editor,
            // GenPanelTag also rebuilds Pages from PanelRoot's children.
            if (index < 0)
            {
                Pages.Add(page);
            }
            else
            {
                Pages.Insert(index, page);
            }
            page.parent = this;
            GenPanelTag();
            RePutPanel();
        }
        public CommonPagePanelPage GetPage(string pageName)
        {
            foreach (var p in Pages)
            {
                // Returns the first page whose name matches, or null if none does.
                if (p.PageName == pageName)
                {
                    return p;
                }
            }

            return null;
        }
        public CommonPagePanelPage GetPage(int index)
        {
            if (index >= 0 && index < Pages.Count)
            {
                return Pages[index];
            }

            return null;
        }
        /// <summary>
        /// 根据页面名称修改某个页面是否可见
        /// </summary>
        /// <param name="pageName"></param>
        /// <param name="visible"></param>
        public void SetPageVisible(string pageName, bool visible)
        {
            foreach (var p in Pages)
            {
                // Every page with this name is updated, and each update lets the panel leave the
                // current page if that page became hidden.
                if (p && p.PageName == pageName)
                {
                    p.visable = visible;
                }
            }
        }
    }


}
