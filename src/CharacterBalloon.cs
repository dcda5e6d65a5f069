/*
 * Clip asset holding the settings for speech balloons shown over each agent of a bound actor;
 * CharacterBalloonBehaviour reads these fields when the clip plays.
 */
using ProjectSchoolNs;
using UnityEngine.Playables;
using UnityEngine.Scripting;
using ProjectSchoolNs.UINs;
using Zennerix.CharacterSystem;
using UnityEngine;

[System.Serializable]
public class CharacterBalloon : CharacterClipBase
{
    public bool UseUnscaleTime;
    [HideInInspector] public float lifeTime = 3.0f;
    public bool follow = true;
    public UILayer layer;
    public bool PauseOnBalloonOpen;
    public string BalloonUIKey = "DefualtUIBalloon";

    public bool UseCharacterGUIDtoData2;
    public bool isLimit = true;
    public I18nText data1I18n;
    public I18nText data2I18n;
    public I18nText data3I18n;

    /// <summary>
    /// Setting LifeTime also sets curClip's duration, so the balloon stay time and the clip length
    /// match; writing the hidden lifeTime field directly does not.
    /// </summary>
    public float LifeTime
    {
        get
        {
            return lifeTime;
        }
        set
        {
            lifeTime = value;
            curClip.duration = value;
        }
    }
    public override Playable CreateClipBehaviour(PlayableGraph graph, out CustomBehaviour customBehaviour)
    {
        var playable = ScriptPlayable<CharacterBalloonBehaviour>.Create(graph);
        customBehaviour = playable.GetBehaviour();
        return playable;
    }
    public bool SetEmote;
    public Emote emote;
}
