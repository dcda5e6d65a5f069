/*
 * Creates UI balloons from a BalloonParameter. It can skip targets on floors the player cannot
 * currently see, picks a parent transform by UI layer, instantiates the prefab registered under
 * the key, configures it, plays an optional sound, and attaches the click and destroy callbacks.
 * Balloons hand themselves back through RecycleUIBalloon, which destroys the object and lowers
 * curCount. Each frame OnUpdate walks balloonList backwards, dropping destroyed entries and
 * calling _Update on the rest.
 */
using System.Collections.Generic;
using FrameworkNs;
using ProjectSchoolNs.AudioNs;
using UnityEngine;
using Zennerix;
using Zennerix.Map;
using ProjectSchoolNs.WorldNs;
using Unity.Mathematics;

public class UIBalloonSystem : Module<UIBalloonSystem>, IUpdatable
{
    public readonly List<BalloonBaseComponent> balloonList = new List<BalloonBaseComponent>();
    private int curCount;
    [SerializeField] private int limitCount;

    protected override void OnStart()
    {
        base.OnStart();
        curCount = 0;
    }

    public BalloonBaseComponent CreateUIBalloon(BalloonParameter balloonParameter)
    {
        
        // Targets above the current floor never get a balloon. Targets below it get none when
        // their cell is an inside room, but do get one when the cell is anything else.
        if (balloonParameter.checkFloor && balloonParameter.Target != null)
        {
            int3 gridPos = TiledMapTransfrom.WorldPosToGridPosToInt3(balloonParameter.Target.GetPosition());
            if ( gridPos.y> Module<MapModule>.Instance.FloorViewSubModule.CurrentFloor)
            {
                return null;
            }
            else if ( gridPos.y< Module<MapModule>.Instance.FloorViewSubModule.CurrentFloor)
            {
                if (Module<MapModule>.Instance.GetArea(
                        gridPos) is Room
                    {
                        roomtype: roomType.inside
                    })
                {
                    return null;
                }
            }
        }
        
        Transform parent = null;
        // Scene UI balloons go under the main UI's bubble root; every other layer uses the UI
        // manager's layer transform.
        if (balloonParameter.UIlayer == ProjectSchoolNs.UINs.UILayer.SceneUI)
        {
            parent = UI_Main.Instance.BubbleUIRoot;
        }
        else
        {
            parent = ProjectSchoolNs.UINs.UIManager.Instance.GetLayerTransform(balloonParameter.UIlayer);
        }

        var bubble =
            GameObject.Instantiate(ObjectTable.GetUIData(balloonParameter.Key), parent, false);
        var bubbleComponent = bubble.GetComponent<BalloonBaseComponent>();
        // Callbacks are attached only after SetData, so anything SetData triggers immediately does
        // not reach them.
        bubbleComponent.SetData(balloonParameter);
        bubble.transform.localScale = Vector3.one;
        if (!string.IsNullOrEmpty(balloonParameter.Audio))
        {
            Singleton<AudioManager>.Instance.PlayOneShot(balloonParameter.Audio);
        }
        
        curCount++;
        bubbleComponent.OnClick += balloonParameter.OnClick;
        bubbleComponent.OnDestory += balloonParameter.OnDestroy;
        return bubbleComponent;
    }


    /// <summary>
    /// The key parameter is accepted but not used. The object is destroyed and the count drops by
    /// one per call.
    /// </summary>
    public void RecycleUIBalloon(string key, GameObject balloon)
    {
        Helpers.DestroySelf(balloon);
        curCount--;
    }

    public void RecycleAllBalloon()
    {
        // Only talk balloons are destroyed; balloons of other types stay.
        for (int i = balloonList.Count - 1; i >= 0; i--)
        {
            if (balloonList[i] is TalkBalloon)
            {
                balloonList[i].DestroyBalloon();
            }
        }
    }

    void IUpdatable.OnUpdate(float dt)
    {
        for (int i = balloonList.Count - 1; i >= 0; i--)
        {
            // Unity's overloaded bool is false for destroyed objects, so recycled balloons are
            // pruned here. Walking backwards lets RemoveAt shift only entries that were already
            // visited.
            if (!balloonList[i])
            {
                balloonList.RemoveAt(i);
            }
            else
            {
                balloonList[i]._Update();
            }
        }
    }
}
