/*
 * Builds a reward popup from several sources: dispatch tasks, panel nodes, harvest widgets,
 * security checks, a friendly school's shutdown and festival configs. Each public SetData sets a
 * title and turns its source into an item-to-count dictionary and an effect list. It then hands
 * both to the protected SetData, which creates the UI entries. Effects are sorted by priority,
 * filtered by type and routed to the unlock, item or effect container. Section roots are shown or
 * hidden by whether their containers ended up with children. The Apply button raises OnApply
 * before destroying the panel, so handlers run while the panel still exists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FrameworkNs;
using Zennerix;
using TMPro;
using Zennerix.CharacterSystem;
using Zennerix.GameItemSystem;
using Zennerix.MissionSystem;
using ProjectSchoolNs.DispatchNs;
using ProjectSchoolNs.GameItemNs;
using ProjectSchoolNs.OrganizationalNs;
using ProjectSchoolNs.OtherForcesNs;
using ProjectSchoolNs.UINs;
using UnityEngine;
using UnityEngine.UI;

namespace ProjectSchoolNs
{
    public class CommonRewardPanel : UIPanelBase
    {
        public TextMeshProUGUI title;
        [SerializeField]
        private RectTransform PanelRoot;
        public GameObject DispatcherRoot;
        public RectTransform DispatcherContainer;

        [SerializeField]
        private GameObject ItemRoot;
        [SerializeField]
        private RectTransform ItemContainer;
        [SerializeField]
        private GameObject EffectRoot;
        [SerializeField]
        private RectTransform EffectContainer;
        [SerializeField]
        private GameObject unlockItemRoot;
        [SerializeField]
        private RectTransform unlockItemContainer;
        [SerializeField]
        private TextMeshProUGUI unlockItemTitle;

        public event Action OnApply;

        public Button ApplyBtn;

        void Awake()
        {
            ApplyBtn.onClick.AddListener(() =>
            {
                OnApply?.Invoke();
                DestoryPanel();
            });
            // Clears any children already under the item container, so only entries added by
            // SetData are shown; the unlock section starts hidden until data fills it.
            Helpers.DestroyAllChild(ItemContainer);
            unlockItemRoot.SetActive(false);
        }

        /// <summary>
        /// Effects whose exact runtime type is in this list are never displayed; Contains compares
        /// Type objects, so subclasses of a listed type still pass.
        /// </summary>
        static readonly List<Type> effectFilter = new List<Type> { typeof(ClearSkipSchoolPoint) };

        /// <summary>
        /// Dispatch result: dispatchers go into their own container, extra returned characters get
        /// a separate block, then the shared builder handles items and effects, and finally the
        /// unlocked item is added.
        /// </summary>
        public void SetData(DispatchTask task)
        {
            title.text = Framework.I18nMgr.GetText("派遣队已返回");
            DispatcherRoot.SetActive(true);
            foreach (var chara in task.Dispatchers)
            {
                chara.CreateUIItem(DispatcherContainer);
            }

            if (task.addionalCharacters.Count > 0)
            {
                var addionalCharaRoot = GameObject.Instantiate(ObjectTable.GetUIData("DispatchRewardChara"), PanelRoot);
                // Sibling index 1 places the extra-characters block directly after the first child
                // of PanelRoot.
                addionalCharaRoot.transform.SetSiblingIndex(1);
                addionalCharaRoot.GetComponentInChildren<TextMeshProUGUI>().text = Framework.I18nMgr.GetFormartText("派遣带回成员", "带回成员{0}/{1}", task.addionalCharacters.Count, task.addionalCharacters.Count);
                var parent = addionalCharaRoot.transform.Find("Content");
                foreach (var chara in task.addionalCharacters)
                {
                    chara.CreateUIItem(parent);
                }
            }

            SetData(task.items, task.effects);

            // This runs after the shared builder, which may have hidden the unlock root because
            // the unlock container was still empty then, so the root is re-activated here
            // explicitly.
            if (task.unlockedItem)
            {
                unlockItemRoot.SetActive(true);
                // The saleable flag chooses which of two localized titles heads the unlock
                // section.
                unlockItemTitle.text = task.unlockedItem.saleable ? Framework.I18nMgr.GetText("解锁售卖物品") : Framework.I18nMgr.GetText("解锁管理模块");
                task.unlockedItem.CreateUIItem(unlockItemContainer);
            }
        }

        public void SetData(CommonRewardPanelNode node)
        {
            // The title comes from the node's i18n key, with node.title passed as the second
            // argument.
            title.text = Framework.I18nMgr.GetText(node.titleI18n, node.title);
            SetData(node.items, node.effects);
        }

        public void SetData(HarvestWidget harvestWidget)
        {
            title.text = Framework.I18nMgr.GetText("获得社团产物", "收获物品");
            // Collapses the harvest list into counts: each harvest entry adds one, so harvests A,
            // A, A, B give {A: 3, B: 1}. TryGetValue leaves count at 0 for a new key.
            var datas = new System.Collections.Generic.Dictionary<GameItem, int>();
            foreach (var item in harvestWidget.Harvests)
            {
                datas.TryGetValue(item.Item, out int count);
                datas[item.Item] = count + 1;
            }

            // No effects are passed, so the effect section stays hidden unless its container
            // already had children.
            SetData(datas, null);
        }

        public void SetData(SecurityCheckBehaviour harvestWidget)
        {
            title.text = Framework.I18nMgr.GetText("获得社团产物", "收获物品");
            // Same counting as the harvest widget, but keyed by each harvest's template item.
            var datas = new System.Collections.Generic.Dictionary<GameItem, int>();
            foreach (var item in harvestWidget.Harvests)
            {
                datas.TryGetValue(item.template, out int count);
                datas[item.template] = count + 1;
            }

            SetData(datas, null);
        }

        public void SetData(FriendlySchoolInstance friendlySchoolInstance)
        {
            title.text = Framework.I18nMgr.GetText("废校资产回收");
            SetData(friendlySchoolInstance.FSDieItemRewardList, friendlySchoolInstance.FSDieEffectRewardList);
        }

        public void SetData(FestivalConfig festival)
        {
            // A missing festival leaves the panel untouched, including its title.
            if (!festival)
            {
                return;
            }
            var datas = new System.Collections.Generic.Dictionary<GameItem, int>();

            foreach (var itemStack in festival.itemReward)
            {
                if (itemStack.TryGetItem(out GameItem gameItem))
                {
                    // Plain assignment, not addition: if two stacks resolve to the same item, the
                    // later count replaces the earlier one. Stacks whose item cannot be resolved
                    // are skipped.
                    datas[gameItem] = itemStack.count;
                }
            }

            List<I_Effect> effects = new List<I_Effect>();
            effects.AddRange(festival.GetCurrencyReward());

            SetData(datas, effects);
        }

        /// <summary>
        /// Shared builder. Either argument may be null or empty, and the matching section is then
        /// hidden.
        /// </summary>
        protected void SetData(
           System.Collections.Generic.Dictionary<GameItem, int> items, List<I_Effect> effects)
        {

            if (items != null && items.Count > 0)
            {
                ItemRoot.SetActive(true);
                foreach (var (item, count) in items)
                {
                    // Each distinct item gets one entry showing its count as the value.
                    item.CreateUIItem(ItemContainer).SetValue(count);
                }

            }
            else
            {
                ItemRoot.SetActive(false);
            }

            if (effects != null && effects.Count > 0)
            {
                // Highest priority is shown first. OrderByDescending is stable, so effects with
                // equal priority keep their list order.
                foreach (var effect in effects.OrderByDescending(e => e.GetPriority()))
                {
                    if (!effectFilter.Contains(effect.GetType()))
                    {
                        switch (effect)
                        {
                            case UnlockItem unlockItem:
                                // Unlock effects show the unlocked item itself in the unlock
                                // section instead of an effect entry.
                                unlockItem.item.CreateUIItem(unlockItemContainer);
                                break;
                            case UnlockFurnitureEvent unlockFurniture:
                                // Furniture unlocks are shown among the items, so the item root is
                                // forced visible even when the items dictionary was empty.
                                ItemRoot.SetActive(true);
                                unlockFurniture.CreateUIItem(ItemContainer);
                                break;
                            default:
                                effect.CreateUIItem(EffectContainer);
                                break;
                        }
                    }

                }
            }

            // Visibility depends only on child count, so it also covers entries added to these
            // containers before this call.
            EffectRoot.SetActive(EffectContainer.childCount > 0);
            unlockItemRoot.SetActive(unlockItemContainer.childCount > 0);
        }
    }
}
