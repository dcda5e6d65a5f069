/*
 * Runs a queue of products for an organization: one product is produced at a time while up to four
 * more wait, and progress grows each frame at a rate the product itself returns. Adding, removing
 * and completing all go through StartProducing and Next, which promote the head of the queue.
 * onHaveProductChange is raised only when production starts from empty or ends with nothing left.
 * Only the queue, the current product and its progress are saved, as Json in the widget data, and
 * the producer is exposed statically while that Json is read or written.
 */
using System.Collections.Generic;
using System;
using System.Linq;
using UnityEngine;
using FrameworkNs;
using ProjectSchoolNs.OrganizationalNs;
using FrameworkNs.UtilitiesNs;
using ProjectSchoolNs;
using Newtonsoft.Json;
using ProjectSchoolNs.UINs;
using ProjectSchoolNs.WorldNs;

namespace Zennerix.OrganizationSystem
{
    [JsonObject(MemberSerialization.OptIn)]
    public class ProducerModule : OrganizationWidget, I_FurnitureProvider
    {
        /// <summary>
        /// Caps only the waiting queue; the product in production is not counted, so five can be
        /// held in total.
        /// </summary>
        const int maxCount = 4;
        [JsonProperty] internal List<Product> queue { get; private set; }

        [JsonProperty] public Product currentProduct { get; private set; }//已选活动
        /// <summary>
        /// Raw progress in the product's own units, compared against config.totalProgress.
        /// </summary>
        [JsonProperty] internal float productProgress { get; private set; }//用于定时计算节点的进度
        /// <summary>
        /// Rounds to the nearest whole number: 49.6 shows as 50.
        /// </summary>
        public int productProgressDisplay { get => Mathf.RoundToInt(productProgress); } //生成活动进度
        public float proportionalProductProgressDisplay => currentProduct == null ? 0 : productProgressDisplay / currentProduct.config.totalProgress;//比例活动进度


        public ProductCandidate[] candidates;//可选列表

        /// <summary>
        /// 用于选择时GenericBox的标题
        /// </summary>
        public I18nText selectBoxTitle;

        [Tooltip("用于在可选列表里分类显示")]
        public I18nText[] typeTitles;


        protected ProducerWidget producerWidgetUI;
        /// <summary>
        /// Turns a destroyed Unity widget into a real null, so the null-conditional calls in Remove
        /// do not reach a destroyed object.
        /// </summary>
        internal ProducerWidget ProducerWidgetUI => producerWidgetUI ? producerWidgetUI : null;//获取生成活动的UI控件


        public event Action<bool> onHaveProductChange;//开始/结束生产活动事件
        public override bool NeedSaveData => true;

        protected override void OnInit()
        {
            base.OnInit();

            queue = new();
        }
        protected override void OnEnd()
        {
            // The current product is cancelled with true and the queued ones with false, matching
            // RemoveActually.
            currentProduct?.OnCancel(true);
            foreach (var item in queue)
            {
                item.OnCancel(false);
            }
        }
        protected override void OnUpdate(float deltaTime)
        {
            base.OnUpdate(deltaTime);

            if (currentProduct == null)
            {
                return;
            }

            // The product returns a rate per second from the current fraction: with totalProgress
            // 100, progress 40 and a returned rate of 5, a 0.2 s frame moves progress to 41.
            float nextProgress = productProgress + currentProduct.OnUpdate(productProgress / currentProduct.config.totalProgress) * deltaTime; 
            SetProductProgress(nextProgress);
        }


        private void SetProductProgress(float progress)
        {
            productProgress = progress;

            // Completion notifies the player, plays the room effect, invokes every reward, then
            // calls OnDone before Next clears currentProduct; any overshoot past totalProgress is
            // dropped because Next resets progress to 0.
            if (productProgress >= currentProduct.config.totalProgress)
            {
                var activityCompleteBox =
                    CommonMessageBox.NewSoftMessageBoxV2(
                     organization.GetName(), Framework.I18nMgr.GetFormartText("已完成活动：{0}", "已完成活动：{0}", currentProduct.config.titleI18n.GetText()),
                    currentProduct.config.icon, null, null, 5f);
                var com = ObjectTable.GetGameObjectDataInstanceComponment<RoomShineLine>("RoomShineLine_LvUp");
                com.SetData(organization.MapFacility.Room);

                foreach (var reward in currentProduct.config.rewards)
                {
                    reward.Invoke();
                }

                currentProduct.OnDone();

                Next();
                if (producerWidgetUI)
                {
                    producerWidgetUI.UpdateState();
                }
            }
        }

