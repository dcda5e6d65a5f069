/*
 * Sets the shadow distance of the current render pipeline asset to the clip's value when the clip
 * starts playing. The change is made on the shared pipeline asset and pause restores nothing, so
 * it outlasts the clip.
 */
using Sirenix.Serialization;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.UIElements;
using CharacterBehaviour;
using Zennerix;
using EventCircle;
using FrameworkNs;
using ProjectSchoolNs.CharacterNs.BehaviourNs;
using Zennerix.CharacterSystem;
using ProjectSchoolNs;
using UnityEngine.Rendering.Universal;
using UnityEngine.Rendering;
[System.Serializable]
[ExecuteInEditMode]
public class CutsceneShadowDistanceBehaviour : CustomBehaviour
{
    CutsceneShadowDistance clipAsset => (CutsceneShadowDistance)clip.asset;
    public override void ProcessFrame(Playable playable, FrameData info, object playerData)
    {

    }

    public override void OnBehaviourPlay(Playable playable, FrameData info)
    {
        // After the base setup, the current pipeline is cast to UniversalRenderPipelineAsset, so
        // this step throws if no pipeline or a different pipeline is active.
        base.OnBehaviourPlay(playable, info);
        ((UniversalRenderPipelineAsset)GraphicsSettings.currentRenderPipeline).shadowDistance = clipAsset.ShadowDistance;
        
        
    }
    public override void OnBehaviourPause(Playable playable, FrameData info)
    {

    }
}
