/*
 * TimelineAsset subclass that adds no members of its own.
 */
using UnityEditor;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;
public class ZennerixTimeLineAsset : TimelineAsset
{

}
