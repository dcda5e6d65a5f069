/*
 * Holds references to a third-person controller, free-look camera and rendering Volume;
 * ThirdPersonMode reads Controller and Camera from it.
 */
using Cinemachine;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Serialization;

namespace ProjectSchoolNs
{
    public class ThirdPersonRoot : MonoBehaviour
    {


        public ThridPersonController           Controller;
        public ThirdPersonFreeLookCamera       Camera;
        public Volume                        volume;
    }
}
