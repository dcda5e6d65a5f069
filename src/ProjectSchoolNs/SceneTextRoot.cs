/*
 * A MonoBehaviour that declares no fields or methods.
 */
using FrameworkNs;
using ProjectSchoolNs.WorldNs;
using TMPro;
using UnityEngine;

namespace ProjectSchoolNs
{
    public class SceneTextRoot : MonoBehaviour
    {
        
    }
}
