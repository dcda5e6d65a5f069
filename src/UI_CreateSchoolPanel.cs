/*
 * Runs the new-game setup screen in two steps, president configuration and school configuration.
 * OpenPanel hides the map, the main UI and a tilt-shift camera filter, places the president model
 * in a dedicated scene, and locks character logic. SwitchState moves between the two sub-panels
 * behind a background transition: each switch opens the target panel and points the shared static
 * camera control at its camera after a delay. Complete commits the school and president names and
 * closes the panel. ClosePanel releases the locks, and DestoryPanel restores the president's saved
 * pose, the sun and the map.
 */
using FrameworkNs;
using Zennerix.CharacterSystem;
using ProjectSchoolNs;
using ProjectSchoolNs.AudioNs;
using ProjectSchoolNs.CameraNs;
using ProjectSchoolNs.CharacterNs;
using ProjectSchoolNs.EnvironmentNs;
using ProjectSchoolNs.SettingNs;
using ProjectSchoolNs.UINs;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityExtensions.Tween;

public class UI_CreateSchoolPanel : UIPanelBase
{
    /// <summary>
    /// Current setup step, set only by SwitchState.
    /// </summary>
    SelfState selfState;

    /// <summary>
    /// 管理声明校长信息界面，反馈到校长角色的用户交互之处。
    /// </summary>
    public UIPresidentConfigPanel presidentConfigUIPanel;
    /// <summary>
    /// 管理声明学校信息界面，反馈到学校信息维护和相关适配地点的用户交互之处。
    /// </summary>
    public UISchoolConfigPanel schoolConfigUIPanel;
    /// <summary>
    /// 校长房间环境模型物品。
    /// </summary>
    public GameObject scenePresident;
    /// <summary>
    /// 创造校长的角色用的相机
    /// </summary>
    public Camera presidentcamera;
    public GameObject presidentmodle;
    /// <summary>
    /// 创造校长时播放的音乐
    /// </summary>
    public AudioClip BGM;
    /// <summary>
    /// President pose saved by InitModle and restored by RecoverModle.
    /// </summary>
    Vector3 tempPos;
    float tempRot;
    public BackGroundManager.BackGroundType backGroundType;
    public float duration;
    /// <summary>
    /// Delay in game-time seconds between starting the background transition and opening the next
    /// sub-panel.
    /// </summary>
    public float swithTime;

    /// <summary>
    /// Tilt-shift filter object found by name in OpenPanel. It is disabled while the panel is open
    /// and re-enabled through its tween on close.
    /// </summary>
    GameObject cameraFx;
    public void ShowBG(bool show)
    {
        SingletonMonoBehaviour<BackGroundManager>.Instance.ModifyBackground(backGroundType, show, duration);
    }

    public GridLayoutGroup Content_BadgeLayout, Content_BadgeBGLayout;
    public override void OpenPanel()
    {
		// The badge grids use 72×72 cells for Large and Middle UI scale and 105×105 for Small. Any
		// other value leaves the cell size unchanged.
		switch (Singleton<GameSettingManager>.Instance.GameSettings.GenericSettings.UI_Scale.RawValue)
		{
			case UIScale.Large:
				Content_BadgeLayout.cellSize = new Vector2(72, 72);
				Content_BadgeBGLayout.cellSize = new Vector2(72, 72);
				break;
			case UIScale.Middle:
				Content_BadgeLayout.cellSize = new Vector2(72, 72);
				Content_BadgeBGLayout.cellSize = new Vector2(72, 72);
				break;
			case UIScale.Small:
				Content_BadgeLayout.cellSize = new Vector2(105, 105);
				Content_BadgeBGLayout.cellSize = new Vector2(105, 105);
				break;
		}

		cameraFx = GameObject.Find("移轴滤镜");
        if (cameraFx)
        {
            cameraFx.SetActive(false);
        }
        // One-time setup for the first open. Calling OpenPanel again on an open panel only repeats
        // the locker, cloud and layout steps below.
        if (!isOpen)
        {
            base.OpenPanel();
            Module<ProjectSchoolNs.WorldNs.MapModule>.Instance.HideMap();

            Singleton<BGMManager>.Instance.PlayCreateSchool();

            InitModle();
            Module<CharacterModule>.Instance.CharacterBehaviourSubModule.LockLogicUpdate(this);

            // 界面切换时关闭主UI
            UI_Main.Instance.SetMainUIVisible(false, false);
        }

        Module<SceneIconDrawerModule>.Instance.AddDrawerLocker(this);
        Module<EnvironmentModule>.Instance.closeCloud = true;
        // Reparents into the main window container and zeroes the offsets, so the panel stretches
        // to fill its parent.
        transform.SetParent(UI_Main.Instance.WindowAndPanel);
        transform.localScale = Vector3.one;
        RectTransform rt = (RectTransform)transform;
        rt.offsetMax = new Vector2(0, 0);
        rt.offsetMin = new Vector2(0, 0);

    }


    public void Complete()
    {

        if (schoolConfigUIPanel)
        {
            // A rejected school name keeps the panel open and leaves the president name unchanged.
            if (!schoolConfigUIPanel.TryApplySchoolName())
                return;
        }
        
        if (presidentConfigUIPanel != null)
        {
            string presidentName = presidentConfigUIPanel.presidentNameInputField.text;
            CharacterEntity president = Module<CharacterModule>.Instance.SpecifiedCharacterSubModule.CharacterEntityList[Module<PresidentModule>.Instance.PresidentAssets];
            // The name's Key is cleared and the typed text is stored as its Value.
            president.CharacterInfo.Name.Key = "";
            president.CharacterInfo.Name.Value = presidentName;
        }

        ClosePanel();
    }

