/*
 * Draws every character in the owner's list as GPU-instanced body parts when toggled on, and
 * removes them all when toggled off. For each character, ProcessData fills shared scratch fields
 * (position, rotation, animation key, per-instance custom data). DrawCloth, DrawHead and DrawHair
 * then read those fields and call AddPart or AddEmotePart. Each of those builds one
 * GPUInstancingObject per part and hands it to a lazily fetched drawer group. Every created object
 * is kept in renderData so a later toggle can take it back out of the renderer.
 */
using FrameworkNs;
using Zennerix.CharacterSystem;
using Zennerix;
using ProjectSchoolNs;
using Sirenix.Utilities;
using System.Collections.Generic;
using UnityEngine;
namespace ProjectSchoolNs.CharacterNs
{
    /// <summary>
    /// 角色绘制模块
    /// </summary>
    public class CharacterDrawSubModuleV2 : CharacterSubModule
    {
        /// <summary>
        /// Flipped only by ToggleEnable; while false, ToggleEnable has already removed every
        /// instance it created.
        /// </summary>
        public bool enabled;
        private GPUInstanceDrawerGroupV3 _drawer;
        /// <summary>
        /// Fetched on first use and then reused, so every part instance added by this module goes
        /// to the same drawer group.
        /// </summary>
        private GPUInstanceDrawerGroupV3 drawer
        {
            get
            {
                if (_drawer == null)
                {
                    _drawer = GPUInstanceDrawerGroupV3.GetDrawer();
                }
                return _drawer;
            }
        }

        /// <summary>
        /// Scratch state for the character being drawn right now. ProcessData overwrites it at the
        /// start of each DrawCharacterAppearance call, and the Draw methods read it, so calls for
        /// different characters must not interleave.
        /// </summary>
        private Vector4 pos;
        private Vector4 rot;
        private Vector4 customData;
        private Vector4 customData2;
        private int key;
        /// <summary>
        /// 已经激活的数据
        /// </summary>
        private readonly List<GPUInstancingObject> renderData = new List<GPUInstancingObject>();
        private CharacterPartConfigV2 partConfig;
        private CharacterAnimationConfig animationConfig;

        /// <summary>
        /// Every instance goes through here so that renderData holds all objects ToggleEnable must
        /// later remove from the renderer.
        /// </summary>
        GPUInstancingObject create()
        {
            GPUInstancingObject obejct = new GPUInstancingObject();
            renderData.Add(obejct);
            return obejct;
        }

        /// <summary>
        /// Caches the part config, whose default eye and mouth configs are the emote fallbacks in
        /// DrawHead, and the animation config used by CalculateAnimation.
        /// </summary>
        protected override void OnLoad()
        {
            base.OnLoad();
            partConfig = ResourcesLoader.characterConfig.characterPartConfigV2;
            animationConfig = ResourcesLoader.characterConfig.characterAnimationConfig;
        }

        /// <summary>
        /// Rebuilds from scratch on each call. All existing instances are removed first, and only
        /// if the new state is enabled is every character redrawn once, with its current pose,
        /// animation key and emote.
        /// </summary>
        public void ToggleEnable()
        {
            enabled = !enabled;
            foreach (var item in renderData)
            {
                item.RemoveFromRenderer();
            }
            // Clearing after removal keeps renderData from holding objects that are no longer in
            // the renderer.
            renderData.Clear();
            if (!enabled) return;
            var camera = CameraNs.CameraModule.Instance?.CurrentControl?.Camera;
            foreach (var item in Owner.characterList)
            {
                DrawCharacterAppearance(item.CharacterInfo.Appearance, item.Position, item.RotationY, CalculateAnimation(item), item.GetEmote(), true);
            }
        }

        /// <summary>
        /// Order matters: ProcessData must fill the scratch fields first. DrawHair runs last
        /// because it replaces customData2 (skin colour) with the hair colour.
        /// </summary>
        public void DrawCharacterAppearance(Appearance item, Vector3 pos, float rotation, int animation, Emote emote, bool detial)
        {
            ProcessData(item, pos, rotation, animation);
            DrawCloth(item);
            DrawHead(item, emote, detial);
            DrawHair(item);
        }

