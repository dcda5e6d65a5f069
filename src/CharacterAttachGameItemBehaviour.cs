/*
 * Spawns a game item for each agent of the bound actor when the clip starts playing and attaches
 * it to that agent's bone or hold style, or leaves it at the agent's position. The items are
 * destroyed when the clip pauses or plays again. Spawned instances are tracked in GameItemTemp,
 * which OnBehaviourPlay and OnBehaviourPause both empty through ClearGameItemTemp. Outside play
 * mode, ProcessFrame draws the item every frame at each agent's pose through
 * GameItemModule.DrawItemOverwrideData, using the matching hold style or an identity offset.
 */
using System;
using System.Collections.Generic;
using EventCircle;
using Zennerix.GameItemSystem;
using ProjectSchoolNs.GameItemNs;
using ProjectSchoolNs.GPUInstanceNs;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Scripting;
using Object = UnityEngine.Object;
using ProjectSchoolNs;

[System.Serializable]
[ExecuteInEditMode]
public class CharacterAttachGameItemBehaviour : CustomBehaviour
{
    /// <summary>
    /// Casts the owning TimelineClip's asset, so the clip must carry a CharacterAttachGameItem or
    /// the cast throws.
    /// </summary>
    private CharacterAttachGameItem clipAsset => (CharacterAttachGameItem)this.clip.asset;

    /// <summary>
    /// Instances created by the latest play; the list is created lazily in OnBehaviourPlay.
    /// </summary>
    List<GameItemInstance> GameItemTemp;
    public override void OnBehaviourPlay(Playable playable, FrameData info)
    {
        if (GameItemTemp == null)
        {
            GameItemTemp = new List<GameItemInstance>();
        }

        // Destroys items from an earlier play first, so replaying never stacks duplicates; the
        // list is emptied as well.
        ClearGameItemTemp();

        currentEventCircle = currentGameObject.GetComponent<EventCircleInstanceV2>();
        // The base call resolves currentActor by matching BindingKey against the event circle's
        // actors.
        base.OnBehaviourPlay(playable, info);
        // Nothing is spawned when no actor matched the binding key or the clip has no gameitem,
        // even if gameitems is filled.
        if (currentActor != null && clipAsset.gameitem != null)
        {
            for (int i = 0; i < currentActor.agentList.Count; i++)
            {
                if (currentActor.agentList[i].Character != null)
                {
                    GameItemInstance instance = null;
                    if (clipAsset.gameitems != null && clipAsset.gameitems.Length > 0)
                    {
                        // The integer Range excludes its upper bound, so with 3 entries each agent
                        // independently gets index 0, 1 or 2.
                        var index = UnityEngine.Random.Range(0, clipAsset.gameitems.Length);
                        instance = FrameworkNs.Module<GameItemModule>.Instance.CreateGameItem(clipAsset.gameitems[index], currentActor.agentList[i].position,
                            currentActor.agentList[i].rotationY, true);
                    }
                    else
                    {
                        instance = FrameworkNs.Module<GameItemModule>.Instance.CreateGameItem(clipAsset.gameitem, currentActor.agentList[i].position,
                            currentActor.agentList[i].rotationY, true);
                    }

                    // When the clip asks for memory and the dynamic properties contain memoryKey,
                    // that value (with 0 passed as the fallback) overrides the item's texture
                    // offset.
                    if (clipAsset.textureOffsetByMemory && porperty.ContainPorperty(clipAsset.memoryKey))
                    {
                        instance.OverwrideTextureOffset = porperty.GetPorpertyValue(clipAsset.memoryKey, 0);
                    }

                    // Placement priority: PutOnGround wins over UseHoleStyle, which wins over the
                    // plain bone part; ground items only take the agent's position and are not
                    // attached.
                    if (clipAsset.PutOnGround)
                    {
                        instance.position = currentActor.agentList[i].position;
                    }
                    else if (clipAsset.UseHoleStyle)
                    {
                        // With a fake actor the item is attached to the agent itself, otherwise to
                        // the agent's Character.
                        if (currentActor.currentEventCircle.useFakeActor)
                        {
                            instance.AttachAgent(currentActor.agentList[i], clipAsset.useHoldType);
                        }
                        else
                        {
                            instance.AttchCharacter(currentActor.agentList[i].Character, clipAsset.useHoldType);
                        }
                    }
                    else
                    {
                        if (currentActor.currentEventCircle.useFakeActor)
                        {
                            instance.AttachAgent(currentActor.agentList[i], clipAsset.attchPart);
                        }
                        else
                        {
                            instance.AttchCharacter(currentActor.agentList[i].Character, clipAsset.attchPart);
                        }
                    }

                    instance.isVisable = true;
                    // Recorded so ClearGameItemTemp can destroy it on the next pause or play.
                    GameItemTemp.Add(instance);
                }
            }
        }
    }

