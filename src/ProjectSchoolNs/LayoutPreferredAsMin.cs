/*
 * Wraps another layout element on the same GameObject and reports its values to Unity's layout
 * system unchanged. The one exception is that the horizontal and vertical flags make the wrapped
 * element's preferred size count as its minimum size, so a layout group cannot shrink the object
 * below its preferred size on that axis. Because it runs in edit mode as well (ExecuteAlways), it
 * asks the layout to be rebuilt on enable, disable, reparenting, animation changes and
 * destruction, so the new values take effect.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace ProjectSchoolNs
{
    /// <summary>
    /// Scnne quick setup their prefered size as they need.
    /// </summary>
    [ExecuteAlways]
    public class LayoutPreferredAsMin : UIBehaviour, ILayoutElement
    {
        public bool vertical;
        public bool horizontal;

        /// <summary>
        /// This is the first ILayoutElement found on this GameObject other than this component
        /// itself.
        /// </summary>
        ILayoutElement target;
        ILayoutElement Target
        {
            get
            {
                // The lookup is cached once found, and a null result is searched again on the next
                // access.
                if (target == null)
                {
                    foreach (var element in GetComponents<ILayoutElement>())
                    {
                        if (!ReferenceEquals(element, this))
                        {
                            target = element;
                            break;
                        }
                    }
                }
                return target;
            }
        }

        float ILayoutElement.minWidth
        {
            get
            {
                // Example: a wrapped text whose min width is 40 and preferred width is 120 reports
                // a min width of 120 when horizontal is set, and 40 when it is not.
                if (!horizontal)
                {
                    return Target.minWidth;
                }
                return Target.preferredWidth;
            }
        }

        float ILayoutElement.preferredWidth => Target.preferredWidth;

        float ILayoutElement.flexibleWidth => Target.flexibleWidth;

        float ILayoutElement.minHeight
        {
            get
            {
                // Same substitution as the width, applied to the vertical axis.
                if (!vertical)
                {
                    return Target.minHeight;
                }
                return Target.preferredHeight;
            }
        }

        float ILayoutElement.preferredHeight => Target.preferredHeight;

        float ILayoutElement.flexibleHeight => Target.flexibleHeight;

        /// <summary>
        /// Forwards the wrapped element's priority, so this wrapper has the same weight when a
        /// layout group chooses between elements.
        /// </summary>
        int ILayoutElement.layoutPriority => Target.layoutPriority;

        /// <summary>
        /// The calculate calls are passed through, so the wrapped element has refreshed its values
        /// before the getters above read them.
        /// </summary>
        void ILayoutElement.CalculateLayoutInputHorizontal() => Target.CalculateLayoutInputHorizontal();

        void ILayoutElement.CalculateLayoutInputVertical() => Target.CalculateLayoutInputVertical();

        protected override void Awake()
        {
            base.Awake();
            SetDirty();
        }

        protected override void OnDestroy()
        {
            SetDirty();
            base.OnDestroy();
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            SetDirty();
        }

        protected override void OnTransformParentChanged()
        {
            SetDirty();
        }

        protected override void OnDisable()
        {
            SetDirty();
            base.OnDisable();
        }


        protected override void OnDidApplyAnimationProperties()
        {
            SetDirty();
        }

        protected override void OnBeforeTransformParentChanged()
        {
            SetDirty();
        }

        /// <summary>
        /// Marks the layout for rebuild only while the component is active and enabled.
        /// </summary>
        protected void SetDirty()
        {
            if (!IsActive())
            {
                return;
            }
            LayoutRebuilder.MarkLayoutForRebuild(transform as RectTransform);
        }
    }
}
