using System;

namespace FrameworkNs.UtilitiesNs
{
    /// <summary>
    /// Ids: a new unique id, and the long id that a Guid stands for.
    /// </summary>
    public static class Utilities
    {
        /// <summary>
        /// A new id, from a new Guid.
        /// </summary>
        public static long NewUniqueLongId()
        {
            return ConvertGuid2Int64(Guid.NewGuid());
        }

        public static string NewUniqueStringId()
        {
            return Guid.NewGuid().ToString("N");
        }

        /// <summary>
        /// The long id of a Guid: its first 8 bytes, so the same Guid always gives the same id.
        /// </summary>
        public static long ConvertGuid2Int64(this Guid guid)
        {
            return BitConverter.ToInt64(guid.ToByteArray(), 0);
        }

        /// <summary>
        /// The long id of a Guid written as text (as the assets store it); 0 for no Guid.
        /// </summary>
        public static long ConvertGuid2Int64(this string guid)
        {
            return string.IsNullOrEmpty(guid) ? 0 : ConvertGuid2Int64(Guid.Parse(guid));
        }
    }
}
