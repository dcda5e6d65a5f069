/*
 * Concrete key display element with no additions, usable directly as a component.
 */
using UnityEngine;

#pragma warning disable 1591

namespace ProjectSchoolNs.FocusNs
{
    public class KeyDisplayElement : KeyDisplayElementBase
    {
    }
}
