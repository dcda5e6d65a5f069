/*
 * Shows students grouped by class: the class list on one side drives which group fills the
 * character table. Selecting a class lazily initializes the table and shows that group.
 * RefreshData, triggered by opening and by student-count or job-change events while enabled,
 * rebuilds the class list. It reselects a class only when one had been selected before. The assign
 * button delegates to StudentUIUtil.ShowMenu, and clicking a row selects the student on the map.
 */
#region

using ProjectSchoolNs.UINs.ListViewNs;
using ProjectSchoolNs.UtilitiesNs;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

using FrameworkNs;
using Zennerix;
using Zennerix.CharacterSystem;
using ProjectSchoolNs.CharacterNs;
using ProjectSchoolNs.OrganizationalNs;
using ProjectSchoolNs.WorldNs;
using ProjectSchoolNs.UINs.TableBoxNs;

#endregion

namespace ProjectSchoolNs.UINs.CharacterNs
{
    public class StudentPanel : UIPanelBase
    {
        [SerializeField] private CharacterTableBox characterPanel;

        [SerializeField] private ClassPanel classPanel;

        [SerializeField] private Button recruit;

        [SerializeField] private Button closeBtn;

        [SerializeField, UIPrefabAsset(typeof(CharacterGroupFilter))]
        private string[] styles;

        [SerializeField] private Button classSortPanelBtn;
        /// <summary>
        /// The last group picked in classPanel. It is only tested for being set, so refreshes never
        /// restore it by name.
        /// </summary>
        private CharacterGroup currentSelectClass;
        private bool initedCharacterPanel;

        /// <summary>
        /// 初始化角色面板（lazy init）
        /// </summary>
        private void InitCharacterPanel()
        {
            // The table is initialized on the first class selection, not in Awake.
            if (initedCharacterPanel) return;
            initedCharacterPanel = true;
            CharacterVerticalListView listView = characterPanel.ListView;
            listView.OnClickItem +=OnClickCell;
            characterPanel.ListView.InitCells(InitCell);
            characterPanel.Init(styles);
        }

        private void InitCell(IListViewCell cell)
        {
            if (cell is CharacterListViewCellProxy proxy)
            {
                //绑定事件
                proxy.OnClickAssign = OnClickAssign;
            }
        }

        private void OnClickAssign(Button sender, IViewData<CharacterEntity> obj)
        {
            if (obj.IsGroup) return;
            if (obj.Data == null) return;
            StudentUIUtil.ShowMenu(sender.transform as RectTransform, new[] { obj.Data });
        }
        

        protected override void Awake()
        {
            base.Awake();
            recruit.onClick.AddListener(OpenRecruitPanel);
            closeBtn.onClick.AddListener(PopState);
            classSortPanelBtn.onClick.AddListener(OpenClassSortPanel);
            // Class selection is the only path that fills the character table.
            classPanel.OnSelectgroup += SelectClass;
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            // Subscribed only while enabled, and matched by the removals in OnDisable.
            Module<CharacterModule>.Instance.StudentSubModule.OnStudentCountChanged += RefreshData;
            Module<OrganizationModule>.Instance.OnJobChanged += RefreshData;
        }

        /// <summary>
        /// Returns early on a repeat open, so RefreshData and the sibling move run once per
        /// opening.
        /// </summary>
        public override void OpenPanel()
        {
            //重复打开问题
            if (isOpen) return;
            base.OpenPanel();
            RefreshData();
            transform.SetAsLastSibling();
        }

        protected override void OnDisable()
        {
            Module<CharacterModule>.Instance.StudentSubModule.OnStudentCountChanged -= RefreshData;
            Module<OrganizationModule>.Instance.OnJobChanged -= RefreshData;
            base.OnDisable();
        }
        /// <summary>
        /// Skipped while closed; OpenPanel refreshes on the next opening.
        /// </summary>
        private void RefreshData()
        {
            if (!isOpen) return;
            string selectClassGroupName = null;
            if (currentSelectClass != null)
            {
                selectClassGroupName = currentSelectClass.groupName;
            }
            
            classPanel.RefreshData();
            
            // If a class had been chosen before, the first class is selected after the rebuild,
            // not the previous one. If none had been chosen, the table keeps its current contents.
            if (!string.IsNullOrEmpty(selectClassGroupName))
            {
                classPanel.SelectFirst();
            }
        }
        
        /// <summary>
        /// InitCharacterPanel must run before UpdateTitle and UpdateData, since it sets up the
        /// table's cells and filters.
        /// </summary>
        private void SelectClass(CharacterGroup currentSelectClass)
        {
            InitCharacterPanel();
            this.currentSelectClass = currentSelectClass;
            characterPanel.UpdateTitle(currentSelectClass.GroupName);
            characterPanel.UpdateData(currentSelectClass, true);
        }

        private void OnClickCell(PointerEventData eventData, IViewData<CharacterEntity> data)
        {
            if (data.IsGroup) return;
            if (data.Data == null) return;

            // A single left click selects the student. Any multi-click selects it and calls Focus.
            if (eventData.clickCount == 1)
            {
                if (eventData.button == PointerEventData.InputButton.Left)
                {
                    Module<MapModule>.Instance.MapSelecterSubModule.SetSelectObject(data.Data);
                }
            }
            else if (eventData.clickCount > 1)
            {
                Module<MapModule>.Instance.MapSelecterSubModule.SetSelectObject(data.Data);
                data.Data.Focus();
            }
        }

        private void OpenRecruitPanel()
        {
            UI_Main.OpenStudentRecruitPanel();
        }

        private void OpenClassSortPanel()
        {
            // Unlike the cultivation panel in StaffPanelBase, the sort panel is pushed on top of
            // the current states without clearing them.
            ClassSortPanel classSortPanel = ObjectTable.GetUIDataInstanceComponment<ClassSortPanel>(nameof(ClassSortPanel), UILayer.TopUI);
            UI_Main.Instance.PushState(classSortPanel);
        }
    }
}
