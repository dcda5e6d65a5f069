namespace ProjectSchoolNs.LiveNs
{
    /// <summary>
    /// Base live message fields: a guid, user name and face string.
    /// </summary>
    public interface ILiveMessage
    {
        string Guid { get; }
        string UName { get;}
        string UFace { get;}
    }
}
