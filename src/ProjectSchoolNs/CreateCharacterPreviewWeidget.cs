/*
 * Builds a standalone CharacterPreview object that copies a live character when the create button
 * is pressed. It looks up the CharacterEntity for the widget's Character data and places a new
 * GameObject at the entity's position and yaw. It copies body, colour and animation settings, then
 * appends part configs in a fixed order: clothing, head parts, hair, then carried items. Each Add
 * method writes into the preview held in tempPreview, so they only work after CreatePreview has
 * created it. Each press creates another preview object.
 */
using System.Collections.Generic;
using FrameworkNs;
using Zennerix.CharacterSystem;
using Zennerix.GameItemSystem;
using ProjectSchoolNs.AssetNs;
using ProjectSchoolNs.CharacterNs;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace ProjectSchoolNs
{
    public class CreateCharacterPreviewWeidget : UIInfoWidget<Character>
    {
        
        public Button CreateButton;
        /// <summary>
        /// Preview being filled by the current CreatePreview call; every Add method appends to its
        /// dataList.
        /// </summary>
        private CharacterPreview tempPreview;
        /// <summary>
        /// Scratch out-parameter reused by each part lookup in DrawCloth and DrawHair.
        /// </summary>
        private CharacterPart tempPart;
        private Vector4 pos;
        private Vector4 rot;
        private Vector4 customData;
        private Vector4 customData2;
        private int key;

        private void Start()
        {
            CreateButton.onClick.AddListener(CreatePreview);
        }

        /// <summary>
        /// Does nothing when no data is bound or when no live entity exists for data.Id.
        /// </summary>
        private void CreatePreview()
        {
            if (data != null)
            {
                CharacterEntity character=null;
                if (Module<CharacterModule>.Instance.TryGetCharacterEntity(data.Id, out character))
                {
                    // The preview is a fresh scene object with no parent, so repeated presses
                    // leave several previews in the scene.
                    GameObject gameObject = new GameObject();
                    tempPreview = gameObject.AddComponent<CharacterPreview>();
                    gameObject.transform.position=character.Position;
                    gameObject.transform.rotation=Quaternion.Euler(0,character.RotationY,0);
                    // A new list is needed before the Draw methods run, because every Add method
                    // appends to it.
                    tempPreview.dataList=new List<CharacterPreview.CharacterPartConfig>();
                    // Physique is divided by 100, so a physique of 170 gives a height of 1.7.
                    tempPreview.height = data.Appearance.Physique / 100f;
                    tempPreview.Stature = data.Appearance.Stature;
                    tempPreview.HairColor = data.Appearance.hairColor;
                    tempPreview.SkinColor=data.Appearance.SkinColor;
                    tempPreview.Animation.Animation = character.animationID;
                    tempPreview.Animation.Speed = character.animationSpeed;
                    tempPreview.AnimationStaticKey=character.TempKey;
                    // Auto-update plays the animation clip, while manual-update and static-key
                    // both use the static key copied above. Any other mode keeps the preview's
                    // default animation type.
                    switch (character.animationMode)
                    {
                            
                        case AnimationMode.AutoUpdate:
                            tempPreview.animationType=CharacterPreview.AnimationType.useAnimationClip;
                            break;
                        case AnimationMode.ManualUpdate:
                            tempPreview.animationType=CharacterPreview.AnimationType.UseStaticAnimationKey;
                            break;
                        case AnimationMode.UseStaticKey:
                            tempPreview.animationType=CharacterPreview.AnimationType.UseStaticAnimationKey;
                            break;
                    }

                    // The call order sets the order of entries in dataList: clothing first, then
                    // head, eyes and mouth, then hair, then bag items.
                    Appearance appearance = data.Appearance;
                    DrawCloth(appearance);
                    DrawHead(appearance,character.GetEmote());
                    DrawHair(appearance);
                   
                    DrawItem(character); 
                }
            }
        }

        private void DrawItem(CharacterEntity character)
        {
            // Each bag item becomes one part entry and keeps its current hold style.
            foreach (var gameItem in character.BagItem)
            {
                AddGameItemPart(gameItem);
            }
        }
        
        /// <summary>
        /// A suit id above zero replaces the separate clothing slots with one part group. Otherwise
        /// shoe, upper, lower, coat and hat are each added if their lookup succeeds, and missing
        /// slots are skipped.
        /// </summary>
        private void DrawCloth(Appearance appearance)
        {
            if (appearance.Suit > 0)
            {
                if (CharacterPartSubModule.GetPartGroup(appearance.Suit, out CharacterPartGroup group))
                {
                    AddCharacterPartGroup(group, CharacterPreview.CharacterPartConfig.ColorType.skin);
                }
            }
            else
            {
                if (CharacterPartSubModule.GetPart(appearance.Shoe, out tempPart))
                {
                    AddCharacterPart(tempPart, CharacterPreview.CharacterPartConfig.ColorType.skin);
                }
                if (CharacterPartSubModule.GetPart(appearance.Upper, out tempPart))
                {
                    AddCharacterPart(tempPart, CharacterPreview.CharacterPartConfig.ColorType.skin);
                }
                if (CharacterPartSubModule.GetPart(appearance.Lower, out tempPart))
                {
                    AddCharacterPart(tempPart, CharacterPreview.CharacterPartConfig.ColorType.skin);
                }
                if (CharacterPartSubModule.GetPart(appearance.Coat, out tempPart))
                {
                    AddCharacterPart(tempPart, CharacterPreview.CharacterPartConfig.ColorType.skin);
                }
                if (CharacterPartSubModule.GetPart(appearance.Hat, out tempPart))
                {
                    AddCharacterPart(tempPart, CharacterPreview.CharacterPartConfig.ColorType.skin);
                }
            }
        }
        /// <summary>
        /// Adds the head part, then an eye and a mouth entry whose texture offset is the id chosen
        /// for the given emote.
        /// </summary>
        private void DrawHead(Appearance appearance, Emote emote)
        {
            if (CharacterPartSubModule.GetHead(appearance.Head, out var head))
            {
                AddCharacterPart(head.Head, CharacterPreview.CharacterPartConfig.ColorType.skin);
            }

            // The eye's own emote block is used when it has an entry for this emote. Otherwise the
            // id comes from the global default eye config.
            var eyeId = 0;
            if (CharacterPartSubModule.GetEye(appearance.Eye, out var eye))
            {
                if (eye.emoteBlock != null && eye.emoteBlock.TryGetValue(emote, out var emoteBlockEye))
                {
                    eyeId = emoteBlockEye.Id;
                }
                else
                {
                    eyeId = CharacterPartSubModule.partConfig.defualtCharacterEyeConfig.emoteBlock[emote].Id;
                }
                // The eye is drawn on the head's eye geometry, so it depends on the head found
                // above.
                AddEmotePart(head.Eye, eyeId);
            }

            var mouthId = 0;
            if (CharacterPartSubModule.GetMouth(appearance.Mouth, out var mouth))
            {
                // The mouth follows the same fallback as the eye, using the default mouth config
                // when its own emote block lacks the emote.
                if (mouth.emoteBlock != null && mouth.emoteBlock.ContainsKey(emote))
                {
                    mouthId = mouth.emoteBlock[emote].Id;
                }
                else
                {
                    mouthId = CharacterPartSubModule.partConfig.defualtCharacterMouthConfig.emoteBlock[emote].Id;
                }
                AddEmotePart(head.Mouth, mouthId);
            }
        }
       
        private void DrawHair(Appearance appearance)
        {
            // Stores the hair colour before the hair part is added with the hair colour type.
            customData2 = appearance.hairColor;
            if (CharacterPartSubModule.GetPart(appearance.HairID, out tempPart))
            {
                AddCharacterPart(tempPart, CharacterPreview.CharacterPartConfig.ColorType.hair);
            }
        }
     

        /// <summary>
        /// Builds one preview entry from a part's geometry selector and texture offset, with the
        /// given colour type.
        /// </summary>
        public void AddCharacterPart(GameItemNs.GameItem part, CharacterPreview.CharacterPartConfig.ColorType colorType)
        {
            CharacterPreview.CharacterPartConfig tempPreviewConfig = new CharacterPreview.CharacterPartConfig();
            tempPreviewConfig.Selecter = part.GeoPartSelecter;
            
            tempPreviewConfig.colorType = colorType;
            tempPreviewConfig.TextureOffset = part.TextureOffset;
            tempPreview.dataList.Add(tempPreviewConfig);
        }
        
        
        /// <summary>
        /// Same as AddCharacterPart, but takes the selector and offset from a whole part group,
        /// such as a suit.
        /// </summary>
        public void AddCharacterPartGroup(CharacterPartGroup part, CharacterPreview.CharacterPartConfig.ColorType colorType)
        {
            CharacterPreview.CharacterPartConfig tempPreviewConfig = new CharacterPreview.CharacterPartConfig();
            tempPreviewConfig.Selecter = part.GeoPartSelecter;
            
            tempPreviewConfig.colorType = colorType;
            tempPreviewConfig.TextureOffset = part.TextureOffset;
            tempPreview.dataList.Add(tempPreviewConfig);
        }
        /// <summary>
        /// The emote id is stored as the texture offset, and the colour type is always skin.
        /// </summary>
        public void AddEmotePart(CharacterPart part, int emoteId)
        {
            CharacterPreview.CharacterPartConfig tempPreviewConfig = new CharacterPreview.CharacterPartConfig();
            tempPreviewConfig.Selecter = part.GeoPartSelecter;
            
            tempPreviewConfig.colorType = CharacterPreview.CharacterPartConfig.ColorType.skin;
            tempPreviewConfig.TextureOffset = emoteId;
            tempPreview.dataList.Add(tempPreviewConfig);
        }
       
        /// <summary>
        /// Equipment entries come from the item's template and add the instance's current hold
        /// style.
        /// </summary>
        private void AddGameItemPart(GameItemInstance part)
       {
           CharacterPreview.CharacterPartConfig tempPreviewConfig = new CharacterPreview.CharacterPartConfig();
           tempPreviewConfig.Selecter = part.template.GeoPartSelecter;
           tempPreviewConfig.colorType = CharacterPreview.CharacterPartConfig.ColorType.skin;
           tempPreviewConfig.TextureOffset = part.template.TextureOffset;
           tempPreviewConfig.HoldStyle=part.currentHoldStyle;
           tempPreview.dataList.Add(tempPreviewConfig);
       }
    }
}
