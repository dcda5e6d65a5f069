/*
 * Shows an emote by activating the child object named in data1, and removes the balloon after
 * stayTime using a scene-scoped delayed call instead of a tween chain. Show, Hide and ShowText are
 * empty overrides, so the start tween and the activated child carry all the visuals.
 * DestroyBalloon returns early once isDestory is set, so a repeated call does nothing.
 */
using FrameworkNs;
using ProjectSchoolNs;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityExtensions.Tween;

public class EmoteBalloon : BalloonBaseComponent, IPointerClickHandler
{
    public TweenPlayer StartAndEndTween;
    public float lifeTime = 2;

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


        StartAndEndTween.normalizedTime = 0;

        lifeTime = stayTime;

        // The timer is scheduled before data1 is checked, so it can still fire after one of the
        // early DestroyBalloon calls below. That is why DestroyBalloon tests isDestory first.
        TimerManager.Instance.AddDelayCall(
            lifeTime,
            useUnscaleMode ? TimeMode.Unscale : TimeMode.Scale,
        () =>
        {
            DestroyBalloon();
        },
        TimerScope.Scene);

        StartAndEndTween.SetForwardDirectionAndEnabled();

        if (string.IsNullOrEmpty(data1))
        {
            DestroyBalloon();
            return;
        }

        // transform.Find looks up a child by name or slash path. A missing child destroys the
        // balloon at once, just as an empty data1 does.
        Transform effectTransform = transform.Find(data1);
        if (effectTransform != null)
        {
            effectTransform.gameObject.SetActive(true);
        }
        else
        {
            DestroyBalloon();
            return;
        }

        Show();
    }

    public override void Show()
    { }

    public override void Hide()
    { }

    public override void DestroyBalloon()
    {
        if (isDestory)
        {
            return;
        }
        Module<UIBalloonSystem>.Instance.RecycleUIBalloon(key, gameObject);
        base.DestroyBalloon();
    }

    public void OnPointerClick(
        PointerEventData eventData)
    {
        OnClick?.Invoke();
    }

    public override void ShowText()
    { }
}
