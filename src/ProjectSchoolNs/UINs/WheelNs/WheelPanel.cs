/*
 * Runs a radial selection wheel over the map, either as a full circle or as a sector. Update
 * closes the wheel whenever the availability checks fail, opens it while the control key is held
 * and closes it with a trigger on release. While the wheel is open, Update maps the pointer's
 * offset from the wheel centre to an angle and a progress, and SetDir feeds the same mapping from
 * a stick direction. UpdateFocus turns angle and progress into an element index, and Focus moves
 * the highlight and the name to that element. Close(true) triggers the focused element, or the one
 * just left if that happened within toleranceTime.
 */
using System.Collections.Generic;
using FrameworkNs;
using FrameworkNs.UINs;
using ProjectSchoolNs.CursorNs;
using ProjectSchoolNs.FocusNs;
using ProjectSchoolNs.HighlightFrameNs;
using ProjectSchoolNs.UtilitiesNs;
using ProjectSchoolNs.WorldNs;
using Sirenix.OdinInspector;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityExtensions.Tween;

namespace ProjectSchoolNs.UINs.WheelNs
{
    public class WheelPanel : UIPanelBase
    {
        [SerializeField]
        private GameObject contentGo;
        [SerializeField]
        private TweenPlayer tweenPlayer;
        [SerializeField]
        private Transform lineRoot;
        [SerializeField]
        private Image linePrefab;
        [SerializeField]
        private Image progressImg;
        /// <summary>
        /// Degrees added to the pointer angle when rotating the progress ring.
        /// </summary>
        [SerializeField]
        private float progressAngleOffset;
        [SerializeField]
        private Transform arrowTrans;
        [SerializeField]
        private float arrowAngleOffset;
        [SerializeField]
        private TweenPlayer focusImgTween;
        [SerializeField]
        private Image focusImg;
        [SerializeField]
        private float focusImageBorder;
        [SerializeField]
        private RectTransform wheelTrans;
        [SerializeField]
        private TMP_Text elementNameTxt;
        [SerializeField]
        private Transform elementRoot;
        /// <summary>
        /// Sector mode spreads elements over sectorAngle degrees starting at sectorAngleOffset
        /// instead of a full circle; in this mode CanUseInKeyboard returns false.
        /// </summary>
        [SerializeField]
        private bool sector;
        [ShowIf("@sector==false")]
        [SerializeField]
        private bool clockwise;
        [SerializeField, ShowIf("@sector==true")]
        private float sectorAngle = 90;
        [SerializeField, ShowIf("@sector==true")]
        private float sectorAngleOffset = 0;

        /// <summary>
        /// Unscaled seconds after focus leaves an element during which a triggering close still
        /// fires it; for example, focus lost at 10.0 s and release at 10.2 s fires it, but release
        /// at 10.3 s does not.
        /// </summary>
        [SerializeField] private float toleranceTime = 0.25f;

        private SimpleElementContainer<Image> lines;
        private List<WheelElementUI> wheelElements = new(16);
        /// <summary>
        /// Time of the last focus change, compared with toleranceTime in Close.
        /// </summary>
        private float lastSelectTime = 0;
        private WheelElementUI lastFocusElement;
        private float selectTime = 0;
        private WheelElementUI focusElement;
        /// <summary>
        /// Degrees per element, set by UpdateElementCount; the offset below is half of it.
        /// </summary>
        private float lineElementAngle;
        private float lineElementAngleOffset;
        /// <summary>
        /// Half the width of the highlight arc, added to the full-wheel highlight rotation.
        /// </summary>
        private float focusRotOffset;
        private bool isShowContent;
        /// <summary>
        /// Largest stick progress reached since the last non-controller SetDir, which keeps the
        /// ring filled as the stick eases back.
        /// </summary>
        private float maxProgress = 0;
        /// <summary>
        /// Recomputed on every Update from CanUseInGamepad.
        /// </summary>
        private bool canUse = false;
        public bool CanUse => canUse;


        protected override void Awake()
        {
            base.Awake();
            contentGo.SetActive(false);
        }

        public void Show()
        {
            if (isShowContent)
            {
                return;
            }

            // The map selector stays disabled while the wheel is open and is re-enabled in Close.
            isShowContent = true;
            Module<MapModule>.Instance.MapSelecterSubModule.Disable(true);
            contentGo.SetActive(true);
            // Centering the cursor starts the pointer at progress 0, so nothing is focused on
            // open.
            Singleton<CursorManager>.Instance.SetToCenter();
            // Elements are rebuilt on every open, so CanDisplay changes take effect the next time
            // the wheel is shown.
            UpdateElementCount();
            // Clears any focus kept from a Close(false) and resets the ring and the arrow.
            Focus(null);
            SetDir(Vector2.zero, false);
            TweenUtil.PlayForwardFromStart(tweenPlayer);
        }

