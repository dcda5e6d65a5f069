/*
 * OnInitController sets up a single FreeNavAB bind whose checked axis follows the slider's
 * orientation, and OnTrigger turns each event into a change of Slider.value. With
 * useSubContainerHandle set, the bind is requested with a false flag, and the sub-container's
 * activation events call Setup and Shutdown on it instead.
 */
namespace ProjectSchoolNs.FocusNs
{
    using FrameworkNs.UtilitiesNs;
    using InputNs;
    using InputNs.ActionBindNs;
    using UnityEngine;
    using UnityEngine.UI;

    /// <summary>
    /// 自由滑块焦点元素，按住方向时以平滑速度连续修改滑块值。
    /// 可选使用虚拟子容器，在子容器激活或取消激活时启停输入绑定。
    /// </summary>
    [AddComponentMenu("FE/FreeSliderFE")]
    [FocusProxyTarget(typeof(Slider), ComponentField = nameof(selectableComponent))]
    public class FreeSliderFE : SelectableFE<Slider>
    {
        /// <summary>
        /// Its Update(deltaTime) result scales the change. It is advanced once per trigger event,
        /// and only while input arrives.
        /// </summary>
        [SerializeField]
        private SmoothValue smoothValue;

        [SerializeField]
        private AxisActionType navActionType;

        [SerializeField]
        private bool useSubContainerHandle;

        [SerializeField]
        private ActionDescriptionInfo modifyValueDescInfo;

        [SerializeField]
        private CommonVirtualFocusSubContainer virtualFocusSubContainer;

        private IActionBindHandle<FreeNavAB> actionBindHandle;

        protected override void OnInitController()
        {
            // The flag is the inverse of useSubContainerHandle. In sub-container mode the lambdas
            // below start and stop the handle.
            this.actionBindHandle = this.ReqActionBind<FreeNavAB>(!this.useSubContainerHandle);

            this.actionBindHandle.ActionBind.SetDescription(this.modifyValueDescInfo);
            this.actionBindHandle.ActionBind.NavActionType = this.navActionType;
            // LeftToRight and RightToLeft sliders only check horizontal input, and every other
            // direction checks vertical input.
            this.actionBindHandle.ActionBind.SetCheckDirectionType(
                this.selectableComponent.direction == Slider.Direction.LeftToRight ||
                this.selectableComponent.direction == Slider.Direction.RightToLeft
                    ? CheckDirectionType.Horizontal
                    : CheckDirectionType.Vertical);
            this.actionBindHandle.ActionBind.SetCallback(this.OnTrigger);

            if (this.useSubContainerHandle)
            {
                // A default container is created when none is serialized, before Init binds it to
                // this GameObject.
                this.virtualFocusSubContainer ??= new CommonVirtualFocusSubContainer();
                this.virtualFocusSubContainer.Init(this.gameObject);
                this.virtualFocusSubContainer.OnContainerActive += _ => this.actionBindHandle.Setup();
                this.virtualFocusSubContainer.OnContainerDeactive += _ => this.actionBindHandle.Shutdown();
                // The sub-container's own push bind is added to this element's handle list.
                this.actionBindHandles.Add(this.virtualFocusSubContainer.PushVirtualFocusSubContainerVFC.ActionBindHandle);
            }
        }

        private void OnTrigger(FreeNavEventArgs eventargs)
        {
            // Uses the input manager's event delta time rather than the frame time, matching the
            // rate at which triggers arrive.
            var deltaTime = FrameworkNs.Singleton<InputManager>.Instance.EventDeltaTime;
            switch (this.selectableComponent.direction)
            {
                case Slider.Direction.LeftToRight:
                    this.selectableComponent.value +=
                        eventargs.Value.x * this.smoothValue.Update(deltaTime) * deltaTime;
                    break;
                case Slider.Direction.RightToLeft:
                    // Reversed directions subtract, so the value moves with the visual direction.
                    // Example: input x=1, speed 0.5, dt 0.1 lowers the value by 0.05; Slider
                    // clamps it to its range.
                    this.selectableComponent.value -=
                        eventargs.Value.x * this.smoothValue.Update(deltaTime) * deltaTime;
                    break;
                case Slider.Direction.BottomToTop:
                    this.selectableComponent.value +=
                        eventargs.Value.y * this.smoothValue.Update(deltaTime) * deltaTime;
                    break;
                case Slider.Direction.TopToBottom:
                    this.selectableComponent.value -=
                        eventargs.Value.y * this.smoothValue.Update(deltaTime) * deltaTime;
                    break;
            }
        }
    }
}
