/*
 * Stores an alias for a serialized GameObject and keeps SceneObjectLibrary in step with it. Once a
 * target is set, each alias change removes the entry under the old alias and adds one under the
 * new alias. Without a target, only the field changes.
 */
using System;
using UnityEngine;

namespace ProjectSchoolNs.AliasNs
{
    /// <summary>
    /// 可以自动添加到SceneObjectLibrary的对象
    /// </summary>
    [Serializable]
    public class AliasHandler
    {
        string alias;
        public string Alias
        {
            get => alias;
            set
            {
                // Returning on an equal value avoids removing and re-adding the same entry.
                if (alias == value)
                    return;

                // Unity's bool conversion treats a destroyed target like a missing one.
                if (!target)
                {
                    alias = value;
                    return;
                }

                // Removal has to use the old alias, so it runs before the field is reassigned.
                SceneObjectLibrary.RemoveAliasEntities(alias, target);
                alias = value;
                SceneObjectLibrary.AddAliasEntities(alias, target);
            }
        }

        [SerializeField]
        GameObject target;

        public AliasHandler()
        {
        }

        public AliasHandler( GameObject target)
        {
            this.target = target;
        }

        /// <summary>
        /// 专门用于aliasHandlerView修改，因为property无法传入参数
        /// </summary>
        public void SetAlias(string alias)
        {
            Alias = alias;
        }
    }
}
