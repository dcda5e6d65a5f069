/*
 * Serializable Guid stored as its string form so Unity can keep it in a field. Guid.Empty is
 * stored as an empty string, and ToGuid and the implicit operators turn an empty or null string
 * back into Guid.Empty, so IsEmpty also holds for a default-constructed value.
 */
using System;
using UnityEngine;

namespace ProjectSchoolNs
{
    [Serializable]
    public struct SerializedGuid
    {
        [SerializeField]
        private string guid;

        public bool IsEmpty => string.IsNullOrEmpty(guid);
        public SerializedGuid(Guid guid)
        {
            if (guid == Guid.Empty)
            {
                this.guid = "";
                return;
            }
            this.guid = guid.ToString();
        }
        
        public Guid ToGuid()
        {
            if (string.IsNullOrEmpty(guid))
            {
                return Guid.Empty;
            }
            return new Guid(guid);
        }
        
        public static implicit operator Guid(SerializedGuid llid)
        {
            return llid.ToGuid();
        }

        public static implicit operator SerializedGuid(Guid guid)
        {
            return new SerializedGuid(guid);
        }
    }
}
