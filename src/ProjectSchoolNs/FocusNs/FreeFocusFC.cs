/*
 * Drives a free-moving, pointer-like focus cursor from input bindings and scrolls a ScrollRect
 * when that cursor comes near its viewport edge. FreeFocusFC requests its action binds during
 * controller init. The cursor-move axis bind is always created, while the scroll bind and the
 * three button binds exist only when their Optional config is enabled. Every callback forwards its
 * input to the FreeFocusCursorControl that the FocusManager's cursor UI supplies on controller
 * enable and takes back on disable. Each enabled Update hands focusPos to EdgeScrollerData, which
 * turns the cursor's nearness to a border into a synthetic scroll event.
 */
namespace ProjectSchoolNs.FocusNs
{
    using System;
    using FrameworkNs;
    using InputNs;
    using InputNs.ActionBindNs;
    using InputNs.PresetNs;
    using UnityEngine;
    using UnityEngine.EventSystems;
    using UnityEngine.UI;

    [AddComponentMenu("FE/FreeFocusFC")]
    public class FreeFocusFC : FocusController, IFreeFocusUser
    {
        /// <summary>
        /// Region the cursor works in. Awake falls back to this component's own transform when it
        /// is unassigned, and OnEnable reads its position.
        /// </summary>
        [SerializeField]
        protected RectTransform area;

        [SerializeField]
        protected EdgeScrollerData edgeScrollerData;

        /// <summary>
        /// Unlike the Optional configs below, this bind is created unconditionally: a
        /// full-direction LeftAll axis with a hidden description.
        /// </summary>
        [SerializeField]
        protected KeyConfigRef<AxisKeyConfig> moveCursorKeyConfig = new()
        {
            KeyConfig = new AxisKeyConfig(AxisActionType.LeftAll, CheckDirectionType.Full, DisplayType.Hide)
        };

        [SerializeField]
        protected Optional<KeyConfigRef<AxisKeyConfig>> scrollKeyConfig = new(new KeyConfigRef<AxisKeyConfig>
        {
            KeyConfig = new AxisKeyConfig(AxisActionType.RightStick, CheckDirectionType.Full, DisplayType.Hide),
        });

        [SerializeField]
        protected Optional<KeyConfigRef<ButtonKeyConfig>> leftButtonKeyConfig = new(new KeyConfigRef<ButtonKeyConfig>
        {
            KeyConfig = new ButtonKeyConfig
            {
                KeyType = ButtonKeyType.Confirm,
            }
        });

        /// <summary>
        /// The right-button bind is only requested when Enable is true at controller init. Its
        /// default maps to Special2.
        /// </summary>
        [SerializeField]
        protected Optional<KeyConfigRef<ButtonKeyConfig>> rightButtonKeyConfig = new(false, new KeyConfigRef<ButtonKeyConfig>
        {
            KeyConfig = new ButtonKeyConfig
            {
                KeyType = ButtonKeyType.Special2,
            }
        });

        [SerializeField]
        protected Optional<KeyConfigRef<ButtonKeyConfig>> middleButtonKeyConfig = new(false, new KeyConfigRef<ButtonKeyConfig>
        {
            KeyConfig = new ButtonKeyConfig
            {
                KeyType = ButtonKeyType.Special1,
            }
        });

        /// <summary>
        /// World-space cursor position. OnEnable resets it to the area's position, FocusPos exposes
        /// it for reading and writing, and Update passes it to the edge scroller.
        /// </summary>
        protected Vector3 focusPos;

        /// <summary>
        /// Each optional handle below stays null when its config is disabled, so any new code
        /// touching them must check.
        /// </summary>
        protected IActionBindHandle<FreeNavAB> moveCursorHandle;
        protected IActionBindHandle<FreeNavAB> scrollKeyHandle;
        protected IActionBindHandle<ButtonAB> leftHandle;
        protected IActionBindHandle<ButtonAB> rightHandle;
        protected IActionBindHandle<ButtonAB> middleHandle;

        /// <summary>
        /// Passed by ref to the cursor UI on register and unregister so that side can set it. Every
        /// input callback tests it with Unity's bool conversion and drops input while it is
        /// missing.
        /// </summary>
        protected FreeFocusCursorControl freeFocusCursorControl;

        public Vector3 FocusPos { get => this.focusPos; set => this.focusPos = value; }

        public RectTransform Area { get => this.area; set => this.area = value; }

        public EdgeScrollerData EdgeScrollerData => this.edgeScrollerData;

        private void Awake()
        {
            // Unity's object bool check also treats a destroyed reference as missing.
            if (!this.area)
            {
                this.area = this.transform as RectTransform;
            }
        }

