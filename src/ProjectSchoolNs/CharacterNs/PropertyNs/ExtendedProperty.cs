/*
 * Per-character store of extended property values keyed by definition id; the character module
 * supplies each definition's range, integer flag and optional initial range. Reading an absent
 * value whose definition is initializable rolls a random start value, clamps it and stores it, so
 * later reads return the same value, while TryGetValue never rolls. Writes are clamped the same
 * way, and Save and Load move the raw id and value pairs to and from the archive record.
 */
using FrameworkNs;
using System.Collections.Generic;
using System.Linq;
using FrameworkNs.ArchiveNs;
using UnityEngine;

namespace ProjectSchoolNs.CharacterNs.PropertyNs
{
    public sealed class ExtendedProperty
    {
        /// <summary>
        /// Holds only ids that were read, written or loaded; other ids have no entry.
        /// </summary>
        private readonly Dictionary<long, ExtendedPropertyItem> items = new Dictionary<long, ExtendedPropertyItem>();

        public Character Character { get; }

        public float this[long id]
        {
            get
            {
                if (items.TryGetValue(id, out var property))
                {
                    return property.Value;
                }

                // Unknown ids and definitions without an initial range read as 0 and store
                // nothing.
                if (!Module<CharacterModule>.Instance.TryGetExtendedPropertyDefinition(id, out var def))
                {
                    return 0;
                }

                if (!(def is IInitializeExtendedPropertyDefinition definition))
                {
                    return 0;
                }

                // Example: with InitRange (10, 20), Range (0, 15) and IsInt, a roll of 17.3 clamps
                // to 15 and a roll of 12.6 rounds to 13.
                var initValue = InRange(def, UnityEngine.Random.Range(definition.InitRange.x, definition.InitRange.y));
    
                items[id] = new ExtendedPropertyItem(id, initValue);
    
                return initValue;
            }
            set
            {
                // Writes to ids with no definition are dropped; otherwise the value is clamped and
                // rounded before it is stored.
                if (!Module<CharacterModule>.Instance.TryGetExtendedPropertyDefinition(id, out var def))
                {
                    return;
                }

                if (!items.TryGetValue(id, out var item))
                {
                    items[id] = item = new ExtendedPropertyItem(id);
                }

                item.Value = InRange(def, value);
            }
        }

        /// <summary>
        /// Same behavior as the long indexer, keyed by the enum value cast to int, which matches
        /// the Id that internal definitions report.
        /// </summary>
        public float this[InternalExtendedPropertyType type]
        {
            get
            {
                long id = (int)type;
                
                if (items.TryGetValue(id, out var property))
                {
                    return property.Value;
                }

                if (!Module<CharacterModule>.Instance.TryGetExtendedPropertyDefinition(id, out var def))
                {
                    return 0;
                }

                if (!(def is IInitializeExtendedPropertyDefinition definition))
                {
                    return 0;
                }

                var initValue = InRange(def, UnityEngine.Random.Range(definition.InitRange.x, definition.InitRange.y));
    
                items[id] = new ExtendedPropertyItem(id, initValue);
    
                return initValue;
            }
            set
            {
                long id = (int)type;
                
                if (!Module<CharacterModule>.Instance.TryGetExtendedPropertyDefinition(id, out var def))
                {
                    return;
                }

                if (!items.TryGetValue(id, out var item))
                {
                    items[id] = item = new ExtendedPropertyItem(id);
                }

                item.Value = InRange(def, value);
            }
        }

        /// <summary>
        /// Clamps to the definition's Range, then rounds when IsInt: with Range (0, 100), 105.6
        /// becomes 100 and 42.7 becomes 43.
        /// </summary>
        private static float InRange(IExtendedPropertyDefinition def, float value)
        {
            value = Mathf.Clamp(value, def.Range.x, def.Range.y);

            if (def.IsInt)
            {
                value = Mathf.RoundToInt(value);
            }

            return value;
        }

        public ExtendedProperty(Character character)
        {
            Character = character;
        }

        /// <summary>
        /// Snapshots every stored id and value, including rolled initial values.
        /// </summary>
        public ExtendedProperty_PO Save()
        {
            return new ExtendedProperty_PO
            {
                Items = items.Select(t => new ExtendedPropertyItem_PO { Id = t.Key, Value = t.Value.Value }).ToArray()
            };
        }

        public void Load(ExtendedProperty_PO po)
        {
            // A null or empty item list keeps the current values instead of clearing them.
            if (po.Items is not { Length: > 0 } )
            {
                return;
            }

            items.Clear();

            if (po.Items.Length > items.Count)
            {
                items.EnsureCapacity(po.Items.Length);
            }

            // Loaded values are stored as saved, without clamping; a repeated id keeps its last
            // value.
            foreach (var itemPo in po.Items)
            {
                items[itemPo.Id] = new ExtendedPropertyItem(itemPo.Id, itemPo.Value);
            }
        }

        /// <summary>
        /// True only when the id has a definition and a stored value; unlike the indexer it never
        /// rolls or stores an initial value.
        /// </summary>
        public bool TryGetValue(long id, out float value)
        {
            if (!Module<CharacterModule>.Instance.TryGetExtendedPropertyDefinition(id, out var def))
            {
                value = 0;

                return false;
            }

            if (!items.TryGetValue(id, out var item))
            {
                value = 0;

                return false;
            }

            value = item.Value;

            return true;
        }

        public bool TryGetValue(InternalExtendedPropertyType type, out float value)
        {
            long id = (int)type;

            if (!Module<CharacterModule>.Instance.TryGetExtendedPropertyDefinition(id, out var def))
            {
                value = 0;

                return false;
            }

            if (!items.TryGetValue(id, out var item))
            {
                value = 0;

                return false;
            }

            value = item.Value;

            return true;
        }
    }

    /// <summary>
    /// Mutable entry; the indexer setters change Value in place on the stored instance.
    /// </summary>
    public sealed class ExtendedPropertyItem
    {
        public long Id;
        public float Value;

        public ExtendedPropertyItem(long id)
        {
            Value = 0;
            Id = id;
        }
        public ExtendedPropertyItem(long id, float value)
        {
            Id = id;
            Value = value;
        }
    }
}
