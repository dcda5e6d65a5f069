/*
 * Keeps the school's cats in step with the character system. On load it indexes the config's cat
 * type parts by id and its special cats by code and by type id. A per-frame timer spawns
 * recruit-candidate cats, each with an adoption mission, and named special cats can be adopted on
 * request. Character add and remove hooks keep catList and the count notifications current. Save
 * writes every Cat-job entity plus the candidate ids; load rebuilds Cat jobs onto existing
 * entities, and the after-load pass removes the saved candidates.
 */
using FrameworkNs;
using FrameworkNs.ArchiveNs;
using Zennerix.Common;
using Zennerix.CharacterSystem;
using ProjectSchoolNs.MissionNs;
using ProjectSchoolNs.UINs;
using ProjectSchoolNs.WorldNs;
using System.Collections.Generic;
using System.Linq;
using Sirenix.Utilities;
using UnityEngine;
using Google.Protobuf;
using Newtonsoft.Json.Linq;

namespace ProjectSchoolNs.CharacterNs
{
    public class CatSubModule : CharacterSubModule, IUpdatable, IArchiveAfterLoadProcessModule
    {
        /// <summary>
        /// Set in OnLoad; OnUpdate and AddSpecialCat read it, so they assume OnLoad has already
        /// run.
        /// </summary>
        public CatModuleConfig config;
        public List<CharacterEntity> catList;

        /// <summary>
        /// Cat type parts keyed by their unique id. OnAddCat looks up a cat's head appearance value
        /// here to pick its icon.
        /// </summary>
        public readonly Dictionary<long, CatTypePart> CatTypeParts = new();

        /// <summary>
        /// Every code listed by a special cat config maps to that config, so one config can answer
        /// to several names.
        /// </summary>
        public readonly Dictionary<string, SpecialCatConfig> specialCatNameDict = new Dictionary<string, SpecialCatConfig>();
        /// <summary>
        /// Special cat configs keyed by their type part id. ReadJob uses it to turn a saved typeID
        /// back into a config.
        /// </summary>
        public readonly Dictionary<long, SpecialCatConfig> specialCatPartIDDict = new Dictionary<long, SpecialCatConfig>();

        /// <summary>
        /// Cats spawned by the recruit timer and not yet adopted. Their ids are saved so
        /// OnAfterLoadArchive can remove those cats after a load.
        /// </summary>
        public List<CharacterEntity> RecruitcatList = new List<CharacterEntity>();

        /// <summary>
        /// Seconds since the last recruit spawn. OnUpdate adds to it and resets it.
        /// </summary>
        public float catRecruiterCoolDown;

        public ScheduleNs.ScheduleInstance BaseSchedule;
        //=========================事件=========
        public event System.Action onCatListChange;

        /// <summary>
        /// Generates a random cat, adds it as a character, makes it awake and visible, and opens
        /// the adoption mission with the entity bound to the "Cat" property. The cat is also
        /// recorded as a recruit candidate.
        /// </summary>
        public void AddRecruitCat()
        {
            {
                var c = Module<CharacterModule>.Instance.CatSubModule.config.GenerateCat();
                var cat = Module<CharacterModule>.Instance.AddCharacterInstance(c);
                cat.WakeUp(false);
                cat.SetVisable(true);
                DynamicPorperty prop = new DynamicPorperty();
                prop.SetPorperty("Cat", cat);
                Module<MissionModule>.Instance.OpenGraphMission(config.AdoptCatMission, prop);
                RecruitcatList.Add(cat);
            }
        }

        public void RemoveCat(CharacterEntity cat)
        {
            Module<CharacterModule>.Instance.RemoveCharacterInstance(cat);
        }

        protected override void OnStart()
        {
            base.OnStart();

            catList = new List<CharacterEntity>();
        }

        protected override void OnLoad()
        {
            base.OnLoad();

            config = GetConfig<CatModuleConfig>();

            // Pre-sizing only sets capacity. If two parts share an id, the later one wins.
            CatTypeParts.EnsureCapacity(config.CatTypeParts.Length);
            foreach (var catTypePart in config.CatTypeParts)
            {
                CatTypeParts[catTypePart.id] = catTypePart;
            }

            BaseSchedule = new ScheduleNs.ScheduleInstance(config.BaseSchedule);
            // A config with an empty codes array enters neither dictionary, because the type-id
            // entry is written inside the per-code loop.
            foreach (var catCfg in config.specialCats)
            {
                foreach (var name in catCfg.codes)
                {
                    specialCatNameDict[name] = catCfg;
                    specialCatPartIDDict[catCfg.type.id] = catCfg;
                }
            }
        }

