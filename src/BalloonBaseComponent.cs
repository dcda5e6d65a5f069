/*
 * Base for balloons that track a followed target or a fixed position. SetData stores the
 * parameters, plays the optional audio, positions the balloon once through _Update and adds it to
 * UIBalloonSystem's balloonList. DestroyBalloon removes it from that list and fires OnDestory at
 * most once. _Update is public and not a Unity message, so it runs only when it is called. Each
 * run also hides the balloon when the target's grid floor differs from the viewed floor and the
 * target's area is an inside room or lies above that floor.
 */
using ProjectSchoolNs;
using FMODUnity;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Zennerix;
using UnityEngine.EventSystems;
using ProjectSchoolNs.AudioNs;
using ProjectSchoolNs.CharacterNs;
using ProjectSchoolNs.WorldNs;
using FrameworkNs;

public abstract class BalloonBaseComponent : MonoBehaviour
{
    public bool follow;
    protected bool unscaleTimeMode;
    protected float stayTime;
    protected Vector3 TempPos;
    protected string key;
    protected Vector3 pos;
    public I_FollowableTarget target { get; protected set; }
    public bool isDestory { get; private set; }
    /// <summary>
    /// Copied from BalloonParameter.checkFloor; when true, a balloon on a hidden floor is destroyed
    /// instead of deactivated.
    /// </summary>
    private bool destroyIfNotVisible;

    [System.NonSerialized]
    public System.Action OnClick;
    [System.NonSerialized]
    public System.Action OnDestory;
    public abstract void Show();
    public abstract void ShowText();
    public abstract void Hide();

    public void SetData(BalloonParameter balloonParameter)
    {
        SetData(balloonParameter.Target, balloonParameter.Follow, balloonParameter.StayTime, balloonParameter.UseUnscaleMode, balloonParameter.Key, balloonParameter.Data1, balloonParameter.Data2, balloonParameter.Data3, balloonParameter.Audio,balloonParameter.BgColor);
        // Assigned after the inner SetData, so the _Update run made inside it still sees the value
        // left from before.
        destroyIfNotVisible = balloonParameter.checkFloor;
    }
    protected virtual void SetData(I_FollowableTarget parent, bool follow, float stayTime, bool useUnscaleMode, string key, string data1, string data2, string data3, string audio, Color bgColor = default(Color))
    {
        this.follow = follow;
        this.stayTime = stayTime;
        this.key = key;
        this.unscaleTimeMode = useUnscaleMode;
        target = parent;
        if(!string.IsNullOrEmpty(audio))
        {
            Singleton<AudioManager>.Instance.PlayOneShot(audio, TempPos);
        }
        // Runs one update right away, so position and floor visibility are set as soon as the data
        // is applied.
        _Update();
        Module<UIBalloonSystem>.Instance.balloonList.Add(this);
    }
    public virtual void _Update()
    {
        // A disabled component keeps its last position and visibility.
        if (!enabled)
        {
            return;
        }
        if (follow)
        {
            // A following balloon with no target calls Hide and skips positioning.
            if (target == null)
            {
                Hide();
                return;
            }
            pos = target.GetPosition();
        }
        else
        {
            pos = TempPos;
        }
        // When a pixel camera exists, the position is lifted by height and converted to screen
        // space. For example, a target at (10,0,5) with height 4 converts (10,4,5). A target with
        // IsUIPos set, or any position when there is no camera, is used directly.
        if ((target == null || !target.IsUIPos) && PixelPerfactHelper.mainPixCamera)
        {
            transform.position = PixelPerfactHelper.WorldPosToRealScreenPos(pos + Vector3.up * height);
        }
        else
        {
            transform.position = pos;
        }

        // A non-following balloon with a null target skips the floor check.
        if (target == null)
        {
            return;
        }
        // The floor check compares the target's grid level (y) with the floor currently viewed.
        var gridPos = TiledMapTransfrom.WorldPosToGridPosToInt3(target.GetPosition());
        if(gridPos.y!= Module<MapModule>.Instance.FloorViewSubModule.CurrentFloor)  
        {
            // An area that is not a Room gives a null roomtype and counts as not inside. With
            // viewed floor 1, a target on floor 2 is hidden, while a target outdoors on floor 0
            // stays shown.
            if((Module<MapModule>.Instance.GetArea(gridPos) as Zennerix.Map.Room)?.roomtype == Zennerix.Map.roomType.inside || gridPos.y > Module<MapModule>.Instance.FloorViewSubModule.CurrentFloor)
            {
                if(destroyIfNotVisible)
                {
                    DestroyBalloon();
                }
                else
                {
                    gameObject.SetActive(false);
                }
            }
            else
            {
                gameObject.SetActive(true);
            }
        }
        else
        {
            gameObject.SetActive(true);
        }
    }

    public virtual void DestroyBalloon()
    {
        // OnClick is cleared and isDestory set first. OnDestory is detached before it is called,
        // so it fires at most once even if the handler re-enters DestroyBalloon.
        OnClick = null;
        isDestory = true;
        var temp = OnDestory;
        OnDestory = null;
        Module<UIBalloonSystem>.Instance.balloonList.Remove(this);
        if(temp != null)
        {
            temp();
        }
    }

    /// <summary>
    /// 是否已经看完全部内容
    /// </summary>
    public virtual bool IsCompleted
    {
        // The base balloon has nothing to reveal step by step, so it always reports completed.
        get { return true; }
    }

    /// <summary>
    /// Does nothing here; CutSceneBalloon overrides it to jump to the end of its text.
    /// </summary>
    public virtual void CompleteImmediate()
    {
    }

    /// <summary>
    /// Vertical lift added to the position before the world-to-screen conversion in _Update.
    /// </summary>
    public float height = 4;
}
