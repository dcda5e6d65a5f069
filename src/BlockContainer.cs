/*
 * Shows a foldable group block in a list: a title with name, count and icon, a fold toggle with a
 * flipping arrow, and a content root holding one built element per group member. It is fed either
 * an I_ElementGroup, which is rebuilt through RefreshData whenever the group raises
 * onElementChanged, or an IViewDataGroup through TableBoxBlockContainerHandler, which keeps the
 * fold state in the data. Fold, select-all and appoint actions go through blockContainerHandler.
 * That handler falls back to the component itself when no table-box handler was installed.
 */
using FrameworkNs;
using FrameworkNs.PoolNs;
using Zennerix;
using Zennerix.CharacterSystem;
using Zennerix.CommonUI;
using Newtonsoft.Json;
using ProjectSchoolNs;
using ProjectSchoolNs.UINs.CharacterNs;
using ProjectSchoolNs.UINs.ListViewNs;
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityExtensions.Tween;

public class BlockContainer : CommonUIElement, BlockContainer.IBlockContainerHandler, IListViewGroupCell
{
    /// <summary>
    /// Handler that stores fold state in the view-data group; IsFolded is the inverse of
    /// data.IsOpen.
    /// </summary>
    public class TableBoxBlockContainerHandler : BlockContainer.IBlockContainerHandler
    {
        IViewDataGroup<CharacterEntity, CharacterEntityGroupContext> data;

        public bool IsFolded { get => !data.IsOpen; set => data.IsOpen = !value; }

        public void ClickAppoint(Button sender)
        {
            StudentUIUtil.ShowMenu(sender.transform as RectTransform, data.Datas);
        }

        public void ClickAll()
        {
            data.Select();
        }

        public void SetData(IViewDataGroup<CharacterEntity, CharacterEntityGroupContext> data)
        {
            this.data = data;
        }
    }

    public interface IBlockContainerHandler
    {
        bool IsFolded { get; set; }
        void ClickAppoint(Button sender);
        void ClickAll();
    }

    public RectTransform ContentRoot;

    public Toggle foldedButton;
    public Image ToggleArrow;
    public TextMeshProUGUI GrioupName;
    public Image icon;
    public GameObject title;

    public Button clickAgent;

    public TweenPlayer HightlightTween;

    [SerializeField]
    private Button appointBtn;

    /// <summary>
    /// Target for fold, click-all and appoint actions. It is null until InitTableBoxHandler or the
    /// first action, at which point it defaults to this component.
    /// </summary>
    IBlockContainerHandler blockContainerHandler;

    private string aliasEntities;
    public string AliasEntities
    {
        get => aliasEntities;
        set
        {
            // An unchanged value returns early, so the same alias is not registered again. Without
            // a click agent, only the string is stored and nothing is registered.
            if (aliasEntities == value)
            {
                return;
            }
            if (!clickAgent)
            {
                aliasEntities = value;
                return;
            }
            // The old alias is removed before the new one is added, so the click agent is
            // registered under at most one alias at a time.
            if (!string.IsNullOrEmpty(aliasEntities))
            {
                SceneObjectLibrary.RemoveAliasEntities(aliasEntities, clickAgent.gameObject);
            }
            aliasEntities = value;
            if (!string.IsNullOrEmpty(aliasEntities))
            {
                SceneObjectLibrary.AddAliasEntities(aliasEntities, clickAgent.gameObject);
            }
        }
    }

    /// <summary>
    /// Fold state used when the component is its own handler; it is only stored and has no other
    /// effect.
    /// </summary>
    bool IBlockContainerHandler.IsFolded { get; set; }
    bool IListViewGroupCell.IsFolded
    {
        // Reads false until a handler exists. Setting it goes through Folded, so the arrow and
        // content root update as well.
        get => blockContainerHandler?.IsFolded ?? false;
        set => Folded(value);
    }

