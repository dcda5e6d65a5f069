/*
 * Serializable pairing of a parse string with a command parameter type.
 */
using System;

namespace ProjectSchoolNs.LiveNs
{
    [Serializable]
    public struct CommandParamParsePart
    {
        public string ParseString;
        public CommandParamType Type;
    }
}
