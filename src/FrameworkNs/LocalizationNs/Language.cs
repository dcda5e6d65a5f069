/*
 * Wraps a culture name in a value type with case-insensitive equality and hashing, where a null
 * name counts as empty, so languages work as dictionary keys and compare with ==.
 */
using System;

namespace FrameworkNs.LocalizationNs
{
    /// <summary>
    /// A language, by its culture name ("en", "zh-Hans", "zh-TW"...). Two languages are equal
    /// when their names are, ignoring case.
    /// </summary>
    [Serializable]
    public struct Language : IEquatable<Language>
    {
        public static readonly Language Undefined = default;

        public string Name { get; }

        public Language(string name)
        {
            Name = name;
        }

        public bool Equals(Language other)
        {
            // Null and empty names are equal, so Undefined equals new Language("").
            return string.Equals(Name ?? string.Empty, other.Name ?? string.Empty, StringComparison.OrdinalIgnoreCase);
        }

        public override bool Equals(object obj)
        {
            return obj is Language other && Equals(other);
        }

        public override int GetHashCode()
        {
            // Hashed with the same case-insensitive rule, so "EN" and "en" land in the same
            // bucket.
            return StringComparer.OrdinalIgnoreCase.GetHashCode(Name ?? string.Empty);
        }

        public static bool operator ==(Language a, Language b) => a.Equals(b);

        public static bool operator !=(Language a, Language b) => !a.Equals(b);

        public override string ToString()
        {
            // Null for Undefined.
            return Name;
        }
    }
}
