/*
 * Tracks which character clothing parts and part groups are unlocked. It keeps one set of all
 * unlocked parts, one set per slot (hat, upper, lower, shoe) and one set of unlocked groups.
 * Unlocking a group that sets to sub slots also unlocks each of its parts, and relocking reverses
 * that. The id overloads first look items up in CharacterPartSubModule and ignore unknown ids. Two
 * GameEvent types call these methods through Instance, and the archive stores only ids, which it
 * replays through the same unlock methods on load.
 */
using System.Collections.Generic;
using FrameworkNs;
using FrameworkNs.ArchiveNs;
using ProjectSchoolNs;
using ProjectSchoolNs.CharacterNs;
using ProjectSchoolNs.ClubNs;
using UnityEngine;

namespace Zennerix.CharacterSystem
{
    public class ClothModule : Module<ClothModule>, IArchiveableModule
    {
        /// <summary>
        /// Every unlocked part, whatever its slot; this is the set written to the archive.
        /// </summary>
        public HashSet<CharacterPart> unlockPart = new HashSet<CharacterPart>();
        public HashSet<CharacterPart> hat = new HashSet<CharacterPart>();
        public HashSet<CharacterPart> upper = new HashSet<CharacterPart>();
        public HashSet<CharacterPart> lower = new HashSet<CharacterPart>();
        public HashSet<CharacterPart> shoe = new HashSet<CharacterPart>();

        /// <summary>
        /// Unlocked groups, saved by group id.
        /// </summary>
        public HashSet<CharacterPartGroup> unlockSet = new HashSet<CharacterPartGroup>();

        protected override void OnUnload()
        {
            base.OnUnload();
            // Empties every set, so a later archive load starts from nothing.
            unlockPart.Clear();
            hat.Clear();
            upper.Clear();
            lower.Clear();
            shoe.Clear();
            unlockSet.Clear();
        }

        public bool UnlockPart(CharacterPart part)
        {
            // The part is recorded here even when its mask matches none of the four slots, in
            // which case the method returns false.
            unlockPart.Add(part);
            // The result is the slot set's Add result: true only for a part newly added to hat,
            // lower, upper or shoe.
            if (part.partMask == PartMask.hat)
            {
                return hat.Add(part);
            }
            else if (part.partMask == PartMask.lower)
            {
                return lower.Add(part);
            }
            else if (part.partMask == PartMask.upper)
            {
                return upper.Add(part);
            }
            else if (part.partMask == PartMask.shoe)
            {
                return shoe.Add(part);
            }
            return false;
        }

        public bool RelockPart(CharacterPart part)
        {
            unlockPart.Remove(part);
            // Sources are cleared whatever the removal result.
            part.sources = null;
            if (part.partMask == PartMask.hat)
            {
                return hat.Remove(part);
            }
            else if (part.partMask == PartMask.lower)
            {
                return lower.Remove(part);
            }
            else if (part.partMask == PartMask.upper)
            {
                return upper.Remove(part);
            }
            else if (part.partMask == PartMask.shoe)
            {
                return shoe.Remove(part);
            }
            return false;
        }

        public bool UnlockGroup(CharacterPartGroup group)
        {
            // The result reflects only the group set; member parts already unlocked on their own
            // are simply added again, which leaves them in place.
            var added = unlockSet.Add(group);
            // Only SetToSubSlot groups spread into individual parts; other groups are tracked as a
            // whole.
            if (group.SetToSubSlot)
            {
                foreach (var p in group.GetParts())
                {
                    UnlockPart(p);
                }
            }

            return added;
        }

        public bool UnlockGroup(CharacterPartGroup group, I_GameContentSources sources)
        {
            var added = unlockSet.Add(group);
            // Sources are assigned to the group and to each part before unlocking, so they replace
            // earlier sources even when the group was already unlocked.
            group.sources = sources;
            if (group.SetToSubSlot)
            {
                foreach (var p in group.GetParts())
                {
                    p.sources = sources;
                    UnlockPart(p);
                }
            }

            return added;
        }

