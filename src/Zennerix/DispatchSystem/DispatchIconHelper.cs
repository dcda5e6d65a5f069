/*
 * Defines DispatchEventV2, a data asset for one dispatch event, plus two component classes. An
 * event finds its DispatchTarget by name on the first map of the dispatch panel. CanEnable checks
 * DispatchModule.runtimeData and the state of that target. Enable first resolves the prerequisite
 * chain, then attaches the event to the target. For a new event while dispatch is unlocked, it
 * also marks it triggered, shows a soft message and plays the unlock sound.
 */
using System.Linq;
using FrameworkNs;
using Newtonsoft.Json;
using ProjectSchoolNs;
using ProjectSchoolNs.AssetNs;
using ProjectSchoolNs.AudioNs;
using ProjectSchoolNs.DispatchNs;
using ProjectSchoolNs.RedPointNs;
using ProjectSchoolNs.SchoolNs;
using ProjectSchoolNs.UINs;
using ProjectSchoolNs.UtilitiesNs;
using Sirenix.OdinInspector;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.UI;

namespace Zennerix.DispatchSystem
{
    [CreateAssetMenu(menuName = "DataTable/MiniGame/Dispatch/DispatchEventV2", fileName = "DispatchEventV2")]
    public class DispatchEventV2 : ScriptableObject
    {
        /// <summary>
        /// Key into DispatchModule.runtimeData; CanEnable indexes that dictionary directly with
        /// this id.
        /// </summary>
        [UniqueId]
        public long id;
        public MissionSystem.MissionGrph mission;

        //派遣条件v2
        public ConditionSelecterV2 dispatchConditionV2;

        // 派遣内容界面的图
        public Sprite Post;

        //气泡图
        public Sprite bubbleIcon;

        // 提醒图
        public Sprite ReminderIcon;

        // 派遣名
        public I18nText DispatchNameI18n;

        // 派遣信息
        [Multiline(5)] public I18nText DispatchMessageI18n;

        // 负责人称号
        public I18nText DispatchStaffTitleI18n;

        // 进度名
        public I18nText abilityI18n;

        /// <summary>
        /// CanEnable checks only Once, which blocks after the event was triggered, and SuccessOnce,
        /// which blocks after it succeeded; Default and Repetitive pass that check.
        /// </summary>
        public enum TriggerType
        {
            Default, Once, Repetitive, SuccessOnce
        }

        public DispatcherType dispatcherType;
        public ConditionSelecterV2 conditionV2;
        public Vector2Int count;

        /// <summary>
        /// Both flags derive from dispatcherType; for any other type both are false.
        /// </summary>
        public bool useCharacter => dispatcherType == DispatcherType.Default;
        public bool useClass => dispatcherType == DispatcherType.Class;

        [Tooltip("小时")]
        public float duration = 72;

        /// <summary>
        /// Matched against the GameObject name of a DispatchTarget on the first map.
        /// </summary>
        public string target;

        /// <summary>
        /// DispatchMap.UpdateRandom keeps only events whose level lies inside the level range it
        /// computes.
        /// </summary>
        [Tooltip("用于随机事件")]
        public int level;

        public TriggerType triggerType;

        [PostI18nText]
        public string GetDispatchName()
        {
            return DispatchNameI18n.GetText();
        }

        [PostI18nText]
        public string GetDispatchMessage()
        {
            return DispatchMessageI18n.GetText();
        }

        [PostI18nText]
        public string GetDispatchStaffTitle()
        {
            return DispatchStaffTitleI18n.GetText();
        }

        [PostI18nText]
        public string GetAbility()
        {
            return abilityI18n.GetText();
        }

        /// <summary>
        /// True only when the target's current event is this very asset; a missing target logs an
        /// error and yields false.
        /// </summary>
        public bool IsEnabled
        {
            get
            {
                var tgt = GetTarget();
                if (tgt) return tgt.CurrentEvent == this;
                Debug.LogError($"{name}没有配置target");
                return false;
            }
        }