        /// <summary>
        /// Only binds whose Optional config is enabled at this moment are created. Toggling Enable
        /// afterwards does not add or remove a bind.
        /// </summary>
        protected override void OnInitController()
        {
            this.moveCursorHandle = this.ReqActionBind<FreeNavAB>();
            this.moveCursorHandle.ActionBind.Init(this.moveCursorKeyConfig);
            this.moveCursorHandle.ActionBind.SetCallback(this.OnMoveCursorTrigger);

            if (this.scrollKeyConfig.Enable)
            {
                this.scrollKeyHandle = this.ReqActionBind<FreeNavAB>();
                this.scrollKeyHandle.ActionBind.Init(this.scrollKeyConfig.Value);
                this.scrollKeyHandle.ActionBind.SetCallback(this.OnScrollTrigger);
            }

            if (this.leftButtonKeyConfig.Enable)
            {
                this.leftHandle = this.ReqActionBind<ButtonAB>();
                this.leftHandle.ActionBind.Init(this.leftButtonKeyConfig.Value);
                // ClickIH wraps the handler so it receives the button's pressed state as a bool.
                this.leftHandle.ActionBind.SetHandler(new BaseButtonAB.ClickIH(this.OnLeftStateChanged));
            }

            if (this.rightButtonKeyConfig.Enable)
            {
                this.rightHandle = this.ReqActionBind<ButtonAB>();
                this.rightHandle.ActionBind.Init(this.rightButtonKeyConfig.Value);
                this.rightHandle.ActionBind.SetHandler(new BaseButtonAB.ClickIH(this.OnRightStateChanged));
            }

            if (this.middleButtonKeyConfig.Enable)
            {
                this.middleHandle = this.ReqActionBind<ButtonAB>();
                this.middleHandle.ActionBind.Init(this.middleButtonKeyConfig.Value);
                this.middleHandle.ActionBind.SetHandler(new BaseButtonAB.ClickIH(this.OnMiddleStateChanged));
            }
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            // Runs after base.OnEnable and puts the cursor back at the area's pivot, so the edge
            // scroller does not act on a position left over from a previous enable.
            this.focusPos = this.area.position;
        }

        protected override void OnEnableController()
        {
            // The field is passed by ref so the cursor UI can hand back the control instance this
            // component forwards input to.
            Singleton<FocusManager>.Instance.FocusCursorUI.RegisterFreeFocus(this, ref this.freeFocusCursorControl);
        }

        protected override void OnDisableController()
        {
            Singleton<FocusManager>.Instance.FocusCursorUI.UnregisterFreeFocus(this, ref this.freeFocusCursorControl);
        }

        protected virtual void Update()
        {
            if (!this.isEnabled)
            {
                return;
            }

            // Edge scrolling is polled every frame from the cursor position rather than driven by
            // input events, so it keeps scrolling while the cursor rests in a border band.
            this.edgeScrollerData.UpdateEdgeScroller(this.focusPos);
        }

        protected virtual void OnMoveCursorTrigger(FreeNavEventArgs eventargs)
        {
            if (this.freeFocusCursorControl)
            {
                // The axis value is forwarded unchanged. Interpreting it is left to the cursor
                // control.
                this.freeFocusCursorControl.UpdateCursorPosition(eventargs.Value);
            }
        }

        protected virtual void OnScrollTrigger(FreeNavEventArgs eventargs)
        {
            if (this.freeFocusCursorControl)
            {
                this.freeFocusCursorControl.UpdateScrollDelta(eventargs.Value);
            }
        }

        protected virtual void OnLeftStateChanged(bool isPress)
        {
            if (this.freeFocusCursorControl)
            {
                // Each button bind maps to a PointerEventData.InputButton, so the cursor control
                // can emulate mouse buttons.
                this.freeFocusCursorControl.UpdateState(PointerEventData.InputButton.Left, isPress);
            }
        }

        protected virtual void OnRightStateChanged(bool isPress)
        {
            if (this.freeFocusCursorControl)
            {
                this.freeFocusCursorControl.UpdateState(PointerEventData.InputButton.Right, isPress);
            }
        }

        protected virtual void OnMiddleStateChanged(bool isPress)
        {
            if (this.freeFocusCursorControl)
            {
                this.freeFocusCursorControl.UpdateState(PointerEventData.InputButton.Middle, isPress);
            }
        }
    }

    /// <summary>
    /// Serialized edge-scroll settings plus a reusable scratch event. It is owned by FreeFocusFC
    /// and updated from its Update.
    /// </summary>
    [Serializable]
    public class EdgeScrollerData
    {
        public bool Enable;

        [SerializeField]
        public float Border = 60;

        [SerializeField]
        public AnimationCurve SpeedCurve = AnimationCurve.Linear(0, 30, 1, 40);

        [SerializeField]
        [UtilitiesNs.InitComponent(UtilitiesNs.InitComponentAttribute.FindType.Parent)]
        public ScrollRect ScrollRect;

        /// <summary>
        /// Created lazily from EventSystem.current on first use and reused every frame; only its
        /// scrollDelta is written.
        /// </summary>
        private PointerEventData pointerEventData;