    /// <summary>
    /// Undoes the locks taken in OpenPanel and closes both sub-panels.
    /// </summary>
    public override void ClosePanel()
    {
        if (cameraFx)
        {
            cameraFx.GetComponent<TweenPlayer>().SetForwardDirectionAndEnabled();
        }
        base.ClosePanel();

        if (schoolConfigUIPanel != null)
        {
            schoolConfigUIPanel.ClosePanel();
        }
        if (presidentConfigUIPanel != null)
        {
            presidentConfigUIPanel.ClosePanel();
        }

        Module<CharacterModule>.Instance.CharacterBehaviourSubModule.UnlockLogicUpdate(this);
        Module<SceneIconDrawerModule>.Instance.RemoveDrawerLocker(this);
        Module<EnvironmentModule>.Instance.closeCloud = false;
    }

    /// <summary>
    /// One camera control shared by both steps. SwitchState points it at the step's camera and
    /// registers it, and RecoverModle unregisters it.
    /// </summary>
    StaticCameraControl staticCameraControl = new();

    public void InitModle()
    {

        Module<EnvironmentModule>.Instance.HideSun();
        scenePresident.transform.SetParent(SceneObjectLibrary.Instance.NameObjectDict["SceneRoot"].transform, false);
        scenePresident.transform.localPosition = Vector3.zero;
        // The scene scale is √2 ≈ 1.414 on each axis.
        scenePresident.transform.localScale = Vector3.one * Mathf.Sqrt(2);
        var president = Module<CharacterModule>.Instance.SpecifiedCharacterSubModule.CharacterEntityList[Module<PresidentModule>.Instance.PresidentAssets];
        president.SetVisable(true);
        // Pose is saved before the president is moved to the fixed preview spot at rotation 0.
        tempPos = president.Position;
        tempRot = president.RotationY;
        president.SetPosition(new Vector3(-0.3f, 0.51f, -1.5f));
        president.SetRotation(0);

    }

    public void RecoverModle()
    {
        Module<CameraModule>.Instance.UnregisterControl(staticCameraControl);
        var president = Module<CharacterModule>.Instance.SpecifiedCharacterSubModule.CharacterEntityList[Module<PresidentModule>.Instance.PresidentAssets];
        president.SetPosition(tempPos);
        president.SetRotation(tempRot);
    }
    /// <summary>
    /// Restores the president's pose before destroying the preview scene, then brings the sun and
    /// the map back.
    /// </summary>
    public override void DestoryPanel()
    {
        RecoverModle();
        Destroy(scenePresident);
        Module<EnvironmentModule>.Instance.ShowSun();

        Module<ProjectSchoolNs.WorldNs.MapModule>.Instance.ShowMap();
        base.DestoryPanel();
    }

    public void OnEnable()
    {
        // Restarts the flow at the state whose value is 0 each time the panel becomes active.
        SwitchState(0);
    }

    /// <summary>
    /// Takes an int so UI events can call it directly. In both cases the background shows
    /// immediately, and the delayed call opens the target panel, sets the camera and hides the
    /// background.
    /// </summary>
    public void SwitchState(int state)
    {
        selfState = (SelfState)state;
        switch (selfState)
        {

            case SelfState.PresidentConfig:
                ShowBG(true);
                schoolConfigUIPanel.ClosePanel();
                Singleton<TimerManager>.Instance.AddDelayCall(swithTime, TimeMode.GameTime, () =>
                {
                    presidentConfigUIPanel.OpenPanel();

                    scenePresident.SetActive(true);
                    staticCameraControl.SetCamera(presidentcamera);
                    Module<CameraModule>.Instance.RegisterControl(staticCameraControl);
                    ShowBG(false);
                });
                break;

            case SelfState.SchoolConfig:
                // Leaving the president step is blocked while presidentConfigUIPanel.CanPop is
                // false, and a tip is shown instead.
                if (!presidentConfigUIPanel.CanPop)
                {
                    Singleton<ProjectSchoolNs.UINs.UIManager>.Instance.ShowTips(Framework.I18nMgr.GetText("校长还没取名呢！"));
                    return;
                }
                if (presidentConfigUIPanel != null)
                {
                    string input = presidentConfigUIPanel.presidentNameInputField.text;
                    // TryReplaceDirtyWord masks banned words with '*' in the local copy. A true
                    // result blocks the switch, and the tip shows the masked text.
                    if (Singleton<GreenGameManager>.Instance.TryReplaceDirtyWord(ref input, '*'))
                    {
                        Singleton<ProjectSchoolNs.UINs.UIManager>.Instance.ShowTips(Framework.I18nMgr.GetFormartText("名称含有非法词", "名称含有非法词: {0}", input));
                        return;
                    }
                }
                ShowBG(true);
                presidentConfigUIPanel.ClosePanel();
                // Extended properties are recomputed from the final appearance before the
                // president step is closed.
                presidentConfigUIPanel.president?.CharacterInfo.CalculateInternalExtendedPropertyFromAppearence();
                Singleton<TimerManager>.Instance.AddDelayCall(swithTime, TimeMode.GameTime, () =>
                {

                    schoolConfigUIPanel.OpenPanel();
                    // The president preview is hidden, and the camera switches to the school
                    // panel's camera.
                    scenePresident.SetActive(false);
                    staticCameraControl.SetCamera(schoolConfigUIPanel.studenttcamera);
                    Module<CameraModule>.Instance.RegisterControl(staticCameraControl);
                    ShowBG(false);
                });
                break;

        }
    }

}
