using System;
using System.Collections.Generic;
using System.Linq;
using FrameworkNs;
using FrameworkNs.ArchiveNs;
using FrameworkNs.PoolNs;
using FrameworkNs.UtilitiesNs;
using Zennerix.DispatchSystem;
using Zennerix.GameItemSystem;
using ProjectSchoolNs.DispatchNs;
using ProjectSchoolNs.GameItemNs;
using ProjectSchoolNs.MissionNs;
using ProjectSchoolNs.OtherForcesNs;
using ProjectSchoolNs.ScheduleNs;
using ProjectSchoolNs.SchoolNs;
using ProjectSchoolNs.WorldNs;
using UnityEngine;
using Newtonsoft.Json;
#if UNITY_EDITOR
using UnityEditor;
#endif

namespace ProjectSchoolNs.SchoolBagNs
{
}

namespace ProjectSchoolNs
{
    [After(typeof(GameItemModule))]
    public class SchoolBagModule : Module<SchoolBagModule>, IArchiveableModule
    {

        public List<long> triggeredConfiscateCounterRewardList = new List<long>();
        public List<ConfiscateCounterReward> runtimeConfiscateCounterRewardList = new List<ConfiscateCounterReward>();

        private void LoadChecker()
        {
            config = GetConfig<SchoolBagModuleConfig>();
            OnConfiscateItem += CheckConfiscateCounterReward;
            onBagItemChanged += ChecKCounterReward;

            foreach (ConfiscateCounterReward reward in config.ConfiscateCounterRewardList)
            {
                runtimeConfiscateCounterRewardList.Add(reward);
            }
        }

        private void CheckConfiscateCounterReward()
        {
            for (int i = runtimeConfiscateCounterRewardList.Count - 1; i >= 0; i--)
            {
                ConfiscateCounterReward rewardItem = runtimeConfiscateCounterRewardList[i];
                if (triggeredConfiscateCounterRewardList.Contains(rewardItem.id))
                    return;
                if (ConfiscateCounter.ContainsKey(rewardItem.itemType))
                {
                    if (ConfiscateCounter[rewardItem.itemType] >= rewardItem.needCount)
                    {
                        Module<MissionModule>.Instance.OpenGraphMission(rewardItem.triggerMission);
                        triggeredConfiscateCounterRewardList.Add(rewardItem.id);
                        runtimeConfiscateCounterRewardList.Remove(rewardItem);
                    }
                }
            }
        }

        private void ChecKCounterReward()
        {
        }

        private List<GameItemInstance> schoolgameItem = new List<GameItemInstance>();

        public List<GameItemInstance> SchoolgameItem => schoolgameItem;

        public SchoolBagModuleConfig config;

        public int ConfiscateCount { get; private set; }

        public event Action OnConfiscateItem;

        public event Action<IReadOnlyList<GameItemInstance>> OnConfiscateItems;

        public System.Action onBagItemChanged;

        public static Action<GameItemInstance> OnPickupItem;

        public event Action<GameItem> onRemoveItem;

        public Dictionary<long, int> ItemCounter = new Dictionary<long, int>();

        public Dictionary<long, int> ConfiscateCounter = new Dictionary<long, int>();

        protected override void OnLoad()
        {
            base.OnLoad();
            LoadChecker();
        }

        protected override void OnUnload()
        {
            schoolgameItem.Clear();
            base.OnUnload();
        }

        public void AddItem(GameItemInstance item, bool notice = true)
        {
            if (item == null)
            {
                return;
            }
            item.DeattchAll();
            item.isVisable = false;
            schoolgameItem.Add(item);

            if (item.behaviourList != null)
            {
                foreach (var behaviour in item.behaviourList)
                {
                    if (behaviour != null)
                    {
                        behaviour.OnPutOnBag();
                    }
                }
            }
            if(notice)
                onBagItemChanged?.Invoke();

            if (ItemCounter.ContainsKey(item.template.Id) == false)
            {
                ItemCounter.Add(item.template.Id, 0);
            }
            ItemCounter[item.template.Id] += 1;
        }