        /// <summary>
        /// Returns false when the module is absent, when a Once or SuccessOnce flag is already set,
        /// when the target is missing or busy, or when a manually displayed target is hidden.
        /// </summary>
        public virtual bool CanEnable
        {
            get
            {
                if (Module<DispatchModule>.Instance == null) return false;
                if (triggerType == TriggerType.Once && Module<DispatchModule>.Instance.runtimeData[id].triggered)
                    return false;
                if (triggerType == TriggerType.SuccessOnce && Module<DispatchModule>.Instance.runtimeData[id].succeeded)
                    return false;
                var tgt = GetTarget();
                if (!tgt || tgt.CurrentEvent) return false;
                if (tgt.displayType == DispatchTarget.DisplayType.Manual && !tgt.IsVisable) return false;
                return true;
            }
        }

        /// <summary>
        /// Searches only maps[0] and returns the first name match. It returns null when the panel
        /// or map is missing, and scans the list on every call.
        /// </summary>
        public DispatchTarget GetTarget()
        {
            var panel = UI_Main.Instance?.dispatchPanel;
            if (!panel) return null;
            var map = panel.maps[0];
            if (!map) return null;
            return map.Targets.FirstOrDefault(t => t.name == target);
        }

        public void Enable()
        {
            Enable(true);
        }

        /// <summary>
        /// If the prerequisite has no runtime entry, nothing happens. If it has not succeeded, the
        /// prerequisite is enabled instead when it can be, and this event waits. Example: enabling
        /// B whose prerequisite A has not succeeded enables A.
        /// </summary>
        public void Enable(bool isNew)
        {
            if (prerequisite)
            {
                if (!Module<DispatchModule>.Instance.runtimeData.TryGetValue(prerequisite.id, out var ePreRequisite))
                {
                    return;
                }

                if (ePreRequisite.succeeded == false)
                {
                    if (prerequisite.CanEnable)
                    {
                        prerequisite.Enable();
                    }

                    return;
                }
            }

            var tgt = GetTarget();
            if (!tgt || tgt.CurrentEvent) return;
            tgt.SetEvent(this, isNew);
            // An event set while dispatch is locked, or with isNew false, is not marked triggered,
            // so a Once event stays eligible.
            if (isNew && Module<DispatchModule>.Instance.DispatchFunction.IsUnlock)
            {
                Module<DispatchModule>.Instance.runtimeData[id].triggered = true;
                ShowSoftMessageBoxOnEnabled(tgt);
                Singleton<AudioManager>.Instance.PlayOneShot(Module<DispatchModule>.Instance.Config
                    .Audio_Unlock);
            }
        }

        /// <summary>
        /// The message's callback opens the panel and selects the target.
        /// </summary>
        protected virtual void ShowSoftMessageBoxOnEnabled(DispatchTarget target)
        {
            CommonMessageBox.NewSoftMessageBoxV2(Framework.I18nMgr.GetText("对外派遣"),
                Framework.I18nMgr.GetFormartText("key新的派遣事件", "新的派遣事件{0}",
                    DispatchNameI18n.GetText()),
                SpriteTable.GetSprite("Message_ExclamationMark"), target.OpenPanelAndSelect);
        }

        /// <summary>
        /// Goes straight to the target, skipping CanEnable, the prerequisite, the busy check and
        /// the triggered flag.
        /// </summary>
        public void EnableDiscoverEvent(DispatchTarget target)
        {
            target.SetEvent(this, true);
        }

        public void RemoveRedPoint()
        {
            // Clears the red points whose key is formed from the pattern and the raw value of
            // DispatchNameI18n.
            RedPointHelper.ClearAllRedPoint(Singleton<RedPointManager>.Instance, "DispatchPanel.NewEvent.{0}", DispatchNameI18n.Value);
        }

        /// <summary>
        /// Empty hook that subclasses may override.
        /// </summary>
        public virtual void TimeOut()
        {
        }

        public DispatchEventV2 prerequisite;
    }

    public class DispatchHPBar : MonoBehaviour
    {
    }

    /// <summary>
    /// Holds the scene references for one dispatcher icon.
    /// </summary>
    public class DispatcherIcon : MonoBehaviour
    {
        public Button CurrentBtn;
        public GameObject HeighLightBG;
        public GameObject readPoint;
        public GameObject inprogress;

        public Image fillImage;
        public Image portraitImage;
        public UnityExtensions.Tween.TweenPlayer startAnimation;
    }
}
