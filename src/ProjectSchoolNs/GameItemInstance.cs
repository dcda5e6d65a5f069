/*
 * Represents one placed or carried item at runtime, built from a GameItem template. It tracks what
 * the item is attached to: an agent, a character, an interactive slot, an item stack or a
 * furniture piece. GetPosition resolves the world position from those links in a fixed priority
 * and falls back to the stored position. The Attch methods set a hold style and a link, make the
 * item visible (which registers it in the module draw list) and notify each per-instance
 * behaviour. DeattchAll undoes every link, and DestroySelf hides, unregisters, detaches and marks
 * the item.
 */
using Sirenix.OdinInspector;
using Sirenix.Serialization;

using Zennerix;
using Zennerix.CharacterSystem;
using Zennerix.Common;
using Zennerix.GameItemSystem;
using Zennerix.Map;

using ProjectSchoolNs.CharacterNs;
using ProjectSchoolNs.GameItemNs;
using ProjectSchoolNs.GPUInstanceNs;
using ProjectSchoolNs.WorldNs;

using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;


using UnityEngine;
using ActorFinder;
using FrameworkNs;
using Zennerix.MissionSystem;
using ProjectSchoolNs.DisasterNs.FireNs;
using ProjectSchoolNs.UINs;

using Object = System.Object;

namespace ProjectSchoolNs
{
    /// <summary>
    /// Smallest interface for something drawn from a template with a visibility flag.
    /// </summary>
    public interface I_DisplayableItem
    {
        public bool isVisable { get; set; }

        public GameItem template { get; }
    }


    public class GameItemInstance : I_DisplayableItem, I_Unit, I_FollowableTarget, IDestroyable, I_Fireable
    {
        public long InstanceId;
        /// <summary>
        /// Backing field of isVisable. Writing it directly skips the draw-list and behaviour
        /// updates that the property performs.
        /// </summary>
        [HideInInspector]
        public bool Visable = false;
        public bool ignfloorCull = false;
        /// <summary>
        /// The setter acts only on a real change and while GameItemModule exists. True adds the
        /// item to the draw list and calls OnVisable on each behaviour. False removes it and calls
        /// OnUnVisable. With no module the flag stays unchanged.
        /// </summary>
        public bool isVisable
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get => Visable;
            set
            {
                if (Visable == value) return;
                if (Module<GameItemModule>.Instance == null) return;
                Visable = value;
                if (Visable)
                {
                    Module<GameItemModule>.Instance.ItemDrawList.Add(this);
                    // Items without behaviours stop after the draw-list update.
                    if(!HaveBehaviour) return;
                    foreach (var b in behaviourList)
                    {
                        b.OnVisable();
                    }
                }
                else
                {
                    Module<GameItemModule>.Instance.ItemDrawList.Remove(this);
                    if(!HaveBehaviour) return;
                    foreach (var b in behaviourList)
                    {
                        b.OnUnVisable();
                    }
                }
            }
        }

        /// <summary>
        /// Stored world position. GetPosition returns it only when no attachment supplies one, and
        /// DeattchAll refreshes it from the last attached position.
        /// </summary>
        public Vector3 position;

        /// <summary>
        /// Yaw in degrees. AttachTarget derives it from a look direction.
        /// </summary>
        public float rotationY;

        /// <summary>
        /// Offsets used while attached. The Attch and SetHoldStyle methods replace it, falling back
        /// to a zero-offset, unit-scale style when no template style matches.
        /// </summary>
        public HoldStyleV2 currentHoldStyle;
        /// <summary>
        /// When set, GetPosition follows the agent before any other link.
        /// </summary>
        public ActorCharacterAgent agent;
        
        /// <summary>
        /// The id fields are 0 when unlinked, and the lookups below treat 0 as no attachment.
        /// </summary>
        public long AttachedCharacterId;
        /// <summary>
        /// Stack and slot attachment also set this, to the furniture that holds the stack or slot.
        /// </summary>
        public long attachedfurnitureID;
        public GameItemStack attachStack;
        /// <summary>
        /// Index returned by the stack when the item was stored in it.
        /// </summary>
        public int attachStackIndex;
        public long attachedInteractiveID;


