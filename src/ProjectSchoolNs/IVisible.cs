namespace ProjectSchoolNs
{
    /// <summary>
    /// Exposes a single read-only visibility flag.
    /// </summary>
    public interface IVisible
    {
        bool IsVisible { get; }
    }
}
