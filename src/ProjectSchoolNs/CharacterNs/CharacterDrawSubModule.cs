/*
 * Culls the owner's characters each update and queues the visible ones as GPU instance records,
 * but only while the owner's characterDrawSubModuleV2 is disabled and auto update is on. A
 * character is hidden when it sits above the current floor's cut height or when both its foot
 * point and a point 2 units higher fall outside the camera's clip box. Drawing runs through shared
 * static scratch state: ProcessData fills pos, rot, key and the customData vectors, and then the
 * cloth, head, hair, hat and attachment steps read them and submit records through the add
 * methods. ProcessData and offset must therefore be set for a character before any of its parts
 * are added. The add methods reuse one static record and either pick and lazily create one of
 * three drawer groups or submit without a drawer; override colour mode swaps in material 1 and a
 * per-character colour.
 */
using System;
using System.Collections.Generic;
using FrameworkNs;
using Zennerix;
using Zennerix.CharacterSystem;
using ProjectSchoolNs.CameraNs;
using ProjectSchoolNs.WorldNs;
using UnityEngine;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using Debug = UnityEngine.Debug;

namespace ProjectSchoolNs.CharacterNs
{
    public class CharacterDrawSubModule : CharacterSubModule,IUpdatable
    {
        /// <summary>
        /// Scratch values for the character being drawn, written by ProcessData and read by every
        /// Draw step. They hold one character at a time, so ProcessData must run before that
        /// character's parts are added.
        /// </summary>
        private static Vector4 pos;
        private static Vector4 rot;
        private static Vector4 customData;
        private static Vector4 customData2;
        private static Vector4 customData3;
        private static int key;
        /// <summary>
        /// Transform copied into each record through offsetTransform. DrawCharacter and
        /// SetCharacterData set it per character from the hosting slot; static draws called
        /// directly use whatever value was last left here.
        /// </summary>
        private static Matrix4x4 offset = Matrix4x4.TRS(Vector3.zero, Quaternion.identity,Vector3.one);
        /// <summary>
        /// Identity transform used when a character has no hosting slot or that slot has no current
        /// slot.
        /// </summary>
        private static Matrix4x4 defualtOffset = Matrix4x4.TRS(Vector3.zero, Quaternion.identity,Vector3.one);
        /// <summary>
        /// Gate read by UpdateDisplay; BeginUpdateDisplay and StopUpdateDisplay toggle it.
        /// </summary>
        private bool autoUpdateDisplay = true;
        /// <summary>
        /// One instance record reused for every submission, and each add method overwrites only the
        /// fields it sets. AddPart's single-record path and both CatTypePart methods do not set
        /// CustomData3, so it keeps the value left by the previous submission.
        /// </summary>
        private static GPUInstanceDrawer.InstanceObject curObject = default(GPUInstanceDrawer.InstanceObject);

        /// <summary>
        /// Camera culling matrix captured at the start of each UpdateDisplay; both IsVisable
        /// overloads use the value from the last UpdateDisplay.
        /// </summary>
        private Matrix4x4 cullingMatrix;
        /// <summary>
        /// Centre (1,1,1) and size 2.3 span -0.15 to 2.15 on each axis. Points shifted from clip
        /// range [-1,1] into [0,2] therefore get a 0.15 margin, so a point at x = 1.1 (shifted to
        /// 2.1) still counts as inside.
        /// </summary>
        private Bounds cullingBound = new Bounds(new Vector3(1, 1, 1), new Vector3(2.3f, 2.3f, 2.3f));
        /// <summary>
        /// Height above which characters are culled. It starts at 0 and keeps its previous value
        /// when the view mode matches neither case in UpdateDisplay.
        /// </summary>
        private float cullY;

        /// <summary>
        /// Cache for animationConfig, which reloads from ResourcesLoader whenever this is null.
        /// </summary>
        public static CharacterAnimationConfig _animationConfig;

        public static CharacterAnimationConfig animationConfig
        {
            get
            {
                if (_animationConfig == null)
                {
                    _animationConfig = ResourcesLoader.characterConfig.characterAnimationConfig;
                }
                return _animationConfig;
            }
        }

