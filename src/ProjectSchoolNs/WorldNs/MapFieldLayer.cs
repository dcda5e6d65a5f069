/*
 * An abstract ScriptableObject asset that describes one map field layer: its id, display text and
 * icon, tuning values for range and power, and the colors used to draw it. At runtime the layer
 * holds no sources itself. Instead, `sources` reads the set stored for this `Id` in the map
 * module's `mapFieldModule`. `TryAddSource` and `TryRemoveSource` change that shared set, and ask
 * the module to redraw only when this layer is the one on display. Subclasses can override
 * `DrawCharacterColor` and `GetCharacterColor` to tint characters. The base versions return false
 * and the default color.
 */
using FrameworkNs;
using System.Collections.Generic;
using UnityEngine;

namespace ProjectSchoolNs.WorldNs
{
    public abstract class MapFieldLayer : ScriptableObject
    {
        [UniqueId]
        public long Id;
        public I18nText NameI18n;
        [Multiline(4)]
        public I18nText descriptionI18n;
        public Sprite icon;
        /// <summary>
        /// Not serialized, so it is never saved with the asset and starts false.
        /// </summary>
        [System.NonSerialized]
        public bool coverFacility = false;
        public float range = 20f;
        public float mapFieldPower = 0.5f;
        public float distancePower = 1;
        [ColorUsage(true, true)]
        public Color mapFieldAreaColor = Color.cyan;
        [ColorUsage(true, true)]
        [Tooltip("提供者颜色, 不一定是room")]
        public Color SourceRoomColor = new Color32(95, 98, 255, 255);
        public bool showLayerInBuild;
        [FurnitureSelector]
        public long[] furnitureIds;

        /// <summary>
        /// Looked up on every access rather than cached, so it always reflects the module's current
        /// set for this `Id`.
        /// </summary>
        public HashSet<I_MapFieldSource> sources => Module<MapModule>.Instance.mapFieldModule.layerSources[Id];
        public virtual bool DrawCharacterColor { get; } = false;
        public virtual Color GetCharacterColor(Zennerix.CharacterSystem.CharacterEntity entity)
        {
            return default;
        }

        /// <summary>
        /// Adding a duplicate returns false and requests nothing. A redraw is requested only when
        /// the set actually changed and this layer is currently displayed.
        /// </summary>
        public virtual bool TryAddSource(I_MapFieldSource source)
        {
            if (sources.Add(source))
            {
                if (Module<MapModule>.Instance.mapFieldModule.currentDisplayLayer == this)
                {
                    Module<MapModule>.Instance.mapFieldModule.NeedUpdateLayers();
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Removing a source that is not in the set returns false and triggers no redraw.
        /// </summary>
        public virtual bool TryRemoveSource(I_MapFieldSource source)
        {
            if (sources.Remove(source))
            {
                if (Module<MapModule>.Instance.mapFieldModule.currentDisplayLayer == this)
                {
                    Module<MapModule>.Instance.mapFieldModule.NeedUpdateLayers();
                }
                return true;
            }
            return false;
        }
    }
}
