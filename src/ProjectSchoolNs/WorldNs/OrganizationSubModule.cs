/*
 * Restores organizations from saved map data and writes them back on save. Loading first calls
 * OrganizationModule.Init. Each saved item is then matched to its facility, and its IDs fall back
 * to converted GUID strings. Organizations already registered are relinked and refreshed, and
 * missing ones are built from their template or a fixed fallback template. Broken ones are
 * collected and broken only when the whole map has loaded. A second pass links parents once all
 * organizations exist, and children are sorted by saved index. For archives that are not new,
 * unlocks are replayed. Saving writes only organizations bound to a facility.
 */
using System;
using System.Collections.Generic;
using FrameworkNs;
using FrameworkNs.UtilitiesNs;
using ProjectSchoolNs.OrganizationalNs;
using ProjectSchoolNs.WorldNs.PersistentNs;
using UnityEngine;
using ProjectSchoolNs.WorldNs.FacilityNs;

namespace ProjectSchoolNs.WorldNs
{
    public class OrganizationSubModule : MapSubModule
    {
        /// <summary>
        /// Organizations loaded with isBroken set. They are handed to BreakPendingOrgs, which
        /// clears the field.
        /// </summary>
        private List<Organization> pendingBrokenOrgs;

        /// <summary>
        /// Unsubscribes itself and takes the list before breaking, so a later call finds null and
        /// does nothing.
        /// </summary>
        private void BreakPendingOrgs()
        {
            Module<MapModule>.Instance.OnLoadMapCompelete -= BreakPendingOrgs;
            var orgs = pendingBrokenOrgs;
            pendingBrokenOrgs = null;
            if (orgs == null)
            {
                return;
            }
            foreach (var org in orgs)
            {
                org.Break();
            }
        }

