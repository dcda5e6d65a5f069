/*
 * Interaction participant exposing its character entity.
 */
using Zennerix.CharacterSystem;

namespace ProjectSchoolNs.InteractiveNs
{
    public interface IInteractor
    {
        CharacterEntity Entity { get; }
    }
}
