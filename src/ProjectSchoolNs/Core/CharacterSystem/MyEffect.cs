/*
 * Status effects that attach modifiers to characters, organizations, stores and global price or
 * staff properties, tick by tick. Most derive from RegulatorEffect, which hooks the holder's
 * job-slot change event on each OnTick. When a qualifying slot changes, the organization of that
 * slot is stored in awa and passed to SetOrg with isSet true, and the previous one is released
 * with isSet false. RegulatorUnderlingEffect narrows SetOrg to the non-regulator members of that
 * organization and forwards later hires and firings to OnUnderlingChange. OnEnd unhooks events and
 * unregisters each subclass's modifiers, and several subclasses keep an isOn or isRegistered flag
 * so repeated calls do not register twice.
 */
using System.Collections.Generic;
using FrameworkNs;
using FrameworkNs.PoolNs;
using Helpers2;
using Zennerix.CharacterSystem;
using Zennerix.Map;
using Zennerix.OrganizationSystem;
using ProjectSchoolNs.CharacterNs;
using ProjectSchoolNs.ClubNs;
using ProjectSchoolNs.GameItemNs;
using ProjectSchoolNs.OrganizationalNs;
using ProjectSchoolNs.WorldNs;
using ProjectSchoolNs.WorldNs.FacilityNs;
using Sirenix.OdinInspector;
using UnityEngine;

namespace ProjectSchoolNs.Core.CharacterSystem
{
    /// <summary>
    /// Each tick applies the satisfaction modifier to every other character that the character
    /// module reports near the holder; OnEnd does nothing, so nothing applied here is undone.
    /// </summary>
    [System.Serializable]
    public class IdolEffect : EffectData
    {
        public int range;
        public SatisfactionModifyerSelecter modifier;
        
        public override void OnTick(CharacterEntity character)
        {
            // The list comes from a collection pool and is given back when the scope is disposed,
            // so it must not be kept past this block.
            using (var scope = CollectionPool.GetCollectionScope<List<CharacterEntity>>())
            {
                // The search size passed is range on X and Z but 1 on Y, so range 5 gives (5, 1,
                // 5); the call fills the pooled list.
                Module<CharacterModule>.Instance.GetNearbyCharacter(character.Position, new Vector3(range, 1, range),
                    scope.Collection);

                foreach (var characterEntity in scope.Collection)
                {
                    // 나만 제외
                    if (characterEntity == character) continue;
                    
                    characterEntity.AddSatisfactionMdify(modifier, 0);
                }
            }
        }

        public override void OnEnd(CharacterEntity character)
        {
        }

        public override string GetInfo()
        {
            return null;
        }

        public override Sprite GetIcon()
        {
            return null;
        }
    }

    /// <summary>
    /// Gives the satisfaction modifier to each non-regulator member of the bound organization when
    /// the binding is made or when they join, and removes it when they are fired or the binding is
    /// released.
    /// </summary>
    [System.Serializable]
    public class SatisfactionRegulatorEffect : RegulatorUnderlingEffect
    {
        public SatisfactionModifyerSelecter modifier;

        protected override void OnUnderlingChange(CharacterEntity underling, bool isAdd)
        {
            if (isAdd)
            {
    
                underling.AddSatisfactionMdify(modifier, 0);
            }
            else
            {
                underling.RemoveSatisfactionModifyer(modifier);
            }
        }
    }
    
    /// <summary>
    /// Watches the room of the bound organization when its template id equals orgID. On that room's
    /// furniture, each interactive slot of the chosen slot type grants the satisfaction modifier to
    /// a character when their interaction ends. Furniture added to or removed from the room later
    /// is hooked or unhooked through the room events.
    /// </summary>
    [System.Serializable]
    public class DoctorEffect : RegulatorEffect
    {
        [OrganizationSelector]
        public long orgID;
        public InteractiveSlotSelectorV2 slotType;
        public SatisfactionModifyerSelecter modifier;
        /// <summary>
        /// The organization currently handled; HandleAll reads it, which is why it is assigned
        /// between the two HandleAll calls.
        /// </summary>
        private Organization org;