        public void UpdateEdgeScroller(Vector3 focusPos)
        {
            if (!this.Enable)
            {
                return;
            }

            // Does nothing unless the ScrollRect, its viewport and its content are all assigned.
            if (this.ScrollRect && this.ScrollRect.viewport && this.ScrollRect.content)
            {
                var border = Mathf.Max(this.Border, 1f);
                var curve = this.SpeedCurve;

                var viewportRect = this.ScrollRect.viewport.rect;
                var contentRect = this.ScrollRect.content.rect;
                // An axis only scrolls when the ScrollRect allows it and the content is larger
                // than the viewport on that axis.
                var isHorizontal = this.ScrollRect.horizontal && viewportRect.width < contentRect.width;
                var isVertical = this.ScrollRect.vertical && viewportRect.height < contentRect.height;
                var localPosition = this.ScrollRect.viewport.InverseTransformPoint(focusPos);

                // Subtracting the rect's x and y measures from the viewport's bottom-left corner.
                // Example: rect x=-200, y=-100, width 400; local (-190, 0) becomes (10, 100).
                var relativePosition = new Vector3(
                    localPosition.x - viewportRect.x,
                    localPosition.y - viewportRect.y,
                    localPosition.z);
                var scrollDelta = Vector2.zero;

                if (this.pointerEventData == null)
                {
                    this.pointerEventData = new PointerEventData(EventSystem.current);
                }

                if (isHorizontal)
                {
                    if (relativePosition.x < border && this.ScrollRect.horizontalNormalizedPosition > 0f)
                    {// left
                        // Depth grows toward the edge. With border 60 and x=15 the depth is 1 -
                        // 15/60 = 0.75. It applies only while the normalized position is above 0,
                        // meaning the content can still move that way.
                        scrollDelta.x = Mathf.Clamp01(1f - (relativePosition.x / border));
                    }
                    else if (relativePosition.x > viewportRect.width - border &&
                             this.ScrollRect.horizontalNormalizedPosition < 1f)
                    {// right
                        var rightBorder = viewportRect.width - border;
                        // Example: width 400, border 60 gives rightBorder 340; x=370 gives
                        // -(30/60) = -0.5. The sign is opposite to the left case, so the view
                        // moves toward the edge the cursor is near.
                        scrollDelta.x = -Mathf.Clamp01((relativePosition.x - rightBorder) / border);
                    }
                }

                if (isVertical)
                {
                    if (relativePosition.y < border &&
                        this.ScrollRect.verticalNormalizedPosition > 0f)
                    {// bottom
                        // Mirrors the horizontal logic, but the bottom band gets a negative y and
                        // the top band a positive one.
                        scrollDelta.y = -Mathf.Clamp01(1f - (relativePosition.y / border));
                    }
                    else if (relativePosition.y > viewportRect.height - border &&
                             this.ScrollRect.verticalNormalizedPosition < 1f)
                    {// top
                        var topBorder = viewportRect.height - border;
                        scrollDelta.y = Mathf.Clamp01((relativePosition.y - topBorder) / border);
                    }
                }
                // Caps the combined vector at length 1 so corners don't double the speed. Example:
                // (0.8, 0.8) has length about 1.13 and becomes about (0.707, 0.707); shorter
                // vectors are kept as they are.
                scrollDelta = scrollDelta.magnitude >= 1 ? scrollDelta.normalized : scrollDelta;

                // The zero check matters because the curve is nonzero at 0 (30 by default).
                // Evaluating it for an idle axis would scroll that axis anyway.
                if (!Mathf.Approximately(scrollDelta.x, 0))
                {
                    // The sign is restored after evaluating the curve on the absolute depth.
                    // Multiplying by unscaledDeltaTime keeps the speed frame-rate independent and
                    // unaffected by timeScale; depth 0.5 with the default curve gives 35 * dt.
                    scrollDelta.x = curve.Evaluate(Mathf.Abs(scrollDelta.x)) * Mathf.Sign(scrollDelta.x) * Time.unscaledDeltaTime;
                }

                if (!Mathf.Approximately(scrollDelta.y, 0))
                {
                    scrollDelta.y = curve.Evaluate(Mathf.Abs(scrollDelta.y)) * Mathf.Sign(scrollDelta.y) * Time.unscaledDeltaTime;
                }
                this.pointerEventData.scrollDelta = scrollDelta;

                if (this.ScrollRect is MiddleScrollRect middleScrollRect)
                {
                    // For MiddleScrollRect, AllowScrollWheel is forced on for this single call and
                    // the previous value is restored afterwards.
                    var backup = middleScrollRect.AllowScrollWheel;
                    middleScrollRect.AllowScrollWheel = true;
                    this.ScrollRect.OnScroll(this.pointerEventData);
                    middleScrollRect.AllowScrollWheel = backup;
                }
                else
                {
                    this.ScrollRect.OnScroll(this.pointerEventData);
                }
            }
        }
    }
}