        public void AddItem(IList<GameItemInstance> items)
        {
            foreach (var item in items)
            {
                AddItem(item, false);
            }
            onBagItemChanged?.Invoke();
        }

        public GameItemInstance AddItem(GameItem item, bool notice = true)
        {
            if (item == null)
            {
                return null;
            }
            var instance = Module<GameItemModule>.Instance.CreateGameItem(item, Vector3.zero, 0, false);
            instance.isVisable = false;
            AddItem(instance, false);
            if (notice)
            {
                onBagItemChanged?.Invoke();
            }
            return instance;
        }

        public void AddItem(ItemStackV2 stack) 
        {
            if (!Module<GameItemModule>.Instance.TryGetGameItemById(stack.id, out GameItem item))
            {
                return;
            }
            AddItem(item, stack.count);
        }

        public void AddItem(GameItem item, int count)
        {
            for (int i = 0; i < count; i++)
            {
                AddItem(item, true);
            }
        }
        
        public void RemoveItem(GameItemInstance item)
        {
            if (item == null)
            {
                return;
            }
            schoolgameItem.Remove(item);
            onBagItemChanged?.Invoke();
            onRemoveItem?.Invoke(item.template);
        }


        public void NotifyConfiscateItem(IReadOnlyList<GameItemInstance> gameItemInstances)
        {
            if (gameItemInstances.Count <= 0)
                return;
            ConfiscateCount += gameItemInstances.Count;
            foreach(var tmp in gameItemInstances)
            {
                if (ConfiscateCounter.ContainsKey(tmp.template.Id) == false)
                {
                    ConfiscateCounter.Add(tmp.template.Id, 0);
                }
                ConfiscateCounter[tmp.template.Id]++;
            }
            OnConfiscateItem?.Invoke();
            OnConfiscateItems?.Invoke(gameItemInstances);
        }


        #region 存档序列化

        [Serializable]
        [ArchiveDataIdentity("School.SchoolBagData")]
        public class SchoolBagModuleArchiveData : ArchiveData
        {
            public int ConfiscateCount;
            public List<long> ItemInstanceIds = new List<long>();
            public List<ItemCounterElement> ItemCountRecordList = new List<ItemCounterElement>();
            public List<ItemCounterElement> ConfiscateCounterList = new List<ItemCounterElement>();
            public List<long> triggeredConfiscateCounterRewardList = new List<long>();
        }
        
        [Serializable]
        public struct ItemCounterElement
        {
            public long item;
            public int count;
        }

        void IArchiveableModule.OnLoadArchive(ArchiveContext archiveContext)
        {
            if(Module<GameModeModule>.Instance.CurGameModeConfig.isSandBox)
                Singleton<TimerManager>.Instance.AddDelayFrameCall(2, AddDefaultItem);
            if (archiveContext.IsNewArchive)
            {
                return;
            }
            var archiveData = archiveContext.GetData<SchoolBagModuleArchiveData>();

            ConfiscateCount = archiveData.ConfiscateCount;
            using var _ = CollectionPool.GetHashSetScope<long>();

            for (int i = 0; i < schoolgameItem.Count; i++)
            {
                var item = schoolgameItem[i];
                if (!_.Collection.Add(item.InstanceId))
                {
                    schoolgameItem.RemoveAt(i);
                    i--;
                }
            }
            
            _.Collection.Clear();
            //加载物品
            foreach (var itemInstanceId in archiveData.ItemInstanceIds)
            {
                if (!Module<GameItemModule>.Instance.TryGetGameItemInstance(itemInstanceId, out var gameItemInstance))
                    continue;
                
                if (!_.Collection.Add(itemInstanceId))
                    continue;
                schoolgameItem.Add(gameItemInstance);
            }
            if (archiveData.ItemCountRecordList != null)
            {
                foreach(var t in archiveData.ItemCountRecordList)
                {
                    ItemCounter[t.item] = t.count;
                }
            }
            if (archiveData.ConfiscateCounterList != null)
            {
                foreach (var item in archiveData.ConfiscateCounterList)
                {
                    ConfiscateCounter[item.item] = item.count;
                }
            }
            this.triggeredConfiscateCounterRewardList = archiveData.triggeredConfiscateCounterRewardList;
            for (int i = runtimeConfiscateCounterRewardList.Count - 1; i >= 0; i--)
            {
                if (triggeredConfiscateCounterRewardList.Contains(runtimeConfiscateCounterRewardList[i].id))
                {
                    runtimeConfiscateCounterRewardList.Remove(runtimeConfiscateCounterRewardList[i]);
                }
            }
        }

