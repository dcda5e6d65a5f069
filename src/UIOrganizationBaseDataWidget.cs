/*
 * Two widgets for an inspected organization. UIOrganizationBaseDataWidget sets its header controls
 * in SetData and rewrites the name, maintenance, state and efficiency texts on every Update. Its
 * buttons focus the facility, open the organization graph, start a rename, pick an icon, or step
 * to the previous or next organization sharing the same template id.
 * UIOrganizationFurnitureListWidget listens for score changes on its organization, marks itself
 * dirty, and rebuilds one row per placeable type with summed furniture scores on the next Update.
 */
using System;
using System.Collections.Generic;
using FrameworkNs;
using FrameworkNs.EventNs;
using FrameworkNs.PoolNs;
using FrameworkNs.UINs;
using Helpers2;
using Zennerix;
using LitJson;
using ProjectSchoolNs;
using ProjectSchoolNs.CourseNs;
using ProjectSchoolNs.FocusNs;
using ProjectSchoolNs.OrganizationalNs;
using ProjectSchoolNs.TechnologyNs;
using ProjectSchoolNs.UINs;
using ProjectSchoolNs.WorldNs;
using ProjectSchoolNs.WorldNs.FacilityNs;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class UIOrganizationBaseDataWidget : UIInfoWidget<Organization>, IDataWidget<ClassLessonPlan>
{
	public TextMeshProUGUI OrganizationName;
	public Button           Focous_btn;
	public Button           Org_btn;

	public Button IconSelect_btn;
	public Image  Icon;

	public Image typeBG;

	public TextMeshProUGUI Maintenance;
	public TextMeshProUGUI State;
	public FacilityMarkBar facilityMarkBar;
	public Image gradeIcon;

	public GameObject commonTitleGroup;
	public GameObject renameTitleGroup;
	public Button     ReName_btn;

	public RenameWidget RenameWidget;

	public TextMeshProUGUI FunctionNameTxt;
	public TextMeshProUGUI FunctionState;

	[SerializeField] private Button  lastCharacter;
	[SerializeField] private Button  nextCharacter;

	/// <summary>
	/// Replaced by the out parameter of TryGetOrgainzations on each previous or next step, so it
	/// only holds the list from the latest step.
	/// </summary>
	private List<OrganizationBase> SelectDataList = new List<OrganizationBase>();
	
	/// <summary>
	/// Every control is null-checked, so a prefab may leave any of them unassigned. Only Focous_btn
	/// and Org_btn clear their existing listeners before adding.
	/// </summary>
	private void Awake()
	{
		if (Focous_btn)
		{
			Focous_btn.onClick.RemoveAllListeners();
			Focous_btn.onClick.AddListener(Focous);
		}
		
		if (IconSelect_btn)
		{
			IconSelect_btn.onClick.AddListener(SelectIcon);
		}

		if (Org_btn)
		{
			Org_btn.onClick.RemoveAllListeners();
			Org_btn.onClick.AddListener(OpenOrganizationPanel);
		}

		if (ReName_btn)
		{
			ReName_btn.onClick.AddListener(Rename);
		}
		
		if (RenameWidget)
		{
			RenameWidget.OnApply  += ApplyEditName;
			RenameWidget.OnCancel += CancelApplyName;
		}

		if (lastCharacter)
		{
			lastCharacter.onClick.AddListener(ChangeLastCharacter);
		}
		if (nextCharacter)
		{
			nextCharacter.onClick.AddListener(ChangeNextCharacter);
		}
	}

	/// <summary>
	/// Steps backwards with wrap-around. With three organizations and data at index 0, the index
	/// becomes -1 and wraps to 2. If data is not in the list, IndexOf gives -1, which becomes -2
	/// and also wraps to the last entry. Nothing happens while the inspector is locked or when the
	/// list is empty.
	/// </summary>
	void ChangeLastCharacter()
	{
		if(ObjectInspectorPanel.Instance.Islock)
			return;
		Module<OrganizationModule>.Instance.TryGetOrgainzations(data.TemplateId, out SelectDataList);
		if (SelectDataList.Count == 0)
		{
			return;
		}
		int index = SelectDataList.IndexOf(data);
		index--;
		if (index < 0)
		{
			index = SelectDataList.Count - 1;
		}
		// Selection and focus both run inside the scope, which is disposed after the two calls.
		using (var scope = new ObjectInspectorLockFocusScope())
		{
			var organization = (Organization)SelectDataList[index];
			Module<MapModule>.Instance.MapSelecterSubModule.SelectObject(organization);
			organization.Focus();
		}
	}
	/// <summary>
	/// Steps forwards with wrap-around. With three organizations and data at index 2, the index
	/// becomes 3 and wraps to 0. If data is not in the list, -1 becomes 0, so the first entry is
	/// chosen.
	/// </summary>
	void ChangeNextCharacter()
	{
		if (ObjectInspectorPanel.Instance.Islock)
			return;
		Module<OrganizationModule>.Instance.TryGetOrgainzations(data.TemplateId, out SelectDataList);
		if (SelectDataList.Count == 0)
		{
			return;
		}
		int index = SelectDataList.IndexOf(data);
		index++;
		if (index >= SelectDataList.Count)
		{
			index = 0;
		}
		using (var scope = new ObjectInspectorLockFocusScope())
		{
			var organization = (Organization)SelectDataList[index];
			Module<MapModule>.Instance.MapSelecterSubModule.SelectObject(organization);
			organization.Focus();
		}
	}
	
	/// <summary>
	/// The icon event is only handled while the widget is enabled. A change made while it is hidden
	/// shows only after SetData sets the icon again.
	/// </summary>
	private void OnEnable()
	{
		Module<OrganizationModule>.Instance.OnOrganizationIconChanged += OnIconChanged;
	}

	private void OnDisable()
	{
		Module<OrganizationModule>.Instance.OnOrganizationIconChanged -= OnIconChanged;
	}

	/// <summary>
	/// When a facility exists there are three cases, checked in order. A Class gets its grade
	/// color, the rename and icon buttons, its small icon and the grade icon. A nameable
	/// organization gets the buttons and small icon but no grade icon, and typeBG is left
	/// unchanged. Anything else gets its department color and big icon, with the buttons and grade
	/// icon hidden. Without a facility only the focus and rename buttons are hidden, and other
	/// controls keep their last state.
	/// </summary>
	public override void SetData(Organization data)
	{
		base.SetData(data);

		if (data.MapFacility != null)
		{
			if (Focous_btn)
			{
				Focous_btn.gameObject.SetActive(true);
			}

			if (facilityMarkBar)
			{
				facilityMarkBar.SetData(data.MapFacility);
			}
			
			if (data is Class c)
			{
				if (typeBG)
				{
					typeBG.color = ColorPlatteUtil.GetGradeColor(c.gridLevel);
				}

				if (ReName_btn)
				{
					ReName_btn.gameObject.SetActive(true);
				}
				if (IconSelect_btn)
				{
					IconSelect_btn.gameObject.SetActive(true);
				}
				if (Icon)
				{
					Icon.sprite = c.GetIcon(false);
				}
				if (gradeIcon)
				{
					gradeIcon.transform.parent.gameObject.SetActive(true);
					gradeIcon.sprite = c.gradeIcon;
				}
			}
			else if (data.canChangeName)
			{
				if (ReName_btn)
				{
					ReName_btn.gameObject.SetActive(true);
				}
				if (IconSelect_btn)
				{
					IconSelect_btn.gameObject.SetActive(true);
				}
				if (Icon)
				{
					Icon.sprite = data.GetIcon(false);
				}
				if (gradeIcon)
				{
					gradeIcon.transform.parent.gameObject.SetActive(false);
				}
			}
			else
			{
				if (typeBG)
				{
					typeBG.color = ColorPlatteUtil.GetDepartmentTypeColor(data.type);
				}
				if (Icon)
				{
					Icon.sprite = data.GetBigIcon();
				}
				if (IconSelect_btn)
				{
					IconSelect_btn.gameObject.SetActive(false);
				}
				if (ReName_btn)
				{
					ReName_btn.gameObject.SetActive(false);
				}
				if (gradeIcon)
				{
					gradeIcon.transform.parent.gameObject.SetActive(false);
				}
			}
		}
		else
		{
			if (Focous_btn)
			{
				Focous_btn.gameObject.SetActive(false);
			}

			if (ReName_btn)
			{
				ReName_btn.gameObject.SetActive(false);
			}
		}
	}

	/// <summary>
	/// Ignores events for any other organization. The refresh always uses the big icon, whatever
	/// icon SetData chose.
	/// </summary>
	private void OnIconChanged(OrganizationBase organizationBase)
	{
		if (organizationBase != data)
		{
			return;
		}

		if (Icon)
		{
			Icon.sprite = data.GetBigIcon();
		}
	}
	/// <summary>
	/// Does nothing until the organization has a map facility.
	/// </summary>
	private void Focous()
	{
		if (data.MapFacility != null)
		{
			data.MapFacility.Focus();
		}
	}
	
	private void OpenOrganizationPanel()
	{
		if (data.MapFacility != null)
		{
			UI_Main.Instance.OrganizationGraph.OpenAndFocus(data);
		}
	}

	/// <summary>
	/// Set while a rename is open, so a second click does not restart it. Cleared by both apply and
	/// cancel.
	/// </summary>
	private bool isRename = false;
	/// <summary>
	/// The starting text is the Class name, or the organization name when it holds child
	/// organizations or can be renamed. Otherwise it is an empty string.
	/// </summary>
	private void Rename()
	{
		if(isRename)
			return;
		renameTitleGroup.SetActive(true);
		commonTitleGroup.SetActive(false);
		isRename = true;
		string name = "";
		if (data is Class c)
		{
			name = c.GetName();
		}
		else if (data.ChildHoldAnyOrganization || data.canChangeName)
		{
			name = data.GetName();
		}
		RenameWidget.StartRename(name);
	}
	
	private void CancelApplyName(string text)
	{
		
		renameTitleGroup.SetActive(false);
		commonTitleGroup.SetActive(true);
		isRename = false;
	}
	
	/// <summary>
	/// Renaming is allowed for a Class as well as for the Rename conditions. Dirty words in the
	/// text are replaced with '*' in place before the custom name is set. The title groups are
	/// restored even when the name is not applied.
	/// </summary>
	private void ApplyEditName(string text)
	{
		if (data is Class || data.ChildHoldAnyOrganization || data.canChangeName)
		{
			string modifyText = text;
			Singleton<GreenGameManager>.Instance.TryReplaceDirtyWord(ref modifyText, '*');
			data.SetCustomName(modifyText,true);
		}
		
		renameTitleGroup.SetActive(false);
		commonTitleGroup.SetActive(true);
		isRename = false;
	}

	/// <summary>
	/// A new panel instance is taken from ObjectTable on the top UI layer and pushed as a UI state,
	/// so closing it is handled by the state stack.
	/// </summary>
	private void SelectIcon()
	{
		IconSelectPanel panel = ObjectTable.GetUIDataInstanceComponment<IconSelectPanel>("IconSelectPanel", UILayer.TopUI);
		panel.SetData(data);
		UI_Main.Instance.PushState(panel);
	}

	/// <summary>
	/// Rebuilt every frame from live data. A Class with gridLevel 2 and InstanceNumber 3 named "A"
	/// shows "A(2-3)", with the obsolete suffix appended after it.
	/// </summary>
	private void Update()
	{
		if (data == null)
			return;
		OrganizationName.text = data.GetName();

		if (data is Class c)
		{
			OrganizationName.text += $"({c.gridLevel}-{c.InstanceNumber})";
		}

		if (data.isObsolete)
		{
			OrganizationName.text += Framework.I18nMgr.GetText("（已过时）");
		}
		if (data.MapFacility != null)
		{
			if (Maintenance)
			{
				// The cost is negated for display, so a maintenanceCost of 50 shows as "-50/"
				// followed by the localized day text.
				Maintenance.text = (-data.MapFacility.maintenanceCost)+ "/" +Framework.I18nMgr.GetText("天(单数)", "天");
			}

			if (State)
			{
				State.text = data.MapFacility.FacilityState.GetName();
				// Clubs always use the normal color. For other organizations the color comes from
				// the state's type, and a state type not listed keeps the previous color.
				if (data.isClub)
				{
					State.color = ColorPlatteUtil.GlobalTable.KeyColor_normal;
				}
				else
				{
					switch (data.MapFacility.FacilityState)
					{
						case CloseState:
							State.color = ColorPlatteUtil.GlobalTable.KeyColor_bad;
							break;
						case OpenState:
							State.color = ColorPlatteUtil.GlobalTable.KeyColor_good;
							break;
						case ResearchFacilityState researchFacilityState:
							State.color = ColorPlatteUtil.GlobalTable.KeyColor_awesome;
							break;
						case Lesson lessonFacilityState:
							State.color = ColorPlatteUtil.GlobalTable.KeyColor_awesome;
							break;
						case WorkState:
							State.color = ColorPlatteUtil.GlobalTable.KeyColor_good;
							break;
						case UnworkState:
							State.color = ColorPlatteUtil.GlobalTable.KeyColor_bad;
							break;
					
					}
				}
			}
		}
		else
		{
			if (Maintenance)
			{
				Maintenance.text = "";
			}

			if (State)
			{
				State.text = Framework.I18nMgr.GetText("设施未建造完成");
				State.color = ColorPlatteUtil.GlobalTable.KeyColor_bad;
			}
		}

		// The label uses the organization's custom localized text when it is non-empty, and the
		// default efficiency key otherwise. The value is formatted by PercentNoSignInt with "%"
		// appended.
		var efficicency = data.efficiency;
		var customEfficiencyI18nText = data.CustomEfficiencyI18nText.GetText();
		string effiName = string.IsNullOrEmpty(customEfficiencyI18nText)?Framework.I18nMgr.GetText("key设施当前效率", "设施当前效率"):customEfficiencyI18nText;
		if(FunctionNameTxt)
			FunctionNameTxt.text = effiName;
		if(FunctionState)
			FunctionState.text = $"{efficicency.PercentNoSignInt()}%";
	}

	/// <summary>
	/// A lesson plan is shown as the header of its current class.
	/// </summary>
	public void SetData(ClassLessonPlan data)
	{
		SetData(data.CurClass);
	}
}

