/*
 * Serializable saved buff state, made of a buff configuration id and its remaining time.
 */
using System;
using Newtonsoft.Json;
using ProjectSchoolNs.TagBuffNs;

namespace ProjectSchoolNs.CharacterNs
{
    [Serializable]
    public struct BuffInstance_PO
    {
        public long configId;//Id
        public float RemainingTime;//剩余时间
    }
}
