/*
 * Non-generic contract that lets any widget accept an upgrade configuration.
 */
using UnityEngine;

namespace ProjectSchoolNs.OrganizationalNs
{
    public interface IUpgradableWidget
    {
        void SetUpgrade(IUpgradeConfig upgradeConfig);
    }
}