        public bool RelockGroup(CharacterPartGroup group)
        {
            var removed = unlockSet.Remove(group);
            group.sources = null;
            if (group.SetToSubSlot)
            {
                foreach (var p in group.GetParts())
                {
                    // Each member part is relocked and loses its sources, even if it was also
                    // unlocked separately.
                    RelockPart(p);
                }
            }

            return removed;
        }
        
        public void UnlockGroup(long groupID,I_GameContentSources sources)
        {
            // An id not found in CharacterPartSubModule is ignored silently.
            if (ProjectSchoolNs.CharacterNs.CharacterPartSubModule.GetPartGroup(groupID, out var group))
            {
                UnlockGroup(group, sources);
            }
        }

        public void RelockGroup(long groupID)
        {
            if (ProjectSchoolNs.CharacterNs.CharacterPartSubModule.GetPartGroup(groupID, out var group))
            {
                RelockGroup(group);
            }
        }

        public void UnlockPart(long partID)
        {
            if (ProjectSchoolNs.CharacterNs.CharacterPartSubModule.GetPart(partID, out CharacterPart part))
            {
                UnlockPart(part);
            }
        }
        
        public void UnlockPart(long partID,I_GameContentSources sources)
        {
            if (ProjectSchoolNs.CharacterNs.CharacterPartSubModule.GetPart(partID, out CharacterPart part))
            {
                part.sources = sources;
                UnlockPart(part);
            }
        }

        public void RelockPart(long partID)
        {
            if (ProjectSchoolNs.CharacterNs.CharacterPartSubModule.GetPart(partID, out CharacterPart part))
            {
                RelockPart(part);
            }
        }

        /// <summary>
        /// Event that unlocks its configured part through Instance, without sources.
        /// </summary>
        public class UnlockCharacterPart : GameEvent
        {
            public CharacterPart part;

            public override void Invoke()
            {
                Instance.UnlockPart(part);
            }
        }

        /// <summary>
        /// Event that unlocks its configured group through Instance, without sources.
        /// </summary>
        public class UnlockCharacterPartGroup : GameEvent
        {
            public CharacterPartGroup group;

            public override void Invoke()
            {
                Instance.UnlockGroup(group);
            }
        }

        #region 存档

        /// <summary>
        /// Archive payload under the ClothData identity; it holds ids only, so sources are not
        /// saved.
        /// </summary>
        [ArchiveDataIdentity("ClothData")]
        [System.Serializable]
        public class ClothModuleArchiveData : ArchiveData
        {
            public List<long> unlockPart = new List<long>();
            public List<long> unlockGroup = new List<long>();
        }

        public void OnLoadArchive(ArchiveContext archiveContext)
        {
            // A new archive has nothing to restore, so the sets are left as they are.
            if (archiveContext.IsNewArchive)
            {
                return;
            }
            
            var data = archiveContext.GetData<ClothModuleArchiveData>();

            // Parts load before groups; ids no longer found are skipped, and repeated ids are
            // harmless because the sets ignore duplicates.
            foreach (var partId in data.unlockPart)
            {
                if (ProjectSchoolNs.CharacterNs.CharacterPartSubModule.GetPart(partId, out var part))
                {
                    UnlockPart(part);
                }
            }
            foreach (var groupId in data.unlockGroup)
            {
                if (ProjectSchoolNs.CharacterNs.CharacterPartSubModule.GetPartGroup(groupId, out var group))
                {
                    // Groups are replayed without sources, and SetToSubSlot groups unlock their
                    // parts again.
                    UnlockGroup(group);
                }
            }
        }

        public void OnSaveArchive(ArchiveContext archiveContext)
        {
            var data = archiveContext.GetData<ClothModuleArchiveData>();
            if (unlockPart!=null)
            {
                foreach (var part in unlockPart)
                {
                    // Parts unlocked through a sub-slot group are written to this list, and their
                    // group is also written to unlockGroup.
                    data.unlockPart.Add(part.Id);
                }
            }

            if (unlockSet!=null)
            {
                foreach (var group in unlockSet)
                {
                    data.unlockGroup.Add(group.Id);
                }
            }
        }

        #endregion
    }
}