        /// <summary>
        /// When true, each add method sets materialID 1 and replaces CustomData2 with
        /// overWrideCharacterColor. AddPart and the CharacterPart AddPartNoDrawer also switch to
        /// the override drawer. OnLoad clears it.
        /// </summary>
        public static bool EnableOverWrideColor = false;
        /// <summary>
        /// Called once per DrawCharacter while EnableOverWrideColor is true, with no null check, so
        /// it must be assigned before enabling.
        /// </summary>
        public static Func<CharacterEntity, Color> GetOverWrideColor;
        /// <summary>
        /// Colour from the last DrawCharacter; SetCharacterData and direct static draws do not
        /// refresh it.
        /// </summary>
        private static Color overWrideCharacterColor;
        public bool AutoUpdateDisplay => autoUpdateDisplay;

        /// <summary>
        /// Checked only by DrawHead; hair, hat and attachments are still drawn when it is false.
        /// </summary>
        public static bool CanDrawHead = true;
        /// <summary>
        /// Shared out target for part lookups; it is valid only until the next lookup.
        /// </summary>
        private static CharacterPart tempPart;

        /// <summary>
        /// Each flag pairs with a drawer field below, and GetDrawer runs again if the flag is false
        /// or the field is null.
        /// </summary>
        private static bool isInitDrawer = false;
        private static bool isInitOverwrideDrawer = false;
        private static bool isInitThridpartyDrawer = false;
        private static GPUInstanceDrawerGroup _drawer;
        private static GPUInstanceDrawerGroup _overWrideColordrawer;
        private static GPUInstanceDrawerGroup _ThridPartyDrawer;

        public void BeginUpdateDisplay()
        {
            autoUpdateDisplay = true;
        }

        public void StopUpdateDisplay()
        {
            autoUpdateDisplay = false;
        }

        public void SetAllCharacterVisable()
        {
            for (int i = 0; i < Owner.characterList.Count; i++)
            {
                Owner.characterList[i].SetVisable(true);
            }
        }

        /// <summary>
        /// The override settings are static and outlive the module instance, so they are cleared on
        /// every load.
        /// </summary>
        protected override void OnLoad()
        {
            base.OnLoad();
          
            EnableOverWrideColor = false;
            GetOverWrideColor = null;
        }

        /// <summary>
        /// Draws only while the owner's characterDrawSubModuleV2 is disabled.
        /// </summary>
        void IUpdatable.OnUpdate(float dt)
        {
            if(!Owner.characterDrawSubModuleV2.enabled)
            {
                UpdateDisplay();
            } 
        }

        private void UpdateDisplay()
        {
            if (!autoUpdateDisplay) return;
            var camera = Module<CameraModule>.Instance?.CurrentControl?.Camera;
            // With no camera, isInCamera keeps the previous frame's values.
            if (camera == null) return;

            // Captured before the loop so every IsVisable call in this frame uses the same matrix.
            cullingMatrix = camera.cullingMatrix;

            switch (Module<MapModule>.Instance.FloorViewSubModule.currentViewMode)
            {
                case MapViewMode.GlobalView:
                    cullY = float.MaxValue;
                    break;
                case MapViewMode.PerFloor:
                    // Cut height grows per floor and sits 0.1 below the multiple. Floor 0 gives
                    // 3.535534 - 0.1 = 3.435534; floor 2 gives 10.606602 - 0.1 = 10.506602.
                    cullY = 3.535534f * (Module<MapModule>.Instance.FloorViewSubModule.CurrentFloor + 1);
                    cullY -= 0.1f;
                    break;
                // Other modes leave cullY unchanged.
                default:
                    break;
            }

            // Zoom below 3 selects detail mode, which adds eyes, mouth and attachments; for
            // example, zoom 2.5 gives detail and zoom 3 does not.
            var local = Module<CameraModule>.Instance.MainControl.Zoom < 3;

            // 检测
            foreach (var item in Owner.characterList)
            {
                // Written for every character, including the culled ones, so later readers see
                // this frame's result.
                item.isInCamera = IsVisable(item);

                if (item.isInCamera)
                {
                    DrawCharacter(item, local);
                }
            }
        }

