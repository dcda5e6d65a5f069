namespace FrameworkNs
{
    /// <summary>
    /// What a frame call belongs to; calls of any scope but Global are dropped by ClearScope.
    /// </summary>
    public enum TimerScope
    {
        Global,
        Scene,
        Map,
        // Scopes the callers name; each is its own label for ClearScope.
        Level,
        UI,
        Page,
        Game,
        PlayMode,
        Module,
        SceneTimer,
        CurrentScene,
        ClearWhenSceneChanged,
        OnGameDestroy,
        BlockedWhenModalOpened,
        Delay,
        Proper,
    }
}
