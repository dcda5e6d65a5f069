/*
 * Typed upgrade contract whose default bridge passes non-generic SetUpgrade calls on only for
 * configs of type T and ignores all others.
 */
namespace ProjectSchoolNs.OrganizationalNs
{
    public interface IUpgradableWidget<in T> : IUpgradableWidget where T : IUpgradeConfig
    {
        void SetUpgrade(T upgradeConfig);

        void IUpgradableWidget.SetUpgrade(IUpgradeConfig upgradeConfig)
        {
            if (upgradeConfig is T config)
            {
                SetUpgrade(config);
            }
        }
    }
}
