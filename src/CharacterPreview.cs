/*
 * Draws a character preview on every Update through the GPU instancing draw path, in play mode and
 * in the editor. Each frame advances a timer, using game time from timemode while playing and
 * unscaled time otherwise. It derives an animation key either from a clip or from a fixed key, and
 * can apply root motion. DrawPreview then submits instances according to configType: a list of raw
 * geometry part configs, a character Appearance plus GameItems, or a cat part. Apart from the
 * timer and the root motion offset, nothing is kept between frames, and every part is submitted
 * again each Update.
 */
using System;
using System.Collections.Generic;
using Zennerix.CharacterSystem;
using UnityEngine;
using Sirenix.OdinInspector;
using ProjectSchoolNs.GameItemNs;
using ProjectSchoolNs.UINs;
using ProjectSchoolNs.GPUInstanceNs;
using Zennerix;
using Zennerix.GameItemSystem;
using ProjectSchoolNs.AssetNs;
using ProjectSchoolNs.CharacterNs;
using UnityExtensions;
using UnityEngine.Rendering;
using UnityEngine.Serialization;

public class CharacterPreview : SerializedMonoBehaviour
{
    public TimeMode timemode;

    /// <summary>
    /// useAnimationClip derives the key from the clip and elapsed time; UseStaticAnimationKey
    /// always uses AnimationStaticKey.
    /// </summary>
    public enum AnimationType
    {
        useAnimationClip,
        UseStaticAnimationKey,
    }
    public AnimationType animationType;
    public PlayCharacterAnimation Animation;
    public int AnimationStaticKey;

    /// <summary>
    /// Selects which branch of DrawPreview runs, and which of the field groups below is used.
    /// </summary>
    public enum ConfigType
    {
        geoPartList,
        characterAppearanceAndGameItem,
        cat,
    }
    public ConfigType configType = ConfigType.characterAppearanceAndGameItem;
    //geoPartList
    public class CharacterPartConfig : UnityEngine.ISerializationCallbackReceiver
    {
        [SerializeField, Obsolete]
        private GEOPartSelecter selecter;
        public GEOPartSelecterV2 Selecter;
        public enum ColorType
        {
            skin,
            hair
        }

        public ColorType colorType;
        public int TextureOffset;
        public bool useHoldStyle;
        [SerializeField, Obsolete]
        private HoldStyle holdStyle;
        public HoldStyleV2 HoldStyle;
        public int materialIDOverwride;
        GPUInstanceDrawer.InstanceObject tempPart;

        /// <summary>
        /// Fills one instance object and adds it to the draw group; nothing is drawn while the
        /// selector has no config. The geometry config packs range start, range end, bone and
        /// animation key, e.g. range (120,180) with key 7 gives (120, 180, bone, 7).
        /// </summary>
        public void updatePreview(CharacterPreview parent, int animationkey, Vector4 customData, Vector4 PosCfg, Vector4 rotCfg)
        {
            if (Selecter.Config == null)
            {
                return;
            }
            Vector2Int range = Selecter.part.GeoRange;
            // The bone is read from the serialized holdStyle field.
            Vector4 geoCfg = new Vector4(range.x, range.y, (float)holdStyle.bone, animationkey);
            tempPart.ControlID = Selecter.Config.ControlID;
            tempPart.materialID = materialIDOverwride;
            tempPart.GeoCfg = geoCfg;
            tempPart.PosCfg = PosCfg;
            tempPart.rotCfg = rotCfg;
            switch (colorType)
            {
                case ColorType.skin: tempPart.CustomData2 = parent.SkinColor; break;
                case ColorType.hair: tempPart.CustomData2 = parent.HairColor; break;
            }
            // x, y and z come from the parent's Fat, Stature and height, and w carries this part's
            // texture offset.
            customData.w = TextureOffset;
            tempPart.CustomData = customData;
            if (useHoldStyle)
            {
                // The offset is built from position, Euler rotation in degrees and scale, taken
                // from the serialized holdStyle field; without a hold style it is the identity.
                tempPart.offsetTransform = Matrix4x4.TRS(holdStyle.positionOffset, Quaternion.Euler(holdStyle.rotateOffset), holdStyle.scaleOffset);
             }
            else
            {
                tempPart.offsetTransform = Matrix4x4.Scale(Vector3.one);
            }
            GPUInstanceDrawerGroup.AddInstanceObject(tempPart);
        }
        public void OnBeforeSerialize()
        {
           
        }
        public void OnAfterDeserialize()
        {
            // Selecter and HoldStyle are rebuilt from the obsolete fields after every
            // deserialization.
            Selecter = new(selecter);
            HoldStyle = new(holdStyle);
        }
    }
    public List<CharacterPartConfig> dataList;

