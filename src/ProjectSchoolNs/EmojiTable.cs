/*
 * Maps enum values from several game systems to inline emoji markup for text. Each EmojiGroup
 * keeps serialized key/id pairs and builds a lookup of formatted strings on demand. Other code
 * reads the shared asset through globalTable.
 */
using System;
using System.Collections.Generic;
using FrameworkNs;
using FrameworkNs.ConfigNs;
using Zennerix.CharacterSystem;
using ProjectSchoolNs.CharacterNs;
using ProjectSchoolNs.CourseNs;
using ProjectSchoolNs.SchoolNs;
using ProjectSchoolNs.UINs;
using UnityEngine;

namespace ProjectSchoolNs
{
    [CreateAssetMenu(menuName = "DataTable/System/EmojiTable")]
    public class EmojiTable : ScriptableObject, IConfig
    {
        [Serializable]
        public class EmojiGroup<T>
        {
            public EmojiItem<T>[] items;
            private readonly Dictionary<T, string> dict = new Dictionary<T, string>();
            
            public string Get(T key)
            {
                // The lookup is filled on first use in a build. In the editor it is refilled on
                // every call, so edits to items show at once, and a repeated key keeps its last
                // id.
                if (dict.Count == 0||Application.isEditor)
                {
                    foreach (var item in items)
                    {
                        dict[item.key] = GetEmoji(item.id);
                    }
                }
                // A key with no entry returns null.
                return dict.GetValueOrDefault(key);
            }
        }

        [Serializable]
        public struct EmojiItem<T>
        {
            public T key;
            public int id;
        }
        public EmojiGroup<ModifyValue.ModifyType> modifyValueTypeGroup;
        public EmojiGroup<BasePropertyType> basePropertyGroup;
        public EmojiGroup<CurrencyType> CurrencyTypeGroup;
        public EmojiGroup<CategoryType> KnowledgeGroup;
        public EmojiGroup<StaffAbilityType> teacherAbilityGroup;
        
        /// <summary>
        /// Fetched from the config manager on each access, not cached here.
        /// </summary>
        public static EmojiTable globalTable => Framework.ConfigMgr.GetConfig<EmojiTable>();


        /// <summary>
        /// Wraps the id in a TextMeshPro style tag, so id 7 becomes
        /// "&lt;style=Emoji&gt;7&lt;/style&gt;".
        /// </summary>
        static string GetEmoji(int id)
        {
            return $"<style=Emoji>{id}</style>";
        }
    }
}