        /// <summary>
        /// The override colour is fetched first, so every part of this character gets the same
        /// colour. Cat-job characters take the cat animation config and draw only their cat head
        /// part, with no emote or detail. A null Job falls to the full human appearance path. Only
        /// the Y rotation is passed.
        /// </summary>
        public void DrawCharacter(CharacterEntity item, bool detial)
        {
            if (EnableOverWrideColor)
            {
                overWrideCharacterColor = GetOverWrideColor(item);
            }
            // Must be set before the draw calls, because every record reads the static offset.
            offset = item.Hosting != null && item.Hosting.curSlot != null ? item.Hosting.curSlot.GetOffset : defualtOffset;
            var prof = item.Job;
            if (prof != null && prof.JobType == CharacterJobType.cat)
            {
                DrawAnimalAppearance(
                    item.CharacterInfo.Appearance,
                    item.Position,
                    new Vector4(0, item.RotationY, 0, 0),
                    CalculateCatAnimation(item, item.CurAnimationTime)
                );
            }
            else
            {
                DrawCharacterAppearanceV2(
                    item.CharacterInfo.FinalAppearance,
                    item.Position,
                    new Vector4(0, item.RotationY, 0, 0),
                    CalculateAnimation(item, item.CurAnimationTime),
                    GetEmote(item),
                    detial
                );
            }
        }

        /// <summary>
        /// Starts from the entity's own IsVisible flag and can only turn it off. The height test
        /// applies only when the position's grid cell is in the map, so positions off the map skip
        /// the floor cut. The frustum test passes when either the foot point or the point 2 units
        /// above lies inside cullingBound.
        /// </summary>
        public bool IsVisable(CharacterEntity item)
        {
            var visable = item.IsVisible;

            var pos = item.Position;

            if (Module<MapModule>.Instance.CheckPointInMap(TiledMapTransfrom.WorldPosToGridPosToInt3(pos)) && pos.y > cullY)
            {
                visable = false;
            }
            // MultiplyPoint applies the perspective divide, giving clip coordinates in [-1,1];
            // adding one shifts them to [0,2] to match cullingBound.
            Vector3 leftHeadPoint = cullingMatrix.MultiplyPoint(pos) + Vector3.one;
            Vector3 rightHeadPoint = cullingMatrix.MultiplyPoint((pos + new Vector3(0, 2f, 0))) + Vector3.one;

            if (!(cullingBound.Contains(leftHeadPoint) || cullingBound.Contains(rightHeadPoint)))
            {
                visable = false;
            }
            return visable;
        }

        /// <summary>
        /// Unlike the entity overload, the height test applies wherever the object is, requires
        /// strictly below cullY, and ignores any visibility flag on the object.
        /// </summary>
        public bool IsVisable(GameObject go)
        {
            Vector3 pos = go.transform.position;
            Vector3 leftHeadPoint = cullingMatrix.MultiplyPoint(pos) + Vector3.one;
            Vector3 rightHeadPoint = cullingMatrix.MultiplyPoint((pos + new Vector3(0, 2f, 0))) + Vector3.one;
            return pos.y < cullY && (cullingBound.Contains(leftHeadPoint) || cullingBound.Contains(rightHeadPoint));
        }

        /// <summary>
        /// Submits every entity in the list with no culling, no cat branch and no refresh of the
        /// override colour. The detail flag is read once for the whole list.
        /// </summary>
        public void SetCharacterData(List<CharacterEntity> _drawList)
        {
            var local = Module<CameraModule>.Instance.MainControl.Zoom < 3;
            foreach (var item in _drawList)
            {
                offset = item.Hosting != null && item.Hosting.curSlot != null ? item.Hosting.curSlot.GetOffset : defualtOffset;
                DrawCharacterAppearanceV2(
                    item.CharacterInfo.FinalAppearance,
                    item.Position,
                    new Vector4(0, item.RotationY, 0, 0),
                    CalculateAnimation(item, item.CurAnimationTime),
                    GetEmote(item),
                    local
                );
            }
        }

        /// <summary>
        /// Characters without a special status show the normal expression.
        /// </summary>
        private Emote GetEmote(CharacterEntity item)
        {
            if (item.SpecialStatus != null)
            {
                return item.SpecialStatus.GetEmote;
            }

            return Emote.Normal;
        }

