/*
 * Loads the other-staff type, ability and race tables from config into lookups, answers definition
 * and minimum-ability queries with fallbacks, and moves other-staff characters in and out of the
 * archive. GetStaffItemPOs hands the base class the archived item list, and ReadJob attaches a
 * race to each loaded OtherStaffItem_PO by its raceID. On save, every entity whose job is
 * OtherStaff is written into a new OtherStaff_PO that replaces the archived one. raceDict is
 * filled in OnLoad, so race lookups in ReadJob depend on OnLoad having run first.
 */
using System.Collections.Generic;
using FrameworkNs;
using FrameworkNs.ArchiveNs;
using FrameworkNs.UtilitiesNs;
using Zennerix.CharacterSystem;
using ProjectSchoolNs.CharacterNs.GenerateNs;
using UnityEngine;

namespace ProjectSchoolNs.CharacterNs
{
    public class OtherStaffSubModule : StaffSubModuleBase<OtherStaff>
    {
        public OtherStaffSubModuleConfig config { get; private set; }

        /// <summary>
        /// Keyed by each definition's type and filled once in OnLoad from config.
        /// </summary>
        private readonly Dictionary<OtherStaffType, OtherStaffTypeDefinition> definitions = new();
        private readonly Dictionary<StaffAbilityType, StaffAbilityTypeDefinition> abilityDefinitions = new();
        /// <summary>
        /// One shared empty definition that GetDefinition returns for any type missing from config,
        /// so callers never receive null; every miss gets this same instance.
        /// </summary>
        private readonly OtherStaffTypeDefinition fallbackDef = new OtherStaffTypeDefinition();
        /// <summary>
        /// Race configs by id; on a repeated id the first entry stays and the later one is only
        /// logged as an error.
        /// </summary>
        public readonly Dictionary<long, OtherStaffRaceConfig> raceDict = new();


        protected override void OnLoad()
        {
            base.OnLoad();
            config = GetConfig<OtherStaffSubModuleConfig>();
            CollectionUtility.AddRange(definitions, config.otherStaffDefinitions, d => d.type);
            CollectionUtility.AddRange(abilityDefinitions, config.abilityDefinitions, d => d.type);
            foreach (var r in config.OtherStaffRaceConfigs)
            {
                if (!raceDict.TryAdd(r.id, r))
                {
                    Debug.LogError($"other staff race id 重复：{r.id} {r.name}", r);
                }
            }
        }

        protected override CharacterJobType jobType => CharacterJobType.otherStaff;


        public OtherStaffTypeDefinition GetDefinition(OtherStaffType type)
        {
            return definitions.GetValueOrDefault(type) ?? fallbackDef;
        }

        public float GetMinAbility(StaffAbilityType type)
        {
            // A type with no definition, or a null definition, yields a minimum of 0.
            return abilityDefinitions.GetValueOrDefault(type)?.minValue ?? 0;
        }

        protected override IReadOnlyList<StaffItem_PO> GetStaffItemPOs(ArchiveContext archiveContext)
        {
            // Null when the archive has no other-staff data or that data has no PO; the
            // null-conditional chain returns null instead of throwing.
            return archiveContext.GetData<OtherStaffSubModuleArchiveData>()?.PO?.Items;
        }

        protected override void ReadJob(OtherStaff staff, StaffItem_PO staffItemPO)
        {
            base.ReadJob(staff, staffItemPO);
            // A race is read only from other-staff items; an unknown raceID leaves staff.Race as
            // it was.
            if (staffItemPO is OtherStaffItem_PO)
            {
                if (raceDict.TryGetValue(staffItemPO.raceID, out var config))
                {
                    staff.Race = config;
                }
            }
        }

        protected override void OnSaveCharacterEntities(ArchiveContext archiveContext,
            IReadOnlyDictionary<long, CharacterEntity> characterEntities)
        {
            base.OnSaveCharacterEntities(archiveContext, characterEntities);
            // The archived PO is replaced outright by a freshly built one, so entities that are no
            // longer present drop out of the save.
            archiveContext.GetData<OtherStaffSubModuleArchiveData>().PO = CreatePO(characterEntities);
        }

        private OtherStaff_PO CreatePO(IReadOnlyDictionary<long, CharacterEntity> characterEntities)
        {
            OtherStaff_PO po_pos = new OtherStaff_PO();
            foreach (var (key, characterEntity) in characterEntities)
            {
                // Entities whose job is not OtherStaff are skipped.
                var staff = characterEntity.CharacterInfo.Job as OtherStaff;
                if (staff != null)
                {
                    OtherStaffItem_PO itemPo = new OtherStaffItem_PO();
                    WriteJob(itemPo, characterEntity, staff);
                    po_pos.Items.Add(itemPo);
                }
            }

            return po_pos;
        }


        private void WriteJob(OtherStaffItem_PO itemPo, CharacterEntity entity, OtherStaff staff)
        {
            WriteStaff(itemPo, entity, staff);
        }
    }
}
