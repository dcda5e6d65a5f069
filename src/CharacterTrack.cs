/*
 * Timeline track declared to hold CharacterClipBase clips; it adds nothing to its base.
 */
using UnityEngine;
using UnityEngine.Timeline;

[TrackClipType(typeof(CharacterClipBase))]
[TrackColor(0, 0.53F, 0.08F)]
[System.Serializable]
public class CharacterTrack : Z.CustomTrackAsset
{

}
