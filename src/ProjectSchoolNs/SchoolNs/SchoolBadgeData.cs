/*
 * Stores a school badge as a background and an icon selection from the atlas, each with two
 * colors, plus a flag color. It writes them all into one material that is created the first time
 * it is needed. The MeshMaterial getter only creates the material. ConfigMaterial must run after
 * the fields change for the material to show them.
 */
namespace ProjectSchoolNs.SchoolNs
{
    using ProjectSchoolNs.DynamicAssetNs;
    using UnityEngine;
    using UnityEngine.Serialization;

    [System.Serializable]
    public class SchoolBadgeData
    {
        /// <summary>
        /// Bg and Icon start as empty selecters, so a new badge has non-null entries.
        /// </summary>
        public ColorDynamicAtlasSelecter Bg = new ColorDynamicAtlasSelecter();
        public ColorDynamicAtlasSelecter Icon = new ColorDynamicAtlasSelecter();
        Material meshMaterial;

        public Material MeshMaterial
        {
            get
            {
                if (meshMaterial == null)
                {
                    meshMaterial = new Material(Shader.Find("SchoolIconShader"));
                }
                return meshMaterial;
            }
        }

        /// <summary>
        /// Keeps values that were saved under the old field name.
        /// </summary>
        [FormerlySerializedAs("flagColor")]
        public Color FlagColor;

        public void ConfigMaterial()
        {
            if (meshMaterial == null)
            {
                meshMaterial = new Material(Shader.Find("SchoolIconShader"));
            }
            // Each part supplies its atlas texture and its region within it as a vector, so the
            // shader can sample just that icon.
            meshMaterial.SetTexture("_Icon", Icon.Texture2D);
            meshMaterial.SetVector("_IconRect", Icon.IconRect);
            meshMaterial.SetColor("_ICC1", Icon.Color1);
            meshMaterial.SetColor("_ICC2", Icon.Color2);
            meshMaterial.SetTexture("_bg", Bg.Texture2D);
            meshMaterial.SetVector("_bgRect", Bg.IconRect);
            meshMaterial.SetColor("_BGC1", Bg.Color1);
            meshMaterial.SetColor("_BGC2", Bg.Color2);
            meshMaterial.SetColor("_FlagColor", FlagColor);
        }
    }
}
