/*
 * Shows an organization's environment readings (light, temperature, noise, cleanliness, beauty) as
 * coloured cells with numeric counters, and keeps them current. It redraws when the bound
 * organization raises its score or star-rank events, or when a facility-detail event names the
 * organization's own facility. It also keys red-point markers to the organization's id. UpdateInfo
 * fills the same cells from a building instead, using table colours only. Nothing in UpdateInfo
 * changes cell visibility or grid size.
 */
using FrameworkNs.UtilitiesNs;
using ProjectSchoolNs.WorldNs.FacilityNs;
public class OrganizationEnvironmentWidget : ProjectSchoolNs.UINs.DataUIBase<ProjectSchoolNs.OrganizationalNs.Organization>, FrameworkNs.EventNs.IEventListener, ProjectSchoolNs.UINs.IInspectorWidget<ProjectSchoolNs.OrganizationalNs.Organization>
{
	public UnityEngine.UI.GridLayoutGroup GridLayoutGroup;

	public UnityEngine.Vector2 Min;

	public UnityEngine.Vector2 Max;

	public UnityEngine.UI.Image Light;

	public TMPro.TextMeshProUGUI LightCounter;

	[UnityEngine.SerializeField]
	private ProjectSchoolNs.RedPointNs.RedPointDisplay lightRedPointDisplay;

	public UnityEngine.UI.Image Temperatrue;

	public TMPro.TextMeshProUGUI TemperatrueCounter;

	[UnityEngine.SerializeField]
	private ProjectSchoolNs.RedPointNs.RedPointDisplay temperatrueRedPointDisplay;

	public UnityEngine.UI.Image Noise;

	public TMPro.TextMeshProUGUI NoiseCounter;

	public UnityEngine.UI.Image Clean;

	public TMPro.TextMeshProUGUI CleanCounter;

	[UnityEngine.SerializeField]
	private ProjectSchoolNs.RedPointNs.RedPointDisplay cleanRedPointDisplay;

	public UnityEngine.UI.Image Beauty;

	public TMPro.TextMeshProUGUI BeautyCounter;

	[UnityEngine.SerializeField]
	private ProjectSchoolNs.RedPointNs.RedPointDisplay beautyRedPointDisplay;

	protected override void OnEnable()
	{
		base.OnEnable();
		// The handler is registered only while the widget is enabled, and OnDisable removes it. A
		// disabled widget never redraws in response to facility edits.
		FrameworkNs.EventNs.EventHelper.Register<ProjectSchoolNs.EventNs.MapLogicEvent, ProjectSchoolNs.EventNs.FacilityDetailChangedEA>(this, ProjectSchoolNs.EventNs.MapLogicEvent.OnFacilityDetailChanged, OnFacilityDetailChanged);
	}

	protected override void OnDisable()
	{
		base.OnDisable();
		FrameworkNs.EventNs.EventHelper.Unregister<ProjectSchoolNs.EventNs.MapLogicEvent, ProjectSchoolNs.EventNs.FacilityDetailChangedEA>(this, ProjectSchoolNs.EventNs.MapLogicEvent.OnFacilityDetailChanged, OnFacilityDetailChanged);
	}

	private void OnFacilityDetailChanged(ProjectSchoolNs.EventNs.FacilityDetailChangedEA args)
	{
		// Facility events are broadcast for every facility, so only one whose instance id matches
		// this organization's facility triggers a redraw.
		if (!(GenericData == null) && GenericData.MapFacility != null && GenericData.MapFacility.InstanceId == args.FailityInstanceId)
		{
			RefreshUI();
		}
	}

	protected override void BeforeChangeData(ProjectSchoolNs.OrganizationalNs.Organization oldData)
	{
		base.BeforeChangeData(oldData);
		if (!(oldData == null))
		{
			// A new delegate wrapping the same method and target compares equal, so this removes
			// the handler that AfterChangeData added. Without it, the old organization would keep
			// redrawing this widget.
			oldData.OnScoreChanged -= new System.Action(RefreshUI);
			oldData.OnStarRankChanged -= new System.Action(RefreshUI);
		}
	}

	protected override void AfterChangeData(ProjectSchoolNs.OrganizationalNs.Organization newData)
	{
		base.AfterChangeData(newData);
		if (!(newData == null))
		{
			newData.OnScoreChanged += new System.Action(RefreshUI);
			newData.OnStarRankChanged += new System.Action(RefreshUI);
		}
	}

