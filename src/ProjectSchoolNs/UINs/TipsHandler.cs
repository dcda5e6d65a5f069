/*
 * Each frame, picks the object whose tooltip should show: under gamepad input, the focused
 * element; otherwise, the topmost UI hit under the mouse. The tooltip appears once that candidate
 * has stayed the same for ShowTipsOverTime seconds of unscaled time. Update first updates the
 * candidate. If a tooltip is open and the candidate changed or the source marked itself dirty, the
 * source's DestoryTipsData removes it. After the delay, the source supplies a GameObject, which is
 * parented under tipsRoot and positioned: with AdaptiveRectTransform in focus mode, otherwise by
 * pivot. AllowShowTips is an overridable flag, and switching it to false closes the open tooltip.
 * currentTipsable and tipsObject are set and cleared together.
 */
using System.Collections.Generic;
using FrameworkNs;
using ProjectSchoolNs.FocusNs;
using ProjectSchoolNs.InputNs;
using FrameworkNs.UtilitiesNs;
using UnityEngine;
using UnityEngine.EventSystems;

namespace ProjectSchoolNs.UINs
{
    public class TipsHandler : MonoBehaviour
    {
        /// <summary>
        /// Hover delay in seconds before a candidate's tooltip is requested.
        /// </summary>
        [SerializeField]
        private float ShowTipsOverTime;
        [SerializeField]
        private Transform tipsRoot;

        public Transform TipsRoot => tipsRoot;

        /// <summary>
        /// Unscaled time spent on the current candidate. It is reset to 0 whenever the candidate
        /// changes.
        /// </summary>
        private float overTime;
        /// <summary>
        /// Reused for GetComponents so the per-frame lookups do not allocate new lists.
        /// </summary>
        private readonly List<I_Tipsable> tempBuffer = new List<I_Tipsable>();

        /// <summary>
        /// Defaults to true. Components such as VisibleTipsControl register overrides while
        /// enabled.
        /// </summary>
        public IOverridableProperty<bool> AllowShowTips { get; } = new OneOverridableProperty<bool>(true);

        private readonly List<RaycastResult> list = new List<RaycastResult>();

        private PointerEventData pointerEventData;

        /// <summary>
        /// The source whose tooltip was last requested, as opposed to nextTipsable, which is this
        /// frame's candidate.
        /// </summary>
        private I_Tipsable currentTipsable;
        private I_Tipsable nextTipsable;
        
        private GameObject tipsObject;
        private Vector3 currentTipsablePos;
        private Vector3 nextTipsablePos;

        /// <summary>
        /// True as soon as a candidate exists, even before the hover delay has passed.
        /// </summary>
        public bool CanShowTips => nextTipsable != null;

        private void Awake()
        {
            this.AllowShowTips.OnValueChanged += this.OnAllowShowTipsChanged;
        }

        private void OnEnable()
        {
            // One PointerEventData bound to the current EventSystem is reused for every mouse
            // raycast.
            pointerEventData = new PointerEventData(EventSystem.current);
        }

        private void OnDestroy()
        {
            this.AllowShowTips.OnValueChanged -= this.OnAllowShowTipsChanged;
        }

        private void OnAllowShowTipsChanged(bool value)
        {
            // Only the switch to false acts here. On true, Update can simply show tips again.
            if (value)
            {
                return;
            }

            if (this.tipsObject == null)
            {
                return;
            }

            this.currentTipsable.DestoryTipsData(this.tipsObject);
            this.currentTipsable = null;
            this.tipsObject = null;
        }

        private void UpdateNextTipsable()
        {
            I_Tipsable lastTipsable = this.nextTipsable;
            if (InputUtil.IsGamepad(Singleton<FocusManager>.Instance.InputDeviceType))
            {
                this.TryGetTipsableFromFocusElement(out this.nextTipsable, out this.nextTipsablePos);
            }
            else
            {
                this.TryGetTipsableFromMousePosition(out this.nextTipsable, out this.nextTipsablePos);
            }
            // `!behaviour` catches destroyed Unity objects whose C# reference is still non-null.
            // Inactive or disabled sources also count as no candidate.
            if (this.nextTipsable is Behaviour behaviour && (!behaviour || !behaviour.isActiveAndEnabled))
            {
                this.nextTipsable = null;
            }
            if (lastTipsable != this.nextTipsable)
            {
                this.overTime = 0;
            }
        }

