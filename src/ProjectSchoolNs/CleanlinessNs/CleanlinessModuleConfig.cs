/*
 * Holds the tunable cleanliness settings for a map as an editor-created asset: decay and gain
 * amounts, the compute shader, the trash item group and the dirt texture, which the cleanliness
 * submodule copies when it loads.
 */
using ProjectSchoolNs.GameItemNs;
using Sirenix.OdinInspector;
using UnityEngine;
using ProjectSchoolNs.WorldNs;
using FrameworkNs.ConfigNs;
using Zennerix.GameItemSystem;

namespace ProjectSchoolNs.CleanlinessNs
{
    [CreateAssetMenu(menuName = "DataTable/MapData/CleanlinessModuleConfig", fileName = "CleanlinessModuleConfig")]
    public class CleanlinessModuleConfig : SerializedScriptableObject, IConfig
    {
        /// <summary>
        /// Negative entries lower cleanliness and positive ones raise it; each is copied into the
        /// submodule field of the same name.
        /// </summary>
        public float CleanlinessNatureAttenuation = -0.02f;
        public float CleanlinessDecayWithInnerShoe = -0.0005f;
        public float CleanlinessDecayWithOtherShoe = -0.001f;
        public float CleanlinessDecayByCharacter = -0.005f;
        public float CleanlinessDecayByCharacterWithRain = -0.005f;
        public float CleanGain = 0.1f;

        public ComputeShader shader;
        public GameItemGroup TrashObject;

        public Texture2D dirtyTex;
    }
}
