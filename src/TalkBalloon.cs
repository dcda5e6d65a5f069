/*
 * Shows speech text from data1 and reveals it letter by letter. A custom tween track type,
 * TalkBalloonText, lets a tween write the Progress property, which sets TextMeshPro's visible
 * character count and plays a sound whenever more characters appear. Balloons flagged unimportant
 * (data3 "1" or the serialized flag) also create a scene icon. Above camera zoom 2, such a balloon
 * hides its text child and shows the icon instead. The lifetime follows the usual chain: start
 * tween in, hold tween for stayTime, start tween back, then DestroyBalloon unsubscribes and
 * recycles.
 */
using FMODUnity;
using FrameworkNs;
using ProjectSchoolNs;
using ProjectSchoolNs.AudioNs;
using UnityEngine;
using UnityEngine.EventSystems;
using TMPro;
using UnityExtensions;
using UnityExtensions.Tween;
using Unity.Mathematics;

public class TalkBalloon : BalloonBaseComponent, IPointerClickHandler
{
    public TextMeshProUGUI text;
    public TweenPlayer StartEndtweenplayer;
    public TweenPlayer ShowTexttweenPlayer;

    public bool unimportant;
    [EventRef] public string AudioOnCreate;
    [EventRef] public string AudioOnTextUpdate;
    public float TimePerletter = 8;
    public Transform child;
    [System.Serializable]
    [TweenAnimation("2D and UI/TalkBalloonText", nameof(TalkBalloonText))]
    public class TalkBalloonText : TweenFloat<TalkBalloon>
    {
        /// <summary>
        /// With no target the track reports 1 (finished) and ignores writes.
        /// </summary>
        public override float current
        {
            get
            {
                if (!target)
                {
                    return 1;
                }
                return target.Progress;
            }
            set
            {
                if (target)
                {
                    target.Progress = value;
                }
            }
        }
    }
    public float progress;
    public float Progress
    {
        get => progress;
        set
        {
            progress = value;
            // progress is scaled by stayTime and capped at 1 below, so the text finishes revealing
            // early when stayTime exceeds 1. For example, stayTime 4 and progress 0.25 already
            // show every character.
            float progressSpeed = progress * stayTime;//缩放至整个时间为[0,1] 
            // Without a main camera control, the new value is stored but visibility and the
            // character count are left unchanged.
            if (Module<ProjectSchoolNs.CameraNs.CameraModule>.Instance?.MainControl == null)
            {
                return;
            }
            // While zoomed out, an unimportant balloon swaps its text for the icon and returns
            // before advancing the character count.
            if (unimportant && Module<ProjectSchoolNs.CameraNs.CameraModule>.Instance.MainControl.Zoom > 2)
            {
                if (icon != null)
                {
                    icon.visable = true;
                }
                child.gameObject.SetActive(false);
                return;
            }
            if (icon != null)
            {
                icon.visable = false;
            }
            float p = math.min(progressSpeed, 1);
            child.gameObject.SetActive(true);
            int lastNum = text.maxVisibleCharacters;
            // characterCount falls back to 0 when textInfo is null, showing no characters. For
            // example, p 0.5 with 11 characters gives (int)5.5 = 5 visible.
            text.maxVisibleCharacters = (int)math.min(p * (text.textInfo?.characterCount ?? 0), text.textInfo?.characterCount ?? 0);
            // The update sound plays only when the visible count grows, so rewriting the same
            // value, as OnCameraZoom does, stays silent.
            if (lastNum < text.maxVisibleCharacters)
            {
                Singleton<AudioManager>.Instance.PlayOneShot(AudioOnTextUpdate, pos);
            }
        }
    }

    /// <summary>
    /// Created only for unimportant balloons in SetData and null otherwise, hence the
    /// null-conditional calls elsewhere.
    /// </summary>
    private SceneIconElementGroup icon;

    // data1 : 气泡文本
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
        base.SetData(parent, follow, stayTime, useUnscaleMode, key, data1, data2,data3,audio);
        // Only "1" sets the flag. Any other value leaves the serialized default, so a prefab with
        // unimportant already checked stays unimportant.
        if (data3 == "1")
        {
            unimportant = true;
        }
        if (unimportant)
        {
            // The icon is attached to the balloon's target, offset 0.75 units upward.
            icon = SceneIconElementGroup.CreateSingleIcon(
                "messageBox_White", 
                target,
                 null,
                Vector3.up * 0.75f,
                -1f,
                true);
        }
        text.text = data1;

        StartEndtweenplayer.normalizedTime = 0;
        ShowTexttweenPlayer.normalizedTime = 0;

        StartEndtweenplayer.onBackArrived += DestroyBalloon;
        StartEndtweenplayer.onForwardArrived += ShowText;
        ShowTexttweenPlayer.duration = stayTime;
        ShowTexttweenPlayer.onForwardArrived += Hide;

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
    void Start()
    {
    }

    private void OnDestroy()
    {
    }

    /// <summary>
    /// Reapplies the stored progress so the zoom check runs again without advancing the text.
    /// </summary>
    private void OnCameraZoom()
    {
        Progress = progress;
    }

    /// <summary>
    /// The icon's visibility follows the balloon's enabled state.
    /// </summary>
    private void OnEnable()
    {
        icon?.Show();
    }

    private void OnDisable()
    {
        icon?.Hide();
    }

    public override void Show()
    {
        StartEndtweenplayer.SetForwardDirectionAndEnabled();
        if (!string.IsNullOrEmpty(AudioOnCreate))
        {
            Singleton<AudioManager>.Instance.PlayOneShot(AudioOnCreate);
        }
    }

    public override void ShowText()
    {
        ShowTexttweenPlayer.SetForwardDirectionAndEnabled();
    }

    public override void Hide()
    {
        if (StartEndtweenplayer)
        {
            StartEndtweenplayer.SetBackDirectionAndEnabled();
        }
        // Hiding also hides the icon, so it does not outlive the balloon's exit animation.
        icon?.Hide();
    }


    public override void DestroyBalloon()
    {
        StartEndtweenplayer.onBackArrived -= DestroyBalloon;
        StartEndtweenplayer.onForwardArrived -= ShowText;
        ShowTexttweenPlayer.onForwardArrived -= Hide;

        Module<UIBalloonSystem>.Instance.RecycleUIBalloon(key, gameObject);
        base.DestroyBalloon();
    }


    public void OnPointerClick(PointerEventData
            eventData)
    {
        OnClick?.Invoke();
    }
}
