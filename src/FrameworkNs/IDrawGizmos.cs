namespace FrameworkNs
{
    /// <summary>
    /// Marks a module that shows debug drawings in the editor's scene view.
    /// </summary>
    public interface IDrawGizmos
    {
    }
}