        /// <summary>
        /// ProcessData sets w to 1, so the w that the Vector3 position gets when widened to Vector4
        /// does not matter.
        /// </summary>
        public static void DrawAnimalAppearance(Appearance item, Vector3 pos, Vector4 rotation, int animation)
        {
            ProcessData(ref item, pos, rotation, animation);
            DrawAnimal(ref item);
        }

        /// <summary>
        /// Builds a temporary appearance, so customData becomes (size.y, default Stature, size.x,
        /// 0) and the head id selects the part.
        /// </summary>
        public static void DrawAnimalAppearance(CatTypePart catTypePart, Vector3 pos, Vector4 rotation, int animation)
        {
            Appearance appearance = new Appearance();
            appearance.Head = catTypePart.id;
            appearance.Physique = catTypePart.size.x;
            appearance.fat = catTypePart.size.y;
            
            ProcessData(ref appearance, pos, rotation, animation);
            DrawAnimal(ref appearance, catTypePart);
        }

        /// <summary>
        /// Head 0 means no part. The head id is looked up in the cat part table, and the part is
        /// submitted without a drawer using the skin colour in customData2.
        /// </summary>
        public static void DrawAnimal(ref Appearance appearance)
        {
            if (appearance.Head != 0 && Module<CharacterModule>.Instance.CatSubModule.CatTypeParts.TryGetValue(appearance.Head,out CatTypePart part))
            {
                AddPartNoDrawer(part, pos, key, customData, customData2, rot);
            }
        }
        
        /// <summary>
        /// Requires a nonzero head id and a part whose bool conversion is true.
        /// </summary>
        public static void DrawAnimal(ref Appearance appearance, CatTypePart catTypePart)
        {
            if (appearance.Head != 0 && catTypePart)
            {
                AddPartNoDrawer(catTypePart, pos, key, customData, customData2, rot);
            }
        }
        
        /// <summary>
        /// Same order as the V2 variant but without DrawHat, so a character wearing a suit gets no
        /// separate hat part.
        /// </summary>
        public static void DrawCharacterAppearance(Appearance item, Vector4 pos, Vector4 rotation, int animation, Emote emote,
            bool detial = true)
        {
            bool hideHead = false;

            ProcessData(ref item, pos, rotation, animation);

            DrawCloth(ref item, ref hideHead);
            if (!hideHead)
            {
                DrawHead(ref item, emote, detial);
                DrawHair(ref item);
                if (detial)
                {
                    DrawAttachment(ref item);
                }
            }
        }

        /// <summary>
        /// Same as DrawCharacterAppearance, with a hat added. DrawHead must come before DrawHair,
        /// because hair replaces customData2 (the skin colour) with the hair colour. A hat not
        /// already drawn with the cloth, and the attachments that follow, inherit the hair colour.
        /// </summary>
        public static void DrawCharacterAppearanceV2(Appearance item, Vector4 pos, Vector4 rotation, int animation,
            Emote emote, bool detial)
        {
            // Set by DrawCloth when the suit is a complete character; head, hair, hat and
            // attachments are then all skipped.
            bool hideHead = false;

            ProcessData(ref item, pos, rotation, animation);

            DrawCloth(ref item, ref hideHead);
            if (!hideHead)
            {
                DrawHead(ref item, emote, detial);
                DrawHair(ref item);
                if (item.Suit > 0)
                {
                    DrawHat(ref item);
                }
                if (detial)
                {
                    DrawAttachment(ref item);
                }
            }
        }

        /// <summary>
        /// Unlike DrawCharacter, this reads item.Job without a null check.
        /// </summary>
        public int CalculateCharacterAnimation(CharacterEntity item, float time)
        {
            if (item.Job.JobType == CharacterJobType.cat)
                return CalculateCatAnimation(item, time);
            return CalculateAnimation(item, time);
        }

        /// <summary>
        /// The local key shadows the static key. TempKey is written in both modes.
        /// </summary>
        public int CalculateAnimation(CharacterEntity item, float time)
        {
            int key = 0;

            if (item.animationMode == AnimationMode.UseStaticKey)
            {
                key = item.animationStaticKey;
            }
            else
            {
                key = CalcutaleAnimationKey(
                    animationConfig.GetAnimation(item.animationID),
                    item.animationStarttime,
                    item.animationSpeed,
                    time
                );
            }

            item.TempKey = key;
       
            return key;
        }

