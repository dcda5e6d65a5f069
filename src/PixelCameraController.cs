/*
 * Drives a pixel camera rig from input. It registers with the camera module in Awake and
 * subscribes to input-module events while enabled; Update handles right-button drag panning,
 * middle-button snap rotation, edge scrolling, lerped moves, rotation easing, wheel zoom and
 * target following. Rotation is kept as integer indices into horizontal and vertical angle tables;
 * SetRotation turns those indices into a target quaternion, which is applied to the rotate agent
 * or eased toward. Every position change is clamped to the current CameraBounds, and moves,
 * rotations and zoom changes are dispatched as camera events.
 */
using System;
using UnityEngine;
using Cinemachine;
using Zennerix.pixCamera;
using ProjectSchoolNs.CameraNs;
using ProjectSchoolNs.EventNs;
using FrameworkNs.EventNs;
using ProjectSchoolNs;
using FrameworkNs;
using static Zennerix.PixelPerfactHelper;
using ProjectSchoolNs.SettingNs;
using ProjectSchoolNs.InputNs;
using ProjectSchoolNs.WorldNs;
using UnityEngine.Rendering.Universal;

public class PixelCameraController : MonoBehaviour, IMainCameraControl, IEventSender
{
    #region public fields
    /// <summary>
    /// The event-sender id is a constant 10 for every instance.
    /// </summary>
    public long Id { get => 10; }
    /// <summary>
    /// Toggling this activates or deactivates the whole GameObject, which runs OnEnable or
    /// OnDisable and so adds or removes the input subscriptions.
    /// </summary>
    public bool Enable
    {
        get => gameObject.activeSelf;
        set => gameObject.SetActive(value);
    }

    /// <summary>
    /// Setting Zoom through this property dispatches no zoom-changed event, while SetZoom below
    /// does.
    /// </summary>
    public int Zoom { get => pixelCamera.Zoom; set => pixelCamera.SetZoom(value); }
    public Vector2Int Rot
    {
        get => cameraRoateState;
        // Assigning Rot applies the rotation at once, without lerping.
        set => SetCameraRotate(value, false);
    }
    #region Camera Control
    /// <summary>
    /// This is a fraction of the screen size per edge; at 0.15 on a 1920-pixel-wide screen, the
    /// left band covers x from 0 to 288.
    /// </summary>
    [SerializeField]
    float edgeScrollSize = 0.15f;
    [SerializeField]
    float edgeScrollSpeed = 5f;

    bool allowUpdateCamera = true;
    public bool AllowUpdateCamera { get => allowUpdateCamera; set => allowUpdateCamera = value; }

    bool allowDrag = true;
    public bool AllowDrag { get => allowDrag; set => allowDrag = value; }

    bool allowRotate = true;
    public bool AllowRotate { get => allowRotate; set => allowRotate = value; }

    bool allowZoom = true;
    public bool AllowZoom { get => allowZoom; set => allowZoom = value; }

    #endregion
    public float KeyMoveSpeed = 1f;
    public float fieldOfView = 30f;
    public float rotateSpeedMul = 10f;
    /// <summary>
    /// Indexed by cameraRoateState.x, while rotationAngleVertical is indexed by cameraRoateState.y.
    /// </summary>
    public float[] rotationAngleHorizontal = { 0, 45, 90, 135, 180, 225, 270, 315 };
    public float[] rotationAngleVertical = { 20f, 30f, 50f, 70f, 90f };
    /// <summary>
    /// Pixels of mouse travel per rotation step during a middle-button drag; with x = 150, a
    /// 300-pixel move to the right gives 2 horizontal steps.
    /// </summary>
    public Vector2 RotateSnap = new Vector2(150, 100);
    private Vector3 RotateDragMouseDownPosition = new Vector3(0f, 0f, 0f);

    public float moveSpeed = 0.5f;

    public CinemachineBrain CinemachineBrain => pixelCamera.cinemachineBrain;
    public Transform CameraCenter => transform;
    public Transform Transform => trans;
    public Camera Camera => pixelCamera.cameraComponent;