        public int ManufactureDate;

        /// <summary>
        /// Character id of the owner, kept in step with that character's OwnerItem list through
        /// ownerCharacter.
        /// </summary>
        public long owner;

        public GameItem template { get; set; }

        public int OverwrideTextureOffset = -1;
        /// <summary>
        /// The constructor overwrites this default with template.scale.
        /// </summary>
        public float scaleMul = 1.0f;

        public Nullable<GEOPartSelecterV2> geoOverwride;

        public DynamicPorperty DynamicProperty = new DynamicPorperty();

        /// <summary>
        /// Cache for TryGetAttachSlot, so the furniture's slots are scanned only when the attached
        /// slot id changes.
        /// </summary>
        private InteractiveSlot tempSlot;

        /// <summary>
        /// The constructor sets this to true for every new instance.
        /// </summary>
        public bool NeedSave { get; set; }


        public bool IsMissionItem { get; set; }

        #region 特殊物品状态重写区域

        /// <summary>
        /// True whenever the template has a behaviour list, even if every copy failed and
        /// behaviourList ended up empty.
        /// </summary>
        public bool HaveBehaviour = false;
        public List<GameItemBehaviour> behaviourList;

        #endregion

        /// <summary>
        /// Each template behaviour is deep-copied with Odin's SerializationUtility and initialised
        /// with this instance, so behaviours keep per-instance state. Null entries are skipped. A
        /// copy or Init that throws is logged and left out, so one bad behaviour does not stop
        /// construction. Templates without behaviours leave behaviourList null.
        /// </summary>
        public GameItemInstance(long instanceId, GameItem template, Vector3 position = default, float rotation = 0f)
        {
            InstanceId = instanceId;
            this.template = template;
            this.position = position;
            rotationY = rotation;
            NeedSave = true;
            scaleMul = template.scale;

            if(template.behaviour == null)
                return;
            HaveBehaviour = true;
            behaviourList = new List<GameItemBehaviour>();
            foreach (var b in template.behaviour)
            {
                if (b != null)
                {
                    GameItemBehaviour gameItemBehaviour;
                    try
                    {
                        gameItemBehaviour = (GameItemBehaviour)SerializationUtility
                            .CreateCopy(b);
                        gameItemBehaviour.Init(this);
                        behaviourList.Add(gameItemBehaviour);
                    }
                    catch (Exception e)
                    {
                        Debug.LogException(e);
                    }
                }
            }
        }

        /// <summary>
        /// Takes the first link that applies, in this order: agent, valid attached character,
        /// interactive slot on existing furniture, item stack, then furniture with a live
        /// Furnitureinstance. With no such link it returns the stored position. Stack and slot
        /// attachment also set attachedfurnitureID, so they are checked before the furniture case;
        /// otherwise the position would come from the hold offset instead.
        /// </summary>
        public Vector3 GetPosition()
        {
            if (agent != null)
            {
                return agent.GetPosition();
            }
            if (AttachedCharacterId !=0 && TryGetAttachCharacter(out var character))
            {
                return character.GetPosition();
            }
            if(attachedInteractiveID != 0 && TryGetAttachSlot(out var slot) && slot != null)
            {
                return slot.GetPosition();
            }
            if(attachStack != null)
            {
                return attachStack.GetCurItemPosition(this);
            }
            if (attachedfurnitureID != 0 && TryGetAttachFurniture(out var furniture))
            {
                // Furniture without a scene instance falls through to the stored position.
                if (furniture.Furnitureinstance != null)
                {
                    var item = furniture.Furnitureinstance;

                    // The hold offset is taken in the furniture's space, whose sqrt(2) map scale
                    // matches the sqrt(2) that the draw applies to the offset at the furniture.
                    return item.transform.localToWorldMatrix.MultiplyPoint(this.currentHoldStyle.positionOffset);
                }
            }
            return position;
        }


        public bool IsDestroy { get; set; }

        /// <summary>
        /// True only when the id names a character that the module considers valid. False when the
        /// module is absent.
        /// </summary>
        public bool AttachedCharacter
        {
            get
            {
                if (Module<CharacterModule>.Instance == null) return false;
                return Module<CharacterModule>.Instance.IsValidCharacter(AttachedCharacterId);
            }
        }

