/*
 * Panel type that adds no members to UIPanelBase.
 */
using ProjectSchoolNs.UINs;
using UnityEngine;

public class SoftVideoRoot : UIPanelBase
{
}
