/*
 * Lets a player sort a character list by clicking configured buttons, each paired with a comparer,
 * and acts as one selectable style of a table box. When the table box initializes the style,
 * InitCompare wires each valid button to OnSelectCompare. That method makes the pair's comparer
 * current, flips its direction on clicks, shows the Up or Down arrow on the chosen button, hides
 * the arrows on the others, and raises OnShort. While the style is visible, OnShort is subscribed
 * to the table box's RefreshTable, and the table reads the active comparer through Comparer. The
 * cell prefab is either loaded from CellPrefabPath or assembled once at runtime as a proxy holding
 * a group container and a character card, then cached.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using FMODUnity;
using FrameworkNs.UtilitiesNs;
using Zennerix;
using Zennerix.CharacterSystem;
using ProjectSchoolNs.UINs.CharacterNs;
using ProjectSchoolNs.UINs.ListViewNs;
using ProjectSchoolNs.UINs.TableBoxNs;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Serialization;
using Debug = UnityEngine.Debug;

namespace ProjectSchoolNs.UINs
{
    /// <summary>
    /// 角色排序筛选器
    /// </summary>
    public class CharacterGroupFilter : MonoBehaviour, ITableBoxStyle, ITableBoxTitleWidget, ITableBoxStyleWithComparer<CharacterEntity>
    {
        /// <summary>
        /// Binds one sort button to one comparer; Up and Down are arrow children of the button, not
        /// serialized, and stay null until InitCompare finds them.
        /// </summary>
        [Serializable]
        public class ButtonComparePair : IDataComparerTBSCW, ITableBoxStyleContentWidget
        {
            public Button Btn;
            [SerializeReference]
            public CharacterCompare CharacterCompare;
                
            [NonSerialized] 
            public GameObject Up;
            [NonSerialized]
            public GameObject Down;
            
            /// <summary>
            /// Only the button's GameObject is toggled; a missing or destroyed button is skipped
            /// through Unity's bool conversion.
            /// </summary>
            public void SetVisible(bool isVisible)
            {
                if (Btn)
                {
                    Btn.gameObject.SetActive(isVisible);
                }
            }

            public void HideComparer()
            {
                
            }

            

            /// <summary>
            /// Hands the pair's CharacterCompare to the table box through the comparer interface.
            /// </summary>
            public ITableBoxDataComparer DataComparer { get { return CharacterCompare; } }
        }

        /// <summary>
        /// The same ComparePairs list, exposed read-only as the style's content widgets.
        /// </summary>
        public IReadOnlyList<ITableBoxStyleContentWidget> ContentWidgets => ComparePairs;

        
        /// <summary>
        /// With sort true, the first pair that passes both null checks is clicked after the loop,
        /// which runs OnSelectCompare with reverse true and so flips that comparer's stored Reverse
        /// flag.
        /// </summary>
        public virtual void InitCompare(bool sort = false)
        {
            Button defaultSortButton = null;
            for (int i = 0; i < ComparePairs.Count; i++)
            {
                var comparePair = ComparePairs[i];
                Button filterButton = comparePair.Btn;
                CharacterCompare sorter = comparePair.CharacterCompare;
                // A null sorter fails the pattern match, so SetTableBox is simply skipped before
                // the null check logs it; tableBox must already be set, which Init does before
                // calling this.
                if (sorter is ITableBoxDataComparer dataComparer)
                {
                    dataComparer.SetTableBox(tableBox);
                }

                if (sorter == null)
                {
                    Debug.LogError(name + "配置了一个空的比较器");
                    continue;
                }

                if (filterButton == null)
                {
                    Debug.LogError(name + "配置了一个空的按钮");
                    continue;
                }

                // Clearing listeners first keeps repeated InitCompare calls from stacking
                // handlers; every click passes reverse true, so clicking the same button again
                // flips the sort direction.
                filterButton.onClick.RemoveAllListeners();
                filterButton.onClick.AddListener(delegate { OnSelectCompare(comparePair, true, true); });
                    
                // The button must have children named exactly UP and Down; they become the
                // direction indicators toggled in OnSelectCompare.
                comparePair.Up = filterButton.transform.Find("UP").gameObject;
                comparePair.Down = filterButton.transform.Find("Down").gameObject;
                    
                // Only the first pair with both a comparer and a button is remembered as the
                // default.
                if (sort && !defaultSortButton)
                {
                    defaultSortButton = filterButton;
                }
                    
            }

            if (sort && defaultSortButton)
            {
                defaultSortButton.onClick.Invoke();
            }
                
                
        }
        
        
        
        
        /// <summary>
        /// Selects the first pair that has both a button and a comparer, keeps its stored direction
        /// because reverse is false, and notifies listeners.
        /// </summary>
        public void SelectFirstCompare()
        {
            foreach (var tmp in ComparePairs)
            {
                if (tmp.Btn && tmp.CharacterCompare != null)
                {
                    OnSelectCompare(tmp, false, true);
                    return;
                }
            }
        }

        /// <summary>
        /// Pairs with a null button or comparer are ignored. Example: a comparer with Reverse false
        /// clicked once becomes true, so Down shows and Up hides; a second click returns it to
        /// false and Up shows again.
        /// </summary>
        protected virtual void OnSelectCompare(ButtonComparePair comparePair, bool reverse, bool notifyChanged)
        {
            Button selectedButton = comparePair.Btn;
            CharacterCompare characterCompare = comparePair.CharacterCompare;
            if (selectedButton == null || characterCompare == null)
            {
                return;
            }

            currentCompare = characterCompare;
            if (reverse)
            {
                currentCompare.Reverse = !currentCompare.Reverse;
            }
            
            
            comparePair.Up.SetActive(!currentCompare.Reverse);
            comparePair.Down.SetActive(currentCompare.Reverse);
            
            // Every other valid pair has both arrows hidden so only the selected button shows a
            // direction; their comparers keep their Reverse flag, so returning to one resumes from
            // its last direction and then flips it.
            foreach (var tmp in ComparePairs)
            {
                if (tmp == comparePair)
                {
                    continue;
                }
                
                var button = tmp.Btn;
                var sorter = tmp.CharacterCompare;
                if (sorter == null || button == null)
                {
                    continue;
                }
                
                tmp.Up.SetActive(false);
                tmp.Down.SetActive(false);
            }

            // While the style is visible OnShort carries tableBox.RefreshTable, so notifying
            // redraws the table with the new comparer; when hidden, nothing is subscribed by this
            // class.
            if (notifyChanged)
            {
                OnShort?.Invoke();
            }
        }


        #region ITableBoxStyle

        /// <summary>
        /// Prefab keys for the button that switches the table box to this style; Init picks the big
        /// or normal one from UseBigStyleButton.
        /// </summary>
        [UIPrefabAsset(typeof(Button), KeyWord:"CharacterFilterButton")]
        public string FilterButton;

        [UIPrefabAsset(typeof(Button), KeyWord:"CharacterFilterButton")]
        public string FilterButton_Big;

        /// <summary>
        /// BlockContainer and Block are only used when CellPrefabPath is empty, to assemble the
        /// proxy cell.
        /// </summary>
        [UIPrefabAsset(typeof(BlockContainer))]
        public string BlockContainer;
        
        [UIPrefabAsset(typeof(CharacterCardV2))]
        public string Block;
        
        [UIPrefabAsset(typeof(IDataWidget<IViewData<CharacterEntity>>))]
        public string CellPrefabPath;

        public List<ButtonComparePair> ComparePairs;
        
        /// <summary>
        /// 要默认选择第几个索引，默认为第0个索引
        /// </summary>
        public int DefaultSelectIndex;

        /// <summary>
        /// Passed as the reverse argument on first setup, so true flips the default comparer's
        /// stored direction once rather than setting it to descending.
        /// </summary>
        public bool DefaultReverse;


        /// <summary>
        /// Null until a selection is made; Comparer returns this value to the table box.
        /// </summary>
        [NonSerialized] 
        public CharacterCompare currentCompare;


        [NonSerialized] public Action OnShort;

        [NonSerialized]
        public Button buttonInstance;

        ITableBox tableBox;
        Vector2 ITableBoxStyle.CellSize => CellSize;
        /// <summary>
        /// The table box is stored before InitCompare because InitCompare hands it to every
        /// comparer; the style button is then placed under StyleButtonRoot and asks the table box
        /// to select this style when clicked.
        /// </summary>
        void ITableBoxStyle.Init(ITableBox tableBox)
        {
            this.tableBox = tableBox;
            InitCompare(false);
            if (tableBox.UseBigStyleButton)
            {
                buttonInstance = ObjectTable.GetUIDataInstanceComponment<Button>(FilterButton_Big, UILayer.MiddleUI);
            }
            else
            {
                buttonInstance = ObjectTable.GetUIDataInstanceComponment<Button>(FilterButton, UILayer.MiddleUI);
            }

            if (buttonInstance)
            {
                buttonInstance.transform.SetParent(tableBox.StyleButtonRoot, false);
                buttonInstance.onClick.AddListener(delegate
                {
                    tableBox.SelectStyle(this);
                });
            }
        }

        /// <summary>
        /// The style button is disabled while this style is shown, so only buttons of hidden styles
        /// can be clicked; each true call adds one RefreshTable subscription and each false call
        /// removes one.
        /// </summary>
        void ITableBoxStyle.SetVisible(bool isVisible)
        {
            gameObject.SetActive(isVisible);
            buttonInstance.interactable = !isVisible;
            if (isVisible)
            {
                OnShort += tableBox.RefreshTable;
            }
            else
            {
                OnShort -= tableBox.RefreshTable;
            }
        }

        void ITableBoxStyle.Release()
        {
            Destroy(gameObject);
        }

        /// <summary>
        /// 首次设置列表
        /// </summary>
        bool setupFirst;
        /// <summary>
        /// The default selection runs only on the first call for this component; DefaultSelectIndex
        /// must be a valid index into ComparePairs or the indexer throws.
        /// </summary>
        void ITableBoxStyle.SetupListView(IListView listView)
        {
            if (setupFirst)
            {
                return;
            }

            setupFirst = true;
            OnSelectCompare(ComparePairs[DefaultSelectIndex], DefaultReverse, true);
        }

        void ITableBoxStyle.ShutdownListView(IListView listView)
        {
            
        }
        
        /// <summary>
        /// When left at zero, filled from the prefab's rect size the first time the cell prefab is
        /// built.
        /// </summary>
        public Vector2 CellSize;
        [NonSerialized]
        GameObject cellPrefab;
        /// <summary>
        /// The result is cached after the first build; if loading by path returns null, nothing is
        /// cached and the next call tries again.
        /// </summary>
        GameObject ITableBoxStyle.GetCellComponentPrfab()
        {
            if (cellPrefab != null)
            {
                return cellPrefab;
            }
            
            
            
            

            if (string.IsNullOrEmpty(CellPrefabPath))
            {
                // Kept inactive so it serves as a template rather than a visible cell.
                cellPrefab = new GameObject(nameof(CharacterListViewCellProxy));
                cellPrefab.SetActive(false);
                var cellProxyComponmet = cellPrefab.AddComponent<CharacterListViewCellProxy>();
                
                
                // Adding RectTransform replaces the plain Transform; the proxy is parented to the
                // list view's cell container, stretched horizontally and centred vertically, with
                // a placeholder height of 10 replaced below.
                var cellProxyRectTransform = cellPrefab.AddComponent<RectTransform>();
                cellProxyRectTransform.SetParent(tableBox.ListView.CellContainer, false);
                
                cellProxyRectTransform.pivot = Vector2.one * 0.5f;
                cellProxyRectTransform.anchorMin = new Vector2(0, 0.5f);
                cellProxyRectTransform.anchorMax = new Vector2(1, 0.5f);
                cellProxyRectTransform.sizeDelta = new Vector2(0, 10);
                var prefabGameobject = ObjectTable.GetUIData(BlockContainer);
                // Measured on the uninstantiated container prefab, before any FullPanel call
                // changes the copy's layout.
                if (CellSize == Vector2.zero)
                {
                    CellSize = (prefabGameobject.transform as RectTransform).rect.size;
                }
                
                
                prefabGameobject = Instantiate(prefabGameobject, cellProxyRectTransform, false);
                var blockContainerProxy = prefabGameobject.AddComponent<CharacterCardGroupProxy>();
                blockContainerProxy.Target = prefabGameobject.GetComponent<BlockContainer>();
                var tmpRect = prefabGameobject.transform as RectTransform;
                // The proxy takes the container's height, read before FullPanel is applied to the
                // container.
                cellProxyRectTransform.sizeDelta = new Vector2(0, tmpRect.sizeDelta.y);
                tmpRect.FullPanel();
                blockContainerProxy.Owner = cellProxyComponmet;
                cellProxyComponmet.GroupUI = blockContainerProxy;
                // A focus element is added only when the container hierarchy has none, so one
                // defined on the prefab is kept.
                if (!prefabGameobject.GetComponentInChildren<FocusNs.FocusElement>())
                {
                    prefabGameobject.AddComponent<FocusNs.ListViewGroupCellFE>();
                }
                
                
                
                
                
                
                // The card instance sits in the same proxy as the container, registered as DataUI,
                // and gets its own focus element under the same rule.
                prefabGameobject = ObjectTable.GetUIData(Block);
                prefabGameobject = Instantiate(prefabGameobject, cellProxyRectTransform, false);
                var blockProxy = prefabGameobject.AddComponent<CharacterCardProxy>();
                blockProxy.Target = prefabGameobject.GetComponent<CharacterCardV2>();
                var ttt = prefabGameobject.transform as RectTransform;
                ttt.SetParent(cellProxyRectTransform, false);
                ttt.FullPanel();
                blockProxy.Owner = cellProxyComponmet;
                cellProxyComponmet.DataUI = blockProxy;
                if (!prefabGameobject.GetComponentInChildren<FocusNs.FocusElement>())
                {
                    prefabGameobject.AddComponent<FocusNs.CommonListViewCellFE>();
                }
                
                
                
                
                
                
                
                cellPrefab.SetActive(false);
            }
            else
            {
                // With a path, the loaded prefab is used as-is and only supplies CellSize when
                // that is still zero.
                cellPrefab = ObjectTable.GetUIData(CellPrefabPath);
                if (cellPrefab != null)
                {
                    if(CellSize == Vector2.zero)
                    {
                        CellSize = (cellPrefab.transform as RectTransform).rect.size;
                    }
                    
                }
            }
            return cellPrefab;
        }
        #endregion

        public bool IsEmpty;
        /// <summary>
        /// Exposes the inspector flag IsEmpty to the table box as its empty-content state.
        /// </summary>
        bool ITableBoxStyle.IsEmptyContent => IsEmpty;


        /// <summary>
        /// Adds a pair with a null comparer for each active child Button not yet listed; such pairs
        /// are skipped by InitCompare and SelectFirstCompare until a comparer is assigned.
        /// </summary>
        private void AutoCollect()
        {
            if (ComparePairs == null)
            {
                ComparePairs = new ();
            }

            var btns = transform.GetComponentsInChildren<Button>();
            var temps = ComparePairs.Select(tmp => tmp.Btn).ToHashSet();
            foreach (var tmp in btns)
            {
                if (temps.Contains(tmp))
                {
                    continue;
                }
                temps.Add(tmp);
                ComparePairs.Add(new ButtonComparePair() { Btn = tmp, CharacterCompare = null });
            }
        }

        /// <summary>
        /// Null until the first selection, since currentCompare is only set in OnSelectCompare.
        /// </summary>
        public IComparer<CharacterEntity> Comparer => currentCompare;

        /// <summary>
        /// Hides only the buttons whose comparer is CharacterCompare_MeetCertificate; the current
        /// comparer is left unchanged even if it is one of them.
        /// </summary>
        public void HideCertificate()
        {
            foreach (var tmp in ComparePairs)
            {
                if (tmp.CharacterCompare is CharacterCompare_MeetCertificate)
                {
                    tmp.Btn.gameObject.SetActive(false);
                }
            }
        }
        
        /// <summary>
        /// Reverses HideCertificate for the same buttons without touching the current selection or
        /// the arrows.
        /// </summary>
        public void ShowCertificate()
        {
            foreach (var tmp in ComparePairs)
            {
                if (tmp.CharacterCompare is CharacterCompare_MeetCertificate)
                {
                    tmp.Btn.gameObject.SetActive(true);
                }
            }
        }
    }
}
