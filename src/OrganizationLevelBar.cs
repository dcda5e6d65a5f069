/// <summary>
/// Displays one organization property as a bar with a tooltip and an optional button. SetData
/// stores the organization and property type, and both the click and the tooltip read them, so
/// SetData must run first. Clicking switches to the build panel, first clearing the state stack if
/// another state is showing, then opens the furniture page and filters it by the stored type. The
/// tooltip is a score-tips instance created under this transform, and DestoryTipsData destroys it.
/// </summary>
public class OrganizationLevelBar : UnityEngine.MonoBehaviour, I_Tipsable, UnityEngine.EventSystems.IEventSystemHandler
{
	public TMPro.TextMeshProUGUI text;

	public SampleSlider slider;

	public UnityEngine.UI.Image icon;

	public UnityEngine.UI.Image Mark;

	public UnityExtensions.Tween.TweenPlayer MarkTween;

	public UnityEngine.UI.Button btn;

	private ProjectSchoolNs.OrganizationalNs.Organization org;

	private Zennerix.OrganizationSystem.OrganizationPorpertyType type;

	public bool Tipsable => true;

	private void Awake()
	{
		if ((bool)btn)
		{
			btn.onClick.AddListener(OpenPanel);
		}
	}

	private void OpenPanel()
	{
		if (UI_Main.Instance.currentState != UI_Main.Instance.BuildPanel)
		{
			UI_Main.Instance.PopAllStates();
			UI_Main.Instance.PushState(UI_Main.Instance.BuildPanel);
		}
		UI_Main.Instance.BuildPanel.SetPage("家具面板");
		UI_Main.Instance.furnitureBuildPanel.SelectTypeFilter(type);
	}

	public void SetData(ProjectSchoolNs.OrganizationalNs.Organization org, Zennerix.OrganizationSystem.OrganizationPorpertyType type)
	{
		this.org = org;
		this.type = type;
	}

	UnityEngine.GameObject I_Tipsable.GetTipsData()
	{
		UIOrganizationScoreTips uIDataInstanceComponment = Zennerix.ObjectTable.GetUIDataInstanceComponment<UIOrganizationScoreTips>("", ProjectSchoolNs.UINs.UILayer.MiddleUI, base.transform);
		uIDataInstanceComponment.SetData(org, type);
		return uIDataInstanceComponment.gameObject;
	}

	public void DestoryTipsData(UnityEngine.GameObject obj)
	{
		Helpers.DestroySelf(obj);
	}
}
