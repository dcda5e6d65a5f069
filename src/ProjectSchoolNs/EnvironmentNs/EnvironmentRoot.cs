/*
 * Scene component that only holds references to environment nodes: the sun light, a particle root
 * under the camera, two volume groups and six rendering Volumes. It contains no logic; other code
 * reads these references to drive lighting and post-processing.
 */
using FMODUnity;
using FrameworkNs;
using Zennerix;
using ProjectSchoolNs;
using ProjectSchoolNs.AssetNs;
using ProjectSchoolNs.AudioNs;
using ProjectSchoolNs.ModNs;
using ProjectSchoolNs.UINs;
using UnityEngine;
using UnityEngine.Rendering;
using ProjectSchoolNs.TimeNs;
using XNode;
using Sirenix.OdinInspector;
using Sirenix.Serialization;

namespace ProjectSchoolNs.EnvironmentNs
{
    /// <summary>
    /// 环境挂点只包含场景内所有的节点
    /// </summary>
    public class EnvironmentRoot : MonoBehaviour
    {
        [SerializeField]
        private Light sun;

        /// <summary>
        /// Read-only view of the serialized sun light.
        /// </summary>
        public Light Sun => this.sun;

        /// <summary>
        /// 直接挂在相机下的粒子
        /// </summary>
        public Transform CameraBaseParticleRoot;

        /// <summary>
        /// 探索者定义之外的全局体积要最高优先级
        /// </summary>
        public Transform OtherVolumeGroup;

        /// <summary>
        /// 光环效应，沉浸之类的
        /// </summary>
        public Transform AuraVolumeGroup;

        public UnityEngine.Rendering.Volume VeryGood;

        public UnityEngine.Rendering.Volume Good;

        public UnityEngine.Rendering.Volume Bad;

        public UnityEngine.Rendering.Volume VeryBad;

        public Volume CommonEffect;

        public Volume DOFEffect;
    }
}