        public CharacterEntity attachCharacter
        {
            get
            {
                if (Module<CharacterModule>.Instance == null) return null;
                return Module<CharacterModule>.Instance.GetCharacterEntity(AttachedCharacterId);
            }
        }
        
        /// <summary>
        /// Returns false without a lookup when no character is attached or the module is missing.
        /// </summary>
        public bool TryGetAttachCharacter(out CharacterEntity characterEntity)
        {
            if (this.AttachedCharacterId == 0)
            {
                characterEntity = null;
                return false;
            }
            if (Module<CharacterModule>.Instance == null) {
                characterEntity = null;
                return false;
            }
            return Module<CharacterModule>.Instance.TryGetCharacterEntity(this.AttachedCharacterId, out characterEntity);
        }
        /// <summary>
        /// The setter first removes the item from the current owner's OwnerItem list and clears
        /// owner, then registers it with the new owner. Assigning null only detaches. Example:
        /// moving from owner 5 to character 9 removes the item from 5's list, sets owner to 9 and
        /// adds it to 9's list.
        /// </summary>
        public CharacterEntity ownerCharacter
        {
            get
            {
                if (Module<CharacterModule>.Instance == null) return null;
                return Module<CharacterModule>.Instance.GetCharacterEntity(owner);
            }
            set
            {
                if (ownerCharacter != null)
                {
                    ownerCharacter.OwnerItem.Remove(this);
                    owner = 0;
                }

                if (value != null)
                {
                    owner = value.Id;
                    value.OwnerItem.Add(this);
                }
            }
        }
        /// <summary>
        /// Checks that the furniture id still exists in the map furniture sub-module, not only that
        /// it is non-zero.
        /// </summary>
        public bool AttachedFurniture
        {
            get
            {
                if (this.attachedfurnitureID == 0) return false;
                if (Module<MapModule>.Instance == null) return false;
                return Module<MapModule>.Instance.MapFurnitureSubModule.HasFurnitureByInstanceId(attachedfurnitureID);
            }
        }
        public bool TryGetAttachFurniture(out FurnitureInstance furnitureInstance)
        {
            if (this.attachedfurnitureID != 0 && Module<MapModule>.Instance != null) {
                return Module<MapModule>.Instance.MapFurnitureSubModule.TryGetFurnitureByInstanceId(this.attachedfurnitureID, out furnitureInstance);
            }
            furnitureInstance = null;
            return false;
        }
        /// <summary>
        /// Needs both a slot id and existing furniture. The cached slot is reused when its id
        /// matches. Otherwise the furniture's slots are scanned, and the last slot with that id is
        /// cached. The bool result comes from the slot reference's conversion to bool.
        /// </summary>
        public bool TryGetAttachSlot(out InteractiveSlot interactiveSlot)
        {
            if (this.attachedInteractiveID == 0 || !AttachedFurniture) {
                interactiveSlot = null;
                return false;
            }
            if (tempSlot == null || tempSlot.id != this.attachedInteractiveID)
            {
                if (TryGetAttachFurniture(out var furniture)&& furniture.interactiveSlot != null)
                    foreach (var slot in furniture.interactiveSlot)
                    {
                        if (slot.id == this.attachedInteractiveID)
                        {
                            tempSlot = slot;
                        }
                    }
            }

            interactiveSlot = tempSlot;
            return interactiveSlot;
        }
        /// <summary>
        /// Stack and slot attachments count here because they set the furniture id.
        /// </summary>
        public bool isNoAttach => !AttachedCharacter && !AttachedFurniture;

        /// <summary>
        /// The agent is stored before its character is attached, so GetPosition follows the agent
        /// from then on.
        /// </summary>
        public void AttachAgent(ActorCharacterAgent agent)
        {
            this.agent = agent;
            AttchCharacter(agent.Character);
        }

        public void AttachAgent(ActorCharacterAgent agent, string holdStyle)
        {
            this.agent = agent;
            AttchCharacter(agent.Character,holdStyle);
        }
        public void AttachAgent(ActorCharacterAgent agent, CharacterBonePart bone)
        {
            this.agent = agent;
            AttchCharacter(agent.Character, bone);
        }

