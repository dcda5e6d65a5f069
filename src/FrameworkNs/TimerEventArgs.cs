namespace FrameworkNs
{
    /// <summary>
    /// Passed to a repeating timer's callback on each tick.
    /// </summary>
    public class TimerEventArgs
    {
        public int TimerId { get; internal set; }

        /// <summary>
        /// How many times the timer has fired, this time included.
        /// </summary>
        public int Count { get; internal set; }

        public float Interval { get; internal set; }
    }
}
