/*
 * Empty component: a MonoBehaviour type with no fields or behaviour.
 */
using UnityEngine;

namespace ProjectSchoolNs
{
    public class ModuleDebug : MonoBehaviour
    {
    }
}