        public void Close(bool trigger)
        {
            if (!isShowContent)
            {
                return;
            }

            isShowContent = false;
            Module<MapModule>.Instance.MapSelecterSubModule.Enable();
            contentGo.SetActive(false);
            // The focus tween is rewound to its start so the next focus replays it.
            if (focusImgTween)
            {
                TweenUtil.PlayBackwardFromEnd(focusImgTween);
                focusImgTween.normalizedTime = 0;
            }

            // Without a trigger the focus fields are kept; the next Show's Focus(null) is what
            // makes that element lose focus.
            if (!trigger)
            {
                return;
            }


            // The highlight frame is cleared first, then the element triggers and loses focus.
            if (focusElement)
            {
                if (focusElement.TryGetComponent(out IHighlightFrameTarget target))
                {
                    HighlightUtility.CleanHeightLightFrame(target);
                }

                focusElement.Trigger();
                focusElement.LostFocus();
            }
            else if (lastFocusElement && Time.unscaledTime - lastSelectTime <= toleranceTime)
            {
                if (lastFocusElement.TryGetComponent(out IHighlightFrameTarget target))
                {
                    HighlightUtility.CleanHeightLightFrame(target);
                }

                lastFocusElement.Trigger();
                lastFocusElement.LostFocus();
            }

            // Cleared so the next open starts with no element.
            focusElement = null;
            lastFocusElement = null;
        }

        private void Update()
        {
            // Losing availability closes an open wheel without triggering.
            canUse = CanUseInGamepad();
            if (!canUse && isShowContent)
            {
                Close(false);
            }
            // In focus mode, or while unavailable, both pointer tracking and key handling stop.
            if (Singleton<FocusManager>.Instance.IsFocusMode||!canUse)
            {
                return;
            }

            if (isShowContent)
            {
                Vector2 mousePos = Module<InputModule>.Instance.MousePosition;
                // Moves the pointer into wheel space; progress is the distance over the progress
                // image width, so a width of 200 with the pointer 250 units away gives 1.25,
                // enough to focus.
                Vector3 localPos = wheelTrans.InverseTransformPoint(mousePos);
                float maxProgress = progressImg.rectTransform.sizeDelta.x;
                float progress = Vector2.Distance(Vector2.zero, localPos) / maxProgress;
                UpdateFocus(localPos, progress);
            }

            // Hold the key to open and release it to trigger; if keyboard use becomes unavailable,
            // an open wheel closes without triggering.
            if (CanUseInKeyboard())
            {
                if (!isShowContent && Module<InputModule>.Instance.IsPressControl)
                {
                    Show();
                }
                else if (isShowContent && !Module<InputModule>.Instance.IsPressControl)
                {
                    Close(true);
                }
            }
            else
            {
                if (isShowContent)
                {
                    Close(false);
                }
            }
        }

        private bool CanUseInGamepad()
        {
            // Every check must pass: no loading or archive processing, the map shown, the top bar
            // in its active main state, and no background state.
            if (Singleton<GameLoadingManager>.Instance.IsLoadingOrProcessArchive)
            {
                return false;
            }

            //地图关闭时使用轮盘，会导致地图打开，所以加了这个判断。
            if (!Module<MapModule>.Instance.IsShowMap)
            {
                return false;
            }

            //在顶部栏顶层，才能使用按键打开轮盘
            if (UI_Main.Instance.UITopSSM.currentState != UI_Main.Instance.UITopSSM.TopMainState)
            {
                return false;
            }

            if (!UI_Main.Instance.UITopSSM.TopMainState.isActiveAndEnabled)
            {
                return false;
            }

            if (SingletonMonoBehaviour<BackGroundManager>.Instance.IsInState)
            {
                return false;
            }

            return true;
        }

        private bool CanUseInKeyboard()
        {
            //还有页面打开，不能使用轮盘
            if (UI_Main.Instance.stateCount > 0)
                return false;
            if (Singleton<UIManager>.Instance.HasMessageBox)
                return false;

            // A sector wheel is never opened by the control key in Update.
            if (sector)
            {
                return false;
            }


            return true;
        }

