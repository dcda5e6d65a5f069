using System.Collections;

namespace FrameworkNs.ManagerNs
{
    /// <summary>
    /// A game-wide manager that the start-up initializes in order, each one awaited before the
    /// next, and disposes when the game shuts down.
    /// </summary>
    public interface IManager
    {
        IEnumerator InitAsync();

        void Dispose();
    }
}