    #endregion
    #region public Method
    /// <summary>
    /// Each entry is i * snap, so start only affects the count; (0, 360, 45) gives ceil(8) = 8
    /// angles from 0 to 315.
    /// </summary>
    public void GenHorizontal(float start, float end, float snap)
    {
        var count = Mathf.CeilToInt((end - start) / snap);
        rotationAngleHorizontal = new float[count];
        for (int i = 0; i < count; i++)
        {
            rotationAngleHorizontal[i] = i * snap;
        }
    }
    /// <summary>
    /// Fills the array in reverse so index 0 holds the largest angle; (20, 90, 20) gives count
    /// ceil(3.5) = 4 and stores [80, 60, 40, 20].
    /// </summary>
    public void GenVertical(float start, float end, float snap)
    {
        var count = Mathf.CeilToInt((end - start) / snap);
        rotationAngleVertical = new float[count];
        for (int i = 0; i < count; i++)
        {
            rotationAngleVertical[count - i - 1] = start + i * snap;
        }
    }
    #endregion
    void NotifyRotateChanged()
    {
        EventHelper.Dispatch(this, CameraLogicEvent.OnCameraRotate, CameraEA<CameraRotateEA>.Get()).Recycle();
    }
    #region Zoom
    public void SetZoom(int zoom)
    {
        // The new value reported is read back from pixelCamera after setting, so listeners get the
        // zoom the camera holds and not the raw request.
        var preZoom = pixelCamera.Zoom;
        pixelCamera.SetZoom(zoom);
        NotifyZoomChanged(preZoom, pixelCamera.Zoom);
    }
    void NotifyZoomChanged(int preZoom, int curZoom)
    {
        EventHelper.Dispatch(this, CameraLogicEvent.OnCameraZoomChanged, CameraZoomChangedEA.Get(preZoom, curZoom)).Recycle();
    }
    #endregion

    void NotifyPosChange()
    {
        EventHelper.Dispatch(this, CameraLogicEvent.OnCameraMove, CameraEA<CameraMoveEA>.Get()).Recycle();
    }

    /// <summary>
    /// pixelCamera must already be assigned because its camera is read here. The hidden, disabled
    /// DragAgent camera exists only so drags can cast rays from a copy of the main camera's pose
    /// with a different orthographic size.
    /// </summary>
    private void Awake()
    {
        trans = transform;
        GameObject go = new GameObject();
        DragAgent = go.AddComponent<Camera>();
        DragAgent.enabled = false;
        go.SetActive(false);
        DragAgent.orthographic = pixelCamera.cameraComponent.orthographic;
        go.name = "DrageAgent";
        Module<CameraModule>.Instance.RegisterControl(this);
        // This sets the field of view on whichever control the module reports as main after
        // registration.
        Module<CameraModule>.Instance.MainControl.Camera.fieldOfView = 30f;
        Module<MapModule>.Instance.OnLoadMapCompelete += OnLoadMapCompleted;
        // Called once directly so bounds are picked up even when the map has already loaded before
        // this subscription.
        OnLoadMapCompleted();
    }
    private void OnEnable()
    {
        Module<InputModule>.Instance.OnRotateHView += OnRotateHView;
        Module<InputModule>.Instance.OnRotateVView += OnRotateVView;
        Module<InputModule>.Instance.OnMoveView += OnMoveView;
        Module<InputModule>.Instance.OnZoomView += OnZoomView;
        Module<InputModule>.Instance.OnControlFloor += OnControlFloor;
    }

