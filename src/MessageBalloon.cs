/*
 * Shows a clickable message balloon tied to a followable target, with an optional background tint,
 * an icon, and a progress fill that follows the hold tween. Outside the map view, _Update places
 * it at the target's screen position. In the map view it eases toward the target, and
 * UpdateBoundaryArrow keeps it inside a collider border, turning the corner graphic toward the
 * target. A stayTime of -1 makes it persistent: the hold tween is never wired to Hide, so it stays
 * until a click with HideOnClick or an outside DestroyBalloon. Either tween reference may be
 * absent, so every use of them is null-checked.
 */
using System.Collections.Generic;
using FrameworkNs;
using Zennerix;
using ProjectSchoolNs;
using ProjectSchoolNs.AssetNs;
using ProjectSchoolNs.CameraNs;
using ProjectSchoolNs.WorldNs;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;
using UnityExtensions.Tween;

public class MessageBalloon : BalloonBaseComponent
{
    public Image UIICON;
    public TweenPlayer StartEndtweenplayer;
    public TweenPlayer ShowTexttweenPlayer;
    public Button button;
    public string eventKey;
    public Image progress;
    public bool HideOnClick = false;
    public bool focusOnClick = true;
    public Transform corner;
    public Image background;

    /// <summary>
    /// Chooses which 2D colliders the edge raycast in UpdateBoundaryArrow can hit. The first hit
    /// along the ray becomes the balloon's position.
    /// </summary>
    public ContactFilter2D contactFilter;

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
        if (background)
        {
            // The default Color is (0,0,0,0), so fully transparent black cannot be passed as a
            // tint; it means keep the prefab's colour.
            if (bgColor != default)
            {
                background.color = bgColor;
            }
        }
        // An empty data1 keeps the prefab's icon sprite and size. Otherwise the sprite is looked
        // up by name and sized to its native pixels.
        if (!string.IsNullOrEmpty(data1))
        {
            UIICON.sprite = SpriteTable.GetSprite(data1);
            UIICON.SetNativeSize();
        }

        eventKey = data3;
        if (ShowTexttweenPlayer)
        {
            ShowTexttweenPlayer.normalizedTime = 0;
        }
        if (StartEndtweenplayer)
        {
            StartEndtweenplayer.normalizedTime = 0;
            StartEndtweenplayer.onBackArrived += DestroyBalloon;
            StartEndtweenplayer.onForwardArrived += ShowText;
        }

        // -1 marks a persistent balloon. The hold tween gets a nominal 1 second duration, the
        // progress bar is hidden, and Hide is not subscribed, so the balloon never leaves on its
        // own.
        if (stayTime == -1)
        {
            if (ShowTexttweenPlayer)
            {
                ShowTexttweenPlayer.duration = 1;
            }
            progress.gameObject.SetActive(false);
        }
        else
        {
            if (ShowTexttweenPlayer)
            {
                ShowTexttweenPlayer.duration = stayTime;
            }
            if (ShowTexttweenPlayer)
            {
                ShowTexttweenPlayer.onForwardArrived += Hide;
            }
        }
		// Removing before adding keeps exactly one OnButtonClick listener even if SetData runs
		// again on the same button.
		button.onClick.RemoveListener(OnButtonClick);
        button.onClick.AddListener(OnButtonClick);

        Show();
        // The start tween is always unscaled and is switched after Show has enabled it. Only the
        // hold tween follows unscaleTimeMode.
        if (StartEndtweenplayer)
        {
            StartEndtweenplayer.timeMode = UnityExtensions.TimeMode.Unscale;
        }