	/// <summary>
	/// The {0} placeholder in each red-point name is filled by the literal 0. For organization id 7
	/// the brightness key is "Organization.State.7.0.Env.Brightness". The temperature marker
	/// watches both its Hot and Cold keys as one group.
	/// </summary>
	protected override void RefreshUI(ProjectSchoolNs.OrganizationalNs.Organization data)
	{
		if (data == null)
		{
			return;
		}
		if ((bool)lightRedPointDisplay)
		{
			lightRedPointDisplay.FullName = $"Organization.State.{data.Id}.{0}.Env.Brightness";
		}
		if ((bool)temperatrueRedPointDisplay)
		{
			using (ProjectSchoolNs.RedPointNs.RedPointDisplay.GroupScope group = temperatrueRedPointDisplay.RefreshGroup())
			{
				group.Add($"Organization.State.{data.Id}.{0}.Env.Temperature.Hot");
				group.Add($"Organization.State.{data.Id}.{0}.Env.Temperature.Cold");
			}
		}
		if ((bool)cleanRedPointDisplay)
		{
			cleanRedPointDisplay.FullName = $"Organization.State.{data.Id}.{0}.Env.Cleaness";
		}
		if ((bool)beautyRedPointDisplay)
		{
			beautyRedPointDisplay.FullName = $"Organization.State.{data.Id}.{0}.Env.Beautiful";
		}
		ProjectSchoolNs.WorldNs.MapFacility mapFacility = data.MapFacility;
		// Red-point names are set before this check, so an organization with no facility still
		// gets its markers but keeps its previous readings.
		if (mapFacility == null)
		{
			return;
		}
		// The light cell appears only when the facility has a brightness operating condition. Its
		// colours come from that condition's current level, not from the colour table.
		ProjectSchoolNs.WorldNs.FacilityNs.BrightnessNeeded brightnessNeeded = mapFacility?.OperatingConditionsInstance?.FirstT<ProjectSchoolNs.WorldNs.FacilityNs.BrightnessNeeded>();
		if (brightnessNeeded != null)
		{
			Light.gameObject.SetActive(true);
			ProjectSchoolNs.UINs.LevelSliderData<int> levelSliderData = brightnessNeeded.GetLevelSliderData();
			Light.color = levelSliderData.CurrentItemData.BgColor;
			LightCounter.color = levelSliderData.CurrentItemData.ContentColor;
			// Brightness is a fraction shown as a whole percentage, e.g. 0.756 becomes "76".
			LightCounter.text = (mapFacility.Brightness * 100.0).ToString("0");
		}
		else
		{
			// When Light is not assigned, the method returns here, and every cell after light is
			// left unrefreshed.
			if (!Light)
			{
				return;
			}
			Light.gameObject.SetActive(false);
		}
		CommonMiscTable.EnvironmentModuleElement temperatrueConfig = CommonMiscTable.GetTemperatrueConfig(mapFacility.Temperature);
		Temperatrue.color = temperatrueConfig.backgroundColor;
		TemperatrueCounter.color = temperatrueConfig.textColor;
		// The degree sign is wrapped in a rich-text size tag so it renders smaller than the
		// number.
		TemperatrueCounter.text = mapFacility.Temperature.ToString("0") + "<size=14>℃</size>";
		CommonMiscTable.EnvironmentModuleElement noiseConfig = CommonMiscTable.GetNoiseConfig(mapFacility.Noisiness);
		Noise.color = noiseConfig.backgroundColor;
		NoiseCounter.color = noiseConfig.textColor;
		NoiseCounter.text = (mapFacility.Noisiness * 100f).ToString("0");
		// Beauty follows the light pattern: it is shown only if a beauty condition exists, and its
		// colours come from that condition's level. Its value is printed unscaled.
		BeautifulNeeded beautifulNeeded = mapFacility?.OperatingConditionsInstance?.FirstT<BeautifulNeeded>();
		if (beautifulNeeded != null)
		{
			Beauty.gameObject.SetActive(true);
			ProjectSchoolNs.UINs.LevelSliderData<int> beautySliderData = beautifulNeeded.GetLevelSliderData();
			Beauty.color = beautySliderData.CurrentItemData.BgColor;
			BeautyCounter.color = beautySliderData.CurrentItemData.ContentColor;
			BeautyCounter.text = mapFacility.Beautiful.ToString("0");
		}
		else
		{
			Beauty.gameObject.SetActive(false);
		}
		CommonMiscTable.EnvironmentModuleElement cleanConfig = CommonMiscTable.GetCleanConfig(mapFacility.Cleanliness);
		Clean.color = cleanConfig.backgroundColor;
		CleanCounter.color = cleanConfig.textColor;
		CleanCounter.text = (mapFacility.Cleanliness * 100f).ToString("0");
		// Once the visibility toggles above have run, the visible cells are counted. With more
		// than one, e.g. three, cells use the Min size. With one or none they use Max.
		int activeCellCount = 0;
		int childCount = GridLayoutGroup.transform.childCount;
		for (int i = 0; i < childCount; i++)
		{
			if (GridLayoutGroup.transform.GetChild(i).gameObject.activeSelf)
			{
				activeCellCount++;
			}
		}
		GridLayoutGroup.cellSize = ((activeCellCount > 1) ? Min : Max);
	}

