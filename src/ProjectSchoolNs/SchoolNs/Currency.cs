/*
 * Serializable currency amount as a type and an integer.
 */
using System;

namespace ProjectSchoolNs.SchoolNs
{
    [Serializable]
    public struct Currency
    {
        public CurrencyType Type;
        public int Amount;
    }
}
