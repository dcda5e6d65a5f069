/*
 * Empty MonoBehaviour with no fields or logic of its own.
 */
using UnityEngine;

namespace ProjectSchoolNs
{
    public class AutoSetPage : MonoBehaviour
    {

    }
}
