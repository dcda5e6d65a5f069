/*
 * Spawns the clip's furniture once, when the clip starts playing, placed relative to the event
 * circle's place and given the place's direction. Frame processing and pause do nothing, so the
 * furniture stays after the clip ends.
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
using ProjectSchoolNs.WorldNs;
[System.Serializable]
[ExecuteInEditMode]
public class CreateFurnitureOnTimeLineBehaviour : CustomBehaviour
{
    CreateFurnitureOnTimeLine clipAsset => (CreateFurnitureOnTimeLine)clip.asset;
    public override void ProcessFrame(Playable playable, FrameData info, object playerData)
    {

    }

    public override void OnBehaviourPlay(Playable playable, FrameData info)
    {
        
        base.OnBehaviourPlay(playable, info);
        // The offset passes through RotateVector3Int with the place's direction and is then added
        // to the place bounds' position, so one clip offset works for a place in any direction.
        var pos = currentEventCircle.place.bounds.position + clipAsset.Offset.RotateVector3Int(currentEventCircle.place.dir);
        var createdFurniture = Module<MapModule>.Instance.MapFurnitureSubModule.CreateNewFurniture(
            clipAsset.furniture.Id, pos,
            currentEventCircle.place.dir
            , Vector3.one);
        if (clipAsset.addToProperty)
        {
            currentEventCircle.porperty.SetPorperty(clipAsset.key, createdFurniture);

        }
    }
    public override void OnBehaviourPause(Playable playable, FrameData info)
    {

    }
}
