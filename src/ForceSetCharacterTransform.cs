/*
 * Timeline clip that forces the current actor and its agents' characters to a position and yaw.
 * Position and rotate are used either as world values or as values local to the event circle. The
 * actor point goes to that pose, and each agent goes to the same pose or to its own layout point.
 * The pose is applied on play and, with keepSet, again on every frame.
 */
using Sirenix.Serialization;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Serialization;
using UnityEngine.UIElements;
using CharacterBehaviour;
using Zennerix;
using EventCircle;
using FrameworkNs;
using ProjectSchoolNs.CharacterNs.BehaviourNs;
using Zennerix.CharacterSystem;
using ActorFinder;
[System.Serializable]
public class ForceSetCharacterTransform : CharacterClipBase
{
    public enum Speace
    {
        local,
        world
    }
    public Speace speace;
    /// <summary>
    /// Data saved under the old name worldPosition still loads. The value is now read as local or
    /// world according to speace.
    /// </summary>
    [FormerlySerializedAs("worldPosition")]
    public Vector3 Position;
    public float rotate;
    public ActorLayout layout;
    /// <summary>
    /// When true, the transform is applied again on every processed frame instead of only at clip
    /// start.
    /// </summary>
    public bool keepSet;
    public override Playable CreateClipBehaviour(PlayableGraph graph, out CustomBehaviour customBehaviour)
    {
        var playable = ScriptPlayable<ForceSetCharacterTransformBehaviour>.Create(graph);
        customBehaviour = playable.GetBehaviour();
        return playable;
    }
}

[System.Serializable]
public class ForceSetCharacterTransformBehaviour : CustomBehaviour
{
    List<CharacterEntity> bindingCharacters => (List<CharacterEntity>)BindingData;
    ForceSetCharacterTransform clipAsset => (ForceSetCharacterTransform)clip.asset;

    Vector3 finalPos
    {
        get
        {
            switch (clipAsset.speace)
            {
                case ForceSetCharacterTransform.Speace.local:
                    // Local mode maps Position through the circle's full localToWorldMatrix,
                    // including scale; for example, a circle at (10,0,0) with no rotation turns
                    // (1,0,2) into (11,0,2).
                    Matrix4x4 ltwm = currentEventCircle.transform.localToWorldMatrix;
                    return ltwm.MultiplyPoint(clipAsset.Position);
                case ForceSetCharacterTransform.Speace.world:
                    return clipAsset.Position;
            }
            return default(Vector3);
        }
    }
    float finalRot
    {
        get
        {
            switch (clipAsset.speace)
            {
                case ForceSetCharacterTransform.Speace.local:
                    Quaternion rotYQuaternion = Quaternion.Euler(new Vector3(0, clipAsset.rotate, 0));
                    // Only the yaw survives, wrapped by eulerAngles into 0 to 360; for example, a
                    // circle yaw of 90 and rotate 30 give 120.
                    Quaternion worldRotation = currentEventCircle.transform.localToWorldMatrix.rotation * rotYQuaternion;
                    return worldRotation.eulerAngles.y;
                case ForceSetCharacterTransform.Speace.world:
                    return clipAsset.rotate;
            }
            return 0f;
        }
    }
    /// <summary>
    /// Builds an agent's world matrix. With a layout, the point from GetlocalPoint(index) gives the
    /// position through ToVector3 and the yaw through its w, and this is placed under the actor
    /// pose. For example, an actor at (0,0,5) with yaw 0 and a point (1,0,0,90) give (1,0,5) facing
    /// 90.
    /// </summary>
    Matrix4x4 transform(int index)
    {
        if (clipAsset.layout == null)
        {
            return Matrix4x4.TRS(finalPos, Quaternion.Euler(0, finalRot, 0), Vector3.one);
        }
        var localPoint = clipAsset.layout.GetlocalPoint(index);
        var p = Matrix4x4.TRS(finalPos, Quaternion.Euler(0, finalRot, 0), Vector3.one);
        var f = Matrix4x4.TRS(localPoint.ToVector3(), Quaternion.Euler(0, localPoint.w, 0), Vector3.one);
        // A layout with IsWorldPos set ignores the clip pose for agents, while the actor point
        // still moves to that pose.
        if (clipAsset.layout.IsWorldPos)
        {
            return f;
        }
        return p * f;
    }
    public override void ProcessFrame(Playable playable, FrameData info, object playerData)
    {
        base.ProcessFrame(playable, info, playerData);
        if (clipAsset.keepSet)
        {
            SetCharacter();
        }
    }

    public override void OnBehaviourPlay(Playable playable, FrameData info)
    {
        base.OnBehaviourPlay(playable, info);

        SetCharacter();
    }

    void SetCharacter()
    {
        if (currentActor != null && currentActor.agentList != null)
        {
            currentActor.actorPoint.position = finalPos;
            currentActor.actorPoint.rotation = Quaternion.Euler(0, finalRot, 0);
            for (int i = 0; i < currentActor.agentList.Count; i++)
            {
                var character = currentActor.agentList[i].Character;
                if (character != null)
                {
                    var localtoWorld = transform(i);
                    character.SetPosition(localtoWorld.GetPosition());
                    character.SetRotation(localtoWorld.rotation.eulerAngles.y);
                }
            }
        }
    }

    public override void OnBehaviourPause(Playable playable, FrameData info)
    {
    }
}
