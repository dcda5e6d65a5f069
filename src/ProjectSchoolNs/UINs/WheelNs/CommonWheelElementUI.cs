/*
 * Configures one wheel menu entry by its serialized type. Awake binds its red-point indicator,
 * OnInternalGetName supplies the localized label, OnInternalCanDisplay decides visibility, and
 * OnInternalTrigger opens the matching panel or tool. The Custom type hands its name, red point,
 * visibility and action to a serialized ICustomWheelElementHandle. Focus also plays an optional
 * tween.
 */
using FrameworkNs;
using ProjectSchoolNs.AssetNs;
using ProjectSchoolNs.DispatchNs;
using ProjectSchoolNs.SchoolNs;
using ProjectSchoolNs.UtilitiesNs;
using UnityEngine;
using UnityEngine.UI;
using UnityExtensions;
using UnityExtensions.Tween;

namespace ProjectSchoolNs.UINs.WheelNs
{
    public class CommonWheelElementUI : WheelElementUI
    {
        /// <summary>
        /// Each value is matched in the four switches below. A value they don't list falls to their
        /// default branches: no red point, an empty name, always displayed, and no action.
        /// </summary>
        enum TypeEnun
        {
            Build,
            Bag,
            Map,
            Technology,
            Organization,
            ClassSchedule,
            Milestone,
            Data,
            Delete,
            Recruit,
            Custom,//自定义按钮（需要传入ICustomWheelElementHandle）
        }

        [SerializeField] private TypeEnun type;
        /// <summary>
        /// SerializeReference lets the inspector store any ICustomWheelElementHandle
        /// implementation, such as SceneryWheelElementHandle or WallWheelElementHandle, as a
        /// polymorphic value.
        /// </summary>
        [I18nText][SerializeReference] private ICustomWheelElementHandle customWheelElementHandle;
        [SerializeField] private TweenPlayer focusTween;
        
        [SerializeField] private Image img;
        [SerializeField] private ProjectSchoolNs.RedPointNs.RedPointDisplay redPointDisplay;

        /// <summary>
        /// Without a red-point display, the element skips binding. Build listens on several keys
        /// from the build panel; Bag, Organization, Data and Delete get no key; Custom takes the
        /// handle's key.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();

            // Unity's overloaded bool check treats a destroyed or unassigned component as false.
            if (!redPointDisplay)
            {
                return;
            }
            
            switch (type)
            {
                case TypeEnun.Build:
                    redPointDisplay.SetFullNames(UI_Main.Instance.BuildPanel.GetRedPointFullNames());
                    break;
                case TypeEnun.Map:
                    redPointDisplay.FullName = "DispatchPanel";
                    break;
                case TypeEnun.Technology:
                    redPointDisplay.FullName = "Technology";
                    break;
                case TypeEnun.ClassSchedule:
                    redPointDisplay.FullName = "ClassSchedule";
                    break;
                case TypeEnun.Milestone:
                    redPointDisplay.FullName = "Challenge";
                    break;
                case TypeEnun.Recruit:
                    redPointDisplay.FullName = "RecruitPanel";
                    break;
                case TypeEnun.Custom:
                    redPointDisplay.FullName = customWheelElementHandle.RedPointFullName;
                    break;
                default:
                    redPointDisplay.FullName = null;
                    break;
            }
        }

        /// <summary>
        /// Plays the optional focus tween from its start after the base focus handling, so focusing
        /// again restarts it.
        /// </summary>
        protected override void OnInternalFocus()
        {
            base.OnInternalFocus();

            if (focusTween)
            {
                TweenUtil.PlayForwardFromStart(focusTween);
            }
        }

