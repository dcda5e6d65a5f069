/*
 * Data asset for one cat type part: a unique id, a texture offset, a geometry selector, an icon
 * and a size. CatSubModule indexes these by id and picks a cat's icon from the part matching its
 * head appearance.
 */
using Sirenix.OdinInspector;
using UnityEngine;
using ProjectSchoolNs.GPUInstanceNs;

namespace ProjectSchoolNs.CharacterNs
{
    [CreateAssetMenu(fileName = "new CatTypePart", menuName = "DataTable/Character/CatTypePart")]
    public class CatTypePart : SerializedScriptableObject
    {
        [FrameworkNs.UniqueId]
        public long id;
        public int TextureOffset;
        public GEOPartSelecter GeoData;
        public Sprite icon;
        public Vector2 size;
    }
}
