namespace FrameworkNs
{
    /// <summary>
    /// Which clock a timer counts on: the scaled frame time, the unscaled one, or the game's
    /// clock, which goes on while the speed is paused (the school settings set speed 0 and then
    /// wait on it, a job slot opens its list after it), so it counts the unscaled frame time.
    /// </summary>
    public enum TimeMode
    {
        Scale,
        Unscale,
        GameTime,
    }
}
