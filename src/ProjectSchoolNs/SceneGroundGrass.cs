/*
 * Holds per-object settings for grass on a ground part: source mesh, scale, offset, random
 * position spread, normal cut, spawn probability with a height-based multiplier curve, and
 * subdivision. The only behaviour shown is filling the mesh filter and renderer references.
 */
using FrameworkNs;
using ProjectSchoolNs.WorldNs;
using Unity.Mathematics;
using UnityEngine;
using Zennerix.Map;
namespace ProjectSchoolNs
{
    public class SceneGroundGrass : MonoBehaviour
    {
        public SceneGroundPart groundPart;
        public MeshFilter    filter;
        public MeshRenderer  randerer;
        public int GroundIndex;
        public Mesh GrassData;
        public Vector3     Scale     = Vector3.one;
        public Vector3     Offset    = Vector3.one;
        public float          randomPos = 0f;
        public float          normalCut = 0f;
        public float          Probability = 1f;
        public int            subdivide = 0;
        public AnimationCurve ProbabilityMulByHeight;
        
        /// <summary>
        /// Unity calls Reset when the component is added or reset in the editor. It picks up the
        /// filter and renderer from the same GameObject.
        /// </summary>
        void Reset()
        {
            filter         = GetComponent<MeshFilter>();
            randerer       = GetComponent<MeshRenderer>();
        }
        
        void Awake()
        {
        }
    }
}
