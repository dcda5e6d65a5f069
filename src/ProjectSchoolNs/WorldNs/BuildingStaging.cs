/*
 * Sets the _Progress shader value on one building part through a MaterialPropertyBlock created on
 * first use, so the material asset itself is not changed; the component is marked to run in edit
 * mode as well.
 */
using UnityEngine;

namespace ProjectSchoolNs.WorldNs
{
    [ExecuteInEditMode]
    public class BuildingStaging : MonoBehaviour
    {
        private static readonly int
            ProgressPropertyId = Shader.PropertyToID("_Progress");

        public GameObject groundBase;
        public MeshRenderer part;
        private MaterialPropertyBlock materialPropertyBlock;

        public void SetProgress(float progress)
        {
            if (materialPropertyBlock == null)
            {
                materialPropertyBlock = new MaterialPropertyBlock();
            }

            materialPropertyBlock.SetFloat(ProgressPropertyId, progress);
            part.SetPropertyBlock(materialPropertyBlock);
        }
    }
}
