/*
 * A balloon that plays in two tween stages and types out its text. SetData rewinds both tweens,
 * wires the events and fills in the speaker name and icon when data2 is a character id, then calls
 * Show. The frame tween's forward arrival starts ShowText. With AutoHide set, the text tween's
 * arrival calls Hide, and with destoryOnHide set, the frame tween's back arrival destroys the
 * balloon. Each _Update advances time and Progress, and Progress sets the visible character count.
 * A click first reveals everything and, once stayTime has passed, invokes OnClick.
 */
using ProjectSchoolNs;
using UnityEngine;
using UnityExtensions.Tween;
using TMPro;
using UnityEngine.UI;
using ProjectSchoolNs.CharacterNs;
using FMODUnity;
using static UnityEngine.UI.GridLayoutGroup;
using System;
using Zennerix.CharacterSystem;
using ProjectSchoolNs.UINs.CharacterNs;
using UnityEngine.EventSystems;
using ProjectSchoolNs.AudioNs;
using FrameworkNs;

public class CutSceneBalloon : BalloonBaseComponent, IPointerClickHandler
{
    public TextMeshProUGUI text;
    //整体模板的入场动效和出场动效
    public TweenPlayer StartEndtweenplayer;
    //需要小动效的入场动效
    public TweenPlayer ShowTexttweenPlayer;
    public float TextSpeed = 2;
    [FMODUnity.EventRef]
    public string AudioOnCreate;
    [FMODUnity.EventRef]
    public string AudioOnTextUpdate;
    public TextMeshProUGUI CharacterName;
    public Image CharacterIcon;
    public GameObject nextMark;
    [System.NonSerialized]
    public string data;
    public bool destoryOnHide = true;
    public bool AutoHide;
    /// <summary>
    /// Unscaled seconds added up by _Update; compared with stayTime for the next mark, IsCompleted
    /// and clicks.
    /// </summary>
    private float time;
    private float progress;
    public float Progress
    {
        get
        {
            return progress;
        }
        set
        {
            progress = value;
            // With TextSpeed 2, temp is 0.5, so Progress 3 shows min(6, characterCount)
            // characters. Since _Update adds TextSpeed per second to Progress, 1.5 s of updates
            // reaches Progress 3.
            var temp = 1 / TextSpeed;
            var preLength = text.maxVisibleCharacters;
            // A null textInfo gives a limit of 0, so no characters show.
            var maxLen = text.textInfo == null ? 0 : text.textInfo.characterCount;
            text.maxVisibleCharacters = Mathf.Min((int)(progress / temp), maxLen);
            // The tick sound plays only when the visible count changes, not on every frame.
            if(preLength != text.maxVisibleCharacters)
            {
                Singleton<AudioManager>.Instance.PlayOneShot(AudioOnTextUpdate, pos);
            }
        }
    }
    protected override void SetData(I_FollowableTarget parent, bool follow, float stayTime, bool useUnscaleMode, string key, string data1, string data2, string data3, string audio, Color bgColor = default(Color))
    {
        base.SetData(parent, follow, stayTime, useUnscaleMode, key, data1, data2, data3, audio);
        progress = 0;
        data = data1;
        // Both tweens rewind to the start, so a recycled balloon replays from the beginning.
        StartEndtweenplayer.normalizedTime = 0f;
        ShowTexttweenPlayer.normalizedTime = 0f;
        //初始化整体模板动效
        StartEndtweenplayer.onForwardArrived += ShowText;
        if (AutoHide)
        {
            ShowTexttweenPlayer.onForwardArrived += Hide;
        }
        if (destoryOnHide)
        {
            StartEndtweenplayer.onBackArrived += DestroyBalloon;
        }
        
        // data2 is read as a character id; a non-numeric or unknown id leaves the name and icon
        // unchanged.
        if (long.TryParse(data2, out long id))
        {
            if (Module<CharacterModule>.Instance.TryGetCharacterEntity(id, out CharacterEntity character))
            {
                CharacterName.text = character.Name;
                CharacterIcon.sprite = character.CharacterInfo.Icon;

            }
        }
        // Both tweens follow the balloon's time mode, while typing and stayTime in _Update always
        // use unscaled time.
        if (unscaleTimeMode)
        {
            StartEndtweenplayer.timeMode = UnityExtensions.TimeMode.UnscaleTime;
            ShowTexttweenPlayer.timeMode = UnityExtensions.TimeMode.UnscaleTime;
        }
        else
        {
            StartEndtweenplayer.timeMode = UnityExtensions.TimeMode.ScaleTime;
            ShowTexttweenPlayer.timeMode = UnityExtensions.TimeMode.ScaleTime;
        }
        text.text = data;
        Show();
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
        StartEndtweenplayer.SetBackDirectionAndEnabled();
    }

    public override void DestroyBalloon()
    {
        // Handlers come off first so a pooled reuse doesn't stack them. The object then goes back
        // to the pool under key, and the base clears the callbacks and fires OnDestory.
        if (AutoHide)
        {
            ShowTexttweenPlayer.onForwardArrived -= Hide;
        }
        if (destoryOnHide)
        {
            StartEndtweenplayer.onBackArrived -= DestroyBalloon;
        }
        StartEndtweenplayer.onForwardArrived -= ShowText;
        Module<UIBalloonSystem>.Instance.RecycleUIBalloon(key, gameObject);
        base.DestroyBalloon();
    }

    public override void _Update()
    {
        base._Update();
        time += Time.unscaledDeltaTime;
        Progress += Time.unscaledDeltaTime * TextSpeed;
        // Once stayTime has elapsed, the next mark is shown; the balloon does not hide itself
        // here.
        if (time >= stayTime)
        {
            if (nextMark)
                nextMark.SetActive(true);
        }
    }

    /// <summary>
    /// 是否已经看完全部内容
    /// </summary>
    public override bool IsCompleted
    {
        get
        {
            // Complete when all characters are visible or the stay time is over; a null textInfo
            // counts as 0 characters, so it reports complete.
            var max = text.textInfo == null ? 0 : text.textInfo.characterCount;
            if (text.maxVisibleCharacters >= max)
            {
                return true;
            }
            else
            {
                return time >= stayTime;
            }
        }
    }

    public override void CompleteImmediate()
    {
        base.CompleteImmediate();
        // A Progress far beyond any text length clamps maxVisibleCharacters to characterCount,
        // revealing everything at once.
        time = stayTime;
        Progress = 99999f;
    }
    public void OnPointerClick(PointerEventData eventData)
    {
        // A click before stayTime reveals all the text and ends the wait; later clicks go to
        // OnClick.
        if (time < stayTime)
        {
            time = stayTime;
            Progress = 99999f;
        }
        else
        {
            OnClick?.Invoke();
        }
    }
}