        protected override void SetOrg(Organization org, bool isSet)
        {
            // Handlers are first stripped from the furniture of the previously stored org, then
            // org is replaced, and with isSet true the new org's furniture is hooked; with isSet
            // false the org stays stored but unhooked.
            HandleAll(false);
            this.org = org;
            if(isSet)
                HandleAll(true);
                    
            // A null org, or one whose template id differs from orgID, leaves the room events
            // untouched.
            if(org && orgID == org.TemplateId)
            {
                if (org.MapFacility?.Room != null)
                {
                    // Removing before adding keeps at most one subscription of each handler from
                    // this instance, even if SetOrg runs with isSet true several times.
                    org.MapFacility.Room.onAddFurniture -= OnRoomAddFurniture;
                    org.MapFacility.Room.onRemoveFurniture -= OnRoomRemoveFurniture;
                    if (isSet)
                    {
                        org.MapFacility.Room.onAddFurniture += OnRoomAddFurniture;
                        org.MapFacility.Room.onRemoveFurniture += OnRoomRemoveFurniture;
                    }
                }
            }
        }

        public override void OnEnd(CharacterEntity character)
        {
            base.OnEnd(character);
            // Releases the furniture and room hooks after the base has released awa; org may be
            // null here, which HandleAll and the check in SetOrg both tolerate.
            SetOrg(org, false);
        }

        void OnRoomAddFurniture(FurnitureInstance furniture) => HandleFurniture(furniture, true);
        void OnRoomRemoveFurniture(FurnitureInstance furniture) => HandleFurniture(furniture, false);
        
        /// <summary>
        /// Does nothing when org is null, when its template id differs from orgID, or when it has
        /// no map facility room; otherwise handles every furniture in the room.
        /// </summary>
        void HandleAll(bool add)
        {
            if (!org)
                return;

            if (orgID != org.TemplateId || org.MapFacility?.Room == null)
                return;

            foreach (var furnitureInstance in org.MapFacility.Room.FurnitureInstances)
            {
                HandleFurniture(furnitureInstance, add);
            }
        }

        /// <summary>
        /// Only slots whose type id matches slotType are touched; the handler is removed before it
        /// may be re-added, so calling with add true twice still leaves one subscription.
        /// </summary>
        void HandleFurniture(FurnitureInstance furniture, bool add)
        {
            foreach (var interactiveSlot in furniture.interactiveSlot)
            {
                if(interactiveSlot.Type.InteractiveSlotTypeID == slotType.InteractiveSlotTypeID)
                {
                    interactiveSlot.onEndInteract -= OnSlotEndInteract;
                    if(add)
                        interactiveSlot.onEndInteract += OnSlotEndInteract;
                }
            }
        }

        void OnSlotEndInteract(CharacterEntity character)
        {
            // A null character gets nothing applied.
            character?.AddSatisfactionMdify(modifier, 0);
        }
    }

    /// <summary>
    /// While the holder holds a regulator or single club slot in an organization whose map facility
    /// id equals facilityID, registers an integer addition modifier on that club's
    /// RecommendPointModify.
    /// </summary>
    [System.Serializable]
    public class RecommendPointEffect : RegulatorEffect
    {
        [FacilitySelector]
        public long facilityID;

        /// <summary>
        /// SetOrg fills this through TryGetClubFromOrganization, and it is kept afterwards;
        /// SetState uses it for both registering and unregistering.
        /// </summary>
        private ClubBase clubBase;
        private MathIntPropertyModifier modifier;
        /// <summary>
        /// Records whether the modifier is meant to be applied, which lets SetState ignore repeated
        /// requests for the same state.
        /// </summary>
        private bool isOn;
       
        /// <summary>
        /// Replaces the base rule, which binds the Main slot, with the same logic for the Club
        /// slot: any slot change releases awa first, and only a Club change to a
        /// regulator-or-single slot binds a new one.
        /// </summary>
        protected override void OnProfessionSlotChanged(JobNumber obj)
        {
            if (awa)
            {
                SetOrg(awa, false);
                awa = null;
            }
            
            if (obj != JobNumber.Club)
            {
                return;
            }

            if (!profession.TryGetJobSlot(JobNumber.Club, out var slot) || !slot.isRegulatorOrSingle)
            {
                return;
            }

            awa = slot.Organization;
            SetOrg(awa, true);
        }