        /// <summary>
        /// TempKey is written only in computed mode and keeps its old value in static-key mode.
        /// </summary>
        private int CalculateCatAnimation(CharacterEntity item, float time)
        {
            int key = 0;

            if (item.animationMode == AnimationMode.UseStaticKey)
            {
                key = item.animationStaticKey;
            }
            else
            {
                key = CalcutaleAnimationKey(
                    Module<CharacterModule>.Instance.CatSubModule.config.CatAnimationConfig.GetAnimation(item.animationID),
                    item.animationStarttime,
                    item.animationSpeed,
                    time
                );

                item.TempKey = key;
            }

            return key;
        }

        /// <summary>
        /// The last two arguments are fixed at false and 0.
        /// </summary>
        private static int CalcutaleAnimationKey(CharacterAnimationConfig.AnimationBlock animation, float startTime, float speed, float curTime)
        {
            return animation.CalcutaleAnimationKey(startTime, speed, curTime, false, 0f);
        }

        /// <summary>
        /// Position w is forced to 1. customData.w starts at 0, and each add method overwrites it
        /// on its own parameter copy with a texture offset or an emote id. customData3 starts at
        /// zero.
        /// </summary>
        private static void ProcessData(
            ref Appearance appearance,
            Vector4 position,
            Vector4 rotation,
            int animation
        )
        {
            pos = new Vector4(position.x, position.y, position.z, 1f);
            rot = rotation;
            key = animation;
            customData = new Vector4(appearance.fat, appearance.Stature, appearance.Physique, 0f);
            customData2 = appearance.SkinColor;
            customData3 = new Vector4(0,0,0,0);
        }

        /// <summary>
        /// customData2 switches to the hair colour even when HairID is 0 or not found.
        /// </summary>
        private static void DrawHair(ref Appearance appearance)
        {
            customData2 = appearance.hairColor;

            if (appearance.HairID != 0 && CharacterPartSubModule.GetPart(appearance.HairID, out tempPart))
            {
                AddPartNoDrawer(tempPart, pos, key, customData, customData2, customData3, rot);
            }
        }
        
        /// <summary>
        /// Called only for suits in the V2 variant; a Hat of 0 or an unknown id adds nothing.
        /// </summary>
        private static void DrawHat(ref Appearance appearance)
        {
            customData2 = appearance.hairColor;

            if (appearance.Hat != 0 && CharacterPartSubModule.GetPart(appearance.Hat, out tempPart))
            {
                AddPartNoDrawer(tempPart, pos, key, customData, customData2, customData3, rot);
            }
        }

        /// <summary>
        /// A null or empty list adds nothing, and entries of 0 or unknown ids are skipped. Each
        /// remaining attachment uses the colour then held in customData2.
        /// </summary>
        private static void DrawAttachment(ref Appearance appearance)
        {
            if (appearance.Attachment is null || appearance.Attachment.Count <= 0) return;

            foreach (var attachmentID in appearance.Attachment)
            {
                if (attachmentID != 0 && CharacterPartSubModule.GetPart(attachmentID, out tempPart))
                {
                    if (tempPart.GeoPartSelecter.Config.ControlID == 0)
                    {
                        AddPartNoDrawer(tempPart, pos, key, customData, customData2, customData3, rot);
                    }
                    else
                    {
                        AddPartNoDrawer(tempPart, pos, key, customData, customData2, customData3, rot);
                    }
                }
            }
        }

