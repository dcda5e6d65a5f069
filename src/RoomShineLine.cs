/*
 * Draws an animated outline of a room's walls. SetData takes the room's wall bounds, first
 * generating them and caching them on the room if needed. It feeds the start points of the wall
 * parts into every child LineRenderer, restarts the tween and plays a sound. Finally it attaches
 * the object to the map root with an identity local transform.
 */
using System.Collections.Generic;
using FMODUnity;
using FrameworkNs;
using ProjectSchoolNs.AudioNs;
using ProjectSchoolNs.WorldNs;
using UnityEngine;
using UnityExtensions.Tween;

public class RoomShineLine:MonoBehaviour
{
    [EventRef] public string PlayAudio;
    public TweenPlayer player;

    void Awake()
    {
        foreach (var t in GetComponentsInChildren<Renderer>())
        {
            t.gameObject.layer = 5;
        }
    }

    public void SetData(Area room)
    {
        var ls = GetComponentsInChildren<LineRenderer>();
        List<Vector3> points = new();
        if (room.wallbound == null)
        {
            room.wallbound = Module<MapModule>.Instance.RoomSubModule.GeneratorWallBound(room);
        }

        foreach (var t in room.wallbound.Parts)
        {
            // Only wall parts add a point, so parts wall, door, wall give two points and the line
            // joins them directly.
            if (t.state == WallState.wall)
            {
                points.Add(t.StartPoint);
            }
        }

        foreach (var t in ls)
        {
            t.positionCount = points.Count;
            t.SetPositions(points.ToArray());
        }
        player.normalizedTime = 0;
        player.SetForwardDirectionAndEnabled();
        Singleton<AudioManager>.Instance.PlayOneShot(PlayAudio);
        transform.SetParent(Module<MapModule>.Instance.MapRootTrans);
        transform.localPosition = Vector3.zero;
        transform.localRotation = Quaternion.identity;
        transform.localScale = Vector3.one;
    }

    public void DestroySelf()
    {
        Helpers.DestroySelf(gameObject);
    }
}