        public override void OnEnd(CharacterEntity character)
        {
            // Switching off before base.OnEnd means the base's later SetOrg(awa, false) finds isOn
            // already false and changes nothing.
            SetState(false);
            base.OnEnd(character);
        }

        protected override void SetOrg(Organization org, bool isSet)
        {
            // A missing map facility gives a null id that never equals facilityID, so such
            // organizations are skipped.
            if (org == null || org.MapFacility?.Facility.Id != facilityID)
            {
                return;
            }

            Module<ClubModule>.Instance.TryGetClubFromOrganization(org, out clubBase);
            SetState(isSet);
        }

        void SetState(bool on)
        {
            // Repeated calls with the same state return here; two calls with on in a row leave a
            // single registration.
            if (isOn == on) return;
            isOn = on;
            // Built on the first call and reused, so the instance unregistered later is the same
            // one that was registered.
            modifier ??= new MathIntPropertyModifier {
                Type = MathIntPropertyModifier.MathType.Addition,
                Value = value
            };

            // isOn has already flipped even when no club was found, so the state changes without
            // touching any property.
            if (clubBase == null) return;
                
            if (on)
            {
                clubBase.RecommendPointModify.RegisterModifier(modifier);
            }
            else
            {
                clubBase.RecommendPointModify.UnregisterModifier(modifier);
            }
        }
    }

    /// <summary>
    /// Base for effects tied to the organization of one of the holder's job slots. Subclasses
    /// implement SetOrg, which is called with true when an organization becomes bound and with
    /// false when it is released, while awa holds the organization currently bound.
    /// </summary>
    [System.Serializable]
    public abstract class RegulatorEffect : EffectData
    {
        /// <summary>
        /// Cached from the holder on each tick; OnProfessionSlotChanged and OnEnd both work on this
        /// cached value.
        /// </summary>
        protected CharacterProfession profession;
        protected Organization awa;
        protected abstract void SetOrg(Organization org, bool isSet);

        public override void OnTick(CharacterEntity character)
        {
            // A null character, info or job leaves profession null, and no subscription is made.
            profession = character?.CharacterInfo?.Job;
            if (profession == null)
            {
                return;
            }

            // Removing before adding keeps one handler registered although this runs every tick.
            // OnTick never calls SetOrg itself, so binding happens only when JobSlotChanged fires.
            profession.JobSlotChanged -= OnProfessionSlotChanged;
            profession.JobSlotChanged += OnProfessionSlotChanged;
        }

        public override void OnEnd(CharacterEntity character)
        {
            // The bound organization is released before the event is dropped, so subclasses
            // receive SetOrg(awa, false) while awa is still set.
            if (awa)
            {
                SetOrg(awa, false);
                awa = null;
            }

            if (profession == null)
            {
                return;
            }
            
            profession.JobSlotChanged -= OnProfessionSlotChanged;
        }

        public override string GetInfo()
        {
            return null;
        }

        public override Sprite GetIcon()
        {
            return null;
        }

        protected virtual void OnProfessionSlotChanged(JobNumber obj)
        {
            // Any slot change releases the current binding first, whichever slot changed.
            if (awa)
            {
                SetOrg(awa, false);
                awa = null;
            }
            
            // Only a Main slot change rebinds; a change to any other slot leaves awa null.
            if (obj != JobNumber.Main)
            {
                return;
            }

            var jobSlot = profession.MainJobSlot;
            // A missing slot, or one that is neither regulator nor single, binds nothing.
            if (jobSlot == null || !jobSlot.isRegulatorOrSingle)
            {
                return;
            }

            awa = profession.MainJobSlot.Organization;
            SetOrg(awa, true);
        }
    }

    /// <summary>
    /// Turns an organization binding into per-member calls. Every member of each non-regulator job
    /// slot is passed to OnUnderlingChange, and while the binding holds, members hired or fired
    /// later arrive through the slot events.
    /// </summary>
    [System.Serializable]
    public abstract class RegulatorUnderlingEffect : RegulatorEffect
    {
        protected abstract void OnUnderlingChange(CharacterEntity underling, bool isAdd);