        public void AttachAgent(ActorCharacterAgent agent, int holedStyleIndex)
        {
            this.agent = agent;
            AttchCharacter(agent.Character, holedStyleIndex);
        }

        /// <summary>
        /// A missing style list or an out-of-range index falls back to an identity hold style with
        /// no offset or rotation and unit scale. Example: index 3 on a template with 3 styles uses
        /// the fallback.
        /// </summary>
        public void AttchFurnitureByHoldStyleID(FurnitureInstance furniture, int holdStyle)
        {
            if (this.template.HoldStyle != null && holdStyle >= 0 && holdStyle < this.template.HoldStyle.Count)
                currentHoldStyle = this.template.HoldStyle[holdStyle];
            else
            {
                currentHoldStyle = new HoldStyleV2();
                currentHoldStyle.scaleOffset = Vector3.one;
                currentHoldStyle.positionOffset = Vector3.zero;
                currentHoldStyle.rotateOffset = Vector3.zero;
            }
            AttchFurniture(furniture);
        }
        /// <summary>
        /// Every style with a matching name is assigned in turn, so the last match wins. No match
        /// gives the identity style.
        /// </summary>
        public void AttchFurnitureByHoldStyleName(FurnitureInstance furniture, string holdStyle)
        {
            bool done = false;
            if (this.template.HoldStyle != null)
            foreach (var hs in this.template.HoldStyle)
            {
                if (hs.name == holdStyle)
                {
                    currentHoldStyle = hs;
                    done = true;
                }
            }
            if (!done)
            {
                currentHoldStyle = new HoldStyleV2();
                currentHoldStyle.scaleOffset = Vector3.one;
                currentHoldStyle.positionOffset = Vector3.zero;
                currentHoldStyle.rotateOffset = Vector3.zero;
            }
            AttchFurniture(furniture);
        }
        public void AttchFurnitureByHoldStyle(FurnitureInstance furniture, HoldStyleV2 holdStyle)
        {
            currentHoldStyle = holdStyle;
            AttchFurniture(furniture);
        }

        /// <summary>
        /// Records the furniture id, adds the item to the furniture's attached list, shows the item
        /// and notifies behaviours. The hold style should already be set, since GetPosition applies
        /// its offset in the furniture's space.
        /// </summary>
        public void AttchFurniture(FurnitureInstance furniture)
        {
            attachedfurnitureID = furniture.InstanceId;
            furniture.AttacthItems.Add(this);
            this.isVisable = true;
            if (behaviourList != null)
            {
                foreach (var b in behaviourList)
                {
                    b.OnAttach(furniture);
                }
            }
        }
        public void AttchGameItemStack(GameItemStack stack, int holdStyle)
        {
            if (this.template.HoldStyle != null && holdStyle >= 0 && holdStyle < this.template.HoldStyle.Count)
                currentHoldStyle = this.template.HoldStyle[holdStyle];
            else
            {
                currentHoldStyle = new HoldStyleV2();
                currentHoldStyle.scaleOffset = Vector3.one;
                currentHoldStyle.positionOffset = Vector3.zero;
                currentHoldStyle.rotateOffset = Vector3.zero;
            }
            AttchGameItemStack(stack);
        }
        /// <summary>
        /// The stack stores the item and returns its index. The id of the stack's furniture is kept
        /// as well, so AttachedFurniture and isNoAttach treat the item as placed.
        /// </summary>
        public void AttchGameItemStack(GameItemStack stack)
        {
            attachedfurnitureID = stack.CurrentFurniture.InstanceId;
            attachStack = stack;
            attachStackIndex = stack.StoreItem(this);
            this.isVisable = true;
            if (behaviourList != null)
            {
                foreach (var b in behaviourList)
                {
                    b.OnAttach(stack);
                }
            }
        }