    private void OnDisable()
    {
        Module<InputModule>.Instance.OnControlFloor -= OnControlFloor;
        Module<InputModule>.Instance.OnMoveView -= OnMoveView;
        Module<InputModule>.Instance.OnZoomView -= OnZoomView;
        Module<InputModule>.Instance.OnRotateHView -= OnRotateHView;
        Module<InputModule>.Instance.OnRotateVView -= OnRotateVView;
    }
    /// <summary>
    /// RotateHorizontal takes an isLeft flag, so a right input is passed as false; the lerp speed
    /// is 5 scaled by modify.
    /// </summary>
    void OnRotateHView(bool isRight, float modify)
    {
        if (Module<CameraModule>.Instance.MainControl != this) return;
        if (!allowRotate) return;
        RotateHorizontal(!isRight, true, 5f * modify);
    }
    void OnRotateVView(bool isUp, float modify)
    {
        if (Module<CameraModule>.Instance.MainControl != this) return;
        if (!allowRotate) return;
        RotateVertical(!isUp, true, 5f * modify);
    }
    /// <summary>
    /// A negative value raises the zoom by one, and any other value, zero included, lowers it by
    /// one.
    /// </summary>
    void OnZoomView(int arg2)
    {
        if (Module<CameraModule>.Instance.MainControl != this) return;
        if (!allowZoom) return;
        if (arg2 < 0)
        {
            var preZoom = pixelCamera.Zoom;
            pixelCamera.SetZoom(pixelCamera.Zoom + 1);
            NotifyZoomChanged(preZoom, pixelCamera.Zoom);
        }
        else
        {
            var preZoom = pixelCamera.Zoom;
            pixelCamera.SetZoom(pixelCamera.Zoom - 1);
            NotifyZoomChanged(preZoom, pixelCamera.Zoom);
        }
    }
    void OnMoveView(Vector2 moveDirection)
    {
        if (Module<CameraModule>.Instance.MainControl != this) return;
        // The && binds tighter than ||, so the last clause reads as (isRotateDraging &&
        // !allowsMovementInRotationDraging).
        if (!allowDrag || isMoving || (isRotate && !allowsMovementInRotation) || isRotateDraging && !allowsMovementInRotationDraging)
        {
            return;
        }

        Vector3 offset = Vector3.zero;
        // KeyMoveSpeedByZoom is indexed by the zoom value, so it needs an entry for every zoom the
        // pixel camera can hold.
        float speed = KeyMoveSpeedByZoom[Zoom] * Singleton<GameSettingManager>.Instance.GameSettings.GenericSettings.KeyMoveSpeed.ModifyValue;
        // inEdgeMove holds the result of the last EdgeScroll call from Update, so key movement is
        // ignored while the cursor sits in an edge band.
        if (!inEdgeMove)
        {
            isFollow = false;
            if (moveDirection.sqrMagnitude > 1f) moveDirection.Normalize();
            // The input is rotated by the camera's yaw so that up means forward on screen; at yaw
            // 90, input (0, 1) becomes world +X.
            offset += Quaternion.Euler(0, cameraTransform.eulerAngles.y, 0) * new Vector3(moveDirection.x, 0, moveDirection.y);
            NotifyPosChange();
        }

        // A squared threshold of 0.01 means offsets shorter than 0.1 are ignored.
        if (offset.sqrMagnitude > 0.01f)
        {
            transform.position = (transform.position + (offset * (Singleton<InputManager>.Instance.EventDeltaTime * speed)));
            if (cameraBounds)
            {
                transform.position = cameraBounds.ClosestPoint(transform.position);
            }
        }
    }
    /// <summary>
    /// Update returns early for non-main controls before calling this, so no main-control check is
    /// repeated here; EdgeScroll replaces both the offset and the speed.
    /// </summary>
    void OnEdgeScroll()
    {
        if (!allowDrag || isMoving || (isRotate && !allowsMovementInRotation) || isRotateDraging && !allowsMovementInRotationDraging)
        {
            return;
        }
        Vector3 offset = Vector3.zero;
        float speed = KeyMoveSpeedByZoom[Zoom] * Singleton<GameSettingManager>.Instance.GameSettings.GenericSettings.KeyMoveSpeed.ModifyValue;
        if (!EdgeScroll(ref offset, ref speed))
        {
            return;
        }

        if (offset.sqrMagnitude > 0.01f)
        {
            // Unscaled delta time keeps edge scrolling moving when Time.timeScale is zero.
            transform.position = (transform.position + (offset.normalized * (Time.unscaledDeltaTime * speed)));
            if (cameraBounds)
            {
                transform.position = cameraBounds.ClosestPoint(transform.position);
            }
        }
    }

    void OnControlFloor(bool isup)
    {
        if (Module<CameraModule>.Instance.MainControl != this) return;
        if (!allowRotate || isMoving || isRotate || isDraging)
        {
            return;
        }
        isFollow = false;
        var floor = Module<MapModule>.Instance.FloorViewSubModule;
        var curFloor = floor.CurrentFloor;
        // The floor changes by one step up or down; any range limit is left to SetCurrentFloor.
        floor.SetCurrentFloor(curFloor + (isup ? 1 : -1), false);
    }