        protected override void SetOrg(Organization org, bool isSet)
        {
            // org must be non-null; the base only ever passes a non-null awa.
            foreach (var value in org.JobSlotDict.Values)
            {
                if (value.isRegulator)
                    continue;

                if (isSet)
                {
                    // Each binding adds one subscription per slot, and a matching release with
                    // isSet false removes it.
                    value.OnAddCharacter += OnAddUnderling;
                    value.OnFireCharacter += OnRemoveUnderling;
                }
                else
                {
                    value.OnAddCharacter -= OnAddUnderling;
                    value.OnFireCharacter -= OnRemoveUnderling;
                }

                // Current members get the same isSet as future arrivals, so on release every
                // present member is removed as well.
                foreach (var member in value.GetMembers())
                {
                    OnUnderlingChange(member, isSet);
                }
            }
        }

        void OnAddUnderling(CharacterEntity underling)
        {
            OnUnderlingChange(underling, true);
        }

        void OnRemoveUnderling(CharacterEntity underling)
        {
            OnUnderlingChange(underling, false);
        }
    }

    /// <summary>
    /// Adds value to the chosen base property of each underling through one float modifier shared
    /// by all of them.
    /// </summary>
    [System.Serializable]
    public class BasePropertyRegulatorEffect : RegulatorUnderlingEffect
    {
        public BasePropertyType basePropertyType;
        private MathFloatPropertyModifier modifier;

        public override void OnTick(CharacterEntity character)
        {
            // Created before base.OnTick hooks the slot event, so the modifier exists by the time
            // any SetOrg reaches OnUnderlingChange.
            modifier ??= new MathFloatPropertyModifier
            {
                Type = MathFloatPropertyModifier.MathType.Addition,
                Value = value
            };

            base.OnTick(character);
        }

        protected override void OnUnderlingChange(CharacterEntity underling, bool isAdd)
        {
            // A null underling, or a type with no matching property, yields null and is skipped.
            var prop = underling?.CharacterInfo.baseProperty.GetPropertyFromType(basePropertyType);
            if (prop == null)
            {
                return;
            }

            if (isAdd)
            {
                prop.RegisterModifier(modifier);
            }
            else
            {
                prop.UnregisterModifier(modifier);
            }
        }
    }

    /// <summary>
    /// Keeps one modifier on the building module's deltaPriceProperty, and its Value moves by value
    /// for each underling added or removed.
    /// </summary>
    [System.Serializable]
    public class BuildingPriceEffect : RegulatorUnderlingEffect
    {
        private MathFloatPropertyModifier modifier;
        private bool isRegistered;

        public override void OnTick(CharacterEntity character)
        {
            // Created with no Value set; the total is built only by OnUnderlingChange.
            modifier ??= new MathFloatPropertyModifier
            {
                Type = MathFloatPropertyModifier.MathType.Addition,
            };

            // The flag limits registration to once although OnTick runs repeatedly; OnEnd clears
            // it.
            if (!isRegistered)
            {
                isRegistered = true;
                Module<MapModule>.Instance.BuildingSubModule.deltaPriceProperty.RegisterModifier(modifier);
            }
            base.OnTick(character);
        }

        public override void OnEnd(CharacterEntity character)
        {
            Module<MapModule>.Instance.BuildingSubModule.deltaPriceProperty.UnregisterModifier(modifier);
            isRegistered = false;
            base.OnEnd(character);
        }

        protected override void OnUnderlingChange(CharacterEntity underling, bool isAdd)
        {
            // Value moves by value scaled by the sign of isAdd. If Sign maps true to 1 and false
            // to -1, value 2 with three underlings joining and one fired gives 2 + 2 + 2 - 2 = 4.
            modifier.Value += value * isAdd.Sign();
        }
    }