        /// <summary>
        /// A head id that is not found draws no head, eye or mouth. The eye and mouth are drawn
        /// only in detail mode.
        /// </summary>
        private static void DrawHead(ref Appearance appearance, Emote emote = Emote.Normal, bool detial = false)
        {
            if (!CanDrawHead) return;

            if (!CharacterPartSubModule.GetHead(appearance.Head, out CharacterHeadPart headPart)) return;
            AddPartNoDrawer(headPart.Head, pos, key, customData, customData2, customData3, rot);

            if (!detial) return;

            // The lookup's return value is ignored. A missing or null emote table falls back to
            // the default eye config's entry for the same emote.
            CharacterPartSubModule.GetEye(appearance.Eye, out CharacterEyeConfig eyeConfig);
            int EyeId;
            if (eyeConfig.emoteBlock != null && eyeConfig.emoteBlock.TryGetValue(emote, out EmoteBlock eye))
            {
                EyeId = eye.Id;
            }
            else
            {
                EyeId = CharacterPartSubModule.partConfig.defualtCharacterEyeConfig.emoteBlock[emote].Id;
            }

            // Eye geometry comes from the head part; the emote id selects the expression and
            // travels in customData.w.
            AddEmotePart(headPart.Eye, pos, key, customData, customData2, customData3, rot, EyeId);

            CharacterPartSubModule.GetMouth(appearance.Mouth, out CharacterMouthConfig mouthConfig);
            int mouthId = 0;
            if (mouthConfig.emoteBlock != null && mouthConfig.emoteBlock.TryGetValue(emote, out EmoteBlock mouth))
            {
                mouthId = mouth.Id;
            }
            else
            {
                mouthId = CharacterPartSubModule.partConfig.defualtCharacterMouthConfig.emoteBlock[emote].Id;
            }

            AddEmotePart(headPart.Mouth, pos, key, customData, customData2, customData3, rot, mouthId);
        }

        /// <summary>
        /// A Suit of 0 or less means individual pieces. Clothes receive appearance.SkinColor
        /// directly. The hat here uses customData2, which still holds the skin colour because
        /// DrawCloth runs before DrawHair.
        /// </summary>
        private static void DrawCloth(ref Appearance appearance, ref bool hideHead)
        {
            if (appearance.Suit > 0)
            {
                if (CharacterPartSubModule.GetPartGroup(appearance.Suit, out CharacterPartGroup group))
                {
                    // A ModEx group that is a complete character hides all head-side parts.
                    if (group.ModEx.Enable && group.ModEx.Value.IsCompleteCharacter)
                    {
                        hideHead = true;
                    }
                
                    AddPart(group, pos, key, customData, appearance.SkinColor, customData3, rot);
                }
            }
            else
            {
                if (appearance.Shoe != 0 && CharacterPartSubModule.GetPart(appearance.Shoe, out tempPart))
                {
                    AddPartNoDrawer(tempPart, pos, key, customData, appearance.SkinColor, customData3, rot);
                }

                if (appearance.Upper != 0 && CharacterPartSubModule.GetPart(appearance.Upper, out tempPart))
                {
                    AddPartNoDrawer(tempPart, pos, key, customData, appearance.SkinColor, customData3, rot);
                }

                if (appearance.Lower != 0 && CharacterPartSubModule.GetPart(appearance.Lower, out tempPart))
                {
                    AddPartNoDrawer(tempPart, pos, key, customData, appearance.SkinColor, customData3, rot);
                }

                if (appearance.Coat != 0 && CharacterPartSubModule.GetPart(appearance.Coat, out tempPart))
                {
                    AddPartNoDrawer(tempPart, pos, key, customData, appearance.SkinColor, customData3, rot);
                }

                if (appearance.Hat != 0 && CharacterPartSubModule.GetPart(appearance.Hat, out tempPart))
                {
                    AddPartNoDrawer(tempPart, pos, key, customData, customData2, customData3, rot);
                }
            }
        }

        /// <summary>
        /// Fixes ControlID and material at 0, puts the emote id in customData.w instead of a
        /// texture offset, and submits without naming a drawer. GeoCfg packs the geometry range and
        /// the animation key: a GeoRange of (120, 48) with key 7 gives (120, 48, 0, 7).
        /// </summary>
        public static void AddEmotePart(CharacterPart part, Vector4 pos, int key, Vector4 customData,
            Vector4 customData2,
            Vector4 customData3, Vector4 rotation,
            int emoteId)
        {
            var idx = part.GeoPartSelecter.part.GeoRange;
            var geoCfg = new Vector4(idx.x, idx.y, 0, key);
            curObject.ControlID = 0;
            curObject.materialID = 0;
            curObject.GeoCfg = geoCfg;
            curObject.PosCfg = pos;
            curObject.rotCfg = rotation;
            // customData is a by-value Vector4 parameter, so this leaves the static customData
            // untouched.
            customData.w = emoteId;
            curObject.CustomData = customData;
            curObject.CustomData2 = customData2;
            curObject.CustomData3 = customData3;
            curObject.offsetTransform = offset;

            if (EnableOverWrideColor)
            {
                curObject.materialID = 1;

                curObject.CustomData2 = overWrideCharacterColor;
            }

            GPUInstanceDrawerGroup.AddInstanceObject(curObject);
        }

