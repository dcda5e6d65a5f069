/*
 * Binds a navigate input to a focus element container. On initialisation it requests a NavigateAB
 * action binding, configures it with the key config (Nav1 by default) and installs OnTrigger as
 * its callback.
 */
using FrameworkNs;
using ProjectSchoolNs.InputNs;
using ProjectSchoolNs.InputNs.ActionBindNs;
using ProjectSchoolNs.InputNs.PresetNs;
using ProjectSchoolNs.UtilitiesNs;
using UnityEngine;

namespace ProjectSchoolNs.FocusNs
{
    [FocusProxyTarget(typeof(CommonFEC))]
    [AddComponentMenu("FC/NavigateSelectFC")]
    public class NavigateSelectFC : FocusController
    {
        [SerializeField]
        private KeyConfigRef<NavigateKeyConfig> keyConfig = new KeyConfigRef<NavigateKeyConfig>()
        {
            KeyConfig = new NavigateKeyConfig(NavigateKeyType.Nav1),
        };

        public KeyConfigRef<NavigateKeyConfig> KeyConfig
        {
            get => keyConfig;
            set => keyConfig = value;
        }

        [SerializeField]
        [InitComponent]
        protected FocusElementContainer focusElementContainer;

        public FocusElementContainer FocusElementContainer
        {
            get => focusElementContainer;
            set => focusElementContainer = value;
        }

        private IActionBindHandle<NavigateAB> navigateHandle;

        protected override void OnInitController()
        {
            navigateHandle = ReqActionBind<NavigateAB>(true);
            navigateHandle.ActionBind.Init(keyConfig);
            navigateHandle.ActionBind.SetCallback(OnTrigger);
        }

        private void OnTrigger(NavigateEventArgs eventargs)
        {
            // Direction depends only on IsPositive: a positive event steps to the next element,
            // and any other event steps to the previous one.
            if (eventargs.IsPositive)
            {
                focusElementContainer.SelectNext();
            }
            else
            {
                focusElementContainer.SelectPrevious();
            }
        }
    }
}