    //characterAppearanceAndGameItem
    public Color SkinColor;
    public Color HairColor;
    [Range(0, 100)]
    public float Stature;
    [Range(0f, 0.999f)]
    public float height;
    [Range(0f, 0.999f)]
    public float Fat;

    public Appearance characterAppearance;
    public Emote emote;

    [FormerlySerializedAs("partList")]
    public List<GameItemDrawData> ItemList;
    /// <summary>
    /// An item to draw with the appearance. A non-negative holdStyleIndex picks a hold style from
    /// the item's list, and a negative one uses the inline holdStyle. Geometry and texture offset
    /// can be overridden per entry.
    /// </summary>
    public struct GameItemDrawData
    {
        public GameItem item;
        public int holdStyleIndex;
        public HoldStyle holdStyle;
        public GEOPartSelecter? overWrideGeo;

        public int? overwrideTextureOffset;
        /// <summary>
        /// The getter returns a default hold style when there is no item, no list or the index is
        /// out of range. The setter writes straight into the item's list, so the change lands on
        /// the shared item, not on this struct.
        /// </summary>
        public HoldStyleV2 EditHoldStyle
        {
            get
            {
                if (item == null|| item.HoldStyle == null|| holdStyleIndex < 0 || holdStyleIndex >= item.HoldStyle.Count)
                {
                    return default(HoldStyleV2);
                }
                return item.HoldStyle[holdStyleIndex];
            }
            set
            {
                item.HoldStyle[holdStyleIndex] = value;
            }
        }
    }

    //cat
    private int AnimationKey;
    private Vector4 RootMotionOffset;
    [SerializeField]
    private CatTypePart catTypePart;

    public bool UseRootMotion;
    public bool UseTransformOffset;

    /// <summary>
    /// The animation key is computed from the gap between these two times; curTime grows by each
    /// frame's delta.
    /// </summary>
    private float startTime;
    private float curTime;
    Vector3 customData;
    private void Awake()
    {
        // Keeps the geoPartList branch from iterating a null list.
        if (dataList == null)
        {
            dataList = new List<CharacterPartConfig>();
        }
    }