public class UIOrganizationFurnitureListWidget : UIInfoWidget<Organization>, IEventListener
{
    public RectTransform root;
    public TextMeshProUGUI PointsRequireText;
    public SampleSlider    RequireSlider;
    public Image           RequireIcon;

    private SimpleElementContainer<FurnitureScoreBlock> furnitureScoreBlocks;

    public TipsBlock mainTips;

    /// <summary>
    /// Set by score events and by SetData. Update washes it before refreshing, so any number of
    /// changes in one frame cause a single Refresh.
    /// </summary>
    private DirtyFlag dirtyFlag = new DirtyFlag();

    private FurnitureScoreBlock CreateFurnitureScoreBlock()
    {
        var ui = ObjectTable.GetUIDataInstanceComponment<FurnitureScoreBlock>("FurnitureScoreBlock",
            UILayer.MiddleUI);
        ui.transform.SetParent(root);
        return ui;
    }

    /// <summary>
    /// Removing the handler before adding it keeps a repeated OnEnable from subscribing twice. The
    /// list is rebuilt at once when the widget is shown.
    /// </summary>
    private void OnEnable()
    {
        if (data != null)
        {
            data.OnScoreChanged -= OnFacilityDetailChanged;
            data.OnScoreChanged += OnFacilityDetailChanged;
        }

        Refresh();
    }

