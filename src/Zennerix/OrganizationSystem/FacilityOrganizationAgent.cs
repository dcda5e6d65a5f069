/*
 * Serializable pair of a facility and an I18nText value, with no logic of its own.
 */
using ProjectSchoolNs;
using ProjectSchoolNs.WorldNs;
using System;
using UnityEngine;

namespace Zennerix.OrganizationSystem
{
    [Serializable]
    public class FacilityOrganizationAgent
    {
        public Facility facility;
        public I18nText overwriteNameI18n;
    }
}
