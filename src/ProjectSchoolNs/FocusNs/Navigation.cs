/*
 * Stores per-element navigation settings behind lower-case properties over serialized fields: the
 * axes automatic navigation uses, whether it wraps around, and the four explicit neighbours.
 */
using System;
using UnityEngine;

namespace ProjectSchoolNs.FocusNs
{
    /// <summary>
    /// How a focus element finds its neighbours: automatically along the horizontal and/or
    /// vertical axis (Mode is a set of flags), or through the four explicit neighbours.
    /// </summary>
    [Serializable]
    public struct Navigation
    {
        [Flags]
        public enum Mode
        {
            None = 0,
            Horizontal = 1,
            Vertical = 2,
            /// <summary>
            /// Automatic is both axis bits together, so a mode of Automatic passes a test for
            /// either Horizontal or Vertical.
            /// </summary>
            Automatic = Horizontal | Vertical,
            /// <summary>
            /// Explicit is a separate bit, so it can be combined with the axis flags in one value.
            /// </summary>
            Explicit = 4,
        }

        [SerializeField]
        private Mode m_Mode;
        [SerializeField]
        private bool m_WrapAround;
        [SerializeField]
        private FocusElement m_SelectOnUp;
        [SerializeField]
        private FocusElement m_SelectOnDown;
        [SerializeField]
        private FocusElement m_SelectOnLeft;
        [SerializeField]
        private FocusElement m_SelectOnRight;

        public Mode mode { get => m_Mode; set => m_Mode = value; }
        public bool wrapAround { get => m_WrapAround; set => m_WrapAround = value; }
        public FocusElement selectOnUp { get => m_SelectOnUp; set => m_SelectOnUp = value; }
        public FocusElement selectOnDown { get => m_SelectOnDown; set => m_SelectOnDown = value; }
        public FocusElement selectOnLeft { get => m_SelectOnLeft; set => m_SelectOnLeft = value; }
        public FocusElement selectOnRight { get => m_SelectOnRight; set => m_SelectOnRight = value; }

        /// <summary>
        /// A default struct has mode None; defaultNavigation starts from both axes with no wrapping
        /// and no neighbours.
        /// </summary>
        public static Navigation defaultNavigation => new Navigation { m_Mode = Mode.Automatic };
    }
}