    private void OnDisable()
    {
        if (data)
        {
            data.OnScoreChanged -= OnFacilityDetailChanged;
        }
    }

    private void OnFacilityDetailChanged()
    {
        SetDirtyFlag();
    }

    /// <summary>
    /// A wonder only hides the widget and returns before base.SetData, so data still refers to the
    /// previous organization. Otherwise Update is called directly, so the rows are rebuilt before
    /// this method returns.
    /// </summary>
    public override void SetData(Organization data)
    {
        if (data.isWonder)
        {
            gameObject.SetActive(false);
            return;
        }

        gameObject.SetActive(true);

        base.SetData(data);

        data.OnScoreChanged -= OnFacilityDetailChanged;
        data.OnScoreChanged += OnFacilityDetailChanged;
        SetDirtyFlag();
        Update();
    }

    void SetDirtyFlag()
    {
        dirtyFlag.SetDirty();
    }

    private void Update()
    {
        if (dirtyFlag.IsDirty)
        {
            dirtyFlag.Wash();
            Refresh();
        }
    }

    /// <summary>
    /// Hides the widget when there is no facility yet.
    /// </summary>
    private void Refresh()
    {
        if (data == null)
            return;

        if (data.MapFacility == null)
        {
            gameObject.SetActive(false);
            return;
        }

        gameObject.SetActive(true);

        if (root == null)
        {
            return;
        }

        // Scores are summed per placeable type. For example, two furniture instances of the same
        // PlaceableBase with scores 3 and 4 give one row showing 7. The pooled dictionary is
        // returned to the pool at the end.
        Dictionary<PlaceableBase, int> values = CollectionPool.GetCollection<Dictionary<PlaceableBase, int>>();
        foreach (var furnitureInstance in data.MapFacility.Room.FurnitureInstances)
        {
            values.TryGetValue(furnitureInstance.PlaceableBase, out var score);
            score += furnitureInstance.Score;
            values[furnitureInstance.PlaceableBase] = score;
        }

        // The container is created on first use, with CreateFurnitureScoreBlock making new rows
        // under root.
        if (furnitureScoreBlocks == null)
        {
            furnitureScoreBlocks = new SimpleElementContainer<FurnitureScoreBlock>(CreateFurnitureScoreBlock);
        }

        foreach (var (element, (placeableBase, score)) in furnitureScoreBlocks.InitVisibleElement(values))
        {
            element.SetData(placeableBase, score);
        }

        CollectionPool.Recycle(values);
    }
}