    /// <summary>
    /// Works like the building price effect, but puts the counting modifier on furniture price
    /// properties: on every entry of deltaPriceDict when all is set, otherwise only on the entry
    /// for type.
    /// </summary>
    [System.Serializable]
    public class FurniturePriceEffect : RegulatorUnderlingEffect
    {
        public bool all;
        public PlaceableBase.UIPanelType type;
        private bool isRegistered;
        
        private MathFloatPropertyModifier modifier;

        public override void OnTick(CharacterEntity character)
        {
            modifier ??= new MathFloatPropertyModifier
            {
                Type = MathFloatPropertyModifier.MathType.Addition,
            };

            if (!isRegistered)
            {
                isRegistered = true;
                if (all)
                {
                    // Only entries present at this moment are covered; OnEnd reads the dictionary
                    // again when unregistering.
                    foreach (var value in Module<MapModule>.Instance.MapFurnitureSubModule.deltaPriceDict.Values)
                    {
                        value.RegisterModifier(modifier);
                    }
                }
                else
                {
                    var dict = Module<MapModule>.Instance.MapFurnitureSubModule.deltaPriceDict;
                    // A missing type yields null, and the modifier is not registered.
                    dict.GetValueOrDefault(type)?.RegisterModifier(modifier);
                }
            }
            
            base.OnTick(character);
        }

        public override void OnEnd(CharacterEntity character)
        {
            if (all)
            {
                foreach (var value in Module<MapModule>.Instance.MapFurnitureSubModule.deltaPriceDict.Values)
                {
                    value.UnregisterModifier(modifier);
                }
            }
            else
            {
                var dict = Module<MapModule>.Instance.MapFurnitureSubModule.deltaPriceDict;
                dict.GetValueOrDefault(type)?.UnregisterModifier(modifier);
            }
            isRegistered = false;
            
            base.OnEnd(character);
        }

        protected override void OnUnderlingChange(CharacterEntity underling, bool isAdd)
        {
            // Same counting per underling as the building variant.
            modifier.Value += value * isAdd.Sign();
        }
    }
    
    /// <summary>
    /// Counts underlings in a float addition modifier like the other price effects. It is
    /// registered on the global facility price property when all is set, otherwise on the entry of
    /// each listed facility id.
    /// </summary>
    [System.Serializable]
    public class FacilityPriceEffect : RegulatorUnderlingEffect
    {
        public bool all;
        [FacilitySelector]
        public long[] faciliies;
        private bool isRegistered;

        private MathFloatPropertyModifier modifier;

        public override void OnTick(CharacterEntity character)
        {
            modifier ??= new MathFloatPropertyModifier
            {
                Type = MathFloatPropertyModifier.MathType.Addition,
            };

            if (!isRegistered)
            {
                isRegistered = true;
                if (all)
                {
                    Module<MapModule>.Instance.FacilitySubModule.globalDeltaPriceProperty.RegisterModifier(modifier);
                }
                else if (faciliies != null)
                {
                    foreach (var facility in faciliies)
                    {
                        // Each id is looked up with GetOrAddNew, the same call OnEnd uses, so
                        // registration and removal reach the same entries.
                        var v = Module<MapModule>.Instance.FacilitySubModule.deltaPriceDict.GetOrAddNew(facility);
                        v.RegisterModifier(modifier);
                    }
                }
            }

            base.OnTick(character);
        }
        
        public override void OnEnd(CharacterEntity character)
        {
            if (all)
            {
                Module<MapModule>.Instance.FacilitySubModule.globalDeltaPriceProperty.UnregisterModifier(modifier);
            }
            else if (faciliies != null)
            {
                foreach (var facility in faciliies)
                {
                    var v = Module<MapModule>.Instance.FacilitySubModule.deltaPriceDict.GetOrAddNew(facility);
                    v.UnregisterModifier(modifier);
                }
            }
            isRegistered = false;

            base.OnEnd(character);
        }

        protected override void OnUnderlingChange(CharacterEntity underling, bool isAdd)
        {
            modifier.Value += value * isAdd.Sign();
        }
    }

    /// <summary>
    /// Adds value to dispatchTimeFactor of the bound organization, but only when it is a Class;
    /// null and other organizations are ignored before the modifier is even built.
    /// </summary>
    [System.Serializable]
    public class DispatchTimeEffect : RegulatorEffect
    {
        private MathFloatPropertyModifier modifier;

