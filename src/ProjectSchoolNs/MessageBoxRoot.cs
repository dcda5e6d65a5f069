/*
 * Empty MonoBehaviour with no fields or logic of its own.
 */
using FrameworkNs.PoolNs;
using FrameworkNs.UINs;
using ProjectSchoolNs;
using ProjectSchoolNs.UINs;
using UnityEngine;

namespace ProjectSchoolNs
{
    public class MessageBoxRoot : MonoBehaviour
    {

    }
}
