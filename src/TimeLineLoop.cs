/*
 * Timeline clip asset that names a global variable. Its TimeLineLoopBehaviour sends the director
 * back to the clip's start each time the clip ends, until that variable reads true; after that, it
 * jumps to the clip's end.
 */
using Sirenix.Serialization;
using UnityEngine;
using UnityEngine.Playables;
using UnityEditor;
using UnityEngine.UIElements;
using Zennerix;
using EventCircle;
using FrameworkNs;
using ProjectSchoolNs;

[System.Serializable]
public class TimeLineLoop : CharacterClipBase
{
    public string GlobalValue;
    
    public override Playable CreateClipBehaviour(PlayableGraph graph, out CustomBehaviour customBehaviour)
    {
        var playable = ScriptPlayable<TimeLineLoopBehaviour>.Create(graph);
        customBehaviour = playable.GetBehaviour();
        return playable;
    }
}
