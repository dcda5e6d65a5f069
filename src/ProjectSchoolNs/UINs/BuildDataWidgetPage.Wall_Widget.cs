/*
 * A grid cell for one wall type, drawn by a RawImage. The cell uses its own copy of the icon
 * material with _index set from the wall's textureOffset. Null data or ID -1 shows the Empty
 * placeholder. The cell also gives a red-point node name and builds a detail tips object for the
 * wall.
 */
using Zennerix;
using ProjectSchoolNs.WorldNs.WallNs;
using UnityEngine;
using UnityEngine.UI;

namespace ProjectSchoolNs.UINs
{
    public class WallUIWidget : DataUIWidgetBase<Wall>
    {
        [SerializeField] private RawImage icon;
        [SerializeField] private Button button;
        [SerializeField] private GameObject Empty;
        public Image sourcesMark;

        static private readonly int Offset = Shader.PropertyToID("_index");

        private Material iconMaterial;

        private void Awake()
        {
            if (button) button.onClick.AddListener(SelectCell);
        }

        protected override void RefreshUI(Wall data)
        {
            // The mark starts hidden on every refresh, so both placeholder cases return with it
            // off.
            sourcesMark.gameObject.SetActive(false);
            
            if (data == null)
            {
                Empty.gameObject.SetActive(true);
                return;
            }

            if (data.ID == -1)
            {
                Empty.gameObject.SetActive(true);
                return;
            }

            sourcesMark.gameObject.SetActive(data.sources != null);
            if (data.sources != null)
            {
                sourcesMark.sprite = data.sources.GetIcon;
            }

            Empty.gameObject.SetActive(false);

            // A material copy is made on the first refresh, built from the one the icon currently
            // holds, and reused afterwards.
            if (iconMaterial == null)
            {
                iconMaterial = new Material(icon.material);
                icon.material = iconMaterial;
            }
            iconMaterial.SetInt(Offset, data.textureOffset);
        }

        protected override bool Tipsable => true;

        protected override bool TryGetRedPoint(Wall data, out string nodeFullName)
        {
            if (data == null)
            {
                return base.TryGetRedPoint(data, out nodeFullName);
            }

            // For example, wall ID 7 gives "Build.Envirounment.Wall.7".
            nodeFullName = $"Build.Envirounment.Wall.{data.ID}";
            return true;
        }

        protected override GameObject GetTipsData()
        {
            var detialTips = ObjectTable.GetUIDataInstance("WallDetialTips");
            detialTips.GetComponent<WallDetialTips>().SetData(GenericData);
            return detialTips;
        }
    }
}