        protected override void SetOrg(Organization org, bool isSet)
        {
            if (org is not Class controller)
            {
                return;
            }
            modifier ??= new MathFloatPropertyModifier
            {
                Type = MathFloatPropertyModifier.MathType.Addition,
                Value = value
            };

            
            if (isSet)
            {
                controller.dispatchTimeFactor.RegisterModifier(modifier);
            }
            else
            {
                controller.dispatchTimeFactor.UnregisterModifier(modifier);
            }
        }
    }

    /// <summary>
    /// Adds value to efficiencyAddtion of the bound organization; org is used without a null check,
    /// relying on the base passing only a non-null awa.
    /// </summary>
    [System.Serializable]
    public class OrgEffciencyEffect : RegulatorEffect
    {
        private MathFloatPropertyModifier modifier;

        protected override void SetOrg(Organization org, bool isSet)
        {
            modifier ??= new MathFloatPropertyModifier
            {
                Type = MathFloatPropertyModifier.MathType.Addition,
                Value = value
            };

            
            if (isSet)
            {
                org.efficiencyAddtion.RegisterModifier(modifier);
            }
            else
            {
                org.efficiencyAddtion.UnregisterModifier(modifier);
            }
        }
    }

    /// <summary>
    /// Adds value to the teacher slot effect of the ClubWidget module on the organization bound
    /// through the holder's Club slot.
    /// </summary>
    [System.Serializable]
    public class ClubOrgEffciencyEffect : RegulatorEffect
    {
        private MathFloatPropertyModifier modifier;
        
        /// <summary>
        /// Same Club-slot binding as the recommend point effect, replacing the base's Main-slot
        /// rule.
        /// </summary>
        protected override void OnProfessionSlotChanged(JobNumber obj)
        {
            if (awa)
            {
                SetOrg(awa, false);
                awa = null;
            }
            
            if (obj != JobNumber.Club)
            {
                return;
            }

            if (!profession.TryGetJobSlot(JobNumber.Club, out var slot) || !slot.isRegulatorOrSingle)
            {
                return;
            }

            awa = slot.Organization;
            SetOrg(awa, true);
        }

        protected override void SetOrg(Organization org, bool isSet)
        {
            modifier ??= new MathFloatPropertyModifier
            {
                Type = MathFloatPropertyModifier.MathType.Addition,
                Value = value
            };

            if (isSet)
            {
                if (org.TryGetModule<ClubWidget>(out var club))
                {
                    // Creates the property on first use so the modifier has a target; on release,
                    // a missing property is left alone.
                    club.TeacherSlotEffectAddition ??= new Property<float>();
                    club.TeacherSlotEffectAddition.RegisterModifier(modifier);
                }
            }
            else
            {
                if (org.TryGetModule<ClubWidget>(out var club) && club.TeacherSlotEffectAddition != null)
                {
                    club.TeacherSlotEffectAddition.UnregisterModifier(modifier);
                }
            }
        }
    }

    /// <summary>
    /// Adds value to MoveSpeedFactor of each underling.
    /// </summary>
    [System.Serializable]
    public class StudentSpeedEffect : RegulatorUnderlingEffect
    {
        private MathFloatPropertyModifier modifier;

        protected override void OnUnderlingChange(CharacterEntity underling, bool isAdd)
        {
            // Built lazily for the first underling and then shared by all, so removal unregisters
            // the same instance that was registered.
            modifier ??= new MathFloatPropertyModifier
            {
                Type = MathFloatPropertyModifier.MathType.Addition,
                Value = value
            };

            if (isAdd)
            {
                underling.MoveSpeedFactor.RegisterModifier(modifier);
            }
            else
            {
                underling.MoveSpeedFactor.UnregisterModifier(modifier);
            }
        }
    }

    /// <summary>
    /// Adds value to the bound organization's favorFactor when isFavor is set, and to its
    /// relationFactor otherwise.
    /// </summary>
    [System.Serializable]
    public class RelationRegulatorEffect : RegulatorEffect
    {
        public bool isFavor;
        private MathFloatPropertyModifier relationModifier;
        
