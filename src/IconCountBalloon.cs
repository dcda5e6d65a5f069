/*
 * Shows an icon looked up by the sprite name in data1 with the text in data2, driven by a tween
 * chain. The start tween plays in, and its forward arrival starts a hold tween lasting stayTime.
 * When the hold ends, the start tween plays back, and the back arrival destroys and recycles the
 * balloon. The subscriptions made in SetData are removed in DestroyBalloon before the object is
 * recycled.
 */
using FrameworkNs;
using ProjectSchoolNs;
using ProjectSchoolNs.AssetNs;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityExtensions.Tween;

public class IconCountBalloon : BalloonBaseComponent, IPointerClickHandler
{
    public Text text;
    public Image UIICON;
    public TweenPlayer StartEndtweenplayer;
    public TweenPlayer ShowTexttweenPlayer;

    // data1 : 图标名 data2:显示文本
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

        UIICON.sprite = SpriteTable.GetSprite(data1);
        text.text = data2;
        
        // Both tweens are rewound to 0 so the animation starts from its beginning regardless of
        // the prefab's saved state.
        StartEndtweenplayer.normalizedTime = 0;
        ShowTexttweenPlayer.normalizedTime = 0;

        StartEndtweenplayer.onBackArrived += DestroyBalloon;
        StartEndtweenplayer.onForwardArrived += ShowText;
        // For example, stayTime 2 leaves the icon and text fully shown for 2 seconds before Hide
        // plays the start tween backwards.
        ShowTexttweenPlayer.duration = stayTime;
        ShowTexttweenPlayer.onForwardArrived += Hide;
        
        // unscaleTimeMode is read here rather than the useUnscaleMode parameter, so both tweens
        // follow whatever the base call left in that field.
        if (unscaleTimeMode)
        {
            StartEndtweenplayer.timeMode = UnityExtensions.TimeMode.Unscale;
            ShowTexttweenPlayer.timeMode = UnityExtensions.TimeMode.Unscale;
        }
        else
        {
            StartEndtweenplayer.timeMode = UnityExtensions.TimeMode.Scale;
            ShowTexttweenPlayer.timeMode = UnityExtensions.TimeMode.Scale;
        }
        Show();
    }
    public override void Show()
    {
        StartEndtweenplayer.SetForwardDirectionAndEnabled();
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
        StartEndtweenplayer.onBackArrived -= DestroyBalloon;
        StartEndtweenplayer.onForwardArrived -= ShowText;
        ShowTexttweenPlayer.onForwardArrived -= Hide;

        Module<UIBalloonSystem>.Instance.RecycleUIBalloon(key, gameObject);
        base.DestroyBalloon();
    }

    public void OnPointerClick(
        PointerEventData eventData)
    {
        OnClick?.Invoke();
    }
}
