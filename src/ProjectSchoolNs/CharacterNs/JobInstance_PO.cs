/*
 * Serializable saved job, made of its job type and its state as string data.
 */
using System;

namespace ProjectSchoolNs.CharacterNs
{
    [Serializable]
    public struct JobInstance_PO
    {
        public CharacterJobType JobType;

        public string Data;
    }
}
