/*
 * Timeline clip that pauses its PlayableDirector and shows a common message box built from its
 * config when the clip starts playing in play mode. The director resumes from the box's callback.
 * While the cutscene config reports skipping, the clip does nothing, and each behaviour instance
 * shows its box at most once.
 */
using System;
using System.Collections.Generic;
using ProjectSchoolNs.UINs;
using UnityEngine;
using UnityEngine.Playables;
using ProjectSchoolNs;


[Serializable]
public class CharacterMessageBox : CharacterClipBase
{
    public MessageBoxConfig config;

    public override Playable CreateClipBehaviour(PlayableGraph graph, out CustomBehaviour behaviour)
    {
        var playable = ScriptPlayable<CharacterMessageBoxBehaviour>.Create(graph);
        behaviour = playable.GetBehaviour();
        return playable;
    }
}

[Serializable]
public class CharacterMessageBoxBehaviour : CustomBehaviour
{
    /// <summary>
    /// Set after the first box so a later play of the same behaviour instance shows nothing.
    /// </summary>
    public bool isFirstTime = false;

    private CharacterMessageBox clipAsset => (CharacterMessageBox)clip.asset;
    private List<Zennerix.CharacterSystem.CharacterEntity> bindingCharacters => (List<Zennerix.CharacterSystem.CharacterEntity>)BindingData;

    public override void ProcessFrame(Playable playable, FrameData info, object playerData)
    {
    }


    public override void OnBehaviourPlay(Playable playable, FrameData info)
    {
        // When the component is absent the out value is null, and the clip proceeds as if not
        // skipping.
        currentGameObject.TryGetComponent<CutSceneConfig>(out var m_CutSceneConfig);
        if (m_CutSceneConfig != null && m_CutSceneConfig.isSkipping == true)
        {
            return;
        }

        // Edit-mode previews never pause the director or open a box.
        if (!isFirstTime && Application.isPlaying)
        {
            // The timeline is held until the box's callback runs.
            currentGameObject.GetComponent<UnityEngine.Playables.PlayableDirector>().Pause();
            CommonMessageBox.NewBox(clipAsset.config.GetTitle(), clipAsset.config.GetMessage(), clipAsset.config.icon,
                clipAsset.config.Buttons, clipAsset.config.canClose, () =>
                {
                    // The game object may be destroyed before the box closes, so the resume is
                    // guarded.
                    if (currentGameObject != null)
                    {
                        currentGameObject.GetComponent<UnityEngine.Playables.PlayableDirector>().Resume();
                    }
                }, clipAsset.config.TempleteWindowKey);

            isFirstTime = true;
        }
    }

    // 当Timeline移动到该片段末尾时调用
    public override void OnBehaviourPause(Playable playable, FrameData info)
    {
    }
}
