/*
 * Top-level game states, with Unknown as the zero default.
 */
using UnityExtensions;

namespace ProjectSchoolNs
{
    public enum GameStateV2
    {
        Unknown,
        MainMenu,
        Gaming,
    }
}
