/*
 * Holds per-season values and the modifiers that apply them for a given Season. SeasonProperty
 * stores one value per season and returns it through the Season indexer. Each ISeasonModifier's Do
 * reads its value for that season and pushes it out: talk blocks go to the talk module, a float
 * goes to a global shader property, and other values go into a material. MaterialSeasonModifier
 * passes the material to each SeasonMaterialModifier, which checks the property before the
 * subclass writes it.
 */
using FrameworkNs;
using ModFrameworkNs.Publish;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using ProjectSchoolNs.ModNs;
using ProjectSchoolNs.WorldNs.WallNs;
using Sirenix.OdinInspector;
using Sirenix.Serialization;
using UnityEngine;

namespace ProjectSchoolNs.WorldNs.SeasonNs
{
    [System.Serializable]
    public class SeasonModifierBlock
    {
        public string Remark;
        /// <summary>
        /// SerializeReference lets this one array hold instances of different concrete modifier
        /// classes.
        /// </summary>
        [SerializeReference]
        public ISeasonModifier[] Modifiers;
    }

    /// <summary>
    /// Four values of one type, one per season, read and written through the Season indexer.
    /// </summary>
    [System.Serializable]
    public struct SeasonProperty<TValue>
    {
        public TValue Spring;
        public TValue Summer;
        public TValue Autumn;
        public TValue Winter;

        /// <summary>
        /// Reads the array in spring, summer, autumn, winter order. The array needs at least four
        /// elements, and any beyond the fourth are ignored.
        /// </summary>
        public SeasonProperty(TValue[] array)
        {
           Spring = array[0];
           Summer = array[1];
           Autumn = array[2];
           Winter = array[3];
        }

        public TValue this[Season season]
        {
            // A Season outside the four named cases reads as default, for example 0 for a float or
            // null for an array.
            readonly get =>  season switch
            {
                Season.Spring => Spring,
                Season.Summer => Summer,
                Season.Autumn => Autumn,
                Season.Winter => Winter,
                _ => default
            };

            // Writes for a Season outside the four cases are dropped without error.
            set 
            {
                switch (season)
                {
                    case Season.Spring: Spring = value; break;
                    case Season.Summer: Summer = value; break;
                    case Season.Autumn: Autumn = value; break;
                    case Season.Winter: Winter = value; break;
                }
            }
            
        }
    }

    [System.Serializable]
    public class TalkBlockSeasonModifier : ISeasonModifier
    {
        public SeasonProperty<TalkModule.TalkBlock[]> Talks;

        /// <summary>
        /// Calls the talk module's removal for "SeasonTalk" first, then adds every talk block
        /// listed for the given season, one at a time.
        /// </summary>
        public void Do(Season season)
        {
            Module<TalkModule>.Instance.RemoveTalkBlockFuncation("SeasonTalk");
            foreach (var talk in Talks[season])
            {
                Module<TalkModule>.Instance.AddTalkBlockFuncation(talk);
            }
        }
    }

    [System.Serializable]
    public class ShaderGlobalFloatSeasonModifier : ISeasonModifier
    {
        public string PropertyName;
        public SeasonProperty<float> Value;

        public void Do(Season season)
        {
            // Sets the named global shader float to this season's value, so every shader that
            // reads that global property sees it.
            var value = Value[season];
            Shader.SetGlobalFloat(PropertyName, value);
        }
    }

    [System.Serializable]
    public class MaterialSeasonModifier : ISeasonModifier
    {
        public Material Material;

        [SerializeReference] public SeasonMaterialModifier[] Modifiers;

        /// <summary>
        /// Does nothing without a material or with an empty list. Null entries are skipped, and
        /// every other entry writes into this same Material.
        /// </summary>
        public void Do(Season season)
        {
            if (Material == null) return;
            if (Modifiers.Length == 0) return;
            
            foreach (var modifier in Modifiers)
            {
                modifier?.Do(Material, season);
            }
        }

    }

    /// <summary>
    /// Base for a single material property edit: Do checks the name and the material's property,
    /// and only then calls the subclass's Modify.
    /// </summary>
    [System.Serializable]
    public abstract class SeasonMaterialModifier
    {
        public string PropertyName;
        protected abstract void Modify(Material mat, Season season);

        public void Do(Material mat, Season season)
        {
            // An empty name, or a material without that property, leaves the material unchanged.
            if (string.IsNullOrEmpty(PropertyName)) return;
            if(mat.HasProperty(PropertyName))
                Modify(mat, season);
        }
    }
    
    [System.Serializable]
    public class TextureSeasonMaterialModifier : SeasonMaterialModifier
    {
        public SeasonProperty<Texture> Texture;
        
        protected override void Modify(Material mat, Season season)
        {
            var texture = Texture[season];
                
            // If no texture is set for this season, the material keeps the texture it already has.
            if(!texture)return;
            mat.SetTexture(PropertyName, texture);
        }
    }

    [System.Serializable]
    public class FloatSeasonMaterialModifier : SeasonMaterialModifier
    {
        public SeasonProperty<float> Value;
        
        protected override void Modify(Material mat, Season season)
        {
            var value = Value[season];
            mat.SetFloat(PropertyName, value);
        }
    }

    [System.Serializable]
    public class ColorSeasonMaterialModifier : SeasonMaterialModifier
    {
        public SeasonProperty<Color> Value;
        
        protected override void Modify(Material mat, Season season)
        {
            var value = Value[season];
            mat.SetColor(PropertyName, value);
        }
    }

    [System.Serializable]
    public class Vector4SeasonMaterialModifier : SeasonMaterialModifier
    {
        public SeasonProperty<Vector4> Value;
        
        protected override void Modify(Material mat, Season season)
        {
            var value = Value[season];
            mat.SetVector(PropertyName, value);
        }
    }

    
}
