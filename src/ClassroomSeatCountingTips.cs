/*
 * Empty MonoBehaviour component that declares no fields or methods.
 */
using UnityEngine;
using FrameworkNs;
using ProjectSchoolNs.UINs;
using ProjectSchoolNs;
public class ClassroomSeatCountingTips : MonoBehaviour
{
}