        /// <summary>
        /// Spawns one candidate once accumulated time strictly exceeds catRecruiterTimeRange, then
        /// resets to zero. For example, with a range of 60 and a sum of 60.02, it spawns and drops
        /// the 0.02 overshoot. A sum of exactly 60 waits another frame.
        /// </summary>
        public void OnUpdate(float dt)
        {
            catRecruiterCoolDown += dt;
            if (catRecruiterCoolDown > config.catRecruiterTimeRange)
            {
                AddRecruitCat();
                catRecruiterCoolDown = 0;
            }
        }
        #region
        /// <summary>
        /// Registers a cat: adds it to catList, sets its icon, gives it the cat thinking behaviour
        /// group and the physiological property, and makes it visible, awake, attending and
        /// unpaused. Listeners always hear the list change. The count notification is optional
        /// because archive loading passes false.
        /// </summary>
        public void OnAddCat(CharacterEntity cat, bool notifyChanged)
        {
            catList.Add(cat);
            // The icon is null when the head value matches no cat type part.
            cat.CharacterInfo.Icon = CatTypeParts.GetValueOrDefault(cat.CharacterInfo.Appearance.Head)?.icon;
            cat.AddBehaviourGroupByName("猫猫思考", null, -1f, -1f);
            cat.AddCharacterCustomProperty<CatPhysiologicalProperty>(CharacterCustomPropertyType.CatPhysiologicalProperty);
            cat.SetVisable(true);
            cat.WakeUp(false);
            cat.IsAttendance = true;
            cat.isLogicPause = false;
            onCatListChange?.Invoke();
            if (notifyChanged)
            {
                // The old count is rebuilt from the new one, so adding a fourth cat reports 3 to
                // 4.
                Owner.NotifyCharacterCountChanged(CharacterJobType.cat, catList.Count - 1, catList.Count);
            }
        }
        /// <summary>
        /// Reports Count+1 to Count whether or not Remove actually found the cat.
        /// </summary>
        public void OnRemoveCat(CharacterEntity cat)
        {
            catList.Remove(cat);
            onCatListChange?.Invoke();
            Owner.NotifyCharacterCountChanged(CharacterJobType.cat, catList.Count + 1, catList.Count);
        }
        protected override void OnAddCharacterEntity(CharacterEntity entity)
        {
            base.OnAddCharacterEntity(entity);
            if (entity.CharacterInfo.Job is Cat cat)
            {
                OnAddCat(entity, true);
            }
        }
        protected override void OnRemoveCharacterEntity(CharacterEntity entity)
        {
            base.OnRemoveCharacterEntity(entity);
            if (entity.CharacterInfo.Job is Cat cat)
            {
                OnRemoveCat(entity);
            }
        }
        #endregion
        #region 添加特殊猫
        /// <summary>
        /// Adopts the special cat whose code is name. Unknown codes return silently. A cat already
        /// in catList with the same config only shows a tip.
        /// </summary>
        public void AddSpecialCat(string name)
        {
            if (!specialCatNameDict.TryGetValue(name, out SpecialCatConfig scc))
            {
                return;
            }
            if (catList.Any(c =>
            {
                return c.Job is Cat cat && cat.specialCatConfig == scc;
            }))
            {
                Singleton<UIManager>.Instance.ShowTips(Framework.I18nMgr.GetFormartText("keyX已招募过", "{0}已招募过", scc.name.GetText()));
                return;
            }
            // The cat is generated with the special type part, then renamed and flagged before it
            // becomes an entity.
            var c = config.GenerateCat(scc.type);
            c.Name = scc.name;
            c.IsSpecial = true;

            var curEntity = Module<CharacterModule>.Instance.AddCharacterInstance(c);
            curEntity.WakeUp(false);
            // Needs at least one school gate. The cat appears at the first one.
            curEntity.SetPosition(Module<MapModule>.Instance.MaplandSubModule.schoolGates[0].transform.position);
            curEntity.SetVisable(true);

            // The config is attached only after the entity exists. The duplicate check above
            // depends on this field, so it must stay set.
            if (c.Job is Cat curCat)
            {
                curCat.specialCatConfig = scc;
            }

            // The toast's click callback reselects and refocuses the cat. The same selection also
            // runs right away, after PopAllStates closes open UI states.
            CommonMessageBox.NewSoftMessageBoxV2(null, Framework.I18nMgr.GetFormartText("key已领养特殊猫咪x", "已领养{0}", scc.name.GetText()), c.Icon, () =>
            {
                Module<MapModule>.Instance.MapSelecterSubModule.SetSelectObject(curEntity);
                curEntity.Focus();
            }, null, 5, true);

            UI_Main.Instance.PopAllStates();

            Module<MapModule>.Instance.MapSelecterSubModule.SetSelectObject(curEntity);
            curEntity.Focus();
            // The post-recruit mission opens only once, even across repeated adoptions of
            // different cats that share it.
            if (!Module<MissionModule>.Instance.IsOpenedMissionById(scc.postRecruitMissionID))
            {
                Module<MissionModule>.Instance.OpenGraphMission(scc.postRecruitMissionID);
            }
        }
        #endregion
        /// <summary>
        /// Restores Cat jobs from the archive onto entities already loaded by id. New archives and
        /// archives with no cat items return early and leave catList untouched.
        /// </summary>
        protected override void OnLoadCharacterEntities(ArchiveContext archiveContext, IReadOnlyDictionary<long, CharacterEntity> characterEntities)
        {
            base.OnLoadCharacterEntities(archiveContext, characterEntities);
            if (archiveContext.IsNewArchive)
            {
                return;
            }

            var saveData = archiveContext.GetData<CatModuleArchiveData>();
            if (saveData.cat == null || saveData.cat.CatItem.Count <= 0)
            {
                return;
            }

            catList.Clear();
            foreach (var item in saveData.cat.CatItem)
            {
                var id = item.UniqueId;
                // Entries without a numeric UniqueId fall back to converting their Guid Id into
                // the same 64-bit key space. Entries whose id matches no entity are skipped.
                if (id == 0 && !item.Id.IsEmpty)
                {
                    id = FrameworkNs.UtilitiesNs.Utilities.ConvertGuid2Int64(item.Id.ToGuid());
                }
                if (characterEntities.TryGetValue(id, out var entity))
                {
                    Cat cat = new Cat();
                    ReadJob(cat, item);
                    entity.SetJob(cat);
                    // Registration runs without a count notification, because this rebuilds
                    // existing state rather than adding a cat.
                    OnAddCat(entity, false);
                    entity.GetBaseSchedule();
                }
            }
        }
        protected override void OnSaveCharacterEntities(ArchiveContext archiveContext, IReadOnlyDictionary<long, CharacterEntity> characterEntities)
        {
            base.OnSaveCharacterEntities(archiveContext, characterEntities);
            var saveData = archiveContext.GetData<CatModuleArchiveData>();
            saveData.cat = CreateCatPO(characterEntities);
        }