        public override void OnTick(CharacterEntity character)
        {
            // Built in OnTick before the base subscribes, so it already exists whenever SetOrg is
            // reached.
            relationModifier ??= new MathFloatPropertyModifier
            {
                Type = MathFloatPropertyModifier.MathType.Addition,
                Value = value
            };

            base.OnTick(character);
        }

        protected override void SetOrg(Organization org, bool isSet)
        {
            if (!org)
            {
                return;
            }

            // relation
            var p = isFavor ? org.favorFactor : org.relationFactor;
            if (isSet)
            {
                p.RegisterModifier(relationModifier);
            }
            else
            {
                p.UnregisterModifier(relationModifier);
            }
        }
    }

    /// <summary>
    /// Adds value to sellPriceFactor of the bound organization's SchoolStoreModule, then calls
    /// RefreshPrices; organizations without that module are skipped.
    /// </summary>
    [System.Serializable]
    public class ModifyStorePriceEffect : RegulatorEffect
    {
        private MathFloatPropertyModifier modifier;

        protected override void SetOrg(Organization org, bool isSet)
        {
            modifier ??= new MathFloatPropertyModifier
            {
                Type = MathFloatPropertyModifier.MathType.Addition,
                Value = value
            };

            if (!org)
            {
                return;
            }

            if (!org.TryGetModule<SchoolStoreModule>(out var store))
            {
                return;
            }

            if (isSet)
            {
                store.sellPriceFactor.RegisterModifier(modifier);
            }
            else
            {
                store.sellPriceFactor.UnregisterModifier(modifier);
            }
            
            // Runs after both registering and unregistering.
            store.RefreshPrices();
        }
    }
    
    /// <summary>
    /// Same as the store price effect but targets extraAttractChance, with no price refresh
    /// afterwards.
    /// </summary>
    [System.Serializable]
    public class ModifyStoreAttractionEffect : RegulatorEffect
    {
        private MathFloatPropertyModifier modifier;

        protected override void SetOrg(Organization org, bool isSet)
        {
            modifier ??= new MathFloatPropertyModifier
            {
                Type = MathFloatPropertyModifier.MathType.Addition,
                Value = value
            };

            if (!org)
            {
                return;
            }

            if (!org.TryGetModule<SchoolStoreModule>(out var store))
            {
                return;
            }

            if (isSet)
            {
                store.extraAttractChance.RegisterModifier(modifier);
            }
            else
            {
                store.extraAttractChance.UnregisterModifier(modifier);
            }
        }
    }

    /// <summary>
    /// Its hooks do nothing: OnTick and OnEnd are empty, and GetInfo and GetIcon return null.
    /// </summary>
    [System.Serializable]
    public class TangSengEffect : EffectData
    {
        public BuffSelecter buff;
        public SatisfactionModifyerSelecter modifier;
        
        public override void OnTick(CharacterEntity character)
        {
        }

        public override void OnEnd(CharacterEntity character)
        {
            
        }

        public override string GetInfo()
        {
            return null;
        }

        public override Sprite GetIcon()
        {
            return null;
        }
    }
    
    /// <summary>
    /// Unlocks item, and while bound to an organization with a SchoolStoreModule, lists the item in
    /// that store's specialSellable.
    /// </summary>
    [System.Serializable]
    public class ChefEffect : RegulatorEffect
    {
        public GameItem item;

        public override void OnTick(CharacterEntity character)
        {
            base.OnTick(character);
            // Runs on every tick, after the base has re-hooked the slot event.
            Module<GameItemModule>.Instance.UnlockItem(item, null);
        }

        protected override void SetOrg(Organization org, bool isSet)
        {
            if (!org)
            {
                return;
            }

            if (!org.TryGetModule<SchoolStoreModule>(out var store))
            {
                return;
            }

            if (isSet)
            {
                store.specialSellable.Add(item);
            }
            else
            {
                // Besides delisting the item, this empties every store slot that currently holds
                // it.
                store.specialSellable.Remove(item);
                foreach (var slot in store.slots)
                {
                    if (slot.item == item)
                    {
                        slot.SetItem(null);
                    }
                }
            }
        }
    }
    
