/*
 * Serializable localized title and description pair.
 */
using System;
using UnityEngine;

namespace ProjectSchoolNs.OrganizationalNs
{
    [Serializable]
    public struct WorkEfficiencyText
    {
        public I18nText titleI18n;
        public I18nText descriptionI18n;
    }
}