    private void Start()
    {
        // Publishes the colour palette texture to all shaders before any part is drawn.
        Shader.SetGlobalTexture("ColorPlatte",ColorPlatteUtil.GlobalTable.colorPlatte);
        if (UnityEngine.Application.isPlaying)
        {
            startTime = timemode.GetUnitedDeltaTime();
        }
        else
        {
            startTime = Time.unscaledTime;
        }
    }
    /// <summary>
    /// Editor reset: clears root motion, refreshes the draw groups outside play mode, and restarts
    /// the timer with curTime equal to startTime.
    /// </summary>
    private void Reset()
    {
        RootMotionOffset = Vector4.zero;
        if (!Application.isPlaying)
        {
            GPUInstanceDrawerGroup.RefreshAll();
        }
        Shader.SetGlobalTexture("ColorPlatte", ColorPlatteUtil.GlobalTable.colorPlatte);
        if (UnityEngine.Application.isPlaying)
        {
            startTime = timemode.GetUnitedDeltaTime();
        }
        else
        {
            startTime = Time.unscaledTime;
        }
        curTime = startTime;
    }
    void Update()
    {
        OnUpdate();
    }
    void OnDrawGizmos()
    {
    }
    void OnUpdate()
    {
        // The previous time is kept so root motion can be computed for just this frame's step.
        var lastTime = curTime;
        if (UnityEngine.Application.isPlaying)
        {
            curTime += timemode.GetUnitedDeltaTime();
        }
        else
        {
            curTime += Time.unscaledDeltaTime;
        }
        switch (animationType)
        {
            case AnimationType.useAnimationClip:
                AnimationKey = Animation.animationConfig.CalcutaleAnimationKey(startTime, Animation.Speed, curTime);
                // Root motion needs both this component's flag and the animation's own flag.
                if (UseRootMotion && Animation.UseRootMotion)
                {
                    if (UseTransformOffset)
                    {
                        // This mode moves the transform itself, with the position delta rotated
                        // into local space and w used as a yaw change in degrees.
                        var deltaPos = Animation.config.CalcDeltaPos(Animation.animationConfig, startTime, Animation.Speed, lastTime, curTime);
                        transform.localPosition += transform.localRotation * deltaPos.ToVector3();
                        transform.localEulerAngles += new Vector3(0, deltaPos.w, 0);
                    }
                    else
                    {
                        // This mode leaves the transform alone and keeps an absolute offset that
                        // is added only when drawing.
                        RootMotionOffset = Animation.config.CalcPos(Animation.animationConfig, startTime, Animation.Speed, curTime);
                    }
                }
                break;
            case AnimationType.UseStaticAnimationKey:
                AnimationKey = AnimationStaticKey;
                if (UseRootMotion)
                {
                    // With a static key, the offset is looked up by that key in the root motion
                    // table.
                    RootMotionOffset = ResourcesLoader.characterConfig.characterAnimationConfig.rootMotionsPos[AnimationStaticKey];
                }
                break;
        }
        // The drawn position is the world position plus the offset with w set to 1, and the
        // offset's w is added to the yaw.
        DrawPreview((transform.position + RootMotionOffset.ToVector3()).MergeV3AndFloat(1), transform.rotation.eulerAngles + new Vector3(0, RootMotionOffset.w, 0), AnimationKey, emote);
    }
    public void DrawPreview(Vector3 position, Vector3 rotation, int animationKey, Emote emote = Emote.Normal)
    {
        var tempPart = new GPUInstanceDrawer.InstanceObject();
        tempPart.PosCfg = position;
        // w is forced to 1 whatever position is passed in.
        tempPart.PosCfg.w = 1f;
        tempPart.rotCfg = rotation;
        switch (configType)
        {
            case ConfigType.geoPartList:
                // These values are shared by every part config in this frame; the field is reused
                // across calls.
                customData.x = Fat;customData.y = Stature;customData.z = height;
                foreach (var group in dataList)
                {
                    if (group != null)
                    {
                        group.updatePreview(this, animationKey, customData, tempPart.PosCfg, tempPart.rotCfg);
                    }
                }
                break;
            case ConfigType.characterAppearanceAndGameItem:
                // The body is drawn first, then each held item at the same position, rotation and
                // animation key.
                CharacterDrawSubModule.DrawCharacterAppearance(characterAppearance, tempPart.PosCfg, tempPart.rotCfg, animationKey, emote);
                if(ItemList != null)
                {
                    foreach(var subitem in ItemList)
                    {
                        if(subitem.item == null)
                        {
                            continue;
                        }
                        // An override selector replaces the item's own, converted to the V2 form.
                        var geo = subitem.item.GeoPartSelecter;
                        if (subitem.overWrideGeo.HasValue)
                        {
                            var temp = subitem.overWrideGeo.Value;
                           geo = new GEOPartSelecterV2(in temp);
                        }
                        var part = geo.part;
                        var config = geo.Config;
                        var textureOffset = subitem.item.TextureOffset;
                        if(subitem.overwrideTextureOffset != null)
                        {
                            textureOffset = subitem.overwrideTextureOffset.Value;
                        }
                        // The default is the root bone with unit scale. A valid index takes the
                        // item's hold style, an out-of-range index skips the item entirely, and a
                        // negative index converts the inline style.
                        HoldStyleV2 holdStyle = new HoldStyleV2();
                        holdStyle.scaleOffset = Vector3.one;
                        holdStyle.bone = CharacterBonePart.Root;
                        if (subitem.holdStyleIndex >= 0)
                        {
                            if(subitem.item.HoldStyle == null || subitem.holdStyleIndex < 0 || subitem.holdStyleIndex >= subitem.item.HoldStyle.Count)
                            {
                                continue;
                            }
                            holdStyle = subitem.item.HoldStyle[subitem.holdStyleIndex];
                        }
                        else
                        {
                            holdStyle = new HoldStyleV2(subitem.holdStyle);
                        }
                        // The item's own scale is applied on top of the hold style scale, e.g. 2
                        // on a style scale of 0.5 gives 1.
                        holdStyle.scaleOffset*=subitem.item.scale;
                        // Stature, physique and fat come from the appearance, so items follow the
                        // body's proportions.
                        GameItemModule.DrawItemOverwrideData(ref part, config, textureOffset, tempPart.PosCfg, tempPart.rotCfg, animationKey, holdStyle, characterAppearance.Stature, characterAppearance.Physique, characterAppearance.fat);
                    }
                }
                break;
            case ConfigType.cat:
                // The cat branch draws nothing until a cat part is assigned, and it uses the
                // position passed in, not PosCfg.
                if (catTypePart)
                {
                    CharacterDrawSubModule.DrawAnimalAppearance(catTypePart, position, rotation, animationKey);
                }
                break;
        }
    }
}