    /// <summary>
    /// While bound to an organization at facility facilityID, adds deltaSalaryFactor to the global
    /// staff salary factor and addManagementDifficulty to the global management modifier; the
    /// defaults are -0.1 and 1.
    /// </summary>
    [System.Serializable]
    public class WanglaojvEffect : RegulatorEffect
    {
        [FacilitySelector]
        public long facilityID;
        public float deltaSalaryFactor = -0.1f;
        public float addManagementDifficulty = 1f;
        private bool isOn;
        private MathFloatPropertyModifier salaryModifier;
        private MathFloatPropertyModifier managementModifier;
        private CharacterEntity self;

        public override void OnTick(CharacterEntity character)
        {
            self = character;
            // Both modifiers are built once, on the first tick, from the float field values at
            // that moment.
            salaryModifier ??= new MathFloatPropertyModifier
            {
                Type = MathFloatPropertyModifier.MathType.Addition,
                Value = deltaSalaryFactor
            };
            
            managementModifier ??= new MathFloatPropertyModifier
            {
                Type = MathFloatPropertyModifier.MathType.Addition,
                Value = addManagementDifficulty
            };

            base.OnTick(character);
        }

        public override void OnEnd(CharacterEntity character)
        {
            // Switches off first, so the base's later SetOrg(awa, false) finds isOn false and
            // changes nothing.
            SetState(false);
            base.OnEnd(character);
        }

        protected override void SetOrg(Organization org, bool isSet)
        {
            // A null org or map facility yields null, which never equals facilityID, so the call
            // returns.
            if (org?.MapFacility?.Facility.Id != facilityID)
            {
                return;
            }

            SetState(isSet);
        }
        
        void SetState(bool on)
        {
            // Two bindings in a row to the matching facility register only once, because the
            // second call returns here.
            if (isOn == on) return;
            isOn = on;
                
            if (on)
            {
                Module<CharacterModule>.Instance.StaffSubModule.globalSalaryFactor.RegisterModifier(salaryModifier);
                Module<CharacterModule>.Instance.StaffSubModule.globalManagementModifier.modifierProperty.RegisterModifier(managementModifier);
            }
            else
            {
                Module<CharacterModule>.Instance.StaffSubModule.globalSalaryFactor.UnregisterModifier(salaryModifier);
                Module<CharacterModule>.Instance.StaffSubModule.globalManagementModifier.modifierProperty.UnregisterModifier(managementModifier);
            }
        }
    }
    
    /// <summary>
    /// Uses the same facility-gated on and off pattern to apply an integer addition modifier, built
    /// from value, to the extra fee for bicycle commuting.
    /// </summary>
    [System.Serializable]
    public class YinziEffect : RegulatorEffect
    {
        [FacilitySelector]
        public long facilityID;
        private bool isOn;
        private MathIntPropertyModifier modifier;

        public override void OnTick(CharacterEntity character)
        {
            modifier ??= new MathIntPropertyModifier
            {
                Type = MathIntPropertyModifier.MathType.Addition,
                Value = value
            };
            
            base.OnTick(character);
        }

        public override void OnEnd(CharacterEntity character)
        {
            SetState(false);
            base.OnEnd(character);
        }

        protected override void SetOrg(Organization org, bool isSet)
        {
            if (org?.MapFacility?.Facility.Id != facilityID)
            {
                return;
            }

            SetState(isSet);
        }
        
        void SetState(bool on)
        {
            if (isOn == on) return;
            isOn = on;
                
            if (on)
            {
                // The Bicycle entry is read with the indexer, not a guarded lookup, so it must
                // already be in commutingExtraFeeDict.
                Module<CharacterModule>.Instance.commutingSubModule.commutingExtraFeeDict[CommutingType.Bicycle].RegisterModifier(modifier);
            }
            else
            {
                Module<CharacterModule>.Instance.commutingSubModule.commutingExtraFeeDict[CommutingType.Bicycle].UnregisterModifier(modifier);
            }
        }
    }
}