        /// <summary>
        /// Places the item at the target and turns it to face from the target toward the character,
        /// without recording any attachment id. Example: a target at the origin and a character at
        /// (0, 0, 1) give a +Z look direction and a yaw of 0. A character at (1, 0, 0) gives a yaw
        /// of 90.
        /// </summary>
        public void AttachTarget(CharacterEntity characterEntity,I_FollowableTarget followTarget)
        {
            position = followTarget.GetPosition();
            rotationY = Quaternion.LookRotation(characterEntity.GetPosition() - followTarget.GetPosition(),Vector3.up).eulerAngles.y;
            if (behaviourList != null)
            {
                foreach (var b in behaviourList)
                {
                    b.OnAttach(followTarget);
                }
            }
        }

        public void AttchInteractiveSlotByHoldStyleID(InteractiveSlot slot, int holdStyle)
        {
            if (template.HoldStyle != null && holdStyle >= 0 && holdStyle < template.HoldStyle.Count)
                currentHoldStyle = template.HoldStyle[holdStyle];
            else
            {
                currentHoldStyle = new HoldStyleV2();
                currentHoldStyle.scaleOffset = Vector3.one;
                currentHoldStyle.positionOffset = Vector3.zero;
                currentHoldStyle.rotateOffset = Vector3.zero;
            }
            AttchInteractiveSlot(slot);
        }
        /// <summary>
        /// The slot is attached before the hold style is set, so the behaviours' OnAttach callbacks
        /// run with the previous style. The ID variant sets the style first.
        /// </summary>
        public void AttchInteractiveSlotByHoldStyleName(InteractiveSlot slot, string holdStyle)
        {
            AttchInteractiveSlot(slot);
            SetHoldStyle(holdStyle);
        }
        /// <summary>
        /// The ids come from the slot. If the owner furniture cannot be found, the ids are still
        /// stored but the item is added to no furniture list.
        /// </summary>
        public void AttchInteractiveSlot(InteractiveSlot slot)
        {
            attachedfurnitureID = slot.OwnerFurnitureInstanceId;
            attachedInteractiveID = slot.id;
            if(TryGetAttachFurniture(out var furniture))
            if (furniture.AttacthItems != null)
            {
                furniture.AttacthItems.Add(this);
            }
            this.isVisable = true;
            if (behaviourList != null)
            {
                foreach (var b in behaviourList)
                {
                    b.OnAttach(slot);
                }
            }
        }

        /// <summary>
        /// The hold style is set after the attach, so behaviour callbacks see the earlier style.
        /// </summary>
        public void AttchCharacter(CharacterEntity character, string holdStyle)
        {
            AttchCharacter(character);
            SetHoldStyle(holdStyle);
        }

        #region new attch
          public void AttchCharacter(CharacterEntity character, int holdStyle)
        {
            AttchCharacter(character);
            SetHoldStyle(holdStyle);
        }
        public void AttchCharacter(CharacterEntity character, CharacterBonePart bone)
        {
            AttchCharacter(character);
            SetHoldStyle(bone,Vector3.zero,Vector3.zero,Vector3.one);
        }
        public void AttchCharacter(CharacterEntity character, CharacterBonePart bone, Vector3 positionOffset, Vector3 rotationOffset, Vector3 scaleOffset)
        {
            AttchCharacter(character);
            SetHoldStyle(bone,positionOffset , rotationOffset, scaleOffset);
        }
        /// <summary>
        /// Builds a fresh style bound to the bone, with no offset and unit scale. The template's
        /// styles are left untouched.
        /// </summary>
        public void SetHoldStyle(CharacterBonePart bone)
        {
            currentHoldStyle = new HoldStyleV2();
            currentHoldStyle.bone = bone;
            currentHoldStyle.positionOffset = Vector3.zero;
            currentHoldStyle.rotateOffset = Vector3.zero;
            currentHoldStyle.scaleOffset = Vector3.one;
        }
        public void SetHoldStyle(CharacterBonePart bone,Vector3 positionOffset, Vector3 rotationOffset, Vector3 scaleOffset)
        {
            currentHoldStyle = new HoldStyleV2();
            currentHoldStyle.bone = bone;
            currentHoldStyle.positionOffset = positionOffset;
            currentHoldStyle.rotateOffset = rotationOffset;
            currentHoldStyle.scaleOffset = scaleOffset;
        }
        /// <summary>
        /// Same index range check and identity fallback as the by-ID attach methods, without
        /// attaching.
        /// </summary>
        public void SetHoldStyle(int holdStyle)
        {
            if (template.HoldStyle != null && holdStyle >= 0 && holdStyle < template.HoldStyle.Count)
                currentHoldStyle = template.HoldStyle[holdStyle];
            else
            {
                currentHoldStyle = new HoldStyleV2();
                currentHoldStyle.scaleOffset = Vector3.one;
                currentHoldStyle.positionOffset = Vector3.zero;
                currentHoldStyle.rotateOffset = Vector3.zero;
            }
        }

        