        /// <summary>
        /// Saves every entity with a Cat job, not just those in catList, plus the ids of pending
        /// recruit candidates.
        /// </summary>
        private Cat_PO CreateCatPO(IReadOnlyDictionary<long, CharacterEntity> characterEntities)
        {
            Cat_PO catPO = new Cat_PO();
            foreach (var (id, character) in characterEntities)
            {
                if (character.CharacterInfo.Job is Cat cat)
                {
                    CatItem_PO catItem_PO = new CatItem_PO();
                    WriteJob(catItem_PO, character, cat);
                    catPO.CatItem.Add(catItem_PO);
                }
            }
            foreach (var item in RecruitcatList)
            {
                catPO.RecruitcatList.Add(item.Id);
            }
            return catPO;
        }

        private static void WriteJob(CatItem_PO catItem_PO, CharacterEntity entity, Cat cat)
        {
            ProfessionItemEx.WriteJob(catItem_PO, entity, cat);
            catItem_PO.friendliness = cat.friendliness;
            // Non-special cats store -1. On load, ReadJob leaves specialCatConfig unset when the
            // id matches no special type.
            catItem_PO.typeID = cat.specialCatConfig?.type.id ?? -1;
        }
        private void ReadJob(Cat cat, CatItem_PO catItem)
        {
            ProfessionItemEx.ReadJob(catItem, cat);
            cat.friendliness = catItem.friendliness;
            if (specialCatPartIDDict.TryGetValue(catItem.typeID, out var scc))
            {
                cat.specialCatConfig = scc;
            }
        }
        /// <summary>
        /// Removes every cat whose id is in the saved recruit list, so candidates never outlive a
        /// load. Iterating backwards keeps indices valid if removal shrinks catList.
        /// </summary>
        public void OnAfterLoadArchive(ArchiveContext archiveContext)
        {
            var saveData = archiveContext.GetData<CatModuleArchiveData>();
            for(int i = catList.Count - 1; i >= 0; i--)
            {
                CharacterEntity cat = catList[i];
                if (saveData.cat.RecruitcatList.Contains(cat.Id))
                {
                    Module<CharacterModule>.Instance.StarCharacterSubModule.OnCharacterLeave(cat, StarCharacterSubModule.LeaveReason.normal);
                    Module<CharacterModule>.Instance.RemoveCharacterInstance(cat);
                }
            }
        }
    }
}
