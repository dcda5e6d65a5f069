/*
 * Shows a sprite from a dynamic atlas on a UI Image, recolored through two shader colors.
 * ConfigUIImage creates one material the first time it runs and reuses it afterwards. It registers
 * that material with the global dynamic asset provider only if a manager instance exists. Each
 * call writes the current Color1 and Color2 into the material, so changes to them take effect on
 * the next call. Every Image configured by the same selecter shares this material and shows the
 * same colors.
 */
namespace ProjectSchoolNs.SchoolNs
{
    using ProjectSchoolNs.DynamicAssetNs;
    using UnityEngine;
    using UnityEngine.UI;

    [System.Serializable]
    public class ColorDynamicAtlasSelecter : DynamicAtlasSelecter
    {
        [SerializeField] Color color1;

        [SerializeField] Color color2;

        public Color Color1 { get => color1; set => color1 = value; }
        public Color Color2 { get => color2; set => color2 = value; }
        public ColorDynamicAtlasSelecter() { }
        public ColorDynamicAtlasSelecter(string iconName, string atlaspath, Color color1, Color color2) : base(iconName, atlaspath)
        {
            this.color1 = color1;
            this.color2 = color2;
        }
        Material uiMaterial;

        /// <summary>
        /// The property IDs are looked up once and cached, so each call avoids a string lookup. The
        /// names must match the color properties of the shader.
        /// </summary>
        static readonly int c1mk = Shader.PropertyToID("_Color0");
        static readonly int c2mk = Shader.PropertyToID("_Color1");

        public void ConfigUIImage(Image image)
        {
            if (uiMaterial == null)
            {
                uiMaterial = new Material(Shader.Find("UIChangeColorShader"));
                if (ProjectSchoolNs.DynamicAssetNs.DynamicAssetManager.HasInstance)
                {
                    ProjectSchoolNs.DynamicAssetNs.DynamicAssetManager.Instance.GlobalDynamicAssetProvider.Register(uiMaterial);
                }
            }
            // The sprite comes from the base class's Icon property. The image is also activated
            // here, so callers do not need to enable it first.
            image.sprite = Icon;
            image.gameObject.SetActive(true);
            uiMaterial.SetColor(c1mk, color1);
            uiMaterial.SetColor(c2mk, color2);
            image.material = uiMaterial;
            // Marks the material as changed so the UI system rebuilds it with the new colors.
            image.SetMaterialDirty();
        }
    }
}