        public override void GetInspectorWidgetProviders(List<IInspectorWidgetProvider> inspectorWidgetProviders)
        {
            base.GetInspectorWidgetProviders(inspectorWidgetProviders);

            inspectorWidgetProviders.Add(new InspectorWidgetProvider<GameObject>(() =>
            {
                // Each invocation creates a new widget and replaces the stored one, so later
                // UpdateState calls go to the most recent instance.
                producerWidgetUI = ObjectTable.GetUIDataInstanceComponment<ProducerWidget>("");
                producerWidgetUI.SetData(this);
                return producerWidgetUI.gameObject;
            }));
        }

        public void Add(ProductConfig productConfig)
        {
            // Instant products run at once and never enter the queue, even when it is full.
            if (productConfig.isInstant)
            {
                productConfig.ExecuteInstant(this);
                return;
            }
            
            // A full queue rejects the add before a runtime product is created.
            if (queue.Count >= maxCount)
                return;
            
            var runtime = productConfig.CreateRuntimeProduct(organization);
            
            // With nothing producing, the new product starts immediately and the queue stays
            // untouched; onHaveProductChange(true) is raised only in this case.
            if (currentProduct == null)
            {
                StartProducing(runtime);
                onHaveProductChange?.Invoke(true);
            }
            else if (queue.Count < maxCount)
            {
                queue.Add(runtime);
            }
            else
                return;

            // OnPick runs after the product is placed, whether it started or was queued.
            runtime.OnPick();
            if(producerWidgetUI)
                producerWidgetUI.UpdateState();
        }

        /// <summary>
        /// 移除生成中的或队列中的活动
        /// </summary>
        /// <param name="index">小于0代表移除进行中的活动，大于等于0则移除列表中的活动</param>
        public void Remove(int index)
        {
            // An index past the end of the queue throws from the list indexer.
            var isCurrent = index < 0;
            var process = isCurrent?currentProduct : queue[index];
            // A null message means the product allows cancelling without confirmation.
            var attemptMessage = process.OnAttemptCancel(isCurrent);
            if (attemptMessage == null)
            {
                RemoveActually(index);
                return;
            }


            ProducerWidgetUI?.SelectBox?.Disable();
            CommonMessageBox.NewBox(
                Framework.I18nMgr.GetText("活动将被取消"),
                Framework.I18nMgr.GetText(attemptMessage),
                "removeIcon",
                new CommonButton.CommonButtonConfig[]
                {
                    CommonButton.NewConfirmConfig(() =>
                    {
                        // The box is asynchronous, so the product is looked up again on confirm:
                        // it may have become current, moved in the queue or left it, and in the
                        // last case nothing is removed.
                        if (process == currentProduct)
                            RemoveActually(-1);
                        else if (queue.Contains(process))
                            RemoveActually(queue.IndexOf(process));
                    }),
                    CommonButton.NewCancelConfig(),
                }, false, () => { ProducerWidgetUI?.SelectBox?.Enable(); },
                null,
                true,
                true,
                999);
        }

        private void RemoveActually(int index)
        {
            // Cancelling the current product promotes the next queued one through Next.
            if (index < 0)
            {
                currentProduct.OnCancel(true);
                Next();
            }
            else
            {
                queue[index].OnCancel(false);
                queue.RemoveAt(index);
            }
            if (producerWidgetUI)
            {
                producerWidgetUI.UpdateState();
            }
        }

        private void Next()
        {
            productProgress = 0;
            currentProduct = null;

            // Promoting the head does not raise onHaveProductChange, since production continues.
            if (queue.Any())
            {
                StartProducing(queue.First());
                queue.RemoveAt(0);
                return;
            }

            onHaveProductChange?.Invoke(false);
        }

        private void StartProducing(Product product)
        {
            currentProduct = product;
            product.OnStartProducing();
        }


        int I_FurnitureProvider.HaveFurniture(FurnitureTypeSelectorV2 furniture)
        {
            // Counts the room furniture whose placeable type equals the selector.
            return organization.MapFacility.Room.FurnitureInstances.Count(f => f.PlaceableBase.FurnitureType == furniture);
        }

        /// <summary>
        /// Non-null only during OnWriteWidgetData and OnReadWidgetData, so code reached from those
        /// Json calls can find the producer being processed.
        /// </summary>
        internal static ProducerModule currentSerializingProducer { get; private set; } = null;
        public override void OnWriteWidgetData(ref WidgetData widgetData)
        {
            currentSerializingProducer = this;
            widgetData.Json = JsonConvert.SerializeObject(this, NewtonJson.defaultSettings);
            currentSerializingProducer = null;
        }
        public override void OnReadWidgetData(WidgetData widgetData)
        {
            currentSerializingProducer = this;
            // PopulateObject fills this existing instance in place, so members without
            // JsonProperty keep their runtime values.
            JsonConvert.PopulateObject(widgetData.Json, this, NewtonJson.defaultSettings);;
            currentSerializingProducer = null;
        }

        
    }

    /// <summary>
    /// One selectable entry; unlock defaults to true.
    /// </summary>
    public class ProductCandidate
    {
        public ProductConfig product;
        public bool unlock = true;
    }
}
