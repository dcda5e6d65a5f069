/*
 * Mission graph node that exposes only a Clean call.
 */
namespace Zennerix.MissionSystem
{
    public interface IHighlightFrameNode
    {
        void Clean();
    }

    
}
