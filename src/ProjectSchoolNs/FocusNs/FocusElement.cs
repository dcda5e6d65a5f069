/*
 * Keeps every enabled focus element in a static swap-remove array and gives each one a focus
 * state, a container found from its parent chain, and an interactable state combined with the
 * CanvasGroups above it. Directional navigation returns the explicit link for Explicit mode; in
 * Horizontal or Vertical modes it scores every registered element against a point on this
 * element's rect edge. Candidates must be interactable, navigable, in the same container and, when
 * the static visibility check is on, overlap the visible rect. Because of ExecuteAlways the
 * registry also fills in edit mode, while container membership changes only at play time.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using FrameworkNs.UtilitiesNs;
using UnityEngine;
using ProjectSchoolNs;
using ProjectSchoolNs.FocusNs;
using UnityEngine.UI;

namespace ProjectSchoolNs.FocusNs
{
    /// <summary>
    /// 一个可被系统“聚焦”的独立节点。
    /// </summary>
    [ExecuteAlways]
    [AddComponentMenu("FE/FocusElement")]
    [I18nText]
    public class FocusElement : MonoBehaviour, IFocusElement
    {
        [SerializeField] protected RectTransform focusTransform;
        [SerializeField] protected RectTransform navTransform;
        /// <summary>
        /// Guards against registering twice and against unregistering an element that was never
        /// registered.
        /// </summary>
        private bool m_EnableCalled;
        /// <summary>
        /// Slot in focusElements; -1 until the first enable and left unchanged after disable.
        /// </summary>
        protected int m_CurrentIndex = -1;

        /// <summary>
        /// Entries 0 to focusElementCount-1 of focusElements are exactly the registered elements;
        /// later slots are null or unused.
        /// </summary>
        protected static int focusElementCount;

        /// <summary>
        /// 添加新可聚焦组件前。留出足够的空间
        /// </summary>
        protected static FocusElement[] focusElements = new FocusElement[10];


        /// <summary>
        /// Written only by OnCanvasGroupChanged; false when an enabled, non-interactable
        /// CanvasGroup sits above this element.
        /// </summary>
        protected bool groupsAllowInteraction = true;

        [SerializeField] protected bool canFocusInNoninteractable;

        /// <summary>
        /// 非交互状态下可以获得焦点
        /// </summary>
        public bool CanFocusInNoninteractable
        {
            get => canFocusInNoninteractable;
            set => canFocusInNoninteractable = value;
        }


        [SerializeField] protected bool interactable = true; //是否是可交互的，如果是不可交互的则无法成为导航焦点

        // The type of navigation that will be applied to this selectable.
        [SerializeField] protected Navigation navigation = Navigation.defaultNavigation;

        /// <summary>
        /// 将计算导航范围时使用的RectTransform。如果未指定则使用自身RectTransform。
        /// </summary>
        public RectTransform NavTransform
        {
            get
            {
                // Fallback order is navTransform, then focusTransform, then this transform as a
                // RectTransform, which is null on a plain Transform.
                if (!navTransform)
                {
                    // ReSharper disable once ConvertIfStatementToReturnStatement
                    if (!focusTransform)
                    {
                        return transform as RectTransform;
                    }
                    return focusTransform;
                }
                return navTransform;
            }
        }

        /// <summary>
        /// See Navigation.
        /// </summary>
        public ref Navigation Navigation => ref navigation;

        public event Action OnInteractableChanged;

        /// <summary>
        /// Is the component interactable?
        /// </summary>
        public bool Interactable
        {
            get => interactable;
            set
            {
                if (interactable == value)
                {
                    return;
                }
                interactable = value;
                // Turning interaction off also drops focus from this GameObject; the event fires
                // on every real change in either direction.
                if (!interactable && FocusManager.Instance != null)
                {
                    FocusManager.Instance.UnsetFocus(gameObject);
                }
                OnInteractableChanged?.Invoke();
            }
        }

        protected IFocusElementContainer focusElementContainer;

        /// <summary>
        /// 所属容器
        /// </summary>
        public IFocusElementContainer FocusElementContainer
        {
            get => focusElementContainer;
            set => focusElementContainer = value;
        }

        //是否为聚焦状态
        protected bool isFocus;

        public bool IsFocused
        {
            get => isFocus;
            set
            {
                // Select/deselect hooks run only on a real change, so setting the same value twice
                // does not repeat them.
                if (isFocus == value)
                {
                    return;
                }
                isFocus = value;
                InternalFocusChanged();
            }
        }

        public RectTransform FocusTransform
        {
            get
            {
                // Caches this RectTransform into the field on first use; after that, code reading
                // focusTransform directly also sees it.
                if (focusTransform != null)
                {
                    return focusTransform;
                }
                focusTransform = transform as RectTransform;
                return focusTransform;
            }
        }

        protected virtual void Awake()
        {
        }

        protected virtual void OnDestroy()
        {
        }

        protected virtual void OnEnable()
        {
            if (m_EnableCalled)
            {
                return;
            }

            // Grow example: count 10 with 10 slots gives a 20-slot copy, this element goes to
            // index 10 and count becomes 11.
            if (focusElementCount == focusElements.Length)
            {
                var newSelectables = new FocusElement[focusElements.Length * 2];
                Array.Copy(focusElements, newSelectables, focusElements.Length);
                focusElements = newSelectables;
            }

            m_CurrentIndex = focusElementCount;
            focusElements[m_CurrentIndex] = this;
            focusElementCount++;
            m_EnableCalled = true;

            // Container lookup and CanvasGroup state are refreshed on each enable because either
            // may have changed while disabled.
            ReFindParent();
            OnCanvasGroupChanged();
        }

        protected virtual void OnDisable()
        {
            if (!m_EnableCalled)
            {
                return;
            }

            // Swap-remove: with count 5 and this element at index 1, count becomes 4, the element
            // in slot 4 takes index 1 and slot 4 is cleared. When this element is itself the last
            // one, it writes its own index, stays in its slot and is then cleared, so the order
            // still holds. Registry order is therefore not stable.
            focusElementCount--;
            //倒数第一个会成为该元素的位置
            focusElements[focusElementCount].m_CurrentIndex = m_CurrentIndex;
            focusElements[m_CurrentIndex] = focusElements[focusElementCount];
            //只是为了让他越界，调试方便，其实可以不赋值为null
            focusElements[focusElementCount] = null;

            m_EnableCalled = false;
        }

        /// <summary>
        /// Is the element in a state where it can be interacted with.
        /// </summary>
        /// <remarks>
        /// This checks not only the .interactable flag on the element, but that all groups it is a child of are also interactable and that it is not being blocked from interaction by a canvasGroup.
        /// </remarks>
        /// <returns>True if the element can be interacted with</returns>
        public virtual bool IsInteractable()
        {
            return groupsAllowInteraction && interactable;
        }

        /// <summary>
        /// 检查 Selectable 是否已激活。
        /// 返回表示 Selectable 组件和它所附加的 GameObject 是否启用的值。这不包括组件或任何父对象是否以某种方式禁用对选择项的交互（例如：CanvasGroup.interactable）。
        /// </summary>
        /// <returns>If the UI Selectable component and its GameObject are active.</returns>
        public bool IsActive()
        {
            return this && isActiveAndEnabled;
        }

        /// <summary>
        /// 是否能交互（可聚焦）
        /// </summary>
        /// <returns></returns>
        public bool IsActiveAndInteractable()
        {
            // canFocusInNoninteractable bypasses both the own flag and the CanvasGroup result, but
            // not the active check.
            return IsActive() && (IsInteractable() || canFocusInNoninteractable);
        }

        private void InternalFocusChanged()
        {
            // Select or deselect runs first, then the shared OnFocusChanged hook.
            if (isFocus)
            {
                OnFocusSelect();
            }
            else
            {
                OnFocusDeselect();
            }
            OnFocusChanged();
        }

        /// <summary>
        /// 取消聚焦
        /// </summary>
        protected virtual void OnFocusDeselect()
        {
        }

        /// <summary>
        /// 获得聚焦。
        /// </summary>
        protected virtual void OnFocusSelect()
        {
        }

        protected virtual void OnFocusChanged()
        {
        }


        /// <summary>
        /// 返回所有已激活的 Selectable 组件。
        /// </summary>
        public static FocusElement[] AllFocusElementArray
        {
            get
            {
                // Returns a fresh copy of only the live prefix, so callers may keep or change it
                // without touching the registry.
                var returnFocusElements = new FocusElement[focusElementCount];
                Array.Copy(focusElements, returnFocusElements, focusElementCount);
                return returnFocusElements;
            }
        }

        /// <summary>
        /// Shared scratch list refilled by GetComponents on each hierarchy level, avoiding a new
        /// list per call.
        /// </summary>
        private static readonly List<CanvasGroup> canvasGroupCache = new();

        /// <summary>
        /// 专门为FocusManager的SetFocus制作的
        /// </summary>
        public static bool CheckVisibleOnly;

        public static Rect VisibleRect;

        /// <summary>
        /// Recomputes whether the parent CanvasGroups allow interaction.
        /// </summary>
        protected virtual void OnCanvasGroupChanged()
        {
            // Figure out if parent groups allow interaction
            // If no interaction is blocked then we don't need to check further up the hierarchy.
            var groupAllowInteraction = true;
            var t = transform;
            // Walks upward and stops after the first level holding an enabled non-interactable
            // group or a group with ignoreParentGroups; all groups on that level are still
            // checked. Example: a child group set interactable with ignoreParentGroups under a
            // non-interactable parent stops at the child, so interaction stays allowed.
            while (t != null)
            {
                t.GetComponents(canvasGroupCache);
                var shouldBreak = false;
                for (var i = 0; i < canvasGroupCache.Count; i++)
                {
                    if (canvasGroupCache[i].enabled && !canvasGroupCache[i].interactable)
                    {
                        groupAllowInteraction = false;
                        shouldBreak = true;
                    }
                    if (canvasGroupCache[i].ignoreParentGroups)
                    {
                        shouldBreak = true;
                    }
                }
                if (shouldBreak)
                {
                    break;
                }
                t = t.parent;
            }
            // The event fires only when the combined result actually changes.
            if (groupAllowInteraction != groupsAllowInteraction)
            {
                groupsAllowInteraction = groupAllowInteraction;
                OnInteractableChanged?.Invoke();
            }
        }

        /// <summary>
        /// 1.子类不能再声明OnTransformParentChanged方法了。
        /// 2.二级子类请使用OnTransformParentChanged方法，最后不要忘记调用一下本方法。若未实现，该方法也可声明为虚函数，但要调用基类该方法。
        /// </summary>
        protected virtual void OnTransformParentChanged()
        {
            ReFindParent();
            OnCanvasGroupChanged();
        }

        protected void ReFindParent()
        {
            // Without a parent there is no container; the lookup runs even in edit mode, but
            // membership changes only at play time.
            var newParent = transform.parent ? transform.GetFocusElementContainer() : null;

            if (Application.isPlaying && focusElementContainer != newParent)
            {
                // Leaves the old container before joining the new one, so an element is held by at
                // most one of them via this path; nothing happens when the container is unchanged.
                if (ObjectUtility.IsNotNull(focusElementContainer))
                {
                    focusElementContainer.RemoveElement(this);
                }

                focusElementContainer = newParent;

                if (ObjectUtility.IsNotNull(focusElementContainer))
                {
                    focusElementContainer.AddElement(this);
                }
            }
        }

        #region 导航

        /// <summary>
        /// 找到最合适的聚焦元素
        /// </summary>
        public FocusElement FindFocusElement(Vector3 dir)
        {
            Transform trans;
            if (!navTransform)
            {
                trans = focusTransform ? focusTransform : transform;
            }
            else
            {
                trans = navTransform;
            }
            // Wrap-around applies only when the mode is exactly Vertical or Horizontal; any other
            // mode ignores wrapAround.
            var wantsWrapAround = navigation.wrapAround && (navigation.mode is Navigation.Mode.Vertical or Navigation.Mode.Horizontal);
            return FindFocusElement(trans, wantsWrapAround, CanNavTo, dir);
        }

        /// <summary>
        /// 找到最合适的聚焦元素
        /// </summary>
        public static FocusElement FindFocusElement(Transform selfCheckTransform, bool wantsWrapAround, Func<Vector3, FocusElement, bool> canNavTo, Vector3 dir)
        {
            dir = dir.normalized;
            // The direction is brought into the origin's local space to pick the edge point, then
            // that point is mapped back to world space as the origin of every candidate vector.
            var localDir = Quaternion.Inverse(selfCheckTransform.rotation) * dir;
            var pos = selfCheckTransform.TransformPoint(GetPointOnRectEdge(selfCheckTransform as RectTransform, localDir));
            var maxScore = Mathf.NegativeInfinity;
            var maxFarScore = Mathf.NegativeInfinity;
            var score = 0f;
            FocusElement bestPick = null;
            FocusElement bestFarPick = null;

            for (var i = 0; i < focusElementCount; ++i)
            {
                var sel = focusElements[i];
                // Self-exclusion is left to canNavTo; the instance CanNavTo rejects this element.
                if (!sel.canFocusInNoninteractable && !sel.IsInteractable())
                {
                    continue;
                }

                if (sel.navigation.mode == Navigation.Mode.None)
                {
                    continue;
                }

                if (!canNavTo(dir, sel))
                {
                    continue;
                }

                // Candidates whose chosen transform is not a RectTransform are skipped.
                var selRect = sel.navTransform ? sel.navTransform : sel.focusTransform ? sel.focusTransform : sel.transform as RectTransform;

                if (selRect == null)
                {
                    continue;
                }

                // rect.center is local to selRect, so it is transformed to world space before
                // comparison.
                var selCenter = (Vector3)selRect.rect.center;
                var myVector = selRect.TransformPoint(selCenter) - pos;
                var dot = Vector3.Dot(dir, myVector);

                // Candidates behind the origin are scored by -dot times squared distance,
                // favouring the farthest; they are returned only when nothing lies ahead, giving
                // wrap-around to the opposite end.
                if (wantsWrapAround && dot < 0)
                {
                    // 如果需要环绕且第一个选项不在视野方向上，那么我们也会根据它与相反方向的匹配程度进行评分。
                    // 这么做的原因是2D层级中的导航。在这种情况下，我们希望尽可能多地在同一层级内导航。
                    score = -dot * myVector.sqrMagnitude;
                    // 选择最"远"的目标选项，以基于"worst case scenario"进行选择
                    if (score > maxFarScore)
                    {
                        maxFarScore = score;
                        bestFarPick = sel;
                    }
                    continue;
                }
                // ReSharper disable once ConvertIfStatementToContinue
                if (dot <= 0)
                {
                    continue;
                }

                // In-front score is dot divided by squared distance, favouring near, well-aligned
                // targets: with dir pointing right, a candidate 100 units ahead scores 100/10000 =
                // 0.01 and one 200 ahead scores 200/40000 = 0.005, so the nearer wins.
                score = dot / myVector.sqrMagnitude;
                // Strictly greater, so on a tie the element earlier in the registry is kept.
                if (!(score > maxScore))
                {
                    continue;
                }
                maxScore = score;
                bestPick = sel;
            }

            if (wantsWrapAround && null == bestPick)
            {
                return bestFarPick;
            }
            return bestPick;
        }

        /// <summary>
        /// Appends a score for every acceptable candidate instead of picking one; the list is not
        /// cleared first, and in-front and behind scores from different formulas share it.
        /// Non-RectTransform candidates use their pivot here rather than being skipped.
        /// </summary>
        public void FindFocusElement(Vector3 dir, List<(FocusElement element, float score)> scores)
        {
            Transform trans;
            if (!navTransform)
            {
                trans = focusTransform ? focusTransform : transform;
            }
            else
            {
                trans = navTransform;
            }
            dir = dir.normalized;
            var localDir = Quaternion.Inverse(trans.rotation) * dir;
            var pos = trans.TransformPoint(GetPointOnRectEdge(trans as RectTransform, localDir));
            var wantsWrapAround = navigation.wrapAround && (navigation.mode is Navigation.Mode.Vertical or Navigation.Mode.Horizontal);

            for (var i = 0; i < focusElementCount; ++i)
            {
                var sel = focusElements[i];

                if (sel == this)
                {
                    continue;
                }

                if (!sel.canFocusInNoninteractable && !sel.IsInteractable())
                {
                    continue;
                }

                if (sel.navigation.mode == Navigation.Mode.None)
                {
                    continue;
                }

                if (!CanNavTo(dir, sel))
                {
                    continue;
                }

                var selTrans = sel.navTransform ? sel.navTransform : sel.focusTransform ? sel.focusTransform : sel.transform;

                var selRect = selTrans as RectTransform;
                var selCenter = selRect != null ? (Vector3)selRect.rect.center : Vector3.zero;
                var myVector = selTrans.TransformPoint(selCenter) - pos;
                var dot = Vector3.Dot(dir, myVector);
                var score = 0f;

                if (wantsWrapAround && dot < 0)
                {
                    // 如果需要环绕且第一个选项不在视野方向上，那么我们也会根据它与相反方向的匹配程度进行评分。
                    // 这么做的原因是2D层级中的导航。在这种情况下，我们希望尽可能多地在同一层级内导航。
                    score = -dot * myVector.sqrMagnitude;
                    scores.Add((sel, score));
                    continue;
                }
                // ReSharper disable once ConvertIfStatementToContinue
                if (dot <= 0)
                {
                    continue;
                }
                score = dot / myVector.sqrMagnitude;
                scores.Add((sel, score));
            }
        }

        /// <summary>
        /// 自身判断能否导航到某元素
        /// </summary>
        protected virtual bool CanNavTo(Vector3 dir, FocusElement selectable)
        {
            if (selectable == this)
            {
                return false;
            }
            // Both sides having no container counts as the same container.
            if (selectable.focusElementContainer != focusElementContainer)
            {
                return false;
            }
            if (!CheckVisibleOnly)
            {
                return true;
            }
            // Extra filter used while CheckVisibleOnly is set: the candidate's world rect must
            // overlap VisibleRect.
            return VisibleRect.Overlaps(selectable.FocusTransform.GetWorldRect());
        }

        private static Vector3 GetPointOnRectEdge(RectTransform rect, Vector2 dir)
        {
            if (rect == null)
            {
                return Vector3.zero;
            }
            // Scales the direction so its larger component is 1, which lands the point on the rect
            // border. Example: a 200x100 rect centred at the origin with dir (0.5, 0.25) becomes
            // (1, 0.5) and gives (100, 25) on the right edge; a zero direction gives the centre.
            if (dir != Vector2.zero)
            {
                dir /= Mathf.Max(Mathf.Abs(dir.x), Mathf.Abs(dir.y));
            }
            dir = rect.rect.center + Vector2.Scale(rect.rect.size, dir * 0.5f);

            return dir;
        }

        public virtual FocusElement FindFocusElementOnLeft(Vector3 dir)
        {
            // Explicit mode returns the stored link, which may be null; otherwise the search runs
            // only when the mode includes the horizontal flag.
            if (navigation.mode == Navigation.Mode.Explicit)
            {
                return navigation.selectOnLeft;
            }
            if ((navigation.mode & Navigation.Mode.Horizontal) != 0)
            {
                // The direction is rotated by this transform first, so it is given in this
                // element's local frame.
                return FindFocusElement(transform.rotation * dir);
            }
            return null;
        }

        public virtual FocusElement FindFocusElementOnRight(Vector3 dir)
        {
            if (navigation.mode == Navigation.Mode.Explicit)
            {
                return navigation.selectOnRight;
            }
            if ((navigation.mode & Navigation.Mode.Horizontal) != 0)
            {
                return FindFocusElement(transform.rotation * dir);
            }
            return null;
        }

        public virtual FocusElement FindFocusElementOnUp(Vector3 dir)
        {
            // Same pattern as left and right, but gated by the vertical flag.
            if (navigation.mode == Navigation.Mode.Explicit)
            {
                return navigation.selectOnUp;
            }
            if ((navigation.mode & Navigation.Mode.Vertical) != 0)
            {
                return FindFocusElement(transform.rotation * dir);
            }
            return null;
        }

        public virtual FocusElement FindFocusElementOnDown(Vector3 dir)
        {
            if (navigation.mode == Navigation.Mode.Explicit)
            {
                return navigation.selectOnDown;
            }
            if ((navigation.mode & Navigation.Mode.Vertical) != 0)
            {
                return FindFocusElement(transform.rotation * dir);
            }
            return null;
        }

        #endregion

        public bool TrySetFocus()
        {
            // Focus is requested through the container; without a controller container this
            // returns false and nothing changes.
            if (focusElementContainer is IFocusElementContainerController focusElementContainerController && ObjectUtility.IsNotNull(focusElementContainerController))
            {
                return focusElementContainerController.FocusTarget(this);
            }
            return false;
        }
    }
}
