/*
 * Bottom-right toolbar for the delete, wall display, scenery, third-person and settings buttons.
 * Awake wires each button that is assigned. While enabled, the panel follows the wall display mode
 * to pick the wall icon and the delete lock to show or hide the delete button, applying both once
 * on enable. The wall button also supplies a tooltip naming the current mode.
 */
using FrameworkNs;
using ProjectSchoolNs.BuildNs;
using ProjectSchoolNs.FocusNs;
using ProjectSchoolNs.WorldNs;
using UnityEngine;
using UnityEngine.UI;

namespace ProjectSchoolNs.UINs
{
    public class RightBottomPanel : UIPanelBase
    {
        [SerializeField]
        private Button deleteBtn;
        [SerializeField]
        private CButton wallBtn;
        [SerializeField]
        private Button sceneryBtn;
        [SerializeField]
        private Button thirdPersonBtn;
        [SerializeField]
        private Button settingBtn;

        [SerializeField]
        private Sprite[] wallTypeSprite;
        private void Awake()
        {
            // Each button reference is optional; an unassigned button is simply not wired.
            if (deleteBtn)
            {
                deleteBtn.onClick.AddListener(OnClickDeleteBtn);
            }

            if (wallBtn)
            {
                wallBtn.OnClick.AddListener(OnClickWallBtn);
                wallBtn.OnGetTips = OnGetWallTips;
            }
            if (sceneryBtn)
            {
                sceneryBtn.onClick.AddListener(OnClickSceneryBtn);
            }
            if (thirdPersonBtn)
            {
                thirdPersonBtn.onClick.AddListener(OnClickThirdPersonBtn);
            }
            if (settingBtn)
            {
                settingBtn.onClick.AddListener(OnClickSettingBtn);
            }
        }

        private GameObject OnGetWallTips()
        {
            string Tips = null;
            // In focus mode the tip is only the mode name. Outside it, a second line adds the
            // shortcut text, for example the half-wall name, a newline, then the half-wall
            // shortcut text.
            if (Singleton<FocusManager>.Instance.IsFocusMode)
            {
                Tips = Module<MapModule>.Instance.WallSubModule.CurrentType switch
                {
                    WallShowType.halfHide => "半墙模式".I18N(),
                    WallShowType.hide => "隐藏墙面模式".I18N(),
                    WallShowType.full => "显示墙面模式".I18N(),
                    _ => null,
                };
            }
            else
            {
                Tips = Module<MapModule>.Instance.WallSubModule.CurrentType switch
                {
                    WallShowType.halfHide => "半墙模式".I18N() + "\n" + ("快捷键半墙").I18N(),
                    WallShowType.hide => "隐藏墙面模式".I18N() + "\n" + ("快捷键隐藏墙面模式").I18N(),
                    WallShowType.full => "显示墙面模式".I18N() + "\n" + ("快捷键显示墙面模式").I18N(),
                    _ => null,
                };
            }
            // A mode the switch does not list yields null, so no tooltip is shown.
            if (!string.IsNullOrEmpty(Tips))
            {
                return Tips.GetTextTips();
            }
            return null;
        }

        protected override void OnEnable()
        {
            base.OnEnable();

            Module<MapModule>.Instance.WallSubModule.OnWallDisplayModeChangeDelegate += OnWallDisplayModeChanged;
            Module<MapBuildModule>.Instance.OnDeleteLockStateChanged += OnDeleteLockStateChanged;
            // Called once now so the icon and delete button match the current state, which may
            // have changed while the panel was unsubscribed.
            OnWallDisplayModeChanged(Module<MapModule>.Instance.WallSubModule.CurrentType);
            OnDeleteLockStateChanged();
        }

        private void OnDeleteLockStateChanged()
        {
            if (!deleteBtn)
            {
                return;
            }

            // The delete button is hidden while deleting is locked.
            deleteBtn.gameObject.SetActive(!Module<MapBuildModule>.Instance.IsLockDelete);
        }

        protected override void OnDisable()
        {
            Module<MapModule>.Instance.WallSubModule.OnWallDisplayModeChangeDelegate -= OnWallDisplayModeChanged;
            Module<MapBuildModule>.Instance.OnDeleteLockStateChanged -= OnDeleteLockStateChanged;
            base.OnDisable();
        }

        private void OnWallDisplayModeChanged(WallShowType currentwalldisplaymode)
        {
            if (!wallBtn)
            {
                return;
            }

            // The enum's integer value indexes wallTypeSprite, so the sprites must follow enum
            // order with one per value; a mode whose value is 2 shows the third sprite.
            var wallTypeIndex = (int)currentwalldisplaymode;
            wallBtn.IconImg.sprite = wallTypeSprite[wallTypeIndex];
        }
        private void OnClickSettingBtn()
        {
            // The settings button only pauses the game here.
            Module<GameControlModule>.Instance.PauseGame();
        }

        private void OnClickThirdPersonBtn()
        {
            Module<ThirdPersonMode>.Instance.EnterMode();
        }

        private void OnClickSceneryBtn()
        {
            UI_Main.Instance.SceneryModeWidget.Enter();
        }
        private void OnClickWallBtn()
        {
            Module<MapModule>.Instance.WallSubModule.ChangeWallDisplay();
            // Tips are refreshed after the mode changes so an open tooltip shows the new mode.
            Singleton<UIManager>.Instance.RequestRefreshTips();
        }

        private void OnClickDeleteBtn()
        {
            // Delete mode starts through the global deleter's StartBuild.
            GlobalToolsModule.mapObjectDeleter.StartBuild();
        }
    }
}
