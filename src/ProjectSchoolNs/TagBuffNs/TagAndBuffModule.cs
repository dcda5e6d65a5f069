/*
 * Loads tag and buff assets from TagAndBuffConfig and serves lookups by id or by name, returning
 * null or false when an entry is absent. It also picks a random tag for a given level from the
 * config's generation table. OnLoad must run before any lookup, because the containers are created
 * there. OnUnload clears the loaded assets.
 */
using System.Collections.Generic;
using ProjectSchoolNs.TagBuffNs;
using FrameworkNs;
using FrameworkNs.AssetNs;
using ProjectSchoolNs.CharacterNs;

namespace ProjectSchoolNs.TagBuffNs
{
    [Before(typeof(CharacterModule))]
    public class TagAndBuffModule : Module<TagAndBuffModule>
    {
        /// <summary>
        /// Reused by Evaluate to hold per-item probabilities and cleared at the start of each call,
        /// so calls to Evaluate must not overlap.
        /// </summary>
        private readonly List<float> pList = new List<float>();
        private TagAndBuffConfig config;

        private AssetContainer<long, string, Tag, TagAndBuffConfig.AssetReference> tags;
        private AssetContainer<long, string, Buff, TagAndBuffConfig.AssetReference> buffs;

        protected override void OnLoad()
        {
            base.OnLoad();
            config = GetConfig<TagAndBuffConfig>();
            // Tags and buffs are each keyed both by the long Id and by the string Name of their
            // config entries, matching the two key interfaces of AssetReference.
            tags = new AssetContainer<long, string, Tag, TagAndBuffConfig.AssetReference>(config.TagAssets, Framework.AssetMgr.AssetLoader);
            buffs = new AssetContainer<long, string, Buff, TagAndBuffConfig.AssetReference>(config.BuffAssets, Framework.AssetMgr.AssetLoader);
        }
        
        protected override void OnUnload()
        {
            // Clears the loaded assets before the base unload; the container fields stay assigned.
            tags.ClearAssets();
            buffs.ClearAssets();
            base.OnUnload();
        }
        
        
        #region 获得标签/Buff
        
        /// <summary>
        /// 通过Id获得标签
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public bool TryGetTag(long tagID, out Tag tag)
        {
            return this.tags.TryGetAsset(tagID, out tag);
        }

        /// <summary>
        /// 通过名字获得标签
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public bool TryGetTag(string tagName, out Tag tag)
        {
            return this.tags.TryGetAsset(tagName,out tag);
        }

        /// <summary>
        /// 通过Id获得BUFF
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public bool TryGetBuff(long buffId, out Buff tag)
        {
            return this.buffs.TryGetAsset(buffId, out tag);
        }

        /// <summary>
        /// 通过名字获得BUFF
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public bool TryGetBuff(string buffName, out Buff tag)
        {
            return this.buffs.TryGetAsset(buffName,out tag);
        }
        #endregion
        #region 获得标签和BUFF
        /// <summary>
        /// 通过Id获得对应的标签
        /// </summary>
        /// <param name="id">标签id</param>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public Tag GetTag(long id)
        {
            // Turns a failed lookup into null, so callers must check the result.
            if (!tags.TryGetAsset(id, out var tag))
            {   
                return null;
            }
            
            return tag;
        }
        /// <summary>
        /// 通过名字获得对应的标签
        /// </summary>
        /// <param name="name">标签名</param>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public Tag GetTag(string name)
        {
            if (!tags.TryGetAsset(name, out var tag))
            {   
                return null;
            }
            
            return tag;
        }


        /// <summary>
        /// 通过Id获得对应的BUFF
        /// </summary>
        /// <param name="id">BUFF id</param>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public Buff GetBuff(long id)
        {
            if (!buffs.TryGetAsset(id, out var buff))
            {
                return null;
            }
            
            return buff;
        }
        
        /// <summary>
        /// 通过Name获得对应的BUFF
        /// </summary>
        /// <param name="name">BUFF name</param>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public Buff GetBuff(string name)
        {
            if (!buffs.TryGetAsset(name, out var buff))
            {   
                return null;
            }
            
            return buff;
        }
        
        #endregion
		/// <summary>
		/// Draws a tag for the given level. Each GenTagItem's curve is evaluated at level, and
		/// ProbabilityTool.GetCurOne picks an index from those values. The index maps back to
		/// GenTagItems because pList is filled in the same order. For example, values 0.2, 0.5 and
		/// 0.3 land at pList positions 0, 1 and 2 for the first three items.
		/// </summary>
		public Tag Evaluate(float level)
        {
            pList.Clear();
            foreach (var item in config.GenTagItems)
            {
                pList.Add(item.Probability.Evaluate(level));
            }

            var index = ProbabilityTool.GetCurOne(pList);
            var item2 =  config.GenTagItems[index];
            // Returns null if the chosen Id has no loaded tag; BackupName is not consulted here.
            return GetTag(item2.Id);
        }
        
    }
}
