namespace FrameworkNs.ChannelNs
{
    /// <summary>
    /// Names a distribution channel; configs match their per-channel entries by Name.
    /// </summary>
    public class ChannelDescription
    {
        public string Name { get; }

        public ChannelDescription(string name)
        {
            Name = name;
        }
    }
}