        if (unscaleTimeMode)
        {
            if (ShowTexttweenPlayer)
            {
                ShowTexttweenPlayer.timeMode = UnityExtensions.TimeMode.Unscale;
            }
        }
        else
        {
            if (ShowTexttweenPlayer)
            {
                ShowTexttweenPlayer.timeMode = UnityExtensions.TimeMode.Scale;
            }
        }
    }

    public override void _Update()
    {
        // Outside the map view the position comes from the stored pos. It is raised by height and
        // converted to screen space when a pixel camera exists and the target is not a UI
        // position; otherwise pos is used directly. This branch does not refresh pos from the
        // target.
        if (!Module<MapModule>.Instance.IsShowMap)
        {
            if (!target.IsUIPos && PixelPerfactHelper.mainPixCamera)
            {
                transform.position = PixelPerfactHelper.WorldPosToRealScreenPos(pos + Vector3.up * height);
            }
            else
            {
                transform.position = pos;
            }
        }
        else
        {
            // Any missing link in the camera chain skips the frame, because UpdateBoundaryArrow
            // dereferences the main camera without further checks.
            if (Module<CameraModule>.Instance == null)
            {
                return;
            }
            if (Module<CameraModule>.Instance.MainControl == null)
            {
                return;
            }
            if (Module<CameraModule>.Instance?.MainControl.Camera == null)
            {
                return;
            }
            if (follow)
            {
                // A lost target starts the back tween instead of moving the balloon, which ends in
                // DestroyBalloon if StartEndtweenplayer exists.
                if (target == null)
                {
                    Hide();
                    return;
                }
                // Eases toward the target by a fraction of unscaledDeltaTime times 10 each frame.
                // At 60 fps that is about 17% of the remaining gap, regardless of time scale.
                pos = Vector3.Lerp(pos, target.GetPosition(), Time.unscaledDeltaTime * 10);
            }
            else
            {
                // Without follow the balloon stays at TempPos rather than tracking the target.
                pos = TempPos;
            }
            UpdateBoundaryArrow();
        }
    }

    /// <summary>
    /// Static, so all instances share one hit buffer; it is cleared before each cast.
    /// </summary>
    public static List<RaycastHit2D> results = new List<RaycastHit2D>();
    protected void UpdateBoundaryArrow()
    {
        // The anchor sits 1.5 units above the balloon's height offset, and the screen centre is
        // the origin of the edge test.
        Vector3 position = pos + Vector3.up * (height + 1.5f);
        Vector3 center = new Vector2(Screen.width / 2f, Screen.height / 2f);
        Vector2 worldToScreenPoint = RectTransformUtility.WorldToScreenPoint(Module<CameraModule>.Instance.MainControl.Camera, position);
        Plane plane = new Plane(Module<CameraModule>.Instance.MainControl.Camera.transform.forward, Module<CameraModule>.Instance.MainControl.Camera.transform.position);
        // When the anchor lies behind the camera plane, its screen point is negated before the
        // direction from the centre is taken, because projecting a point behind the camera mirrors
        // it.
        if (!plane.SameSide(Module<CameraModule>.Instance.MainControl.Camera.transform.forward + Module<CameraModule>.Instance.MainControl.Camera.transform.position, position))
        {
            worldToScreenPoint = -worldToScreenPoint;
        }
        Vector2 direction = (worldToScreenPoint - (Vector2)center);
        
        results.Clear();
        // The ray runs from the screen centre toward the anchor's screen point and is only as long
        // as that distance. A hit means the anchor lies past a border collider, so the balloon
        // sits at the hit and the corner points along the ray. With no hit the balloon sits on the
        // anchor and the corner points down.
        Physics2D.Raycast(center, direction, contactFilter, results, direction.magnitude);
        if (results.Count > 0)
        {
            transform.position = results[0].point;
            corner.transform.rotation = Quaternion.FromToRotation(Vector3.up, direction);
        }
        else
        {
            transform.position = worldToScreenPoint;
            corner.transform.rotation = Quaternion.FromToRotation(Vector3.up, Vector3.down);
        }
        if (ShowTexttweenPlayer)
        {
            // The fill mirrors the hold tween's normalized time, going from 0 to 1 over stayTime.
            progress.fillAmount = ShowTexttweenPlayer.normalizedTime;
        }
    }

    /// <summary>
    /// Click callbacks run first, then the camera optionally focuses the target. Finally,
    /// HideOnClick plays the back tween, whose arrival calls DestroyBalloon.
    /// </summary>
    private void OnButtonClick()
    {
        OnClick?.Invoke();
        if (focusOnClick)
        {
            target.Focus(0.1f);
        }
        if (HideOnClick)
        {
            Hide();
        }

    }
    
    public override void Show()
    {
        if (StartEndtweenplayer)
        {
            StartEndtweenplayer.SetForwardDirectionAndEnabled();
        }
    }

    public override void ShowText()
    {
        if (ShowTexttweenPlayer)
        {
            ShowTexttweenPlayer.SetForwardDirectionAndEnabled();
        }
    }

    public override void Hide()
    {
        if (StartEndtweenplayer)
        {
            StartEndtweenplayer.SetBackDirectionAndEnabled();
        }
    }

    public override void DestroyBalloon()
    {
        if (StartEndtweenplayer)
        {
            StartEndtweenplayer.onBackArrived -= DestroyBalloon;
            StartEndtweenplayer.onForwardArrived -= ShowText;
        }

        if (ShowTexttweenPlayer)
        {
            ShowTexttweenPlayer.onForwardArrived -= Hide;
        }

        // The null-conditional lets the balloon still run its base destroy when the balloon module
        // instance is gone.
        Module<UIBalloonSystem>.Instance?.RecycleUIBalloon(key, gameObject);
        base.DestroyBalloon();
    }

}
