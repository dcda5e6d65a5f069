/*
 * Base class for CharacterModule sub-modules that react to save lifecycle and roster changes. Each
 * public entry point only forwards to a protected virtual hook whose default does nothing. A
 * subclass therefore overrides just the hooks it needs, while callers always go through the public
 * methods. Per-character hooks get one entity with its save record; the bulk hooks get the archive
 * context and the whole id-to-entity map.
 */
using System.Collections.Generic;
using FrameworkNs;
using FrameworkNs.ArchiveNs;
using Zennerix.CharacterSystem;

namespace ProjectSchoolNs.CharacterNs
{
    /// <summary>
    /// 角色模块的子模块：角色模块在新存档、读写存档、增删角色时逐个通知
    /// </summary>
    public abstract class CharacterSubModule : SubModule<CharacterModule>
    {
        /// <summary>
        /// 新开存档
        /// </summary>
        public virtual void NewArchive()
        {
        }

        /// <summary>
        /// Forwards one character's save record to OnLoadCharacterItemPO, where a subclass reads
        /// back its own data.
        /// </summary>
        public void LoadCharacterItemPO(CharacterEntity characterEntity, CharacterItem_PO characterItemPO)
        {
            OnLoadCharacterItemPO(characterEntity, characterItemPO);
        }

        /// <summary>
        /// Save counterpart: a subclass writes its per-character data into the given record.
        /// </summary>
        public void SaveCharacterItemPO(CharacterEntity characterEntity, CharacterItem_PO characterItemPO)
        {
            OnSaveCharacterItemPO(characterEntity, characterItemPO);
        }

        /// <summary>
        /// 全部角色读取完成后调用
        /// </summary>
        public void LoadCharacterEntities(ArchiveContext archiveContext, IReadOnlyDictionary<long, CharacterEntity> characterEntities)
        {
            OnLoadCharacterEntities(archiveContext, characterEntities);
        }

        /// <summary>
        /// Bulk counterpart of the per-character save, given every character keyed by id.
        /// </summary>
        public void SaveCharacterEntities(ArchiveContext archiveContext, IReadOnlyDictionary<long, CharacterEntity> characterEntities)
        {
            OnSaveCharacterEntities(archiveContext, characterEntities);
        }

        /// <summary>
        /// Called as a character joins the roster; RemoveCharacterEntity is its counterpart for
        /// leaving.
        /// </summary>
        public void AddCharacterEntity(CharacterEntity entity)
        {
            OnAddCharacterEntity(entity);
        }

        public void RemoveCharacterEntity(CharacterEntity entity)
        {
            OnRemoveCharacterEntity(entity);
        }

        /// <summary>
        /// The hooks are empty by default, so overriding is optional and overrides have no base
        /// behaviour to call.
        /// </summary>
        protected virtual void OnLoadCharacterItemPO(CharacterEntity characterEntity, CharacterItem_PO characterItemPO)
        {
        }

        protected virtual void OnSaveCharacterItemPO(CharacterEntity characterEntity, CharacterItem_PO characterItemPO)
        {
        }

        protected virtual void OnLoadCharacterEntities(ArchiveContext archiveContext, IReadOnlyDictionary<long, CharacterEntity> characterEntities)
        {
        }

        protected virtual void OnSaveCharacterEntities(ArchiveContext archiveContext, IReadOnlyDictionary<long, CharacterEntity> characterEntities)
        {
        }

        protected virtual void OnAddCharacterEntity(CharacterEntity entity)
        {
        }

        protected virtual void OnRemoveCharacterEntity(CharacterEntity entity)
        {
        }
    }
}
