namespace FrameworkNs
{
    /// <summary>
    /// Called once a frame after every IUpdatable has been updated.
    /// </summary>
    public interface ILateUpdatable
    {
        void OnLateUpdate(float dt);
    }
}
