/*
 * Serializable save records for the organization tree: Organization_PO holds the unlocked template
 * ids, every organization as an OrganizationItem_PO and a SerializeValueDict of extra values. Each
 * item points to its parent by ParentId and gives its place among siblings by ChildIndex. It also
 * keeps its job slot ids, a list of overridden slot names and its widgets as pairs of type name
 * and JSON. Obsolete string Guid fields sit next to the long ids that replace them.
 */
using System;
using System.Collections.Generic;
using FrameworkNs;
using ProjectSchoolNs.OrganizationalNs;
using UnityEngine;

namespace ProjectSchoolNs.WorldNs
{
    [Serializable]
    public class Organization_PO
    {
        [Obsolete("use UnlockOrganizationIds")]
        public List<string> UnlockOrganizationGuids = new List<string>();
        public List<long> UnlockOrganizationIds = new List<long>();
        public List<OrganizationItem_PO> Organizations = new List<OrganizationItem_PO>();
        public SerializeValueDict SerializeValueDict = new SerializeValueDict();
    }

    [Serializable]
    public class OrganizationItem_PO
    {
        [Obsolete("use Id")]
        public string Guid;

        [Obsolete("use TemplateId")]
        public string TemplateGuid;

        public long Id;
        public long TemplateId;

        public long MapFacilityInstanceId;

        [Obsolete("use ParentId")]
        public string ParentGuid;

        public long ParentId;
        public int ChildIndex;

        [Obsolete("use InstanceNumber")]
        public int ContainerIndex;

        public ulong InstanceNumber;

        public string CustomName;
        public string CustomIconName;
        public bool folded = false;
        /// <summary>
        /// The organization is broken again after the map finishes loading.
        /// </summary>
        public bool isBroken = false;

        public List<long> JobSlotIds = new(0);
        public List<string> JobSlotOverridenNames = new(0);

        public List<WidgetData> WidgetDatas = new(0);
    }

    [Serializable]
    public struct WidgetData
    {
        public string TypeName;
        public string Json;

        public override string ToString()
        {
            // Formats as type name, a colon and the JSON, e.g. TypeName X with Json {} gives "X:
            // {}".
            return $"{TypeName}: {Json}";
        }
    }
}