        void Update()
        {
            UpdateNextTipsable();
            // The candidate is still tracked while tips are disallowed, so a change resets the
            // delay, but the timer does not advance.
            if (!this.AllowShowTips.Value)
            {
                return;
            }

            if (this.tipsObject)
            {
                // Closes when the pointer moved to another source or to none, or when the source
                // set IsTipsDirty to ask for a redraw.
                if (this.currentTipsable != this.nextTipsable || this.currentTipsable.IsTipsDirty)
                {
                    this.currentTipsable.IsTipsDirty = false;
                    this.currentTipsable.DestoryTipsData(this.tipsObject);
                    this.currentTipsable = null;
                    this.tipsObject = null;
                }
            }
            // Nothing to do when the shown source is still the candidate, including when both are
            // null.
            if (this.currentTipsable == this.nextTipsable)
            {
                return;
            }
            // Example: with a delay of 0.5 at 60 fps, overTime grows by about 0.0167 per frame and
            // reaches 0.5 after about 30 frames. The tooltip is requested on the frame after that.
            if (this.overTime < ShowTipsOverTime)
            {
                this.overTime += Time.unscaledDeltaTime;
                return;
            }

            this.currentTipsable = this.nextTipsable;
            this.currentTipsablePos = this.nextTipsablePos;
            // Reached when the candidate became null while no tooltip object existed. Only the
            // current reference is cleared.
            if (this.currentTipsable == null)
            {
                return;
            }
            // The root is moved to the source position and raised to the last sibling so the
            // tooltip draws above its siblings.
            this.tipsRoot.position = this.currentTipsablePos;
            this.tipsRoot.SetAsLastSibling();
            this.tipsRoot.transform.SetAsLastSibling();
            this.tipsObject = this.currentTipsable.GetTipsData();
            // When the source returns no object, currentTipsable stays set. Update then stops at
            // the equality check and does not ask again until the candidate changes.
            if (this.tipsObject == null)
            {
                return;
            }
            // Clearing the flag on show means only later changes close the tooltip.
            this.currentTipsable.IsTipsDirty = false;
            this.tipsObject.transform.SetParent(this.tipsRoot);
            this.tipsObject.transform.localPosition = Vector3.zero;

            var rt = this.tipsObject.GetComponent<RectTransform>();
            if (rt == null)
            {
                rt = this.tipsObject.AddComponent<RectTransform>();
                Debug.Log("没有rt" + this.tipsObject.name);
            }

            var tipsCanvasGroup = this.tipsObject.GetOrAddComponent<CanvasGroup>();
            // The tooltip must not catch raycasts. Otherwise the mouse raycast would hit it first,
            // the candidate would change, and the tooltip would close.
            tipsCanvasGroup.blocksRaycasts = false;
            
            // In focus mode, an AdaptiveRectTransform with All_Best checking is added if missing
            // and the pivot is centred. The tooltip is anchored to the source's RectTransform when
            // the free cursor is hidden, and to the stored position otherwise.
            if (Singleton<FocusManager>.Instance.IsFocusMode)
            {
                if (!rt.TryGetComponent<AdaptiveRectTransform>(out var adaptiveRect))
                {
                    adaptiveRect = rt.gameObject.AddComponent<AdaptiveRectTransform>();
                    adaptiveRect.SetCheckMode(AdaptiveRectTransform.CheckMode.All_Best);
                }

                rt.pivot = Vector2.one * 0.5f;

                if (!Singleton<FocusManager>.Instance.FocusCursorUI.FreeFocusCursorControl.Visible)
                {
                    if (this.currentTipsable is Behaviour currentBehaviour)
                    {
                        if (currentBehaviour.transform is RectTransform sourceRect)
                        {
                            adaptiveRect.SetTargetByDefault(sourceRect);
                            return;
                        }
                    }
                }
                
                adaptiveRect.SetTargetByDefault(this.currentTipsablePos);
                return;
            }
            
            // Outside focus mode, an existing AdaptiveRectTransform places the tooltip. Otherwise
            // the pivot and offset from dirCecker.GetPivotFromPos are applied to the centred
            // position.
            if (rt.TryGetComponent<AdaptiveRectTransform>(out var rt1))
            {
                rt1.SetTargetByDefault(this.currentTipsablePos);
            }
            else
            {
                var (pivot, position) = dirCecker.GetPivotFromPos(this.currentTipsablePos);

                rt.pivot = pivot;
                rt.position += new Vector3(position.x, position.y);
            }
        }

