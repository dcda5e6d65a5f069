/*
 * Defines an asset describing a scene-icon particle effect (style, lifetime, in and out audio
 * events, generator, camera scaling and draw layer), together with the runtime group that draws
 * it. Create copies the asset's settings into a new ParticleEffectElementGroup and by default
 * initialises and shows it. Inlt runs the generator once to fill Contents with one
 * SubElementConfig per particle. Each Update moves the group to its followed target and advances
 * time for the generator. AddDrawData turns every content entry into a draw element.
 */
using UnityEngine;
using Sirenix.OdinInspector;
using ProjectSchoolNs;
using CydaLin;
using System;
using System.Collections.Generic;

[CreateAssetMenu(menuName = "DataTable/SceneIconConfig/ParticleEffectConfig", fileName = "ParticleEffectConfig")]
public class ParticleEffectConfig : SerializedScriptableObject {
    [SceneIconStyleSelecter]
    public Guid style;
    public float keepTime;

    [FMODUnity.EventRef]
    public string audioIn = "";

    [FMODUnity.EventRef]
    public string audioOut = "";

    public ParticleGenerator generator;

    public bool dontScaleByCamera;

    public int layer = 0;

    /// <summary>
    /// Start fills a group's Contents once at initialisation; Update receives the accumulated time
    /// every frame.
    /// </summary>
    public abstract class ParticleGenerator {
        public abstract void Start(ParticleEffectElementGroup group);
        public abstract void Update(float time, ParticleEffectElementGroup group);
    }

    public class ParticleGeneratorBasic : ParticleGenerator {
        [SceneIconElementSelecter]
        public Guid element;
        public int count;
        public float randomOffset;
        public Color color;
        public Vector2 timeRandomRange;
        public float sizeOffset;

        public override void Start(ParticleEffectElementGroup group) {
            for(int i = 0; i < count; i++) {
                SubElementConfig newConfig = new();
                newConfig.elementGuid = element;

                newConfig.color = color;
                // The Vector3 from insideUnitSphere converts with w set to 0, so w is assigned
                // sizeOffset on the next line.
                newConfig.offset = UnityEngine.Random.insideUnitSphere * randomOffset;
                newConfig.offset.w = sizeOffset;
                // A random start offset per particle keeps particles from animating in step.
                newConfig.timeOffset = UnityEngine.Random.Range(timeRandomRange.x, timeRandomRange.y);

                group.Contents.Add(newConfig);
            }
        }

        /// <summary>
        /// The basic generator does nothing per frame, so its particles keep the values chosen at
        /// Start.
        /// </summary>
        public override void Update(float time, ParticleEffectElementGroup group) {
            
        }
    }
}

public class ParticleEffectElementGroup : SceneIconElementGroupBase {
    public ParticleEffectConfig config;

    public List<SubElementConfig> Contents = new();

    public float time;

    public override SceneIconElementGroupBase CopyGroup() {
        var group = new ParticleEffectElementGroup();
        TransferBaseData(this, group);

        group.config = config;
        // The list itself is assigned, so the copy and the original share one Contents; particles
        // added through either one appear in both.
        group.Contents = Contents;

        return group;
    }

    /// <summary>
    /// Returning early when already initialised keeps the generator from appending another batch of
    /// count entries.
    /// </summary>
    public void Inlt() {
        if (isInit) {
            return;
        }
        base.Inlt();
        config.generator.Start(this);
    }

    /// <summary>
    /// Passing false for inltAndShow lets the caller adjust the group before calling Inlt and Show
    /// itself.
    /// </summary>
    public static ParticleEffectElementGroup Create(ParticleEffectConfig config, I_FollowableTarget target = null, Vector3 transformOffset = default, bool inltAndShow = true) {
        var newConfig = new ParticleEffectElementGroup();

        newConfig.config = config;
        newConfig.styleGuid = config.style;
        newConfig.keepTime = config.keepTime;
        newConfig.Target = target;
        newConfig.transformOffset = transformOffset;
        newConfig.audioOverWride_In = config.audioIn;
        newConfig.audioOverWride_Out = config.audioOut;
        newConfig.dontScaleByCamera = config.dontScaleByCamera;

        if (inltAndShow) {
            newConfig.Inlt();
            newConfig.Show();
        }

        return newConfig;
    }

    public override void Update(float deltaTime) {
        base.Update(deltaTime);
        // Only xyz follow the target; the existing w component of transform is kept.
        transform = Helpers.MergeV3AndFloat(FollowableUtil.GetFollowPosition(Target), transform.w);
        time += deltaTime;
        config.generator.Update(time, this);
    }

    public override void AddDrawData(Matrix4x4 localToWorld, float CurrentZoon, List<SceneIconDrawerModule.SceneIconDrawElement> DataList) {
        var gridData = Contents;
        if(gridData == null || gridData.Count <= 0) {
            return;
        }
        var curDic = Zennerix.ResourcesLoader.sceneIconConfig.SceneIconElementDic;
        foreach(var content in Contents) {
            // Entries whose element GUID is missing from the scene icon config are skipped.
            if(curDic.TryGetValue(content.elementGuid, out var sceneIconElement)) {
                Vector3 animationWorldOffset = Helpers.MergeV3V4ToV3(sceneIconElement.offset, AnimationOffset);
                Vector4 totalOffset = Helpers.MergeV3AndFloat(localToWorld.MultiplyPoint(animationWorldOffset), AnimationOffset.w, content.offset);
                // x, z and w scale with zoom, but y does not, and w scales twice as much. Example:
                // at a zoom of 1.5, w is multiplied by 3.
                totalOffset.x *= CurrentZoon;
                totalOffset.z *= CurrentZoon;
                totalOffset.w *= CurrentZoon * 2f;
                DataList.Add(new SceneIconDrawerModule.SceneIconDrawElement {
                    transform = Helpers.MergeV4(transform, transformOffset, totalOffset),
                    data = sceneIconElement.data,
                    color = Helpers.MulColorV4(content.color, ColorMuliple),
                    time = new(content.timeOffset, 0, 0),
                    layer = (SceneIconLayer)config.layer
                });
            }
        }
    }
}
