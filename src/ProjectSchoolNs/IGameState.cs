/*
 * Game state that extends the generic state contract with a readable state name.
 */
using UnityExtensions;

namespace ProjectSchoolNs
{
    public interface IGameState : IState
    {
        string StateName { get; }
    }
}
