/*
 * Places a live-stream viewer's marker on the screen UI, above a followed target or a fixed point,
 * and holds it at a 2D collider's edge when one lies between screen center and the target. SetData
 * wires the click handler and, depending on the active channel's show mode, either downloads an
 * avatar or fills a colored name label. OnEnable and the zoom-changed event choose which of those
 * two widgets is visible and size it from per-zoom lists. _Update recomputes the screen position
 * on each call by raycasting from screen center toward the target's projected point.
 * DestroyBalloon returns the object to the UIBalloonSystem pool.
 */
using Zennerix;
using ProjectSchoolNs.CameraNs;
using ProjectSchoolNs.EventNs;
using ProjectSchoolNs.LiveNs;
using System.Collections.Generic;
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Networking;
using UnityEngine.UI;
using FrameworkNs;
using FrameworkNs.EventNs;
using Pathea.Live;




public class LiveUserBalloon : BalloonBaseComponent, IEventListener
{
    public Image UIICON;
    public Button button;
    public bool HideOnClick = true;
    public bool focusOnClick = false;
    public Transform corner;
    public AnimationCurve heightcurve;
    public RectTransform content;
    public TextMeshProUGUI nameShower;
    public List<int> zoonSize;
    public List<int> zoonSizeText;
    LiveUser user;
    /// <summary>
    /// Coroutine that fetches a texture from path and wraps it in a sprite pivoted at its
    /// bottom-left corner. It shows the sprite and also stores it as the target's icon when the
    /// target is a CharacterEntity. On a network or HTTP error it only logs the error and the icon
    /// stays as it was.
    /// </summary>
    IEnumerator DownloadImage(string path)
    {
        UnityWebRequest www = UnityWebRequestTexture.GetTexture(path);
        yield return www.SendWebRequest();
        if (www.isNetworkError || www.isHttpError)
        {
            Debug.Log(www.error);
        }
        else
        {
            
            var texture = ((DownloadHandlerTexture)www.downloadHandler).texture;

            var sprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.0f, 0.0f));
            UIICON.sprite = sprite;
            // A `var` pattern always matches, so chara is null when target isn't a
            // CharacterEntity, and the extra null check is what filters that case.
            if (target as Zennerix.CharacterSystem.CharacterEntity is var chara && chara != null)
            {
                chara.CharacterInfo.Icon = sprite;
            }

        }
    }

    protected override void SetData(ProjectSchoolNs.I_FollowableTarget parent, bool follow, float stayTime, bool useUnscaleMode, string key, string data1, string data2, string data3, string audio, Color bgColor = default)
    {
        base.SetData(parent, follow, stayTime, useUnscaleMode, key, data1, data2, data3, audio, default);
        // The listener is removed before it is added, so a reused balloon fires OnButtonClick once
        // per click.
        button.onClick.RemoveListener(OnButtonClick);
        button.onClick.AddListener(OnButtonClick);
        if (Singleton<LiveManager>.Instance.ActiveLiveService != null)
        {
            switch (Singleton<LiveManager>.Instance.ActiveLiveService.Channel.LiveUserShowerMode)
            {
                case LiveUserShowMode.Avg:
                    if (!string.IsNullOrEmpty(data1))
                    {
                        StartCoroutine(DownloadImage(data1));
                    }
                    break;
                case LiveUserShowMode.Name:
                    // data3 becomes the rich-text color and data2 the shown name. For example,
                    // data3 "#FF0000" and data2 "abc" display "abc" in red.
                    nameShower.text = "<color=" + data3 + ">" + data2 + "</color>";
                    break;
                default:
                    break;
            }
        }
        Show();
    }
    /// <summary>
    /// Static scratch buffer shared by every balloon's raycast. It is cleared before each use, so
    /// it only ever holds the current call's hits.
    /// </summary>
    public static List<RaycastHit2D> results = new List<RaycastHit2D>();
    /// <summary>
    /// Filter passed to the raycast in _Update; it decides which 2D colliders can stop the balloon.
    /// </summary>
    public ContactFilter2D contactFilter;
    private void OnEnable()
    {
        if (Singleton<LiveManager>.Instance.ActiveLiveService != null)
        {
            var type = Singleton<LiveManager>.Instance.ActiveLiveService.Channel.LiveUserShowerMode;
            switch (type)
            {
                case LiveUserShowMode.Avg:
                    nameShower.gameObject.SetActive(false);
                    content.gameObject.SetActive(true);
                    // The camera zoom is used directly as a list index, so zoonSize needs an entry
                    // for every zoom the camera can report. For example, zoom 2 reads zoonSize[2]
                    // for both width and height.
                    var uiSize = zoonSize[Module<CameraModule>.Instance.MainControl.Zoom];
                    content.sizeDelta = new Vector2(uiSize, uiSize);
                    break;
                case LiveUserShowMode.Name:
                    nameShower.gameObject.SetActive(true);
                    content.gameObject.SetActive(false);
                    var uiText = zoonSizeText[Module<CameraModule>.Instance.MainControl.Zoom];
                    // Only the label's width follows the zoom; its height is kept.
                    nameShower.rectTransform.sizeDelta = new Vector2(uiText, nameShower.rectTransform.sizeDelta.y);
                    break;
                default:
                    break;
            }
        }
        // Registered here and removed in OnDisable, so a disabled balloon gets no zoom events.
        EventHelper.Register<CameraLogicEvent, CameraZoomChangedEA>(this, CameraLogicEvent.OnCameraZoomChanged, OnCameraZoomChanged);
    }
    private void OnDisable()
    {
        EventHelper.Unregister<CameraLogicEvent, CameraZoomChangedEA>(this, CameraLogicEvent.OnCameraZoomChanged, OnCameraZoomChanged);
    }
    void OnCameraZoomChanged(CameraZoomChangedEA args)
    {
        if (Singleton<LiveManager>.Instance.ActiveLiveService != null)
        {
            var type = Singleton<LiveManager>.Instance.ActiveLiveService.Channel.LiveUserShowerMode;
            switch (type)
            {
                case LiveUserShowMode.Avg:
                    // Avg mode sizes from the zoom carried in the event, while Name mode reads the
                    // camera's current zoom.
                    var uiSize = zoonSize[args.CurZoom];
                    content.sizeDelta = new Vector2(uiSize, uiSize);
                    break;
                case LiveUserShowMode.Name:
                    var uiText = zoonSizeText[Module<CameraModule>.Instance.MainControl.Zoom];
                    nameShower.rectTransform.sizeDelta = new Vector2(uiText, nameShower.rectTransform.sizeDelta.y);
                    break;
                default:
                    break;
            }
        }
    }
    /// <summary>
    /// Drops the score subscription so the user's event stops calling into a destroyed component.
    /// </summary>
    private void OnDestroy()
    {
        if (user != null)
            user.OnScoreChanged -= OnScoreChange;
    }

    // 设置数据
    public void SetUserData(LiveUser user)
    {
        // The handler is removed from the previous user first, so repeated calls don't stack
        // subscriptions. It is then run once to show the starting state. The new user must not be
        // null, since `+=` is applied to it.
        if (this.user != null)
        {
            this.user.OnScoreChanged -= OnScoreChange;
        }
        this.user = user;
        this.user.OnScoreChanged += OnScoreChange;
        
        OnScoreChange();
    }
    void OnScoreChange()
    {


    }
    public override void _Update()
    {

        // The height comes from the curve at the current zoom. The world point is then raised by
        // this height plus a further 2.5 units above the origin.
        height = heightcurve.Evaluate(Module<CameraModule>.Instance.MainControl.Zoom);

        // Without a main camera nothing can be projected, so the balloon stays where it is.
        if (!Module<CameraModule>.Instance?.MainControl.Camera)
        {
            return;
        }

        Vector3 originPoint = Vector3.zero;
        if (follow)
        {
            if (target == null)
            {
                Hide();
                return;
            }
            originPoint = target.GetPosition();
        }
        else
        {
            originPoint = TempPos;
        }


        var worldPos = originPoint + Vector3.up * (height + 2.5f);
        // UI操作点
        var viewportPoint = new Vector2(Screen.width / 2f, Screen.height / 2f);

        // 屏幕目标点
        var tagetviewportPoint = RectTransformUtility.WorldToScreenPoint(Module<CameraModule>.Instance.MainControl.Camera, worldPos);

        // 判断目标点方向，是否在摄像机前面
        var plane = new Plane(Module<CameraModule>.Instance.MainControl.Camera.transform.forward, Module<CameraModule>.Instance.MainControl.Camera.transform.position);
        // The plane passes through the camera and faces forward. When worldPos lies behind the
        // camera, the projected point is negated, which turns the direction measured from screen
        // center around.
        if (!plane.SameSide(Module<CameraModule>.Instance.MainControl.Camera.transform.forward + Module<CameraModule>.Instance.MainControl.Camera.transform.position, worldPos))
        {
            tagetviewportPoint = -tagetviewportPoint;
        }

        // 射线方向向量
        Vector2 direction = tagetviewportPoint - viewportPoint;

        results.Clear();
        // The ray starts at screen center, heads toward the target point and is only as long as
        // the distance to it, so a hit means a collider sits in between. For example, center
        // (960,540) and target (2000,540) give a 1040-pixel ray pointing right.
        Physics2D.Raycast(viewportPoint, direction, contactFilter, results, direction.magnitude);
        if (results.Count > 0)
        {
            // On a hit the balloon sits at the first hit point and the corner rotates to point
            // along the ray toward the target.
            transform.position = results[0].point;
            corner.transform.rotation = Quaternion.FromToRotation(Vector3.up, direction);
        }
        else
        {

            // With no hit the balloon sits on the target's screen point and the corner points
            // straight down.
            transform.position = tagetviewportPoint;
            corner.transform.rotation = Quaternion.FromToRotation(Vector3.up, Vector3.down);
        }
    }

    void OnButtonClick()
    {
        OnClick?.Invoke();
        if (focusOnClick)
        {
            // Sends the main camera toward the target's current world position.
            Vector3 tar = target.GetPosition();
            Module<CameraModule>.Instance.MainControl.MoveTo(tar, true, 0.1f);
        }
    }
    public override void DestroyBalloon()
    {
        // Hands the GameObject back to the balloon pool under its key before the base teardown
        // runs.
        Module<UIBalloonSystem>.Instance?.RecycleUIBalloon(key, gameObject);

        base.DestroyBalloon();
    }

    /// <summary>
    /// Show, ShowText and Hide are overridden with empty bodies, so the calls from SetData and
    /// _Update change nothing visible.
    /// </summary>
    public override void Show()
    {
    }

    public override void ShowText()
    {
    }

    public override void Hide()
    {
    }
}