        /// <summary>
        /// Same last-match rule and identity fallback as AttchFurnitureByHoldStyleName, without
        /// attaching.
        /// </summary>
        public void SetHoldStyle(string holdStyle)
        {
            bool done = false;
            if (template.HoldStyle != null)
            foreach (var hs in template.HoldStyle)
            {
                if (hs.name == holdStyle)
                {
                    currentHoldStyle = hs;
                    done = true;
                }
            }
            if (!done)
            {
                currentHoldStyle = new HoldStyleV2();
                currentHoldStyle.scaleOffset = Vector3.one;
                currentHoldStyle.positionOffset = Vector3.zero;
                currentHoldStyle.rotateOffset = Vector3.zero;
            }
        }
        #endregion
        /// <summary>
        /// Records the character id, shows the item and notifies behaviours. The character's
        /// BagItem list is not changed here.
        /// </summary>
        public void AttchCharacter(CharacterEntity character)
        {
            AttachedCharacterId = character.CharacterInfo.Id;
            isVisable = true;
            if (behaviourList != null)
            {
                foreach (var b in behaviourList)
                {
                    b.OnAttach(character);
                }
            }
        }
        /// <summary>
        /// 将角色持物设为空，将物品位置移动到角色位置
        /// </summary>
        public void DeattchAll()
        {
            // The position is captured first, while the links still exist, so the item stays where
            // it was last shown.
            position = GetPosition();
            if (behaviourList != null)
            {
                foreach (var b in behaviourList)
                {
                    b.OnDettach();
                }
            }
            // Each link is undone through its own holder: the bag list, the furniture list and the
            // stack. Then all ids are set back to 0.
            if(TryGetAttachCharacter(out var characterEntity))
            characterEntity.BagItem.Remove(this);
            if (agent != null)
            {
                agent = null;
            }
            if (TryGetAttachFurniture(out var furniture))
            if (furniture.AttacthItems != null)
            {
                furniture.AttacthItems.Remove(this);
            }
            if (attachStack != null)
            {
                attachStack.TakeItem(this);
                attachStack = null;
            }
            AttachedCharacterId = 0;
            attachedfurnitureID = 0;
            attachedInteractiveID = 0;
        }
        /// <summary>
        /// Does nothing without GameItemModule. Otherwise the item is hidden first, which removes
        /// it from the draw list. It is then unregistered, detached and removed from the school bag
        /// when present. Each behaviour gets OnDestory before IsDestroy is set.
        /// </summary>
        public void DestroySelf()
        {
            if (Module<GameItemModule>.Instance == null)
            {
                return;
            }
            isVisable = false;
            Module<GameItemModule>.Instance.RemoveGameItem(this);
            DeattchAll();
            if (Module<SchoolBagModule>.Instance.SchoolgameItem.Contains(this))
            {
                Module<SchoolBagModule>.Instance.RemoveItem(this);
            }
            
            // behaviourList exists whenever template.behaviour is non-null, since the constructor
            // builds it in that case.
            if (template.behaviour != null)
            {
                foreach (var b in behaviourList)
                {
                    b.OnDestory();
                }
            }
            IsDestroy = true;
        }
        /// <summary>
        /// Returns the created UI object after filling it from the template, or null when the
        /// module creates nothing.
        /// </summary>
        public GameObject CreateUIItem(Transform root,string templete = "")
        {
            var gameObject = Module<GameItemModule>.Instance.CreateUIItem(template, root,templete);
            if(gameObject)
            {
                gameObject.SetData(template);
                return gameObject.gameObject;
            }
            return null;
        }

        public float FireCoefficient { get; set; }
        public float HP { get; set; }
        public float MaxHP { get; set; }
    }
}
