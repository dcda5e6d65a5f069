/*
 * Tags a value with the ModLocation it belongs to, so the same value from two mods stays distinct.
 * Equality, hashing and the == operators compare both Location and Value, and ToString joins them
 * with a slash.
 */
using System;
using System.Collections.Generic;

namespace ModFrameworkNs.Publish
{
    /// <summary>
    /// 带来源的值：所在模组和值本身（如模组里的歌曲编号）；由普通值隐式转换时来源为游戏本体
    /// </summary>
    [Serializable]
    public struct MUV<T> : IEquatable<MUV<T>>
    {
        public ModLocation Location;
        public T Value;

        public MUV(ModLocation location, T value)
        {
            Location = location;
            Value = value;
        }

        /// <summary>
        /// Lets a plain value be passed wherever a MUV is expected.
        /// </summary>
        public static implicit operator MUV<T>(T value) => new MUV<T>(ModLocation.LocalLocation, value);

        public bool Equals(MUV<T> other) => Location.Equals(other.Location) && EqualityComparer<T>.Default.Equals(Value, other.Value);

        public override bool Equals(object obj) => obj is MUV<T> other && Equals(other);

        public override int GetHashCode() => HashCode.Combine(Location, Value);

        public static bool operator ==(MUV<T> a, MUV<T> b) => a.Equals(b);

        public static bool operator !=(MUV<T> a, MUV<T> b) => !a.Equals(b);

        public override string ToString() => Location + "/" + Value;
    }
}