	/// <summary>
	/// Brightness and beauty keys are always reported for a non-null organization. Cleanliness and
	/// temperature keys are reported only while their cells are active.
	/// </summary>
	void ProjectSchoolNs.UINs.IInspectorWidget<ProjectSchoolNs.OrganizationalNs.Organization>.GetRedPointFullNames(ProjectSchoolNs.OrganizationalNs.Organization data, System.Collections.Generic.ICollection<string> fullNames)
	{
		if (!(data == null))
		{
			fullNames.Add($"Organization.State.{data.Id}.{0}.Env.Brightness");
			fullNames.Add($"Organization.State.{data.Id}.{0}.Env.Beautiful");
			if ((bool)Clean && Clean.gameObject.activeSelf)
			{
				fullNames.Add($"Organization.State.{data.Id}.{0}.Env.Cleaness");
			}
			if ((bool)Temperatrue && Temperatrue.gameObject.activeSelf)
			{
				fullNames.Add($"Organization.State.{data.Id}.{0}.Env.Temperature.Hot");
				fullNames.Add($"Organization.State.{data.Id}.{0}.Env.Temperature.Cold");
			}
		}
	}

	public void UpdateInfo(ProjectSchoolNs.WorldNs.Building builidng)
	{
		// The building recomputes its environment first, so the readings below are current rather
		// than stale.
		builidng.RefreshEnvironment();
		// Unlike RefreshUI, light and beauty colours here come from the colour table, and no cell
		// is shown or hidden.
		CommonMiscTable.EnvironmentModuleElement lightConfig = CommonMiscTable.GetLightConfig(builidng.Brightness);
		Light.color = lightConfig.backgroundColor;
		LightCounter.color = lightConfig.textColor;
		LightCounter.text = (builidng.Brightness * 100f).ToString("0");
		CommonMiscTable.EnvironmentModuleElement temperatrueConfig = CommonMiscTable.GetTemperatrueConfig(builidng.Temperature);
		Temperatrue.color = temperatrueConfig.backgroundColor;
		TemperatrueCounter.color = temperatrueConfig.textColor;
		TemperatrueCounter.text = builidng.Temperature.ToString("0") + "<size=14>℃</size>";
		CommonMiscTable.EnvironmentModuleElement noiseConfig = CommonMiscTable.GetNoiseConfig(builidng.Noisiness);
		Noise.color = noiseConfig.backgroundColor;
		NoiseCounter.color = noiseConfig.textColor;
		NoiseCounter.text = (builidng.Noisiness * 100f).ToString("0");
		CommonMiscTable.EnvironmentModuleElement cleanConfig = CommonMiscTable.GetCleanConfig(builidng.Cleanliness);
		Clean.color = cleanConfig.backgroundColor;
		CleanCounter.color = cleanConfig.textColor;
		CleanCounter.text = (builidng.Cleanliness * 100f).ToString("0");
		CommonMiscTable.EnvironmentModuleElement beautifulConfig = CommonMiscTable.GetBeautifulConfig(builidng.Beautiful);
		Beauty.color = beautifulConfig.backgroundColor;
		BeautyCounter.color = beautifulConfig.textColor;
		BeautyCounter.text = builidng.Beautiful.ToString("0");
	}
}
