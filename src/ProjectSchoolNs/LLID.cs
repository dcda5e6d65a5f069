/*
 * Serializable 128-bit identifier held as two longs so Unity can store it as plain fields. It
 * converts to and from Guid and to a "front,back" text form. The Guid constructor splits
 * ToByteArray's 16 bytes into the two halves, ToGuid rebuilds a Guid from them, and the implicit
 * operators route through these two methods. Parse reads the ToString form back, and equality,
 * hashing and both operators compare the two halves.
 */
using System;
using UnityEngine;
using Object = System.Object;
namespace ProjectSchoolNs
{
    [Serializable]
    public struct LLID : IEquatable<LLID>
    {
        private const string splitStr = ",";
        private const char splitChar = ',';
        /// <summary>
        /// First eight bytes of the Guid's byte array, read as one long.
        /// </summary>
        [SerializeField]
        private long f;
        /// <summary>
        /// Remaining eight bytes, read the same way.
        /// </summary>
        [SerializeField]
        private long b;


        public LLID(Guid guid)
        {
            var bytes = guid.ToByteArray();
            f = BitConverter.ToInt64(bytes, 0);
            b = BitConverter.ToInt64(bytes, 8);
        }

        /// <summary>
        /// Takes f's low 32 bits as the Guid's int part and its next two 16-bit pieces as the
        /// shorts, then b's bytes from lowest to highest as the last eight bytes. On a
        /// little-endian machine this matches how BitConverter read them in the constructor, so the
        /// round trip returns the same Guid.
        /// </summary>
        public Guid ToGuid()
        {
            var isLittleEndian = BitConverter.IsLittleEndian;
            return new Guid((int)f, (short)(f >> 32), (short)(f >> 48), (byte)(b),
                (byte)(b >> 8), (byte)(b >> 16), (byte)(b >> 24), (byte)(b >> 32),
                (byte)(b >> 40), (byte)(b >> 48), (byte)(b >> 56));
        }

        public override string ToString()
        {
            return f + splitStr + b;
        }

        /// <summary>
        /// Expects the ToString form, with a long on each side of the first comma. Null or empty
        /// text gives Empty, and a side that does not parse as a long throws ArgumentException.
        /// </summary>
        public static LLID Parse(string str)
        {
            if (string.IsNullOrEmpty(str))
            {
                return Empty;
            }
            var splitIndex = str.IndexOf(splitChar);
            if (!long.TryParse(str[..splitIndex], out var lF))
            {
                throw new ArgumentException("str,前不是一个长整型数字");
            }
            if (!long.TryParse(str[(splitIndex+1)..], out var lB))
            {
                throw new ArgumentException("str,后不是一个长整型数字");
            }
            return new LLID
            {
                f = lF,
                b = lB,
            };
        }
        
        /// <summary>
        /// Default value, returned by Parse for null or empty text.
        /// </summary>
        public static readonly LLID Empty;
        
        public static LLID NewLLID()
        {
            return new LLID(Guid.NewGuid());
        }
        
        public bool Equals(LLID other)
        {
            return f == other.f && b == other.b;
        }

        public override bool Equals(Object obj)
        {
            return obj is LLID llid && Equals(llid);
        }

        public override int GetHashCode()
        {
            return HashCode.Combine(f, b);
        }

        public static bool operator ==(LLID a, LLID b)
        {
            return a.f == b.f && a.b == b.b;
        }

        public static bool operator !=(LLID a, LLID b)
        {
            return !(a == b);
        }

        public static implicit operator Guid(LLID llid)
        {
            return llid.ToGuid();
        }

        public static implicit operator LLID(Guid guid)
        {
            return new LLID(guid);
        }
    }
}