    /// <summary>
    /// Runs on every map load, so it also replaces the original bounds and drops any override set
    /// by OverrideCameraBounds.
    /// </summary>
    void OnLoadMapCompleted()
    {
        cameraBounds = FindObjectOfType<CameraBounds>();
        orginalCameraBounds = cameraBounds;
    }
    /// <summary>
    /// The override stays until ResetCameraBounds is called or the next map load.
    /// </summary>
    public void OverrideCameraBounds(CameraBounds bounds)
    {
        cameraBounds = bounds;
    }
    public void ResetCameraBounds()
    {
        cameraBounds = orginalCameraBounds;
    }
    private void OnDestroy()
    {
        Module<CameraModule>.Instance.UnregisterControl(this);
    }

    private Transform trans;
    private Vector3 CameraOffset;
    private Ray cameraRay;
    public bool isDraging = false;
    public bool isRotateDraging = false;
    Camera DragAgent;
    #region mono Methods
    /// <summary>
    /// Order matters: a drag press records its offset before the same frame's drag update applies
    /// it, and button releases are checked before movement is applied.
    /// </summary>
    private void Update()
    {
        if (Module<CameraModule>.Instance.MainControl != this)
        {
            return;
        }
        // 自由视角控制逻辑
        // 鼠标右键拖动 & 鼠标中键旋转
        // 右键拖动
        if (allowDrag && !isMoving && !isRotateDraging && UiStatic.IsOnScene && Module<InputModule>.Instance.RightButtonDown)
        {
            isFollow = false;
            isDraging = true;
            DragAgent.transform.position = pixelCamera.cameraComponent.transform.position;
            DragAgent.transform.rotation = pixelCamera.cameraComponent.transform.rotation;
            // Scaling the agent's orthographic size by moveSpeed scales how far the ray hit moves
            // per pixel; at 0.5, a drag across the screen pans half as far as the main view shows.
            DragAgent.orthographicSize = pixelCamera.cameraComponent.orthographicSize * moveSpeed;
            DragAgent.orthographic = true;
            var mousePosition = Module<InputModule>.Instance.MousePosition;
            // The mouse position is mirrored on both axes before the ray is cast.
            Vector3 temppos = new Vector3(Screen.width - mousePosition.x, Screen.height - mousePosition.y, 0);
            cameraRay = DragAgent.ScreenPointToRay(GetRealScreenPos(temppos));
            // The RayIntersectPlane result is used as a distance along the ray to the plane
            // through the origin with normal up. CameraOffset stores the rig's offset from that
            // ground point, so later frames keep the same relation.
            CameraOffset = transform.position - (cameraRay.origin + cameraRay.direction * CydaLin.Kit.RayIntersectPlane(cameraRay.origin, cameraRay.direction, Vector3.zero, Vector3.up));
        }
        OnEdgeScroll();
        if (isDraging && Module<InputModule>.Instance.RightButtonUp)
        {
            isDraging = false;
        }
        if (allowRotate && !isDraging && UiStatic.IsOnScene && Module<InputModule>.Instance.MiddleButtonDown)
        {
            isFollow = false;
            isRotateDraging = true;
            RotateDragMouseDownPosition = Module<InputModule>.Instance.MousePosition;
            // RotateStartState is captured so drag steps are counted from the state at the moment
            // of the press.
            RotateStartState = cameraRoateState;
        }
        if (isRotateDraging && Module<InputModule>.Instance.MiddleButtonUp)
        {
            isRotateDraging = false;
        }
        if (isDraging)
        {
            var mousePosition = Module<InputModule>.Instance.MousePosition;
            Vector3 temppos = new Vector3(Screen.width - mousePosition.x, Screen.height - mousePosition.y, 0);
            cameraRay = DragAgent.ScreenPointToRay(GetRealScreenPos(temppos));
            transform.position = cameraRay.origin + (cameraRay.direction * CydaLin.Kit.RayIntersectPlane(cameraRay.origin, cameraRay.direction, Vector3.zero, Vector3.up)) + CameraOffset;
            if (cameraBounds)
            {
                transform.position = cameraBounds.ClosestPoint(transform.position);
            }
            NotifyPosChange();
        }
        if (isRotateDraging)
        {
            var mousePosition = Module<InputModule>.Instance.MousePosition;
            // FloorToInt rounds toward negative infinity, so dx = -10 gives -1 step at once, while
            // dx = +10 gives 0 until 150 pixels are reached.
            var snapCountX = Mathf.FloorToInt((mousePosition.x - RotateDragMouseDownPosition.x) / RotateSnap.x);
            isFollow = false;
            // x is not wrapped here; SetRotation turns any out-of-range x into whole extra turns.
            cameraRoateState.x = RotateStartState.x + snapCountX;

            var snapCountY = Mathf.FloorToInt((mousePosition.y - RotateDragMouseDownPosition.y) / RotateSnap.y);
            isFollow = false;
            cameraRoateState.y = RotateStartState.y + snapCountY;
            // y must stay inside the vertical table because SetRotation indexes it directly.
            cameraRoateState.y = Mathf.RoundToInt(Mathf.Clamp(cameraRoateState.y, 0, rotationAngleVertical.Length - 1));

            // This runs every frame of the drag, so it also dispatches a rotate event every frame.
            SetRotation(true);
        }

        if (isMoving)
        {
            movingProgress += Time.unscaledDeltaTime;
            // A lerp time of zero gives progress 1 on the first frame, so the move finishes
            // immediately.
            var progress = Mathf.Approximately(movingLerpTime, 0) ? 1 : Mathf.Clamp01(movingProgress / movingLerpTime);
            transform.position = Vector3.Lerp(StartMovingPoint, TargetPoint, progress);
            if (progress >= 1) { isMoving = false; transform.position = TargetPoint; }
            if (cameraBounds)
            {
                transform.position = cameraBounds.ClosestPoint(transform.position);
            }
        }
        if (isRotate)
        {
            // The factor is a fixed fraction of the remaining angle each frame, about 0.17 at 60
            // fps with rotateSpeedMul 10. The rotation snaps and Setdir runs once the remaining
            // angle is within 0.01 degrees.
            cameraRotateAgent.transform.rotation = Quaternion.Lerp(cameraRotateAgent.transform.rotation, TargetRotate, Time.unscaledDeltaTime * rotateSpeedMul);
            if (Quaternion.Angle(cameraRotateAgent.transform.rotation, TargetRotate) <= 0.01f)
            {
                cameraRotateAgent.transform.rotation = TargetRotate;
                Zennerix.PixelPerfactHelper.Setdir();
                isRotate = false;
            }
        }
        // 鼠标滚轮缩放镜头
        if (allowZoom && UiStatic.IsOnScene)
        {
            float y = Module<InputModule>.Instance.Scroll.y;
            // Scrolling down raises the zoom and scrolling up lowers it; a zero scroll changes
            // nothing, unlike OnZoomView.
            if (y < 0)
            {
                var preZoom = pixelCamera.Zoom;
                pixelCamera.SetZoom(pixelCamera.Zoom + 1);
                NotifyZoomChanged(preZoom, pixelCamera.Zoom);
            }
            else if (y > 0)
            {
                var preZoom = pixelCamera.Zoom;
                pixelCamera.SetZoom(pixelCamera.Zoom - 1);
                NotifyZoomChanged(preZoom, pixelCamera.Zoom);
            }
        }

        // 跟随对象逻辑
        if (!isMoving && isFollow)
        {
            // Each frame the rig moves 10 × delta of the way to the target. Any drag, key or edge
            // move, rotation drag or MoveTo clears isFollow.
            transform.position = Vector3.Lerp(transform.position, FollowTarget.GetPosition(), Time.unscaledDeltaTime * 10f);
            if (cameraBounds)
            {
                transform.position = cameraBounds.ClosestPoint(transform.position);
            }
        }
    }
    #endregion
    #region camera方法
    [SerializeField]
    public PixelCamera pixelCamera;
    /// <summary>
    /// The FOV is set before the preset lookup, so it still applies when no preset is found; in
    /// that case antialiasing is left unchanged.
    /// </summary>
    public void OnStart()
    {
        pixelCamera.UpdateCamera = true;
        Camera.fieldOfView = fieldOfView;
        var presetType = Singleton<GameSettingManager>.Instance.GameSettings.GraphicSettings.GraphicPreset.ModifyValue;
        var config = Framework.ConfigMgr.GetConfig<GraphicPresetConfig>();
        var preset = config.GetGraphicPreset(presetType);
        if (preset == null) return;
        Camera.GetUniversalAdditionalCameraData().antialiasing = preset.SMAA ? AntialiasingMode.SubpixelMorphologicalAntiAliasing : AntialiasingMode.None;
    }
    /// <summary>
    /// Stops camera updates and cancels any move, eased rotation or follow in progress, so Update
    /// does nothing for them afterwards.
    /// </summary>
    public void OnEnd()
    {
        pixelCamera.UpdateCamera = false;
        isMoving = false;
        isRotate = false;
        isFollow = false;
    }
    #region move
    /// <summary>移动相机到目标点</summary>
    /// <param name="_TargetPoint">目标点</param>
    /// <param name="_UseLerp">是否使用插值移动</param>
    /// <param name="_lerpTime">插值时间</param>
    public void MoveTo(Vector3 _TargetPoint, bool _UseLerp, float _lerpTime)
    {
        if (cameraBounds)
        {
            // The target is clamped before both the lerp path and the instant path.
            _TargetPoint = cameraBounds.ClosestPoint(_TargetPoint);
        }
        isFollow = false;
        if (_UseLerp)
        {
            movingLerpTime = _lerpTime;
            isMoving = true;
            // The start point is captured now, so the lerp runs from where the rig is at call
            // time.
            StartMovingPoint = transform.position;
            TargetPoint = _TargetPoint;
            movingProgress = 0f;
        }
        else
        {
            transform.position = _TargetPoint;
        }
    }
    #endregion

