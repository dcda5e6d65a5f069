/*
 * An organization panel with no behavior beyond UIPanelBase.
 */
using FrameworkNs;
using UnityEngine;

namespace ProjectSchoolNs.UINs
{
    public class OrganizationPanel : UIPanelBase
    {
    }
}