        private CharacterPart tempPart;
        /// <summary>
        /// A positive Suit id draws the whole suit group and ignores the shoe, upper, lower, coat
        /// and hat ids. Otherwise each of those five parts is drawn if its lookup succeeds.
        /// </summary>
        private void DrawCloth(Appearance appearance)
        {
            if (appearance.Suit > 0)
            {
                if (CharacterPartSubModule.GetPartGroup(appearance.Suit, out var group))
                {
                    // The suit group gets the skin colour directly as its second custom data, the
                    // same value ProcessData put in customData2.
                    AddPart(group, pos, key, customData, appearance.SkinColor, rot);
                }
            }
            else
            {
                if (CharacterPartSubModule.GetPart(appearance.Shoe, out tempPart))
                {
                    AddPart(tempPart, pos, key, customData, customData2, rot);
                }
                if (CharacterPartSubModule.GetPart(appearance.Upper, out tempPart))
                {
                    AddPart(tempPart, pos, key, customData, customData2, rot);
                }

                if (CharacterPartSubModule.GetPart(appearance.Lower, out tempPart))
                {
                    AddPart(tempPart, pos, key, customData, customData2, rot);
                }
                if (CharacterPartSubModule.GetPart(appearance.Coat, out tempPart))
                {
                    AddPart(tempPart, pos, key, customData, customData2, rot);
                }
                if (CharacterPartSubModule.GetPart(appearance.Hat, out tempPart))
                {
                    AddPart(tempPart, pos, key, customData, customData2, rot);
                }
            }
        }

        /// <summary>
        /// The head mesh is drawn whenever its lookup succeeds. Eyes and mouth are added only when
        /// detial is set and a head was found, since they use the head's Eye and Mouth parts.
        /// </summary>
        private void DrawHead(Appearance appearance, Emote emote = Emote.Normal, bool detial = false)
        {

            if (CharacterPartSubModule.GetHead(appearance.Head, out var tempHeadPart))
            {
                AddPart(tempHeadPart.Head, pos, key, customData, customData2, rot);
            }
            if (detial && tempHeadPart != null)
            {
                int id = 0;
                if (CharacterPartSubModule.GetEye(appearance.Eye, out var tempEyeConfig))
                {
                    // The eye config's own emote block wins; if it has none or lacks this emote,
                    // the default eye config is indexed directly and must contain the emote.
                    if (tempEyeConfig.emoteBlock != null && tempEyeConfig.emoteBlock.TryGetValue(emote, out var eb))
                    {
                        id = eb.Id;
                    }
                    else
                    {
                        id = partConfig.defualtCharacterEyeConfig.emoteBlock[emote].Id;
                    }
                    AddEmotePart(tempHeadPart.Eye, pos, key, customData, customData2, rot, id);
                }

                // Reset so the mouth lookup starts from zero rather than the eye's id.
                id = 0;
                if (CharacterPartSubModule.GetMouth(appearance.Mouth, out var tempMouthConfig))
                {
                    if (tempMouthConfig.emoteBlock != null && tempMouthConfig.emoteBlock.ContainsKey(emote))
                    {
                        id = tempMouthConfig.emoteBlock[emote].Id;
                    }
                    else
                    {
                        id = partConfig.defualtCharacterMouthConfig.emoteBlock[emote].Id;
                    }
                    AddEmotePart(tempHeadPart.Mouth, pos, key, customData, customData2, rot, id);
                }

            }
        }

        /// <summary>
        /// Sets customData2 to the hair colour before drawing the hair part, which is why this must
        /// follow the cloth and head draws.
        /// </summary>
        private void DrawHair(Appearance appearance)
        {
            customData2 = appearance.hairColor;
            if (CharacterPartSubModule.GetPart(appearance.HairID, out tempPart))
            {
                AddPart(tempPart, pos, key, customData, customData2, rot);
            }

        }