        protected override void OnLoadFromMapPO(Map_PO mapPO)
        {
            base.OnLoadFromMapPO(mapPO);
            Module<OrganizationModule>.Instance.Init();

            var organizationPO = mapPO.Organization;
            // Without an organization section, only Init runs. No broken list is stored and no
            // handler is subscribed.
            if (organizationPO == null)
            {
                return;
            }

            List<Organization> brokenOrgs = new List<Organization>();
            foreach (var item in organizationPO.Organizations)
            {
                var mapFacilityInstanceId = item.MapFacilityInstanceId;
                // Items whose facility is missing are skipped entirely, so the parent pass later
                // finds no organization for them either.
                if (!Owner.FacilitySubModule.TryGetMapFacility(mapFacilityInstanceId, out var mapFacility))
                {
                    Debug.LogError(string.Format("读取组织数据时，没有找到组织绑定的设施{0}", mapFacilityInstanceId));
                    continue;
                }

                var id = item.Id;
                // A numeric ID of zero with a GUID present means the older GUID form. Template and
                // parent IDs fall back the same way, and both passes must convert identically.
                if (id == 0 && !string.IsNullOrEmpty(item.Guid))
                {
                    id = Utilities.ConvertGuid2Int64(item.Guid);
                }
                var templateId = item.TemplateId;
                if (templateId == 0 && !string.IsNullOrEmpty(item.TemplateGuid))
                {
                    templateId = Utilities.ConvertGuid2Int64(item.TemplateGuid);
                }
                var parentId = item.ParentId;
                if (parentId == 0 && !string.IsNullOrEmpty(item.ParentGuid))
                {
                    parentId = Utilities.ConvertGuid2Int64(item.ParentGuid);
                }

                ulong instanceNumber = item.InstanceNumber;
                // Used only when InstanceNumber is zero and ContainerIndex is non-zero.
                // ContainerIndex 3 gives 3, and -2 gives 1.
                if (instanceNumber == 0 && item.ContainerIndex != 0)
                {
                    instanceNumber = (ulong)(item.ContainerIndex <= 0 ? 1 : item.ContainerIndex);
                }

                // An organization already registered under this ID is reused. Its parent is linked
                // here only if the parent already exists. Its isBroken flag is not collected, so
                // only newly created organizations are broken later.
                if (Module<OrganizationModule>.Instance.TryGetOrgainzation(id, out var orgainzation))
                {
                    //重新设定FacilityMap，因为读档时FacilityMap会有变化
                    Module<OrganizationModule>.Instance.LinkMapFacility(mapFacility, orgainzation);

                    if (Module<OrganizationModule>.Instance.TryGetOrgainzation(parentId,
                        out var parentOrganization))
                    {
                        orgainzation.SetParent(parentOrganization);
                        orgainzation.childIndex = item.ChildIndex;
                    }

                    if (orgainzation != null)
                    {
                        orgainzation.SetInstanceNumber(instanceNumber);
                        orgainzation.ReadFromPO(item);
                    }
                    continue;
                }

                if (Module<OrganizationModule>.Instance.TryGetOrganizationTemplete(templateId, out orgainzation))
                {
                    // The new organization keeps the saved ID, so ParentId references in other
                    // items resolve to it in the second pass.
                    var newOrgainzation = Module<OrganizationModule>.Instance.CreateOrganizationFromTemplate(orgainzation as Organization, mapFacility, id);
                    newOrgainzation.SetInstanceNumber(instanceNumber);
                    if (newOrgainzation != null)
                    {
                        newOrgainzation.ReadFromPO(item);
                        if (item.isBroken)
                        {
                            brokenOrgs.Add(newOrgainzation);
                        }
                    }
                }
                else if (Module<OrganizationModule>.Instance.TryGetOrganizationTemplete(4724995050186348664L, out orgainzation))
                {
                    var newOrgainzation = Module<OrganizationModule>.Instance.CreateOrganizationFromTemplate(orgainzation as Organization, mapFacility, id);
                    newOrgainzation.SetInstanceNumber(instanceNumber);
                    if (newOrgainzation != null)
                    {
                        newOrgainzation.ReadFromPO(item);
                        if (item.isBroken)
                        {
                            brokenOrgs.Add(newOrgainzation);
                        }
                    }
                }
            }


            // Broken state is applied only after the whole map has loaded. The handler is
            // subscribed once at a time and removes itself when it runs.
            pendingBrokenOrgs = brokenOrgs;
            Module<MapModule>.Instance.OnLoadMapCompelete -= BreakPendingOrgs;
            Module<MapModule>.Instance.OnLoadMapCompelete += BreakPendingOrgs;

            //创立完成后，设置parent
            foreach (var item in organizationPO.Organizations)
            {
                // A parent can appear after its child in the saved list, so the first pass could
                // not link it. This pass repeats the link once every organization exists.
                var id = item.Id;
                if (id == 0 && !string.IsNullOrEmpty(item.Guid))
                {
                    id = Utilities.ConvertGuid2Int64(item.Guid);
                }

                var parentId = item.ParentId;
                if (parentId == 0 && !string.IsNullOrEmpty(item.ParentGuid))
                {
                    parentId = Utilities.ConvertGuid2Int64(item.ParentGuid);
                }

                if (Module<OrganizationModule>.Instance.TryGetOrgainzation(id, out var orgainzation))
                {
                    if (Module<OrganizationModule>.Instance.TryGetOrgainzation(parentId,
                            out var parentOrganization))
                    {
                        orgainzation.SetParent(parentOrganization);
                        orgainzation.childIndex = item.ChildIndex;
                    }
                }
            }

            foreach (var baseItem in Module<OrganizationModule>.Instance.OrganizationDict.Values)
            {
                if (baseItem.childs?.Count > 0)
                {
                    // Sorting by childIndex restores the order that saving records through IndexOf
                    // in the parent's childs.
                    baseItem.childs.Sort((a, b) => { return a.childIndex.CompareTo(b.childIndex); });
                }
            }

            //老档时，最初工会无解锁id记录，全部解锁
            if (!FrameworkNs.Framework.ArchiveMgr.CurArchive.IsNewArchive)
            {
                // Numeric unlock IDs are preferred, and the GUID list is converted only when no
                // numeric IDs were saved. Each ID is then unlocked with false.
                var unlockOrgainzationIds = organizationPO.UnlockOrganizationIds;
                if (unlockOrgainzationIds == null || unlockOrgainzationIds.Count <= 0)
                {
                    if (organizationPO.UnlockOrganizationGuids != null && organizationPO.UnlockOrganizationGuids.Count > 0)
                    {
                        unlockOrgainzationIds = new List<long>();
                        foreach (var guid in organizationPO.UnlockOrganizationGuids)
                        {
                            unlockOrgainzationIds.Add(Utilities.ConvertGuid2Int64(guid));
                        }
                    }
                }

                for (int i = 0; i < unlockOrgainzationIds.Count; i++)
                {
                    var unlockOrganizationGuid = unlockOrgainzationIds[i];
                    Module<OrganizationModule>.Instance.UnlockOrganization(unlockOrganizationGuid, false);
                }
            }
        }

        protected override void OnSaveToMapPO(Map_PO mapPO)
        {
            base.OnSaveToMapPO(mapPO);

            // A fresh PO replaces any previous section. Only numeric IDs are written, never GUIDs,
            // so a load reading this save takes the numeric path.
            var organizationPO = new Organization_PO();
            mapPO.Organization = organizationPO;
            organizationPO.UnlockOrganizationIds.Clear();
            organizationPO.UnlockOrganizationIds.AddRange(Module<OrganizationModule>.Instance.UnlockOrganizationIds);
            organizationPO.Organizations.Clear();
            foreach (var (_, baseOrg) in Module<OrganizationModule>.Instance.OrganizationDict)
            {
                OrganizationItem_PO item = null;
                // Only Organization instances bound to a facility are saved, because loading needs
                // MapFacilityInstanceId to find each one's facility.
                if (baseOrg is Organization org && org.MapFacility != null)
                {
                    item = new OrganizationItem_PO();
                    item.Id = org.Id;
                    item.TemplateId = org.TemplateId;
                    item.MapFacilityInstanceId = org.MapFacility.InstanceId;
                    item.InstanceNumber = org.InstanceNumber;
                    if (org.parent != null)
                    {
                        item.ParentId = org.parent.Id;
                        item.ChildIndex = org.parent.childs.IndexOf(org);
                    }

                    //写入Widget的数据
                    try
                    {
                        // If widget data fails to write, the error is logged and the item is still
                        // saved with its base fields.
                        org.WriteToPO(item);
                    }
                    catch (Exception e)
                    {
                        Debug.LogException(e);
                    }
                }

                if (item != null)
                {
                    organizationPO.Organizations.Add(item);
                }
            }
        }
    }
}
