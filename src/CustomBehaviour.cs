/*
 * Base PlayableBehaviour for the custom clips. SetData hands it the binding key, the bound data,
 * the bound GameObject, its TimelineClip and the dynamic properties. OnBehaviourPlay then finds
 * the event circle on that GameObject and the actor whose name matches the key. Subclasses read
 * currentActor and porperty from here.
 */
using System;
using EventCircle;
using Zennerix.Common;
using Zennerix.GameItemSystem;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;
using Object = UnityEngine.Object;

/// <summary>
/// 自定义的beheavour基础类
/// </summary>
[System.Serializable]
public abstract class CustomBehaviour : PlayableBehaviour
{
    /// <summary>
    /// 当前行为的clip
    /// </summary>
    public TimelineClip clip;

    /// <summary>
    /// 当前行为的asset
    /// </summary>
    protected PlayableAsset asset;


    /// <summary>
    /// 绑定数据的key
    /// </summary>
    public string BindingKey;

    /// <summary>
    /// 绑定的数据
    /// </summary>
    public object BindingData;


    /// <summary>
    /// 绑定数据对象
    /// </summary>
    public GameObject currentGameObject;

    /// <summary>
    /// 动态参数
    /// </summary>
    public DynamicPorperty porperty;


    /// <summary>
    /// Set on play from the bound GameObject; it stays null when that object has no
    /// EventCircleInstanceV2.
    /// </summary>
    public EventCircleInstanceV2 currentEventCircle;

    public ActorFinder.Actor currentActor;



    public virtual void InitAsset(PlayableAsset asset)
    {
        this.asset = asset;
    }


    /// <summary>
    /// Must run before play, because OnBehaviourPlay calls GetComponent on currentGameObject.
    /// </summary>
    public void SetData(string BindingKey, object BindingData, GameObject currentGameObject, TimelineClip clip, DynamicPorperty porperty)
    {
        this.BindingKey = BindingKey;
        this.BindingData = BindingData;
        this.currentGameObject = currentGameObject;
        this.clip = clip;
        this.porperty = porperty;
    }

    public override void OnBehaviourPlay(Playable playable, FrameData info)
    {
        base.OnBehaviourPlay(playable, info);
        currentEventCircle = currentGameObject.GetComponent<EventCircleInstanceV2>();
        if (currentEventCircle != null)
        {
            foreach (var a in currentEventCircle.Actors)
            {
                // Null actors are skipped and the last match wins; a match whose
                // agentCharacterList is still null builds its agent list here.
                if (a != null && a.actornName == BindingKey) //  向对应的演员身上添加效果
                {
                    currentActor = a;
                    if (currentActor.agentCharacterList == null)
                    {
                        currentActor.GenAgentList();
                    }
                }
            }
        }
    }
}
