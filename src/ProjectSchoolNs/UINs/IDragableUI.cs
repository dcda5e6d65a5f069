/*
 * Draggable putable component with a drag flag and a factory for a drag copy.
 */
using Zennerix.CommonUI;

namespace ProjectSchoolNs.UINs
{
    public interface IDragableUI : IPutableComponent
    {
        bool CanDrag { get; }

        IDragableUI CreateDragUI();
    }
}