        public void SetDir(Vector2 dir, bool isControllerTrigger)
        {
            // A length of 0.5 counts as full progress; for example, (0.3, 0.4) has length 0.5 and
            // gives 1.
            float progress = Vector2.Distance(Vector2.zero, dir) / 0.5f;
            if (isControllerTrigger)
            {
                // Easing the stick below full progress while an element is focused closes the
                // wheel and triggers that element.
                if (focusElement != null && progress < 1)
                {
                    Close(true);
                    return;
                }
                else
                {
                    // Otherwise progress holds at the highest value reached, so the ring stays
                    // filled.
                    maxProgress = Mathf.Max(maxProgress, progress);
                    progress = Mathf.Max(maxProgress, progress);
                }
            }
            else
            {
                // Non-controller input keeps no memory and resets the maximum to the current
                // value.
                maxProgress = progress;
            }

            UpdateFocus(dir, progress);
        }

        private void UpdateFocus(Vector2 dir, float progress)
        {
            progressImg.fillAmount = Mathf.Clamp01(progress);
            // Signed degrees from up, positive counter-clockwise, in the range -180 to 180.
            float progressAngle = Vector2.SignedAngle(Vector2.up, dir);
            progressImg.transform.localRotation = Quaternion.Euler(0, 0, progressAngleOffset + progressAngle);
            if (sector)
            {
                // Degrees of slack allowed outside the sector before focus is dropped.
                float offset = 10;
                // Clockwise mode mirrors the sector onto negative angles.
                float sectorMin = clockwise ? -sectorAngleOffset : sectorAngleOffset;
                float sectorMax = clockwise ? -(sectorAngle + sectorAngleOffset) : (sectorAngle + sectorAngleOffset);
                float handleAngle = Mathf.Clamp(progressAngle, sectorMin, sectorMax);
                handleAngle += clockwise ? -arrowAngleOffset : arrowAngleOffset;
                arrowTrans.localRotation = Quaternion.Euler(0, 0, handleAngle);
                // Example, counter-clockwise with sectorAngle 90 and offset 0: min 0, max 90; an
                // angle of -5 is still within the slack, while -15 hides the arrow and clears
                // focus.
                if ((clockwise && (progressAngle > (sectorMin + offset) || progressAngle < (sectorMax - offset))) ||
                    (!clockwise && (progressAngle < (sectorMin - offset) || progressAngle > (sectorMax + offset))))
                {
                    arrowTrans.gameObject.SetActive(false);
                    Focus(null);
                }
                else
                {
                    if (progress >= 1 && wheelElements.Count > 0)
                    {
                        arrowTrans.gameObject.SetActive(true);
                        // Example: with 3 elements, an angle of 45 gives 45/90 × 3 = 1.5, so
                        // element 1; an angle of -5 clamps to 0, so element 0.
                        int index = Mathf.FloorToInt(Mathf.Clamp01((progressAngle - sectorMin) / (sectorMax - sectorMin)) * wheelElements.Count);
                        index = Mathf.Clamp( index, 0, wheelElements.Count - 1);
                        Focus(wheelElements[index]);
                        return;
                    }
                    else
                    {
                        // Below full progress the arrow shows past 10%, but nothing is focused.
                        arrowTrans.gameObject.SetActive(progress > 0.1f);
                    }

                    Focus(null);
                }
            }
            else
            {
                arrowTrans.localRotation = Quaternion.Euler(0, 0, arrowAngleOffset + progressAngle);
                if (progressAngle < 0)
                {
                    // Maps the angle into 0 to 360 so the index math never sees negatives.
                    progressAngle += 360;
                }

                if (progress >= 1 && wheelElements.Count > 0)
                {
                    arrowTrans.gameObject.SetActive(true);
                    // Shifting by half a slice centres element 0 on up; with 4 elements a pointer
                    // at 320° becomes 365 % 360 = 5, so element 0, and 90° (left) becomes 135, so
                    // element 1.
                    progressAngle += lineElementAngleOffset;
                    progressAngle %= 360;
                    var index = Mathf.FloorToInt(progressAngle / lineElementAngle);
                    index = Mathf.Clamp(index, 0, wheelElements.Count - 1);
                    Focus(wheelElements[index]);
                    return;
                }
                else
                {
                    arrowTrans.gameObject.SetActive(progress > 0.1f);
                }

                Focus(null);
            }
        }

