/*
 * Shows a wonder's build progress through shader properties. SetProgress maps the total progress
 * through progressCurve and writes the result to _Progress, with _SnowAlpha set to 0, in one
 * shared property block. It applies that block to buildingPart and to every non-null entry of
 * buildingParts, and it can deactivate the object once the wonder is finished.
 */
using UnityEngine;

namespace ProjectSchoolNs.WorldNs
{
    public class WonderBuildingProgress : FurnitureBehaviour
    {
        private static readonly int ProgressPropertyId = Shader.PropertyToID("_Progress");
        private static readonly int SnowAlphaPropertyIndex = Shader.PropertyToID("_SnowAlpha");

        public MeshRenderer buildingPart;

        public MeshRenderer[] buildingParts;

        [Tooltip("横坐标直接按期数来, 比如0~3")]
        public AnimationCurve progressCurve;

        public bool inactiveOnFinish;

        /// <summary>
        /// This must be set before SetProgress is called, because SetProgress reads isFinished.
        /// </summary>
        [System.NonSerialized] public Wonder wonder;
        private MaterialPropertyBlock materialPropertyBlock;

        public void SetProgress(float totalProgress)
        {
            float progress = progressCurve.Evaluate(totalProgress);

            // The block is created on first use and reused on later calls.
            if (materialPropertyBlock == null)
            {
                materialPropertyBlock = new MaterialPropertyBlock();
            }

            materialPropertyBlock.SetFloat(ProgressPropertyId, progress);

            materialPropertyBlock.SetFloat(SnowAlphaPropertyIndex, 0);

            if (buildingPart != null)
            {
                buildingPart.SetPropertyBlock(materialPropertyBlock);
            }

            if (buildingParts != null)
            {
                foreach (var mr in buildingParts)
                {
                    if (mr)
                    {
                        mr.SetPropertyBlock(materialPropertyBlock);
                    }
                }
            }

            // Deactivating happens after the final progress has been applied, and only when
            // inactiveOnFinish is set.
            if (wonder.isFinished && inactiveOnFinish)
            {
                gameObject.SetActive(false);
            }
        }
    }
}