        /// <summary>
        /// Raycasts all UI at the mouse position and inspects only the first hit. The first
        /// I_Tipsable component on it with Tipsable true wins. pos is the mouse position even when
        /// nothing is found.
        /// </summary>
        private bool TryGetTipsableFromMousePosition(out I_Tipsable tipsable, out Vector3 pos)
        {
            var mousePos = Module<InputModule>.Instance.MousePosition;
            pos = mousePos;

            list.Clear();
            pointerEventData.pressPosition = mousePos;
            pointerEventData.position = mousePos;

            EventSystem.current.RaycastAll(pointerEventData, this.list);

            if (this.list.Count > 0)
            {
                tempBuffer.Clear();
                var go = this.list[0].gameObject;
                go.GetComponents(tempBuffer);

                foreach (var component in tempBuffer)
                {
                    if (component is null || !component.Tipsable)
                    {
                        continue;
                    }
                    tipsable = component;
                    return true;
                }
            }

            tipsable = null;
            return false;
        }
        
        /// <summary>
        /// The free cursor's focused object is used first, but the FocusManager's current focus
        /// object replaces it whenever it exists. An ITipsableProvider on the target is asked
        /// first: an allowed tipsable is used; otherwise BreakOtherComponents stops the search. The
        /// object's own I_Tipsable components are checked only after that. The position is the free
        /// cursor position when that cursor is visible, and the target's world position otherwise.
        /// </summary>
        private bool TryGetTipsableFromFocusElement(out I_Tipsable tipsable, out Vector3 pos)
        {
            tipsable = null;
            pos = Vector3.zero;

            GameObject targetGameObject = null;
            if (Singleton<FocusManager>.Instance.FocusCursorUI.FreeFocusCursorControl.Visible)
            {
                targetGameObject = Singleton<FocusManager>.Instance.FocusCursorUI.FreeFocusCursorControl.CurrentFocusedGameObject;
            }

            if (Singleton<FocusManager>.Instance.CurrentFocusGameObject)
            {
                targetGameObject = Singleton<FocusManager>.Instance.CurrentFocusGameObject;
            }

            if (targetGameObject == null)
            {
                return false;
            }

            if (targetGameObject.GetComponent<ITipsableProvider>() is { } provider)
            {
                var i_tipsable = provider.GetTipsable();
                if (i_tipsable is { Tipsable: true })
                {
                    pos = Singleton<FocusManager>.Instance.FocusCursorUI.FreeFocusCursorControl.Visible ? (Vector3)Singleton<FocusManager>.Instance.FocusCursorUI.FreeFocusCursorControl.CorsorPos : targetGameObject.transform.position;
                    tipsable = i_tipsable;
                    return true;
                }

                if (provider.BreakOtherComponents)
                {
                    return false;
                }
                
                
            }
            
            targetGameObject.GetComponents(tempBuffer);

            for (var i = 0; i < this.tempBuffer.Count; i++)
            {
                var component = this.tempBuffer[i];
                if (component is null || !component.Tipsable)
                {
                    continue;
                }
                if (Singleton<FocusManager>.Instance.FocusCursorUI.FreeFocusCursorControl.Visible)
                {
                    pos = Singleton<FocusManager>.Instance.FocusCursorUI.FreeFocusCursorControl.CorsorPos;
                }
                else
                {
                    pos = targetGameObject.transform.position;
                }
                tipsable = component;
                return true;
            }
            return false;
        }
        

        /// <summary>
        /// Closes the open tooltip through its source and clears both references. The candidate and
        /// the hover timer are left as they are.
        /// </summary>
        public void CloseTips()
        {
            if (this.tipsObject)
            {
                this.currentTipsable.DestoryTipsData(this.tipsObject);
                this.tipsObject = null;
                this.currentTipsable = null;
            }
        }
    }
}
