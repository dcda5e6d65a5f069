/*
 * Free-focus user with a RectTransform area and a settable focus position.
 */
using UnityEngine;

namespace ProjectSchoolNs.FocusNs
{
    public interface IFreeFocusUser
    {
        RectTransform Area { get; }
        Vector3 FocusPos { get; set; }
    }
}
