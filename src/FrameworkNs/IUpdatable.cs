namespace FrameworkNs
{
    /// <summary>
    /// Called once a frame with the frame's delta time while its owner runs.
    /// </summary>
    public interface IUpdatable
    {
        void OnUpdate(float dt);
    }
}
