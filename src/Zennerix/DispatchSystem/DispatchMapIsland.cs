/*
 * Represents a locked island of the dispatch map whose own GameObject is the cover: while it is
 * active it hides every collected site, and when it is disabled it shows the DispatchMapZone
 * sites. Init registers the island in islandDict by index and gathers the BigMapSite components
 * under its parent. Unlock only sets the flag and queues a red point and a message box. The next
 * Update clears the red point, flies the map to focusPivot, plays the unlock tween and disables
 * the component, and the tween's end hides the cover.
 */
using System.Collections.Generic;
using FrameworkNs;
using FrameworkNs.UtilitiesNs;
using ProjectSchoolNs;
using ProjectSchoolNs.DispatchNs;
using ProjectSchoolNs.RedPointNs;
using UnityEngine;

namespace Zennerix.DispatchSystem
{
    /// <summary>
    /// 几个大模块组成的岛
    /// </summary>
    public class DispatchMapIsland : BigMapSite
    {
        /// <summary>
        /// Links this island to a DispatchMapUnlocker with the same index, and keys both islandDict
        /// and the island's red point.
        /// </summary>
        public int index;
        /// <summary>
        /// 规范好的说明文字
        /// </summary>
        public I18nText nameI18n;
        /// <summary>
        /// 自定义的图片
        /// </summary>
        public Sprite post;
        /// <summary>
        /// <para>用于寄存本岛上的设施:</para>
        /// <para>所有指向和本地图相同的islnad的根结点下的所有组件.</para>
        /// <para>不修改层级比自建序列化更加方便. 但可能会有性能问题,但无所谓.</para>
        /// </summary>
        [System.NonSerialized]
        public readonly List<BigMapSite> sites = new List<BigMapSite>();
        /// <summary>
        /// 次要: 用于播放特效
        /// </summary>
        public UnityExtensions.Tween.TweenPlayer unlockEffect;
        /// <summary>
        /// 用于视角飞行的位置
        /// </summary>
        public Transform focusPivot;
        /// <summary>
        /// 初始未解锁时显示的锁.
        /// </summary>
        public GameObject lockGO;

        /// <summary>
        /// 当前地图需要哪个科技
        /// </summary>
        public Zennerix.School.Subject.TechnologyNode unlockBy { get; private set; }

        /// <summary>
        /// 记录是否已经解锁了.
        /// </summary>
        public bool unlocked { get; private set; }

        /// <summary>
        /// Load-time setter: true hides the island cover and the lock icon at once, with no tween,
        /// camera move or red point.
        /// </summary>
        [Newtonsoft.Json.JsonProperty]
        bool serializedUnlocked
        {
            get => unlocked;
            set
            {
                //任何修改解锁状态都会处理
                unlocked = value;
                gameObject.SetActive(!value);
                lockGO.SetActive(!value);
            }
        }

        string key => $"island {index}";

        public bool Unlock()
        {
            // An already unlocked island returns false, so the red point and message box are
            // queued only once per unlock.
            if (unlocked)
                return false;
            unlocked = true;
            RedPointHelper.AddUnqiueRedPointPrompt(Singleton<RedPointManager>.Instance, "DispatchPanel.MapUnlock.{0}", new object[] { index });
            // The message box is delayed by 0.01 seconds and gets OpenDispatchPanel as its
            // callback; the visual unlock happens later, in Update.
            SingletonMonoBehaviour<TaskRunner>.Instance.RunDelayTask(0.01f, false, () =>
            {
                ProjectSchoolNs.UINs.CommonMessageBox.NewSoftMessageBoxV2(Framework.I18nMgr.GetText("解锁新派遣地图", null),
                    nameI18n.GetText(),
                    post, 
                    UI_Main.Instance.OpenDispatchPanel, null, 10, true);
            });
            return true;
        }

        /// <summary>
        /// Only clears the flag without changing any visibility, and a second call returns false.
        /// </summary>
        public bool Lock()
        {
            if (!unlocked)
                return false;
            unlocked = false;
            return true;
        }
        void Awake()
        {
            InitBuildingToggle();
            //扫描到unlockBy
            var tech = Module<TechnologyModule>.Instance.TechnologyConfig.MainTechnology.nodes;
            // If several technology nodes unlock this index, the last one in node order becomes
            // unlockBy.
            foreach (var node in tech)
                if (node is Zennerix.School.Subject.TechnologyNode techNode)
                    if (techNode.unlockContent.UnlockFunctions.FirstT<DispatchMapUnlocker>()?.index == index)
                        unlockBy = techNode;

            //播放解锁特效结束后
            unlockEffect.onForwardArrived += () =>
            {
                // Hides the cover when the unlock tween reaches its end, but only if the island is
                // unlocked.
                gameObject.SetActive(!unlocked);
            };
        }

        void Update()
        {
            if (unlocked)
            {
                //移除红点
                RedPointHelper.ClearAllRedPoint(Singleton<RedPointManager>.Instance, "DispatchPanel.MapUnlock.{0}", new object[] { index });
                if (!focusPivot)
                    focusPivot = transform;
                map.MoveTo(focusPivot);

                unlockEffect.Sample(0);
                unlockEffect.SetForwardDirectionAndEnabled();
                // Disabling the component stops later Update calls and triggers OnDisable, which
                // activates the zone sites.
                enabled = false;
            }
        }

        void OnEnable()
        {
            foreach (var target in sites)
            {
                target.gameObject.SetActive(false);
            }
        }

        void OnDisable()
        {
            foreach (var target in sites)
            {
                // Only zones are reactivated here; other sites wait for their zone to be
                // uncovered.
                if (target is DispatchMapZone)
                    target.gameObject.SetActive(true);
            }
        }
        public override string GetName()
        {
            return null;
        }

        public override void Init(DispatchMap map)
        {
            base.Init(map);
            Module<DispatchModule>.Instance.islandDict[index] = this;
            //由于postSetActive, 激活下
            gameObject.SetActive(true);
            // Collects every BigMapSite under the parent, inactive ones included, except this
            // island itself.
            foreach (var target in transform.parent.GetComponentsInChildren<BigMapSite>(true))
            {
                if (target != this)
                {
                    target.island = this;
                    sites.Add(target);
                }
            }

        }
    }
}
