/*
 * Holds game item data types. ItemStack pairs an item reference with a count, ItemStackV2 refers
 * to an item by id and resolves it through GameItemModule, and UnlockItem is a GameEvent that
 * unlocks its item. The file also has a config asset holding a GeoGroupConfig and the ItemSelector
 * marker attribute.
 */
using System;
using FrameworkNs;
using FrameworkNs.ConfigNs;
using UnityEngine;
using UnityEngine.Serialization;

namespace ProjectSchoolNs.GameItemNs
{
    [Serializable]
    public struct ItemStack
    {
        /// <summary>
        /// Keeps data saved under the old field name GameItemInstance loading into GameItem.
        /// </summary>
        [FormerlySerializedAs("GameItemInstance")] public GameItem GameItem;
        public int Count;

        public bool IsValid
        {
            // False for a null item or a zero or negative count.
            get { return GameItem != null && Count > 0; }
        }

        public ItemStack(GameItem gameItem, int count)
        {
            GameItem = gameItem;
            Count = count;
        }
    }

    [Serializable]
    public struct ItemStackV2
    {
        [ItemSelector] public long id;
        public int count;

        public bool TryGetItem(out GameItem item)
        {
            // Looks the id up on every call; returns false, with item set by the module, when no
            // item has that id.
            return Module<GameItemModule>.Instance.TryGetGameItemById(id, out item);
        }
    }

    /// <summary>
    /// Name, event name and icon all come from item, so item must be set before any of them or
    /// Invoke is used.
    /// </summary>
    public class UnlockItem : GameEvent
    {
        public GameItem item;

        public override string GetText()
        {
            return item.GetName();
        }

        public override Sprite GetIcon()
        {
            return item.Icon;
        }

        public override void Invoke()
        {
            Module<GameItemModule>.Instance.UnlockItem(this.item);
        }

        public override string getEventName
        {
            get { return item.GetName(); }
        }
    }


    [CreateAssetMenu(menuName = "DataTable/GamePlay/GameItemModuleConfig", fileName = "GameItemModuleConfig")]
    public class GameItemModuleConfig : ScriptableObject, IConfig
    {
        public ProjectSchoolNs.GPUInstanceNs.GeoGroupConfig GeoGroupConfig;
    }

    /// <summary>
    /// A marker with no members; ItemStackV2.id carries it.
    /// </summary>
    [AttributeUsage(AttributeTargets.All, AllowMultiple = false)]
    public class ItemSelectorAttribute : Attribute
    {
    }
}
