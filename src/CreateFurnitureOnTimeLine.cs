/*
 * Timeline clip asset that describes furniture to spawn: which furniture, a grid offset from the
 * event circle's place, and whether to store the created instance in the circle's properties under
 * key. CreateFurnitureOnTimeLineBehaviour does the spawning.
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
public class CreateFurnitureOnTimeLine : CharacterClipBase
{
    public Vector3Int Offset;
    public Furniture furniture;
    public bool addToProperty;
    public string key;
    public override Playable CreateClipBehaviour(PlayableGraph graph, out CustomBehaviour customBehaviour)
    {
        var playable = ScriptPlayable<CreateFurnitureOnTimeLineBehaviour>.Create(graph);
        customBehaviour = playable.GetBehaviour();
        return playable;
    }
}
