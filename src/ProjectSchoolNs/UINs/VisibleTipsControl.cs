/*
 * While enabled, registers showTips as this component's override of the global tooltip allowance,
 * and removes it when disabled.
 */
using FrameworkNs;
using UnityEngine;

namespace ProjectSchoolNs.UINs
{
    public class VisibleTipsControl : MonoBehaviour
    {
        [SerializeField] private bool showTips;

        void OnEnable()
        {
            Singleton<UIManager>.Instance.TipsHandler.AllowShowTips.RegisterOverride(this, this.showTips);
        }

        void OnDisable()
        {
            Singleton<UIManager>.Instance.TipsHandler.AllowShowTips.UnregisterOverride(this);
        }
    }
}
