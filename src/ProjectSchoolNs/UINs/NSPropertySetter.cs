/*
 * Applies a serialized list of property setters once on Awake, and only when running on
 * RuntimePlatform.Switch.
 */
namespace ProjectSchoolNs.UINs
{
    using ProjectSchoolNs.FocusNs;
    using ProjectSchoolNs.UtilitiesNs;
    using UnityEngine;

    public class NSPropertySetter : MonoBehaviour
    {
        [SerializeReference]
        DeviceDisplayHandler.IPropertySetter[] nsProperties;

        protected virtual void Awake()
        {
            {
                if (UtilitiesNs.PlatformUtil.IsPlatform(RuntimePlatform.Switch))
                {
                    this.HandleProperty();
                    return;
                }
            }
        }

        private void HandleProperty()
        {
            // A null array and null entries are both skipped, so an unconfigured component does
            // nothing.
            if (nsProperties is null)
            {
                return;
            }

            foreach (var i in nsProperties)
            {
                i?.Apply();
            }
        }
    }
}
