using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Playables;

[Serializable]
public class AnimationMark : PlayableAsset
{
    private static Dictionary<string, AnimationMark> mark;

    /// <summary>
    /// 动画名词
    /// </summary>
    public string AnimationName;
    public bool isLoop;
    public bool isRange;
    public bool pingpong;
    public bool pingpongCount;
    public bool WriteInList;
    public Vector2Int Range;

    /// <summary>
    /// 用来对照的KEY
    /// </summary>
    public List<int> Keys;
    /// <summary>
    /// Each read allocates a new array.
    /// </summary>
    public int[] KeysArray => Keys.ToArray();

    // Factory method that generates a playable based on this asset
    public override Playable CreatePlayable(PlayableGraph graph, GameObject go)
    {
        // This returns an empty playable; no behaviour is attached to it.
        return Playable.Create(graph);
    }
}
