/*
 * Samples the left, right and middle mouse buttons through InputModule and records each one's
 * state and hold duration. Update must run once per frame before any query, since states are only
 * refreshed there. IsCommonCancel counts a right-button release as a cancel only when the hold was
 * short.
 */
using FrameworkNs;
using UnityEngine;

namespace ProjectSchoolNs.BuildNs
{
    public class MapBuildMouseHelper
    {
        public class ButtonData
        {
            int button;
            public ButtonState state;
            float downTime;
            public float pressedTime;
            public ButtonData(int button)
            {
                this.button = button;
            }
            /// <summary>
            /// Checks are tried in the order Down, Pressed, Up, and the first match wins; a frame
            /// with none of these resets the state to None.
            /// </summary>
            public void Update()
            {
                if (Module<InputModule>.Instance.IsMouseButtonDown(button))
                {
                    state = ButtonState.Down;
                    // Uses unscaled time, so hold durations ignore pausing or changes to time
                    // scale.
                    downTime = Time.unscaledTime;
                }
                else if (Module<InputModule>.Instance.IsMouseButtonPress(button))
                {
                    state = ButtonState.Pressed;
                    pressedTime = Time.unscaledTime - downTime;
                }
                else if (Module<InputModule>.Instance.IsMouseButtonUp(button))
                {
                    state = ButtonState.Up;
                    // For example, down at 10.00 and up at 10.15 gives 0.15, which is under 0.2,
                    // so IsCommonCancel returns true; a 0.3 hold does not cancel.
                    pressedTime = Time.unscaledTime - downTime;
                }
                else
                    state = ButtonState.None;
            }
            public bool IsUp(float maxPressedTime)
            {
                return state == ButtonState.Up && pressedTime < maxPressedTime;
            }
        }
        public enum ButtonState
        {
            None, Down, Pressed, Up
        }
        public const int Left = 0, Right = 1, Middle = 2;
        const int ButtonCount = 3;
        public readonly ButtonData[] buttons = new ButtonData[ButtonCount];
        public const float CommonCancelMaxPressTime = 0.2f;
        public MapBuildMouseHelper()
        {
            for (int i = 0; i < ButtonCount; i++)
            {
                buttons[i] = new ButtonData(i);
            }
        }
        public void Update()
        {
            foreach (var button in buttons)
            {
                button.Update();
            }
        }
        public bool IsCommonCancel()
        {
            return buttons[Right].IsUp(CommonCancelMaxPressTime);
        }
    }
}
