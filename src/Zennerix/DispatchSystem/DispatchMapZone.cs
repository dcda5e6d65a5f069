/*
 * Represents a covered region of the dispatch map whose own GameObject is the cover: while it is
 * active, OnEnable hides its collected sites. Once the zone is uncovered, the object is
 * deactivated and the sites are shown and notified. Init collects every other BigMapSite under the
 * parent, sets their zone reference and picks out the student source. Uncover also hands each
 * still-covered neighbour in nextZones its stored dispatchEvent, which makes that neighbour
 * explorable, and then notifies DispatchModule.
 */
using System;
using System.Collections.Generic;
using FrameworkNs;
using ProjectSchoolNs.DispatchNs;
using UnityEngine;
using UnityEngine.UI;

namespace Zennerix.DispatchSystem
{
    /// <summary>
    /// 一整块, 包括学生源在内的派遣区域.
    /// </summary>
    public class DispatchMapZone : DispatchTarget
    {

        /// <summary>
        /// 当前区域所触发的事件, 用于初始无法探索的区域.
        /// 假设不能活动的派遣区域需要读一个派遣事件.
        /// </summary>
        [SerializeField, Tooltip("用于初始无法探索的区域")] 
        private DispatchEventV2 dispatchEvent;
        /// <summary>
        /// 当被探索时, 能够同时探索的区域
        /// </summary>
        public DispatchMapZone[] nextZones;

        /// <summary>
        /// 由于需要被读取, 所以不使用GetComponentInChild
        /// </summary>
        public BigMapStudentSource studentSource { get;private set; }

        public bool uncovered { get; private set; }

        [Newtonsoft.Json.JsonProperty]
        bool serializedUncovered
        {
            get => uncovered;
            set
            {
                // Load path: it hides the cover and lets the sites appear, but does not activate
                // them, call OnUncover, pass events to nextZones or notify the module.
                uncovered = value;
                gameObject.SetActive(!value);
                if (value)
                {
                    foreach (var siteItem in sites)
                        siteItem.Appear();
                }

            }
        }
        /// <summary>
        /// <para>用于寄存本区域的具体派遣设施:</para>
        /// <para>所有指向和本地图相同的island的根结点下的所有组件.</para>
        /// <para>不修改层级比自建序列化更加方便. 但可能会有性能问题,但无所谓.</para>
        /// </summary>
        [NonSerialized]
        public readonly List<BigMapSite> sites = new List<BigMapSite>();

        protected override void Update()
        {
            base.Update();
            var color = building.colors;
            // The zone button is tinted from the module config, using the discoverable color while
            // an event is set and the other color otherwise.
            color.normalColor = hasEvent ? Module<DispatchModule>.Instance.Config.canDiscoverColor : Module<DispatchModule>.Instance.Config.cannotDiscoverColor;
            building.colors = color;
        }

        public void Uncover()
        {
            // Repeat calls return early, so neighbours and the module are notified only once.
            if (uncovered)
                return;
            uncovered = true;
            gameObject.SetActive(false);
            // Neighbours that are still covered receive their own serialized dispatchEvent, so
            // exploring this zone opens the next ones.
            if (nextZones != null)
                foreach (var dispatchMapZone in nextZones)
                    if (!dispatchMapZone.uncovered)
                        dispatchMapZone.SetEvent(dispatchMapZone.dispatchEvent, true);

            foreach (var site in sites)
            {
                site.gameObject.SetActive(true);
                site.OnUncover();
                site.Appear();
            }
            Module<DispatchModule>.Instance.NotifyUncover(this);
        }

        #region init

        /// <summary>
        /// 由于是由小型序列化管理的. 所以不使用start, 使用初始化方法
        /// </summary>
        public override void Init(DispatchMap map)
        {
            base.Init(map);
            //由于postSetActive, 激活下
            gameObject.SetActive(true);
            foreach (var target in transform.parent.GetComponentsInChildren<BigMapSite>(true))
            {
                if (target != this)
                {
                    target.zone = this;
                    sites.Add(target);
                    // If several student sources sit under the parent, the last one found is kept.
                    if (target is BigMapStudentSource)
                        studentSource = (BigMapStudentSource) target;
                }
            }

        }

        #endregion

        #region 控制子物体

        protected override void OnEnable()
        {
            base.OnEnable();
            //如果先激活了子物体, 则不会为父物体渲染
            foreach (BigMapSite target in sites)
                target.gameObject.SetActive(false);
        }

        /// <summary>
        /// While the parent island is still locked the sites stay hidden; otherwise disabling the
        /// zone cover reveals every site.
        /// </summary>
        void OnDisable()
        {
            //如果不关, 则先开子物体.
            if (island && !island.unlocked)
                return;
            foreach (BigMapSite target in sites)
                target.gameObject.SetActive(true);
        }

        #endregion
    }
}