        /// <summary>
        /// Same as the single-part AddPart, except the custom data's w carries the emote block id
        /// instead of the texture offset.
        /// </summary>
        private void AddEmotePart(CharacterPart part, Vector4 pos, int key, Vector4 customData, Vector4 customData2, Vector4 rotation, int emoteId)
        {
            var instanceObject = create();
            Vector2Int GeoCounter = part.GeoPartSelecter.part.GeoRange;
            // GeoCfg packs the part's geometry range in x and y, zero in z, and the animation key
            // in w.
            Vector4 GeoCfg = new Vector4(GeoCounter.x, GeoCounter.y, 0, key);
            instanceObject.ControlID = 0;
            instanceObject.GeoCfg = GeoCfg;
            instanceObject.PosCfg = pos;
            instanceObject.rotCfg = rotation;
            // Vector4 is a struct, so setting w changes only this parameter copy, not the shared
            // customData field.
            customData.w = emoteId;

            instanceObject.CustomData = customData;
            instanceObject.CustomData2 = customData2;
            GPUInstanceDrawerGroupV3.AddInstanceObject(instanceObject, drawer);
        }


        /// <summary>
        /// A continuous group is drawn as one instance spanning the group's geometry range, with
        /// the group's texture offset in w; otherwise each of its parts becomes its own instance.
        /// </summary>
        public void AddPart(CharacterPartGroup group, Vector4 pos, int key, Vector4 customData, Vector4 customData2, Vector4 rotation)
        {
            if (group.isContinuous)
            {
                var instanceObject = create();
                Vector2Int GeoCounter = group.GeoPartSelecter.part.GeoRange;

                Vector4 GeoCfg = new Vector4(GeoCounter.x, GeoCounter.y, 0, key);
                instanceObject.ControlID = 0;
                instanceObject.GeoCfg = GeoCfg;
                instanceObject.PosCfg = pos;
                instanceObject.rotCfg = rotation;
                customData.w = group.TextureOffset;
                instanceObject.CustomData = customData;
                instanceObject.CustomData2 = customData2;
                GPUInstanceDrawerGroupV3.AddInstanceObject(instanceObject, drawer);
            }
            else
            {
                foreach (var item in group.GetParts())
                {
                    AddPart(item, pos, key, this.customData, customData2, rotation);
                }
            }
        }

        /// <summary>
        /// Creates one instance for the part. The custom data keeps stature in y and physique in z
        /// from ProcessData, and gets the part's texture offset in w.
        /// </summary>
        public void AddPart(CharacterPart part, Vector4 pos, int key, Vector4 customData, Vector4 customData2, Vector4 rotation)
        {
            var instanceObject = create();
            Vector2Int GeoCounter = part.GeoPartSelecter.part.GeoRange;

            Vector4 GeoCfg = new Vector4(GeoCounter.x, GeoCounter.y, 0, key);
            instanceObject.ControlID = 0;
            instanceObject.GeoCfg = GeoCfg;
            instanceObject.PosCfg = pos;
            instanceObject.rotCfg = rotation;
            customData.w = part.TextureOffset;
            instanceObject.CustomData = customData;
            instanceObject.CustomData2 = customData2;
            GPUInstanceDrawerGroupV3.AddInstanceObject(instanceObject, drawer);
        }

        /// <summary>
        /// Uses the entity's fixed key in static mode, otherwise derives it from its animation
        /// block, start time, speed and current time. The result is also stored on the entity as
        /// TempKey.
        /// </summary>
        private int CalculateAnimation(CharacterEntity item)
        {
            var key = 0;
            if (item.animationMode == AnimationMode.UseStaticKey)
            {
                key = item.animationStaticKey;
            }
            else
            {
                key = CalcutaleAnimationKey(animationConfig.GetAnimation(item.animationID), item.animationStarttime, item.animationSpeed, item.CurAnimationTime);
            }
            item.TempKey = key;
            return key;
        }
        private static int CalcutaleAnimationKey(CharacterAnimationConfig.AnimationBlock animation, float startTime, float speed, float curTime)
        {
            return animation.CalcutaleAnimationKey(startTime, speed, curTime, false);
        }

        /// <summary>
        /// Example: position (1, 2, 3) with rotation 90 gives pos (1, 2, 3, 1) and rot (0, 90, 0,
        /// 0).
        /// </summary>
        private void ProcessData(Appearance appearance, Vector3 position, float rotation, int animation)
        {
            pos = new Vector4(position.x, position.y, position.z, 1f);
            rot = new Vector4(0, rotation, 0, 0);
            key = animation;
            // Custom data starts as x 0, y stature, z physique divided by 100, w 0; w is later set
            // per part.
            customData = new Vector4(0, appearance.Stature, appearance.Physique / 100, 0);
            customData2 = appearance.SkinColor;
        }


    }
}
