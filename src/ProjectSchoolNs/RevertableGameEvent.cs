/*
 * Base for game events whose effect Revert can undo after Invoke.
 */
using FrameworkNs;
using UnityEngine;

namespace ProjectSchoolNs
{
    public abstract class RevertableGameEvent : GameEvent
    {
        public abstract void Revert();
    }
}