        private void UpdateElementCount()
        {
            wheelElements.Clear();
            // Inactive children are included, and outside play mode every element is shown.
            foreach (WheelElementUI element in elementRoot.GetComponentsInChildren<WheelElementUI>(true))
            {
                if (!Application.isPlaying || element.CanDisplay())
                {
                    element.gameObject.SetActive(true);
                    wheelElements.Add(element);
                }
                else
                {
                    element.gameObject.SetActive(false);
                }
            }

            float sectorAngle = sector ? this.sectorAngle : 360;
            // With no elements, the later Count > 0 checks keep anything from being focused.
            lineElementAngle = sectorAngle / wheelElements.Count;
            lineElementAngleOffset = lineElementAngle / 2;
            // The line container is created once and reused on later opens.
            lines ??= new(linePrefab, lineRoot);
           
            using (SimpleElementContainer<Image>.InitElementScope elements = lines.InitVisibleElementByScope())
            {
                // A sector needs one divider fewer than it has elements, because its outer edges
                // get none; a full circle needs one divider per boundary.
                int elementCount = sector ? wheelElements.Count - 1 : wheelElements.Count;
                for (int i = 0; i < elementCount; i++)
                {
                    Image lineImg = elements.TakeOne();
                    float angle;
                    //如果是扇形的情况，需要手动校正扇形边线（扇形边线跟反激区域的扇叶不在一个角度，需要这个偏移才能对准）
                    if (sector)
                    {
                        // Example: a 90° sector with 3 elements and offset 0 places lines at 30
                        // and 60, or at -30 and -60 when clockwise.
                        angle = (i +1) * lineElementAngle;
                        if (clockwise)
                        {
                            angle *= -1;
                        }
                        angle += clockwise ? -sectorAngleOffset : sectorAngleOffset;
                        
                    }
                    //针对轮盘的情况。按照元素总数,均布角度
                    else
                    {
                        // Example: 4 elements give lines at 45, 135, 225 and 315, the edges of
                        // slices centred on 0, 90, 180 and 270.
                        angle = i * lineElementAngle + lineElementAngleOffset;
                    }
                    lineImg.transform.localRotation = Quaternion.Euler(0, 0, angle);
                }

                // Equals (slice − 2 × border) / 360; for example, 4 elements with a border of 5
                // fill 80/360 ≈ 0.22 of the circle.
                focusImg.fillAmount = ((lineElementAngle - focusImageBorder * 2) / sectorAngle) * (sectorAngle / 360);
                // Same example: (90 − 10) × 0.5 = 40.
                focusRotOffset = (lineElementAngle - focusImageBorder * 2) * 0.5f;
            }
        }

        private void Focus(WheelElementUI element)
        {
            // Returning early on the same element keeps per-frame updates from re-raising focus
            // events.
            if (focusElement == element)
            {
                return;
            }

            lastSelectTime = Time.unscaledTime;
            // The previous element is remembered with the time, so Close can still trigger it
            // within toleranceTime.
            lastFocusElement = focusElement;
            if (focusElement)
            {
                focusElement.LostFocus();
            }

            focusElement = element;
            selectTime = Time.unscaledTime;
            if (focusElement)
            {
                // The highlight tween plays in only when focus arrives from no element; moving
                // between elements keeps it shown.
                if (!lastFocusElement && focusImgTween)
                {
                    TweenUtil.PlayForwardFromStart(focusImgTween);
                }

                int index = wheelElements.IndexOf(element);
                float angle;
                if (sector)
                {
                    // Example: a 90° sector with 3 elements and index 1 gives 60, or −60 + 30 =
                    // −30 when clockwise.
                    angle = (index + 1) * lineElementAngle;
                    if (clockwise)
                    {
                        angle *= -1;
                        angle += lineElementAngle;
                    }
                    angle += clockwise ? -sectorAngleOffset : sectorAngleOffset;
                }
                else
                {
                    // Example: 4 elements with a border of 5 and index 1 give 90 + 40 = 130.
                    angle = index * lineElementAngle + focusRotOffset;
                }
                focusImg.transform.localRotation = Quaternion.Euler(0, 0, angle);
                focusElement.Focus();
                if (elementNameTxt)
                {
                    elementNameTxt.text = focusElement.GetName();
                }
            }
            else
            {
                // Clearing focus plays the highlight out and empties the name text.
                if (focusImgTween)
                {
                    TweenUtil.PlayBackwardFromEnd(focusImgTween);
                }

                if (elementNameTxt)
                {
                    elementNameTxt.text = null;
                }
            }
        }
    }
}