    [NonSerialized]
    public I_ElementGroup CurrentGroup;
    [NonSerialized]
    public Func<object, ICommonUIElement> onBuilduIElement;
    [NonSerialized]
    public List<ICommonUIElement> ElementContent;
    [NonSerialized]
    public Func<IComparer<object>> GetComparison;
    /// <summary>
    /// Keeps one TableBoxBlockContainerHandler per component. It must run before the IViewDataGroup
    /// overload of SetData, which writes into that handler.
    /// </summary>
    public void InitTableBoxHandler()
    {
        if (tableBoxBlockContainerHandler == null)
        {
            tableBoxBlockContainerHandler = new TableBoxBlockContainerHandler();
        }
        blockContainerHandler = tableBoxBlockContainerHandler;
    }
    TableBoxBlockContainerHandler tableBoxBlockContainerHandler;
    /// <summary>
    /// Listeners are added once here; each referenced control is optional.
    /// </summary>
    private void Awake()
    {
        if (clickAgent)
        {
            clickAgent.onClick.AddListener(OnClickAgent);
        }
        if (foldedButton)
        {
            foldedButton.onValueChanged.AddListener(Folded);
        }
        if (appointBtn)
        {
            appointBtn.onClick.AddListener(OnClickAppoint);
        }
    }

    private void OnDestroy()
    {
        // Undoes the alias registration and the group subscription, so neither keeps pointing at
        // this destroyed component.
        if (!string.IsNullOrEmpty(aliasEntities) && clickAgent)
        {
            SceneObjectLibrary.RemoveAliasEntities(aliasEntities, clickAgent.gameObject);
        }
        if (CurrentGroup != null)
        {
            CurrentGroup.onElementChanged -= RefreshData;
        }
    }
    private void OnClickAgent()
    {
        // Falls back to this component when no table-box handler was set; SetData and Folded use
        // the same fallback.
        if (blockContainerHandler == null)
        {
            blockContainerHandler = this;
        }
        blockContainerHandler.ClickAll();
    }
    /// <summary>
    /// Each call moves the RefreshData subscription from the previous group to the new one.
    /// </summary>
    public void SetData(I_ElementGroup group, Func<object, CommonUIElement> onBuilduIElement, Func<IComparer<object>> GetComparison = null, string AliasEntities = "")
    {
        if (CurrentGroup != null)
        {
            CurrentGroup.onElementChanged -= RefreshData;
        }
        CurrentGroup = group;
        this.onBuilduIElement = onBuilduIElement;
        this.GetComparison = GetComparison;
        CurrentGroup.onElementChanged += RefreshData;

        getSubElement = GetSubElement;
        // Children are built before the fold toggle is synced below.
        RefreshData();

        if (blockContainerHandler == null)
        {
            blockContainerHandler = this;
        }
        // Assigning isOn raises onValueChanged when the value changes. That runs Folded, which
        // updates the arrow and the content visibility.
        foldedButton.isOn = blockContainerHandler.IsFolded;

        var count = group.Count;
        // The title is the group name followed by the localized count in parentheses.
        GrioupName.text = group.groupName + "(" + Framework.I18nMgr.GetFormartText("{0}人", "{0}人", count) + ")";
        // A null icon leaves the previous sprite in place.
        if (group.icon != null)
        {
            icon.sprite = group.icon;
        }
        // Set last through the property, so the old alias is unregistered and the new one
        // registered.
        this.AliasEntities = AliasEntities;
    }

