namespace FrameworkNs
{
    /// <summary>
    /// Which clock a timer counts on: the scaled frame time, the unscaled one, or the game's
    /// clock (the scaled frame time, which stops when the game is paused).
    /// </summary>
    public enum TimeMode
    {
        Scale,
        Unscale,
        GameTime,
    }
}
