/*
 * Drives the floor selector: the up and down buttons step the current floor of the map's
 * FloorViewSubModule, and a label shows that floor counted from 1. Each button's tooltip text
 * depends on whether focus mode is on. The floor view is cached in Awake. OnEnable subscribes to
 * floor and language changes and refreshes at once, and OnDisable removes both handlers. RefreshUI
 * disables the down button at floor 0 and the up button at the top floor. Start wires the buttons
 * and calls SetDownFloor once.
 */
using Zennerix;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using FrameworkNs;
using ProjectSchoolNs;
using ProjectSchoolNs.FocusNs;
using ProjectSchoolNs.WorldNs;

namespace ProjectSchoolNs
{
    /// <summary>
    /// 控制UI面板的楼层切换
    /// </summary>
    public class FloorControl : MonoBehaviour
    {
        [SerializeField]
        private Button UpFloorButton;

        [SerializeField]
        private Button DownFloorButton;

        [SerializeField]
        private TipsBlock UpFloorTips, DownFloorTips;

        [SerializeField]
        private TextMeshProUGUI floorText;

        private FloorViewSubModule floorViewMannager;

        private void Awake()
        {
            // Cached here because OnEnable, which runs next, uses it for the subscription and for
            // RefreshUI.
            floorViewMannager = Module<MapModule>.Instance.FloorViewSubModule;
            // The tips content is produced by these methods when the TipsBlock asks for it, so the
            // focus-mode check happens at that moment.
            UpFloorTips.getTipsObject = GetUpFloorTips;
            DownFloorTips.getTipsObject = GetDownFloorTips;
        }

        private GameObject GetDownFloorTips()
        {
            string contect = null;
            // Focus mode selects a separate localized key from the normal one for the same
            // shortcut tip.
            if (Singleton<FocusManager>.Instance.IsFocusMode)
            {
                contect = Framework.I18nMgr.GetText("key下楼快捷键gamepad", "下一层楼\n快捷键：[KeyIcon:DPad_Down]");
            }
            else
            {
                contect = Framework.I18nMgr.GetText("key下楼快捷键", "下一层楼\n快捷键：[Input:Display,1504]");
            }
            return TipsUtility.GetTextTips(contect.TextProcess());
        }

        private GameObject GetUpFloorTips()
        {
            string contect = null;
            // Mirrors GetDownFloorTips, with the up-floor keys.
            if (Singleton<FocusManager>.Instance.IsFocusMode)
            {
                contect = Framework.I18nMgr.GetText("key上楼快捷键gamepad", "上一层楼\n快捷键：[KeyIcon:DPad_Up]");
            }
            else
            {
                contect = Framework.I18nMgr.GetText("key上楼快捷键", "上一层楼\n快捷键：[Input:Display,1503]");
            }
            return TipsUtility.GetTextTips(contect.TextProcess());
        }

        void OnEnable()
        {
            floorViewMannager.OnCurrentFloorChangeDelegate += FloorViewMannager_OnCurrentFloorChangeDelegate;
            Framework.I18nMgr.OnLanguageChanged += I18nMgrOnOnLanguageChanged;
            // Refreshes at once, because floor or language changes made while disabled were not
            // received.
            RefreshUI();
        }

        private void I18nMgrOnOnLanguageChanged(FrameworkNs.LocalizationNs.Language language)
        {
            RefreshUI();
        }

        private void OnDisable()
        {
            floorViewMannager.OnCurrentFloorChangeDelegate -= FloorViewMannager_OnCurrentFloorChangeDelegate;
            Framework.I18nMgr.OnLanguageChanged -= I18nMgrOnOnLanguageChanged;

        }

        /// <summary>
        /// 当前楼层信息变更
        /// </summary>
        private void FloorViewMannager_OnCurrentFloorChangeDelegate(int currentfloor)
        {
            RefreshUI();
        }

        private void RefreshUI()
        {
            var f = floorViewMannager.CurrentFloor;
            // The floor is stored counting from 0 and shown counting from 1, so floor 2 displays
            // as 3.
            floorText.text = $"{f + 1}<size=16>{Framework.I18nMgr.GetText("楼")}</size>";
            if (f <= 0)
            {
                DownFloorButton.interactable = false;
            }
            else
            {
                DownFloorButton.interactable = true;
            }
            // The top floor is mapSize.y - 1. With no map module or map data the height falls back
            // to 7, so floor 6 is the top.
            if (f >= (Module<MapModule>.Instance?.MapData?.mapSize.y ?? 7) - 1)
            {
                UpFloorButton.interactable = false;
            }
            else
            {
                UpFloorButton.interactable = true;
            }

        }

        void Start()
        {
            UpFloorButton.onClick.AddListener(SetUpFloor);
            DownFloorButton.onClick.AddListener(SetDownFloor);
            // Runs once at startup and moves the view one floor below its current floor, then
            // shows the floor tips.
            SetDownFloor();
        }

        public void SetUpFloor()
        {
            // No range check is made here; the button states set in RefreshUI are what stop clicks
            // at floor 0 and at the top floor.
            floorViewMannager.SetCurrentFloor(floorViewMannager.CurrentFloor + 1);
            floorViewMannager.ShowFloorTips();
        }

        public void SetDownFloor()
        {
            floorViewMannager.SetCurrentFloor(floorViewMannager.CurrentFloor - 1);
            floorViewMannager.ShowFloorTips();
        }
    }
}