        /// <summary>
        /// Drawer choice follows a fixed order: override colour first, then ModEx, then the normal
        /// per-cube drawer. Each drawer is created on first need.
        /// </summary>
        public static void AddPart(CharacterPartGroup group, Vector4 pos, int key, Vector4 customData,
            Vector4 customData2,
            Vector4 customData3, Vector4 rotation, int materialID=0)
        {
            GPUInstanceDrawerGroup usedDrawer;
            if (EnableOverWrideColor)
            {
                if (!isInitOverwrideDrawer || _overWrideColordrawer == null)
                {
                    _overWrideColordrawer = GPUInstanceDrawerGroup.GetDrawer((int)GPUInstanceDrawerMode.PerCube, (int) GPUInstanceDrawer.InstanceMaterialType.OverWriteColor);
                    isInitOverwrideDrawer = true;
                }

                usedDrawer = _overWrideColordrawer;
            }
            else if (group.ModEx.Enable)
            {
                if (!isInitThridpartyDrawer || _ThridPartyDrawer == null)
                {
                    _ThridPartyDrawer = GPUInstanceDrawerGroup.GetDrawer((int) GPUInstanceDrawerMode.Thridparty,(int) GPUInstanceDrawer.InstanceMaterialType.Normal);
                    isInitThridpartyDrawer = true;
                }

                usedDrawer = _ThridPartyDrawer;
            }
            else
            {
                if (!isInitDrawer || _drawer == null)
                {
                    _drawer = GPUInstanceDrawerGroup.GetDrawer((int)GPUInstanceDrawerMode.PerCube,(int) GPUInstanceDrawer.InstanceMaterialType.Normal);
                    isInitDrawer = true;
                }
                
                usedDrawer = _drawer;
            }


            // Plain groups that are not continuous expand into their parts, and each part picks a
            // drawer from its own IsModEx. Continuous groups and complete-character ModEx groups
            // submit one record over the group's whole geometry range; only this path uses
            // materialID and the chosen drawer.
            if (!group.isContinuous && (!group.ModEx.Enable || !group.ModEx.Value.IsCompleteCharacter))
            {
                foreach (var part in group.GetParts())
                {
                    AddPartNoDrawer(part, pos, key, customData, customData2, customData3, rotation);
                }
            }
            else
            {
                var idx = group.GeoPartSelecter.part.GeoRange;
                var geoCfg = new Vector4(idx.x, idx.y, 0, key);
                curObject.ControlID = group.GeoPartSelecter.Config.ControlID;
                curObject.materialID = materialID;
                curObject.GeoCfg = geoCfg;
                curObject.PosCfg = pos;
                curObject.rotCfg = rotation;
                // The group's texture offset replaces w on this copy of customData.
                customData.w = group.TextureOffset;
                curObject.CustomData = customData;
                curObject.CustomData2 = customData2;
                curObject.offsetTransform = offset;

                if (EnableOverWrideColor)
                {
                    curObject.materialID = 1;

                    curObject.CustomData2 = overWrideCharacterColor;
                }

                GPUInstanceDrawerGroup.AddInstanceObject(curObject,usedDrawer);
            }
        }
        
