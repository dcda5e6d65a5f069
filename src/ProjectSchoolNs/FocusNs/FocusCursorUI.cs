/*
 * Chooses which cursor mode component is shown, keeps it aimed at the current focus element, and
 * gives the free focus cursor to the last registered user. RefreshCursor is the one decision
 * point, rerun on mode changes, focus changes, loading state changes and when the focused element
 * disappears. It hides the previous mode component, then shows the new one only when a mode, an
 * element and a non-loading state all hold. When the last user in the free focus list unregisters,
 * the cursor passes to the user before it.
 */
using System.Collections.Generic;
using ProjectSchoolNs.AudioNs;
using ProjectSchoolNs.InputNs.ActionBindNs;
using ProjectSchoolNs.UtilitiesNs;
using UnityEngine;
using FrameworkNs;

namespace ProjectSchoolNs.FocusNs
{
    public class FocusCursorUI : MonoBehaviour
    {
        [SerializeField]
        private AreaFocusCursorModeUI areaFocusCursorModeUI;

        [SerializeField]
        private PointFocusCursorModeUI pointFocusCursorModeUI;

        [SerializeField]
        private FreeFocusCursorControl freeFocusCursorControl;

        [SerializeField]
        private MapFocusCursorControl mapFocusCursorControl;

        /// <summary>
        /// Ordered free focus users, where the last entry owns the free cursor. RegisterFreeFocus
        /// skips duplicates, so a user appears at most once.
        /// </summary>
        private List<IFreeFocusUser> freeFocusUsers = new List<IFreeFocusUser>();

        private FocusCursorModeUI currentFocusCursorModeUI;

        private FocusCursorMode cursorMode;

        private FocusElement focusElement;
        private FocusElementContainer focusElementContainer;
        /// <summary>
        /// True while a mode component is showing a focus. Update only watches the focused element
        /// while this is set.
        /// </summary>
        private bool showFocus;

        public FreeFocusCursorControl FreeFocusCursorControl => freeFocusCursorControl;

        public MapFocusCursorControl MapFocusCursorControl => mapFocusCursorControl;

        /// <summary>
        /// Every cursor starts hidden, and RefreshCursor shows the right one once a mode and a
        /// focus arrive.
        /// </summary>
        private void Awake()
        {
            areaFocusCursorModeUI.SetVisible(false);
            pointFocusCursorModeUI.SetVisible(false);
            freeFocusCursorControl.SetVisible(false);
            mapFocusCursorControl.SetVisible(false);
            Singleton<GameLoadingManager>.Instance.OnLoadingStateChanged += OnLoadingStateChanged;
        }

        private void OnDestroy()
        {
            Singleton<GameLoadingManager>.Instance.OnLoadingStateChanged -= OnLoadingStateChanged;
        }

        private void OnLoadingStateChanged(object sender, GameLoadingEventArgs e)
        {
            RefreshCursor();
        }

        public void SetMode(FocusCursorMode cursorMode)
        {
            this.cursorMode = cursorMode;
            RefreshCursor();
        }

        public void SetFocus(FocusTargetContext focusTargetContext)
        {
            focusElementContainer = focusTargetContext.FocusElementContainer;
            focusElement = focusTargetContext.RootFocusElement;
            RefreshCursor();
        }

        public void UnableToFocus(Vector2 dir)
        {
            if (currentFocusCursorModeUI)
            {
                currentFocusCursorModeUI.UnableToFocus(dir);
            }
        }

        public void BreakUnableEffect()
        {
            if (currentFocusCursorModeUI)
            {
                currentFocusCursorModeUI.BreakUnableEffect();
            }
        }

        /// <summary>
        /// Returns this component's free cursor through the ref parameter. A user registered again
        /// keeps its place in the list, so the cursor goes to whichever user is last.
        /// </summary>
        public void RegisterFreeFocus(IFreeFocusUser user, ref FreeFocusCursorControl freeFocusCursorControl)
        {
            freeFocusCursorControl = FreeFocusCursorControl;
            bool alreadyAdd = false;
            for (int i = 0; i < freeFocusUsers.Count; i++)
            {
                if (freeFocusUsers[i] == user)
                {
                    alreadyAdd = true;
                    break;
                }
            }

            if (!alreadyAdd)
            {
                freeFocusUsers.Add(user);
            }

            var countToUse = freeFocusUsers.Count - 1;
            var useUser = freeFocusUsers[countToUse];
            EnableFreeFocus(useUser);
        }
        
        /// <summary>
        /// Clears the caller's ref even when the list is empty or the user was never registered.
        /// Afterwards the cursor goes to the new last entry, or is hidden if none remain.
        /// </summary>
        public void UnregisterFreeFocus(IFreeFocusUser user, ref FreeFocusCursorControl freeFocusCursorControl)
        {
            freeFocusCursorControl = null;
            if (freeFocusUsers.Count <= 0)
            {
                return;
            }

            // The i-- after RemoveAt re-checks the slot that now holds the next element, so every
            // matching entry is removed.
            for (int i = 0; i < freeFocusUsers.Count; i++)
            {
                if (freeFocusUsers[i] == user)
                {
                    freeFocusUsers.RemoveAt(i);
                    i--;
                }
            }

            if (freeFocusUsers.Count <= 0)
            {
                DisableFreeFocus();
            }
            else
            {
                var countToUse = freeFocusUsers.Count - 1;
                var useUser = freeFocusUsers[countToUse];
                EnableFreeFocus(useUser);
            }
        }
        
        public void EnableFreeFocus(IFreeFocusUser freeFocusUser)
        {
            freeFocusCursorControl.SetVisible(true);
            freeFocusCursorControl.SetFreeFocusUser(freeFocusUser);
        }
        
        public void DisableFreeFocus()
        {
            freeFocusCursorControl.SetVisible(false);
        }

        private void Update()
        {
            if (!showFocus)
            {
                return;
            }

            // A focused element that was destroyed, lost its FocusTransform or was deactivated is
            // dropped, and RefreshCursor then hides the cursor.
            if (!focusElement || focusElement.FocusTransform == null || !focusElement.FocusTransform.gameObject.activeInHierarchy)
            {
                focusElement = null;
                RefreshCursor();
            }
        }

        private void RefreshCursor()
        {
            FocusCursorModeUI tcc = cursorMode switch
            {
                FocusCursorMode.Area => areaFocusCursorModeUI,
                FocusCursorMode.Point => pointFocusCursorModeUI,
                _ => null,
            };
            // The old component is hidden before the switch, so changing modes leaves only the new
            // one able to show. A mode other than Area or Point yields null, and nothing is shown.
            if (tcc != currentFocusCursorModeUI)
            {
                if (currentFocusCursorModeUI)
                {
                    currentFocusCursorModeUI.SetVisible(false);
                }
            }

            this.currentFocusCursorModeUI = tcc;

            if (this.currentFocusCursorModeUI == null)
            {
                showFocus = false;
                return;
            }

            if (focusElement == null)
            {
                showFocus = false;
                currentFocusCursorModeUI.SetVisible(false);
                return;
            }

            // While loading, the cursor stays hidden. The loading state change event reruns this
            // method afterwards to show it again.
            if (Singleton<GameLoadingManager>.Instance.IsLoadingOrProcessArchive)
            {
                //加载器内有界面初次生成的异步流程,并且可能提前销毁
                showFocus = false;
                currentFocusCursorModeUI.SetVisible(false);
                return;
            }

            showFocus = true;
            currentFocusCursorModeUI.SetVisible(true);
            currentFocusCursorModeUI.SetFocus(focusElementContainer,focusElement);
        }
    }
}