        /// <summary>
        /// Custom returns the handle's Name, which may be computed on each call; for example,
        /// WallWheelElementHandle reads the current wall mode.
        /// </summary>
        protected override string OnInternalGetName()
        {
            switch (type)
            {
                case TypeEnun.Build:
                    return Framework.I18nMgr.GetText("建造面板");
                case TypeEnun.Bag:
                    return Framework.I18nMgr.GetText("校长背包");
                case TypeEnun.Map:
                    return Framework.I18nMgr.GetText("地图");
                case TypeEnun.Technology:
                    return Framework.I18nMgr.GetText("科技");
                case TypeEnun.Organization:
                    return Framework.I18nMgr.GetText("组织");
                case TypeEnun.ClassSchedule:
                    return Framework.I18nMgr.GetText("课程表");
                case TypeEnun.Milestone:
                    return Framework.I18nMgr.GetText("学园等级");
                case TypeEnun.Data:
                    return Framework.I18nMgr.GetText("概览");
                case TypeEnun.Delete:
                    return Framework.I18nMgr.GetText("拆除");
                case TypeEnun.Recruit:
                    return Framework.I18nMgr.GetText("招募/录取");
                case TypeEnun.Custom:
                    return customWheelElementHandle.Name;
                default:
                    return "";
            }
        }

        protected override void OnInternalTrigger()
        {
            // Closing every open state first means the wheel opens one panel at a time instead of
            // stacking it on whatever was open. Milestone, Delete and Custom then act without
            // pushing a state here.
            UI_Main.Instance.PopAllStates();

            switch (type)
            {
                case TypeEnun.Build:
                    UI_Main.Instance.PushState(UI_Main.Instance.BuildPanel);
                    break;
                case TypeEnun.Bag:
                    UI_Main.Instance.PushState(UI_Main.Instance.schoolBag);
                    break;
                case TypeEnun.Map:
                    UI_Main.Instance.PushState(UI_Main.Instance.dispatchPanel);
                    break;
                case TypeEnun.Technology:
                    UI_Main.Instance.PushState(UI_Main.Instance.technologyPanel);
                    break;
                case TypeEnun.Organization:
                    UI_Main.Instance.PushState(UI_Main.Instance.OrganizationPanel);
                    break;
                case TypeEnun.ClassSchedule:
                    UI_Main.Instance.PushState(UI_Main.Instance.CoursePanel);
                    break;
                case TypeEnun.Milestone:
                    UI_Main.Instance.uiMainPanel.OpenMileStonePanel2();
                    break;
                case TypeEnun.Data:
                    UI_Main.Instance.PushState(UI_Main.Instance.dataPanel);
                    break;
                case TypeEnun.Delete:
                    // Starts the map object deleter's build mode instead of opening a panel.
                    GlobalToolsModule.mapObjectDeleter.StartBuild();
                    break;
                case TypeEnun.Recruit:
                    UI_Main.Instance.PushState(UI_Main.Instance.recruitPanel);
                    break;
                case TypeEnun.Custom:
                    customWheelElementHandle.Do();
                    break;
            }
        }

        /// <summary>
        /// The base visibility check runs first and wins. Map and Technology appear only once their
        /// functions are unlocked, and Custom defers to the handle.
        /// </summary>
        protected override bool OnInternalCanDisplay()
        {
            if (!base.OnInternalCanDisplay())
            {
                return false;
            }

            switch (type)
            {
                case TypeEnun.Build:
                    return true;
                case TypeEnun.Bag:
                    return true;
                case TypeEnun.Map:
                    return Module<DispatchModule>.Instance.DispatchFunction.IsUnlock;
                case TypeEnun.Technology:
                    return Module<TechnologyModule>.Instance.ResearchFunction.IsUnlock;
                case TypeEnun.Organization:
                    return true;
                case TypeEnun.ClassSchedule:
                    return true;
                case TypeEnun.Milestone:
                    // Refreshes the icon from the level table entry for the current school level
                    // each time visibility is checked. Any failure is logged and the element is
                    // still shown.
                    if (img)
                    {
                        try
                        {
                            img.sprite  = SpriteTable.GetSprite(Zennerix.ResourcesLoader.schoolLoopConfig.lvTable[Module<SchoolModule>.Instance.schoolLv].bigIcon);
                        }
                        catch (System.Exception e)
                        {
                            Debug.LogException(e);
                        }
                    }

                    return true;
                case TypeEnun.Data:
                    return true;
                case TypeEnun.Delete:
                    return true;
                case TypeEnun.Recruit:
                    return true;
                case TypeEnun.Custom:
                    return customWheelElementHandle.CanDisplay;
                default:
                    return true;
            }
        }
    }
}