    #region Rotate

    [SerializeField]
    Transform cameraRotateAgent;
    [SerializeField]
    Transform cameraTransform;

    [SerializeField]
    bool allowsMovementInRotation;
    [SerializeField]
    bool allowsMovementInRotationDraging;

    [SerializeField]
    CameraBounds cameraBounds;
    CameraBounds orginalCameraBounds;

    [SerializeField]
    private bool isFollow;

    float movingLerpTime;
    public bool isMoving;
    Vector3 StartMovingPoint;
    Vector3 TargetPoint;
    float movingProgress;

    public bool isRotate;
    Quaternion StartRotate;
    Quaternion TargetRotate;
    float RotateLerpSpeed;

    ProjectSchoolNs.I_FollowableTarget FollowTarget;

    /// <summary>
    /// move speed by zoom index.
    /// </summary>
    public float[] KeyMoveSpeedByZoom;

    public Vector2Int cameraRoateState;
    Vector2Int RotateStartState;

    public void RotateHorizontal(bool _isLeft, bool _UseLerp, float _lerpSpeed = 5f)
    {
        if (!allowRotate) return;
        int speed = Mathf.CeilToInt(Singleton<GameSettingManager>.Instance.GameSettings.GenericSettings.KeyRotateSpeed.ModifyValue);
        cameraRoateState.x += _isLeft ? speed : -speed;
        // Wraps x into [0, Length); with 8 angles, x = 0 minus 1 gives (−1 + 8) % 8 = 7. This
        // assumes speed is not larger than the table length.
        cameraRoateState.x = (cameraRoateState.x + rotationAngleHorizontal.Length) % rotationAngleHorizontal.Length;
        SetRotation(_UseLerp, _lerpSpeed);
    }
    public void RotateVertical(bool _isDown, bool _UseLerp, float _lerpSpeed = 5f)
    {
        if (!allowRotate) return;
        int speed = Mathf.CeilToInt(Singleton<GameSettingManager>.Instance.GameSettings.GenericSettings.KeyRotateSpeed.ModifyValue);
        cameraRoateState.y += _isDown ? -speed : speed;
        // Clamped rather than wrapped, so vertical rotation stops at the ends of the table.
        cameraRoateState.y = Mathf.Clamp(cameraRoateState.y, 0, rotationAngleVertical.Length - 1);
        SetRotation(_UseLerp, _lerpSpeed);
    }
    /// <summary>
    /// The state is taken as given; y must be a valid index into rotationAngleVertical, or
    /// SetRotation's lookup throws.
    /// </summary>
    public void SetCameraRotate(Vector2Int state, bool useLerp, float lerpSpeed = 5f)
    {
        cameraRoateState = state;
        SetRotation(useLerp, lerpSpeed);
    }
    private void SetRotation(bool _UseLerp, float _lerpSpeed = 5f)
    {
        StartRotate = cameraRotateAgent.rotation;
        // Whole turns are counted in units of 360. Example with 8 angles
        // of 45: state 9 gives 1 turn times 360 plus 45.
        float y = Mathf.FloorToInt((float)cameraRoateState.x / rotationAngleHorizontal.Length) * 360f;
        // Mathf.Repeat also handles negative states; with 8 angles, x = −1 gives −360 + angle[7] =
        // −45.
        var index = Mathf.RoundToInt(Mathf.Repeat(cameraRoateState.x, rotationAngleHorizontal.Length));
        y += rotationAngleHorizontal[index];
        // Pitch comes from the vertical table, yaw from the computed y, and roll stays zero.
        TargetRotate = Quaternion.Euler(rotationAngleVertical[cameraRoateState.y], y, 0);
        if (_UseLerp)
        {
            RotateLerpSpeed = _lerpSpeed;
            isRotate = true;
        }
        else
        {
            // The instant path snaps and calls Setdir, which matches the end of the eased path in
            // Update.
            cameraRotateAgent.rotation = TargetRotate;
            Zennerix.PixelPerfactHelper.Setdir();
        }
        // Dispatched when the target is set, not when an eased rotation finishes.
        NotifyRotateChanged();
    }

