/*
 * Provides a chaining helper for descriptions and the default priority that the ActionBind
 * constructor writes into Priority, chosen by bind type and, for buttons and navigation, by key
 * type.
 */
using UnityEngine.InputSystem;

namespace ProjectSchoolNs.InputNs.ActionBindNs
{
    public static class ActionBindUtil
    {
        /// <summary>
        /// 设置输入事件的描述
        /// </summary>
        /// <param name="desc">描述</param>
        /// <returns></returns>
        public static T SetDescription<T>(this T actionBind, string desc) where T : ActionBind
        {
            // Replaces any earlier description info with a new one that holds only Desc; returning
            // T keeps the concrete type for further chained calls.
            actionBind.SetDescription(new ActionDescriptionInfo() { Desc = desc });
            return actionBind;
        }

        /// <summary>
        /// Called from the ActionBind constructor, so properties such as KeyType are read before
        /// any derived constructor body has run.
        /// </summary>
        public static float GetActionBindDefaultPriority(ActionBind actionBind)
        {
            // Type patterns are tested top to bottom, so a bind matching more than one case takes
            // the first.
            switch (actionBind)
            {
                case ButtonAB buttonAB:
                    switch (buttonAB.KeyType)
                    {
                        // Confirm, Cancel and Back sit at 99 to 101, above shoulders and triggers
                        // (98.x) and sticks, D-pad and left mouse (97.x); fractional parts give a
                        // fixed order inside a group, e.g. D_Down 97.11 below D_Up 97.12.
                        case ButtonKeyType.Confirm: return 99;
                        case ButtonKeyType.Cancel: return 100;
                        case ButtonKeyType.Back: return 101;
                        case ButtonKeyType.Special1: return 91;
                        case ButtonKeyType.Special2: return 92;

                        case ButtonKeyType.Select: return 79;
                        case ButtonKeyType.Start: return 80;

                        case ButtonKeyType.LeftStickPress: return 97.1f;
                        case ButtonKeyType.RightStickPress: return 97.2f;
                        case ButtonKeyType.LeftMouseButton: return 97;

                        case ButtonKeyType.LeftShoulder: return 98.1f;
                        case ButtonKeyType.RightShoulder: return 98.2f;
                        case ButtonKeyType.LeftTrigger: return 98.3f;
                        case ButtonKeyType.RightTrigger: return 98.4f;

                        case ButtonKeyType.D_Down: return 97.11f;
                        case ButtonKeyType.D_Up: return 97.12f;
                        case ButtonKeyType.D_Left: return 97.13f;
                        case ButtonKeyType.D_Right: return 97.14f;

                        case ButtonKeyType.LS_Down: return 97.21f;
                        case ButtonKeyType.LS_Up: return 97.22f;
                        case ButtonKeyType.LS_Left: return 97.23f;
                        case ButtonKeyType.LS_Right: return 97.24f;

                        case ButtonKeyType.RS_Down: return 97.31f;
                        case ButtonKeyType.RS_Up: return 97.32f;
                        case ButtonKeyType.RS_Left: return 97.33f;
                        case ButtonKeyType.RS_Right: return 97.34f;

                        case ButtonKeyType.Custom: return 98;

                        // Both mouse buttons fall through to 0, the same as any unlisted key.
                        case ButtonKeyType.RightMouseButton:
                        case ButtonKeyType.MiddleMouseButton:
                            return 0;
                    }
                    // Key types not listed leave the switch and reach the final return of 0.
                    break;

                // FreeNavAB is matched by type alone and gets 10 whatever its keys.
                case FreeNavAB:
                    return 10;

                case NavigateAB navigateAB:
                    switch (navigateAB.KeyType)
                    {
                        case NavigateKeyType.Custom: return 55;
                        case NavigateKeyType.Nav1: return 50;
                        case NavigateKeyType.Nav2: return 60;
                    }
                    // Navigate key types other than the three listed fall out to 0.
                    break;

                case AxisAB:
                    return 70;
            }
            // Any other bind type, or an unmatched key type, defaults to 0.
            return 0;
        }
    }
}