    /// <summary>
    /// Destroys every tracked instance and empties the list; does nothing while the list has never
    /// been created.
    /// </summary>
    private void ClearGameItemTemp()
    {
        if (GameItemTemp != null)
        {
            foreach (var v in GameItemTemp)
            {
                v.DestroySelf();
            }
            GameItemTemp.Clear();
        }
    }


    public override void ProcessFrame(Playable playable, FrameData info, object playerData)
    {
        // isPreviewing holds Application.isPlaying, so the drawing branch below runs only outside
        // play mode.
        bool isPreviewing = Application.isPlaying;
        base.ProcessFrame(playable, info, playerData);

        if (!isPreviewing)
        {
            if (currentActor == null)
                return;

            if (currentActor.agentList == null)
                return;
            HoldStyleV2 curHold = new HoldStyleV2();
            bool isFind = false;
            // Looks up the hold style whose name equals useHoldType; if several match, the last
            // one wins, and with no match an identity offset (scale one, zero position and
            // rotation) is used.
            if (clipAsset.UseHoleStyle)
            {
                foreach (var v in clipAsset.gameitem.HoldStyle)
                {
                    if (v.name == clipAsset.useHoldType)
                    {
                        curHold = v;
                        isFind = true;
                    }
                }

                if (!isFind)
                {
                    curHold = new HoldStyleV2
                    {
                        scaleOffset = Vector3.one,
                        positionOffset = Vector3.zero,
                        rotateOffset = Vector3.zero
                    };
                }
            }
            else
            {
                // Without the hold style the offset is identity and only the bone comes from
                // attchPart.
                curHold = new HoldStyleV2
                {
                    scaleOffset = Vector3.one,
                    positionOffset = Vector3.zero,
                    rotateOffset = Vector3.zero,
                    bone = clipAsset.attchPart
                };
            }

            // The geometry part and config come from gameitem alone, so this preview never shows a
            // random pick from gameitems.
            var geoPartSelecter = clipAsset.gameitem.GeoPartSelecter;
            var part = geoPartSelecter.part;
            var config = geoPartSelecter.Config;
            //修改节点的位置，这里实际上是实时刷新
            foreach (var v in currentActor.agentList)
            {
                // Per-agent pose: the position with w forced to 1, and a yaw-only rotation
                // carrying rotationY in y.
                var properity = new GPUInstanceDrawer.InstanceObject();
                properity.PosCfg = v.position;
                properity.PosCfg.w = 1.0f;
                properity.rotCfg = new Vector4(0, v.rotationY, 0, 0);
                var partIndex = 0;

                // part is passed by ref, so any change made by DrawItemOverwrideData carries over
                // to the next agent's draw.
                GameItemModule.DrawItemOverwrideData(ref part, config
                    , partIndex, properity.PosCfg, properity.rotCfg, v.animationKey, curHold);
            }
        }
    }

    /// <summary>
    /// Timeline also pauses the behaviour when playback leaves the clip, so the spawned items do
    /// not outlive it.
    /// </summary>
    public override void OnBehaviourPause(Playable playable, FrameData info)
    {
        ClearGameItemTemp();
    }
}
