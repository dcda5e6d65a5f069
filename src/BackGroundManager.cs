/*
 * Drives four overlay TweenPlayers that open by playing forward and close by playing back.
 * ModifyBackground only picks the matching Open or Close method from type and direction. Each of
 * those methods writes the duration into its player, starts it, and, if a callback is given,
 * subscribes a handler that removes itself on arrival. Open callbacks are also dropped if the
 * player arrives back first, so a close that overtakes an open never fires the open callback.
 * IsInState reports whether any of the four players is active.
 */
using System;
using UnityExtensions.Tween;
using UnityEngine.Events;

public class BackGroundManager : SingletonMonoBehaviour<BackGroundManager>
{
    /// <summary>
    /// Each value selects the TweenPlayer field of the same name in ModifyBackground.
    /// </summary>
    public enum BackGroundType
    {
        BG,
        BlackScreen,
        WhiteScreen,
        FilmBorder,
    }
    public TweenPlayer BG;
    public TweenPlayer BlackScreen;
    public TweenPlayer WhiteScreen;
    public TweenPlayer FilmBorder;

    /// <summary>
    /// True if at least one of the four overlay players is active and enabled in the hierarchy.
    /// </summary>
    public bool IsInState
    {
        get
        {
            return BG.isActiveAndEnabled || BlackScreen.isActiveAndEnabled || WhiteScreen.isActiveAndEnabled || FilmBorder.isActiveAndEnabled;
        }
    }
    /// <summary>
    /// For example, ModifyBackground(BlackScreen, false, 0.5f, cb) plays BlackScreen back with
    /// duration 0.5 and calls cb once it arrives back. A value outside the enum matches no case and
    /// does nothing.
    /// </summary>
    public void ModifyBackground(BackGroundType type, bool open = true, float duration = 2f,Action callback=null)
    {
        if (open)
        {
            switch (type)
            {
                case BackGroundType.BG:
                    {
                        OpenBG(duration,callback);
                    }
                    break;
                case BackGroundType.BlackScreen:
                    {
                        OpenBlackScreen(duration,callback);
                    }
                    break;
                case BackGroundType.WhiteScreen:
                    {
                        OpenWhiteScreen(duration,callback);
                    }
                    break;
                case BackGroundType.FilmBorder:
                    {
                        OpenFilmBorder(duration, callback);
                    }
                    break;
            }
        }
        else
        {
            switch (type)
            {
                case BackGroundType.BG:
                    {
                        CloseBG(duration,callback);
                    }
                    break;
                case BackGroundType.BlackScreen:
                    {
                        CloseBlackScreen(duration, callback);
                    }
                    break;
                case BackGroundType.WhiteScreen:
                    {
                        CloseWhiteScreen(duration, callback);
                    }
                    break;
                case BackGroundType.FilmBorder:
                    {
                        CloseFilmBorder(duration, callback);
                    }
                    break;
            }
        }
    }
    public void OpenBG(float time = 2f, Action callback = null)
    {
        BG.duration = time;
        // Forward is the open direction; the matching Close method plays the same player back.
        BG.SetForwardDirectionAndEnabled();
        if (callback == null)
        {
            return;
        }
        // With no callback nothing is subscribed, so no handler is left on the player.
        CallOnceOnOpen(BG, callback);
    }
    /// <summary>
    /// Calls back once when the tween arrives forward. The handler is declared first so the
    /// delegate can unsubscribe itself, which makes the callback fire only once.
    /// </summary>
    private static void CallOnceOnOpen(TweenPlayer tween, Action callback)
    {
        UnityAction onArrived = null;
        UnityAction onCancelled = null;
        onArrived = delegate ()
        {
            // Both handlers are removed together, so whichever event fires first also clears the
            // other one and no stale handler stays on the player for a later run.
            tween.onForwardArrived -= onArrived;
            tween.onBackArrived -= onCancelled;
            callback();
        };
        // Arriving back first means the open was undone, so the pending callback is dropped.
        onCancelled = delegate ()
        {
            tween.onForwardArrived -= onArrived;
            tween.onBackArrived -= onCancelled;
        };
        // Each call adds a fresh pair, so two opens before arrival fire both callbacks on the
        // first forward arrival.
        tween.onForwardArrived += onArrived;
        tween.onBackArrived += onCancelled;
    }
    public void CloseBG(float time = 2f, Action callback = null)
    {
        BG.duration = time;
        BG.SetBackDirectionAndEnabled();
        if (callback == null)
        {
            return;
        }
        // The player is copied into a local, so the lambda refers to this exact player even if the
        // BG field is reassigned later.
        var tween = BG;
        UnityAction onArrived = null;
        onArrived = delegate ()
        {
            // Unsubscribing before the callback runs keeps it one-shot even if the callback throws
            // or starts another close on the same player. Close callbacks listen only for back
            // arrival; a forward arrival does not cancel them.
            tween.onBackArrived -= onArrived;
            callback();
        };
        tween.onBackArrived += onArrived;
    }
    public void OpenBlackScreen(float time = 2f, Action callback = null)
    {
        BlackScreen.duration = time;
        BlackScreen.SetForwardDirectionAndEnabled();
        if (callback == null)
        {
            return;
        }
        CallOnceOnOpen(BlackScreen, callback);
    }
    /// <summary>
    /// Same one-shot pattern as CloseBG, applied to the BlackScreen player.
    /// </summary>
    public void CloseBlackScreen(float time = 2f, Action callback = null)
    {
        BlackScreen.duration = time;
        BlackScreen.SetBackDirectionAndEnabled();
        if (callback == null)
        {
            return;
        }
        var tween = BlackScreen;
        UnityAction onArrived = null;
        onArrived = delegate ()
        {
            tween.onBackArrived -= onArrived;
            callback();
        };
        tween.onBackArrived += onArrived;
    }
    public void OpenWhiteScreen(float time = 2f, Action callback = null)
    {
        WhiteScreen.duration = time;
        WhiteScreen.SetForwardDirectionAndEnabled();
        if (callback == null)
        {
            return;
        }
        CallOnceOnOpen(WhiteScreen, callback);
    }
    public void CloseWhiteScreen(float time = 2f, Action callback = null)
    {
        WhiteScreen.duration = time;
        WhiteScreen.SetBackDirectionAndEnabled();
        if (callback == null)
        {
            return;
        }
        var tween = WhiteScreen;
        UnityAction onArrived = null;
        onArrived = delegate ()
        {
            tween.onBackArrived -= onArrived;
            callback();
        };
        tween.onBackArrived += onArrived;
    }
    public void OpenFilmBorder(float time = 2f, Action callback = null)
    {
        FilmBorder.duration = time;
        FilmBorder.SetForwardDirectionAndEnabled();
        if (callback == null)
        {
            return;
        }
        CallOnceOnOpen(FilmBorder, callback);
    }
    public void CloseFilmBorder(float time = 2f, Action callback = null)
    {
        FilmBorder.duration = time;
        FilmBorder.SetBackDirectionAndEnabled();
        if (callback == null)
        {
            return;
        }
        var tween = FilmBorder;
        UnityAction onArrived = null;
        onArrived = delegate ()
        {
            tween.onBackArrived -= onArrived;
            callback();
        };
        tween.onBackArrived += onArrived;
    }
}
