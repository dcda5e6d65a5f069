/*
 * Plays an exam mini-game balloon in four stages: an intro tween, a looping sprite animation using
 * one of three randomly chosen sprite sets, a hold tween lasting stayTime, and finally the intro
 * tween played backwards, followed by a delayed recycle. Control passes through tween callbacks.
 * The forward arrival of the start tween calls ShowText, the end of the hold tween calls Hide, and
 * the back arrival calls DestroyBalloon. SetData adds these subscriptions and DestroyBalloon
 * removes them. Each SetData therefore needs one matching destroy, or handlers stack up on the
 * tweens.
 */
using FrameworkNs;
using ProjectSchoolNs;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Serialization;
using UnityEngine.UI;
using UnityExtensions.Tween;

public class ExamMiniGameBalloon : BalloonBaseComponent, IPointerClickHandler
{
    public TweenPlayer StartEndtweenplayer;
    public TweenPlayer ShowTexttweenPlayer;
    public TweenPlayer ImageAnimationTween;
    public TweenPlayer EffectTween;
    public SpriteAnimation spriteanimation;
    public Sprite[] think;
    public Sprite[] bingo;
    public Sprite[] tired;

    protected override void SetData(
        I_FollowableTarget parent,
        bool follow,
        float stayTime,
        bool useUnscaleMode,
        string key,
        string data1,
        string data2,
        string data3,
        string audio,
        Color bgColor = default)
    {
        base.SetData(parent, follow, stayTime, useUnscaleMode, key, data1, data2, data3, audio);

        StartEndtweenplayer.normalizedTime = 0;
        ShowTexttweenPlayer.normalizedTime = 0;
        StartEndtweenplayer.normalizedTime = 0;
        EffectTween.normalizedTime = 0;
        // With int bounds Random.Range excludes the maximum, so emoji is 0, 1 or 2 and exactly one
        // case always runs.
        int emoji = Random.Range(0, 3);
        switch (emoji)
        {
            case 0:
                spriteanimation.Sprites = think;
                break;
            case 1:
                spriteanimation.Sprites = bingo;
                break;
            case 2:
                spriteanimation.Sprites = tired;
                break;
        }

        StartEndtweenplayer.onBackArrived += DestroyBalloon;
        StartEndtweenplayer.onForwardArrived += ShowText;
        // The hold tween's duration is the stay time. For example, stayTime 3 keeps the balloon
        // fully shown for 3 seconds between the in and out animations.
        ShowTexttweenPlayer.duration = stayTime;
        ShowTexttweenPlayer.onForwardArrived += Hide;
        if (unscaleTimeMode)
        {
            StartEndtweenplayer.timeMode = UnityExtensions.TimeMode.Unscale;
            ShowTexttweenPlayer.timeMode = UnityExtensions.TimeMode.Unscale;
            ImageAnimationTween.timeMode = UnityExtensions.TimeMode.Unscale;
        }
        else
        {
            StartEndtweenplayer.timeMode = UnityExtensions.TimeMode.Scale;
            ShowTexttweenPlayer.timeMode = UnityExtensions.TimeMode.Scale;
            ImageAnimationTween.timeMode = UnityExtensions.TimeMode.Scale;
        }
        Show();
    }
    public override void Show()
    {
        StartEndtweenplayer.SetForwardDirectionAndEnabled();

        // Loop wrap mode plus KeepEnabled keep the sprite animation cycling for the balloon's
        // whole life, independent of the start/end tween.
        ImageAnimationTween.wrapMode = UnityExtensions.Tween.WrapMode.Loop;
        ImageAnimationTween.arrivedAction = ArrivedAction.KeepEnabled;

        ImageAnimationTween.SetForwardDirectionAndEnabled();
    }

    public override void ShowText()
    {
        ShowTexttweenPlayer.SetForwardDirectionAndEnabled();
    }

    public override void Hide()
    {
        StartEndtweenplayer.SetBackDirectionAndEnabled();
    }


    public override void DestroyBalloon()
    {
        // Handlers are detached immediately so that no further tween arrival re-enters this chain.
        StartEndtweenplayer.onBackArrived -= DestroyBalloon;
        StartEndtweenplayer.onForwardArrived -= ShowText;
        ShowTexttweenPlayer.onForwardArrived -= Hide;
        // Recycling and the base destroy wait 2 seconds in the balloon's own time mode, so the
        // object stays alive for that long after the back tween arrives.
        TimerManager.Instance.AddDelayCall(2, unscaleTimeMode ? TimeMode.Unscale : TimeMode.Scale, () =>
            {
                Module<UIBalloonSystem>.Instance.RecycleUIBalloon(key, gameObject);
                base.DestroyBalloon();
            },
            TimerScope.Scene);
    }

    public void OnPointerClick(
        PointerEventData eventData)
    {
        OnClick?.Invoke();
    }
}