        /// <summary>
        /// Picks a drawer like AddPart but from part.IsModEx, then fills every record field
        /// including CustomData3 and submits to that drawer.
        /// </summary>
        public static void AddPartNoDrawer(CharacterPart part, Vector4 pos, int key, Vector4 customData,
           Vector4 customData2,
           Vector4 customData3, Vector4 rotation, int materialID = 0)
        {
            GPUInstanceDrawerGroup usedDrawer;
            if (EnableOverWrideColor)
            {
                if (!isInitOverwrideDrawer || _overWrideColordrawer == null)
                {
                    _overWrideColordrawer = GPUInstanceDrawerGroup.GetDrawer((int)GPUInstanceDrawerMode.PerCube, (int) GPUInstanceDrawer.InstanceMaterialType.OverWriteColor);
                    isInitOverwrideDrawer = true;
                }

                usedDrawer = _overWrideColordrawer;
            }
            else if (part.IsModEx)
            {
                if (!isInitThridpartyDrawer || _ThridPartyDrawer == null)
                {
                    _ThridPartyDrawer = GPUInstanceDrawerGroup.GetDrawer((int) GPUInstanceDrawerMode.Thridparty,(int) GPUInstanceDrawer.InstanceMaterialType.Normal);
                    isInitThridpartyDrawer = true;
                }

                usedDrawer = _ThridPartyDrawer;
            }
            else
            {
                if (!isInitDrawer || _drawer == null)
                {
                    _drawer = GPUInstanceDrawerGroup.GetDrawer((int)GPUInstanceDrawerMode.PerCube,(int) GPUInstanceDrawer.InstanceMaterialType.Normal);
                    isInitDrawer = true;
                }
                
                usedDrawer = _drawer;
            }
            var idx = part.GeoPartSelecter.part.GeoRange;
            var geoCfg = new Vector4(idx.x, idx.y, 0, key);
            curObject.ControlID = part.GeoPartSelecter.Config.ControlID;
            curObject.materialID = materialID;
            curObject.GeoCfg = geoCfg;
            curObject.PosCfg = pos;
            curObject.rotCfg = rotation;
            customData.w = part.TextureOffset;
            curObject.CustomData = customData;
            curObject.CustomData2 = customData2;
            curObject.CustomData3 = customData3;
            curObject.offsetTransform = offset;

            if (EnableOverWrideColor)
            {
                curObject.materialID = 1;

                curObject.CustomData2 = overWrideCharacterColor;
            }

            GPUInstanceDrawerGroup.AddInstanceObject(curObject,usedDrawer);
        }

        /// <summary>
        /// The caller supplies the drawer. ControlID is always 0, and CustomData3 is not set.
        /// </summary>
        public void AddPart([NotNull]GPUInstanceDrawerGroup drawer, CatTypePart part, Vector4 pos, int key, Vector4 customData,
            Vector4 customData2, Vector4 rotation, int materialID = 0)
        {
            var idx = part.GeoData.part.GeoRange;
            var geoCfg = new Vector4(idx.x, idx.y, 0, key);
            curObject.ControlID = 0;
            curObject.materialID = materialID;
            curObject.GeoCfg = geoCfg;
            curObject.PosCfg = pos;
            curObject.rotCfg = rotation;
            customData.w = part.TextureOffset;
            curObject.CustomData = customData;
            curObject.CustomData2 = customData2;
            curObject.offsetTransform = offset;

            if (EnableOverWrideColor)
            {
                curObject.materialID = 1;

                curObject.CustomData2 = overWrideCharacterColor;
            }

            GPUInstanceDrawerGroup.AddInstanceObject(curObject,drawer);
        }

        /// <summary>
        /// Takes ControlID from the part's GeoData config and submits without naming a drawer;
        /// CustomData3 is not set.
        /// </summary>
        public static void AddPartNoDrawer(CatTypePart part, Vector4 pos, int key, Vector4 customData,
            Vector4 customData2, Vector4 rotation, int materialID = 0)
        {
            var idx = part.GeoData.part.GeoRange;
            var geoCfg = new Vector4(idx.x, idx.y, 0, key);
            curObject.ControlID = part.GeoData.config.ControlID;
            curObject.materialID = materialID;
            curObject.GeoCfg = geoCfg;
            curObject.PosCfg = pos;
            curObject.rotCfg = rotation;
            customData.w = part.TextureOffset;
            curObject.CustomData = customData;
            curObject.CustomData2 = customData2;
            curObject.offsetTransform = offset;

            if (EnableOverWrideColor)
            {
                curObject.materialID = 1;

                curObject.CustomData2 = overWrideCharacterColor;
            }

            GPUInstanceDrawerGroup.AddInstanceObject(curObject);
        }
    }
}
