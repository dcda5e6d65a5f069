/*
 * Timeline clip asset for an actor. It holds an optional layout that overrides where the actor's
 * characters stand, plus an optional local position and rotation for the actor point. It creates
 * an EventCircleActorLayoutBehaviour to apply these, and it routes Unity's serialization callbacks
 * through Odin's SerializationData so that fields Unity cannot store are still saved.
 */
using Sirenix.Serialization;
using UnityEngine;
using UnityEngine.Playables;
using UnityEditor;
using UnityEngine.UIElements;
using ActorFinder;
using Zennerix;
using EventCircle;
using FrameworkNs;
using Zennerix.CharacterSystem;
using ProjectSchoolNs.UINs;

[System.Serializable]
public class EventCircleActor : CharacterClipBase, ISerializationCallbackReceiver
{
    // 角色位置布局信息
    public ActorLayout layout;

    // 序列化数据
    [SerializeField, HideInInspector]
    private SerializationData serializationData;

    /// <summary>
    /// When this is false, ActorLocalPosition and ActorLocalRotation are ignored.
    /// </summary>
    public bool setActorLocalPosition;

    public Vector3 ActorLocalPosition;
    public Quaternion ActorLocalRotation;

   
    // 当clip创建播放时，调用该接口创建behaviour
    public override Playable CreateClipBehaviour(PlayableGraph graph, out CustomBehaviour customBehaviour)
    {
        var playable = ScriptPlayable< EventCircleActorLayoutBehaviour>.Create(graph);
        customBehaviour = playable.GetBehaviour();
        return playable;
    }

    /// <summary>
    /// 反序列化数据
    /// </summary>
    void ISerializationCallbackReceiver.OnAfterDeserialize()
    {
        UnitySerializationUtility.DeserializeUnityObject(this, ref this.serializationData);
    }

    /// <summary>
    /// 序列化数据
    /// </summary>
    void ISerializationCallbackReceiver.OnBeforeSerialize()
    {
        UnitySerializationUtility.SerializeUnityObject(this, ref this.serializationData);
    }
}
