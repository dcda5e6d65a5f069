/*
 * A start-panel widget whose Init and Release do nothing, so its state is left as the scene sets
 * it.
 */
using FrameworkNs;
using UnityEngine;
using UnityEngine.UI;
using ProjectSchoolNs.UserAgreementNs;
namespace ProjectSchoolNs.UINs
{
    public class HealthyStartPanelUIWidget : StartPanelUIWidget
    {
        public override void Init()
        {
        }
        public override void Release()
        {
        }
    }
}
