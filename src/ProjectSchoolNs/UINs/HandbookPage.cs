/*
 * A handbook with three tabbed grids, for saleable items, management cores and speech drafts, that
 * share one detail widget. Awake wires the same click and hook handlers into all three grids and
 * makes each tab select its first cell when opened. On every enable the widget resets to its empty
 * icon and each list is rebuilt from module state. Items and cores come from unlocked ids, and
 * speech drafts from unlocked topics filtered by their first node's condition. Clicking a cell
 * routes its data to the matching SetData overload of the widget.
 */
using FrameworkNs;
using FrameworkNs.UINs;
using FrameworkNs.UtilitiesNs;
using Zennerix.GameItemSystem;
using Zennerix.MissionSystem;
using ProjectSchoolNs.GameItemNs;
using ProjectSchoolNs.MiniGameNs.SpeechGameNs;
using ProjectSchoolNs.MissionNs;
using ProjectSchoolNs.UINs.ListViewNs;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using static ProjectSchoolNs.MiniGameNs.SpeechGameNs.SpeechModule;

namespace ProjectSchoolNs.UINs
{
    public class HandbookPage : MonoBehaviour
    {
        public ListViewNs.GridViewNs.GridView storeItemView;
        public ListViewNs.GridViewNs.GridView managerCoreView;
        public ListViewNs.GridViewNs.GridView speechDraftView;
        public GameObject storeItemEmptyMark;
        public GameObject managerCoreEmptyMark;
        public GameObject speechDraftEmptyMark;
        public GameItemDataWidget tipsWindow;
        public TabPage saleablePage;
        public TabPage managementCorePage;
        public TabPage speechTopicPage;

        private void Awake()
        {
            // The handlers are attached in Awake, which runs once, so reopening the page does not
            // stack duplicate subscriptions.
            this.storeItemView.ListViewContext.OnInitCell += this.OnInitCell;
            this.storeItemView.OnClickItem = this.OnCellClicked;
            this.storeItemView.ListViewContext.OnBeforeUpdateContent += this.OnBeforeUpdateContent;

            this.managerCoreView.ListViewContext.OnInitCell += this.OnInitCell;
            this.managerCoreView.OnClickItem = this.OnCellClicked;
            this.managerCoreView.ListViewContext.OnBeforeUpdateContent += this.OnBeforeUpdateContent;

            this.speechDraftView.ListViewContext.OnInitCell += this.OnInitCell;
            this.speechDraftView.OnClickItem = this.OnCellClicked;
            this.speechDraftView.ListViewContext.OnBeforeUpdateContent += this.OnBeforeUpdateContent;

            this.saleablePage.Events.OnOpened.AddListener(OnOpenSaleablePage);
            this.managementCorePage.Events.OnOpened.AddListener(OnOpenManagementCorePage);
            this.speechTopicPage.Events.OnOpened.AddListener(OnOpenSpeechTopicPage);
        }
        void OnOpenSpeechTopicPage()
        {
            speechDraftView.SelectIndex(0);
        }
        void OnOpenManagementCorePage()
        {
            managerCoreView.SelectIndex(0);
        }
        void OnOpenSaleablePage()
        {
            storeItemView.SelectIndex(0);
        }
        private void OnBeforeUpdateContent(IListViewCell cell)
        {
        }

        private void OnCellClicked(PointerEventData pointerEventData, object data)
        {
            if (data is GameItem i)
            {
                this.tipsWindow.SetData(i);
            }
            else if (data is SpeechOption speechDraft)
            {
                this.tipsWindow.SetData(speechDraft);
            }
            else
            {
                // Data of any other type, including null, goes to the SpeechOption overload as
                // null; the cast names which overload takes it.
                this.tipsWindow.SetData((SpeechOption)null);
            }
        }

        private void OnInitCell(IListViewCell cell)
        {
        }

        private void OnEnable()
        {
            // Resetting on each enable makes the widget start from its empty icon instead of the
            // entry last clicked before the page closed.
            tipsWindow.nullIcon.gameObject.SetActive(true);
            tipsWindow.ItemIcon.gameObject.SetActive(false);
            this.RefreshData();
        }

        private void RefreshData()
        {
            // All three lists are rebuilt on every enable, so entries unlocked while the page was
            // closed appear when it reopens.
            RefreshManagermentCore();
            RefreshSaleableItem();
            RefreshspeechDraft();
        }

        private void RefreshManagermentCore()
        {
            List<GameItem> items = new List<GameItem>();

            // The empty mark follows the unlocked id count, not the resolved list. Ids that
            // TryGetGameItemById cannot find are skipped, so the grid can hold fewer entries than
            // the count, and even none.
            if (Module<GameItemModule>.Instance.UnlockedManagermentCoreItems.Count == 0)
            {
                this.managerCoreEmptyMark.SetActive(true);
            }
            else
            {
                this.managerCoreEmptyMark.SetActive(false);
                foreach (long a in Module<GameItemModule>.Instance.UnlockedManagermentCoreItems)
                {
                    if (Module<GameItemModule>.Instance.TryGetGameItemById(a, out GameItem item))
                    {
                        items.Add(item);
                    }
                }
            }

            // This is called even when nothing is unlocked, so the grid is replaced with an empty
            // list instead of keeping old cells.
            this.managerCoreView.UpdateContents(items);
        }

        private void RefreshSaleableItem()
        {
            List<GameItem> items = new List<GameItem>();

            if (Module<GameItemModule>.Instance.UnlockedSaleableItems.Count == 0)
            {
                storeItemEmptyMark.SetActive(true);
            }
            else
            {
                storeItemEmptyMark.SetActive(false);
                foreach (long a in Module<GameItemModule>.Instance.UnlockedSaleableItems)
                {
                    if (Module<GameItemModule>.Instance.TryGetGameItemById(a, out GameItem item))
                    {
                        items.Add(item);
                    }
                }
            }
            // Same rules as the management core list: ids that cannot be resolved are skipped
            // without affecting the empty mark.
            this.storeItemView.UpdateContents(items);
        }

        private void RefreshspeechDraft()
        {
            List<SpeechOption> items = new List<SpeechOption>();

            if (Module<SpeechModule>.Instance.topicUnlockDict.Count == 0)
            {
                speechDraftEmptyMark.SetActive(true);
            }
            else
            {
                speechDraftEmptyMark.SetActive(false);
                // 解锁过的演讲稿id都记录在这里了
                // 这里一定是带上第一个节点就解锁了的speedch
                foreach (var item in Module<SpeechModule>.Instance.topicUnlockDict)
                {
                    // Only entries whose value is true count as unlocked. The key is cast to long
                    // to look up its mission graph, and keys with no graph are skipped.
                    if (item.Value && Module<MissionModule>.Instance.TryGetMissionGrphAsset((long)(item.Key), out MissionGrph missionGrph))
                    {
                        // If no SpeechTopicNode exists, firstNode is null and the graph is skipped.
                        // The truthiness check comes before the condition access.
                        SpeechTopicNode firstNode = missionGrph.nodes.FirstT<SpeechTopicNode>();
                        // 首节点的条件.jpg
                        if (firstNode && (firstNode.condition == null || firstNode.condition.IsPassed()))
                        {
                            if (firstNode && firstNode.topic != null)
                            {
                                // Only the first topic node's topic is added, so the list has at
                                // most one draft per unlocked graph.
                                items.Add(firstNode.topic);
                            }
                        }
                    } 
                }
            }

            this.speechDraftView.UpdateContents(items);
        }
    }
}