        private void AddDefaultItem()
        {
            using var _ = CollectionPool.GetHashSetScope<GameItem>(out var set);
            //将所有可购/可解锁物品加入校务包
            foreach (var (_, site) in Module<DispatchModule>.Instance.siteDict)
            {
                if (site == null || site.force == null)
                {
                    continue;
                }
                
                if (site.force is Shop shop)
                {
                    if (CollectionUtility.IsNotNullOrEmpty(shop.sellItems))
                    {
                        foreach (var sellItem in shop.sellItems)
                        {
                            if (sellItem == null)
                                continue;
                            if (Module<GameItemModule>.Instance.TryGetGameItemById(sellItem.ItemId, out var item))
                            {
                                set.Add(item);
                            }
                        }
                    }
                    
                    switch (shop)
                    {
                        case FurnitureShop table:
                        {
                            if (!table.group || !CollectionUtility.IsNotNullOrEmpty(table.group.Ids))
                            {
                                continue;
                            }
                            foreach (var id in table.group.Ids)
                            {
                                if (Module<GameItemModule>.Instance.TryGetGameItemById(id, out var item))
                                {
                                    set.Add(item);
                                }
                            }
                            break;
                        }
                        case ItemShop taobao:
                        {
                            if (CollectionUtility.IsNotNullOrEmpty(taobao.group))
                            {
                                foreach (var stack in taobao.group)
                                {
                                    if (stack.GameItem)
                                    {
                                        set.Add(stack.GameItem);
                                    }
                                }
                            }
                            break;
                        }
                    }
                }
            }

            foreach (var item in set)
            {
                if (!Module<GameItemModule>.Instance.UnlockItem(item))
                {
                    try
                    {
                        if (Module<MapModule>.Instance.MapFurnitureSubModule.TryGetFurnitureTemplate(item.Id, out var placeable))
                        {
                            Module<SchoolModule>.Instance.UnlockFurniture(placeable as Furniture, false);
                        }
                        else if (CollectionUtility.IsNotNullOrEmpty(item.behaviour))
                        {
                            if (item.behaviour[0] is TriggerOnAddBag addBag)
                            {
                                if (addBag.onAddBagTrigger is UnlockBuildingStyle unlockBuildingStyle)
                                {
                                    unlockBuildingStyle.Invoke();
                                }
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        Debug.LogException(e);
                    }
                }
            }
        }

        void IArchiveableModule.OnSaveArchive(ArchiveContext archiveContext)
        {
            var archiveData = archiveContext.GetData<SchoolBagModuleArchiveData>();

            archiveData.ConfiscateCount = ConfiscateCount;

            var set = schoolgameItem.Select(tmp => tmp.InstanceId).ToPoolHashSet();
            archiveData.ItemInstanceIds.AddRange(set);

            foreach(var pair in ItemCounter)
            {
                var item = new ItemCounterElement();
                item.item = pair.Key;
                item.count = pair.Value;
                archiveData.ItemCountRecordList.Add(item);
            }

            foreach (var pair in ConfiscateCounter)
            {
                var item = new ItemCounterElement();
                item.item = pair.Key;
                item.count = pair.Value;
                archiveData.ConfiscateCounterList.Add(item);
            }

            archiveData.triggeredConfiscateCounterRewardList = this.triggeredConfiscateCounterRewardList;
            CollectionPool.Recycle(set);
        }

        #endregion

        public void PickupItem(GameItemInstance item)
        {
            OnPickupItem?.Invoke(item);
            AddItem(item);
            Module<MapModule>.Instance.MapSelecterSubModule.SetSelectObject(null);
        }
    }
}
