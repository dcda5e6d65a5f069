/*
 * Clip asset that names the dialogue to play: the property key of the DialogueConfig, the chapter
 * or a property holding it, and a fixed block Index or random choice. ToString feeds the
 * behaviour's error logs.
 */
using UnityEngine.Playables;
using ProjectSchoolNs.DialogueNs;
using UnityEngine.Scripting;

public class CharacterDialogClip : CharacterClipBase
{
    public string Name;
    /// <summary>
    /// 是否动态修改章节（对话章节）
    /// </summary>
    public string ChapterDynamicName;
    public int Chapter;
    public int Index;
    public bool RandomChoise;

    public override Playable CreateClipBehaviour(PlayableGraph graph, out CustomBehaviour customBehaviour)
    {
        var playable = ScriptPlayable<CharacterDialogBehaviour>.Create(graph);
        customBehaviour = playable.GetBehaviour();
        return playable;
    }

    public override string ToString()
    {
        return $"{Name}, {ChapterDynamicName}, {Chapter}";
    }
}