    public void Hightlight()
    {
        if (HightlightTween)
        {
            HightlightTween.SetForwardDirectionAndEnabled();
        }
    }
    private void Folded(bool v)
    {
        if (blockContainerHandler == null)
        {
            blockContainerHandler = this;
        }

        // The arrow and content update before the handler stores the state; the table-box handler
        // turns this into data.IsOpen = !v.
        UpdateToggleArrow(v);
        blockContainerHandler.IsFolded = v;
    }
    private void UpdateToggleArrow(bool isOn)
    {
        if (ContentRoot)
        {
            // Folded (true) hides the content root.
            ContentRoot.gameObject.SetActive(!isOn);
        }
        if (!ToggleArrow)
        {
            return;
        }
        // Syncs the toggle without firing onValueChanged again, which would call Folded a second
        // time.
        foldedButton.SetIsOnWithoutNotify(isOn);
        var scale = ToggleArrow.rectTransform.localScale;
        // The arrow is mirrored vertically when folded: scale y is -1 when folded and 1 when open.
        scale.y = isOn ? -1 : 1;
        ToggleArrow.rectTransform.localScale = scale;
    }
    List<ICommonUIElement> GetSubElement()
    {
        return ElementContent;
    }

    void IBlockContainerHandler.ClickAppoint(Button sender)
    {
        // Only a CharacterGroup opens the appoint menu; other group types ignore the click.
        if (CurrentGroup is CharacterGroup g)
        {
            StudentUIUtil.ShowMenu(sender.transform as RectTransform, g);
        }
    }

    void IBlockContainerHandler.ClickAll()
    {
        // Builds a pointer event at the current mouse position, so the click can be reported with
        // this block as the sender.
        PointerEventData eventData = new PointerEventData(null);
        eventData.position = Module<InputModule>.Instance.MousePosition;
        OnClickCall?.Invoke(eventData, this);
    }
    private void OnClickAppoint()
    {
        blockContainerHandler.ClickAppoint(appointBtn);
    }

    /// <summary>
    /// Rebuilds ElementContent on each call. It fetches the group's elements into a pooled list and
    /// sorts them when GetComparison returns a comparer. Then it builds one element per item and
    /// parents any Component elements under ContentRoot.
    /// </summary>
    private void RefreshData()
    {
        if (ElementContent == null)
        {
            ElementContent = new List<ICommonUIElement>();
        }
        ElementContent.Clear();
        // The pooled list is returned when the using scope ends, so it must not be kept beyond it.
        using (CollectionPool.GetCollectionScope<List<object>>(out List<object> list))
        {
            CurrentGroup.GetElements(list);
            var c = GetComparison?.Invoke();
            if (c != null)
            {
                list.Sort(c);
            }
            foreach (var item in list)
            {
                var sub = onBuilduIElement.Invoke(item);
                if (sub is Component com)
                {
                    // false keeps the child's local position, rotation and scale instead of
                    // preserving its world placement.
                    com.transform.SetParent(ContentRoot, false);
                }
                ElementContent.Add(sub);
            }
        }
    }

    /// <summary>
    /// Returns a new list of the built elements rather than the group data; ElementContent must
    /// first be built by RefreshData.
    /// </summary>
    public override object GetDataObject()
    {
        List<object> res = new List<object>();
        foreach (var item in ElementContent)
        {
            res.Add(item);
        }
        return res;
    }

    public override GameObject GetUIPanel()
    {
        return this.gameObject;
    }

    public void SetVisible(bool isVisible)
    {
        this.gameObject.SetActive(isVisible);
    }


    public void SetData(IViewDataGroup<CharacterEntity, CharacterEntityGroupContext> data)
    {
        // A null group is ignored and leaves the current display unchanged.
        if (data == null)
        {
            return;
        }
        // Relies on InitTableBoxHandler having created the handler.
        this.tableBoxBlockContainerHandler.SetData(data);
        var count = data.Datas.Count;
        if (icon)
        {
            icon.sprite = data.Context.Icon;
            // The icon object is hidden when the context gives no sprite, through the implicit
            // UnityEngine.Object bool conversion.
            icon.gameObject.SetActive(icon.sprite);
        }
        // For this data, the folded value is the inverse of IsOpen, matching IsFolded in the handler.
        UpdateToggleArrow(!data.IsOpen);
        GrioupName.text = data.Context.Name + "(" + Framework.I18nMgr.GetFormartText("{0}人", "{0}人", count) + ")";
    }
}