    #endregion

    /// <summary>
    /// The target must stay non-null while isFollow is set, because Update calls GetPosition on it
    /// every frame.
    /// </summary>
    public void Follow(ProjectSchoolNs.I_FollowableTarget target)
    {
        isFollow = true;
        FollowTarget = target;
    }

    /// <summary>
    /// Returns true and sets inEdgeMove only when edge scrolling is enabled and the cursor lies in
    /// a band. Positions outside [0, 1] of the screen are ignored, and a corner gives a diagonal
    /// that is normalized before the yaw is applied.
    /// </summary>
    private bool EdgeScroll(ref Vector3 offset, ref float speed)
    {
        inEdgeMove = false;
        if (!Singleton<GameSettingManager>.Instance.GameSettings.GenericSettings.EdgeScroll.RawValue)
        {
            return false;
        }
        Vector2 position = Module<InputModule>.Instance.MousePosition;
        float xRatio = position.x / Screen.width;
        float yRatio = position.y / Screen.height;
        bool? xVal = null, yVal = null;
        // x
        if (xRatio >= 0f && xRatio <= edgeScrollSize)
        {
            xVal = true;
        }
        else if (xRatio >= (1f - edgeScrollSize) && xRatio <= 1f)
        {
            xVal = false;
        }
        // y
        if (yRatio <= edgeScrollSize && yRatio >= 0f)
        {
            yVal = false;
        }
        else if (yRatio >= (1f - edgeScrollSize) && yRatio <= 1f)
        {
            yVal = true;
        }
        if (xVal == null && yVal == null)
            return false;
        inEdgeMove = true;
        // Left gives x −1, right +1, bottom z −1 and top +1; a missing axis gives 0.
        Vector3 dir = new Vector3(xVal.HasValue ? xVal.Value ? -1 : 1 : 0, 0, yVal.HasValue ? yVal.Value ? 1 : -1 : 0);
        dir = Quaternion.Euler(0, cameraTransform.eulerAngles.y, 0) * dir.normalized;
        isFollow = false;
        // The per-zoom key speed passed in is discarded and replaced with the edge-scroll setting
        // times edgeScrollSpeed.
        speed = Singleton<GameSettingManager>.Instance.GameSettings.GenericSettings.EdgeScrollSpeed.RawValue * edgeScrollSpeed;
        offset = dir;
        NotifyPosChange();
        return true;
    }

    bool inEdgeMove = false;
    #endregion
    /// <summary>
    /// Applies the flags to the module's current main control, which is not necessarily this
    /// instance.
    /// </summary>
    private class CameraEvent : GameEvent
    {
        public bool canDrag, canScaleZoom, canRotate;
        public override void Invoke()
        {
            Module<CameraModule>.Instance.MainControl.AllowDrag = canDrag;
            Module<CameraModule>.Instance.MainControl.AllowRotate = canRotate;
            Module<CameraModule>.Instance.MainControl.AllowZoom = canScaleZoom;
        }
    }
}
