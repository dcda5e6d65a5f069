/*
 * A grid cell for one ground type, drawn by a RawImage. The cell uses its own copy of the icon
 * material and sets the copy's _index property from the ground's display agency. An ID of -1 shows
 * the Empty placeholder instead. While enabled, the cell redraws on season changes. The cell also
 * gives a red-point node name and builds a detail tips object for the ground.
 */
using FrameworkNs;
using Zennerix;
using Zennerix.Map.Object;
using ProjectSchoolNs.WorldNs;
using ProjectSchoolNs.WorldNs.GroundNs;
using ProjectSchoolNs.WorldNs.SeasonNs;
using UnityEngine;
using UnityEngine.UI;

namespace ProjectSchoolNs.UINs
{
    public class GroundUIWidget : DataUIWidgetBase<Ground>
    {
        [SerializeField] private RawImage icon;
        [SerializeField] private Button button;
        [SerializeField] private GameObject Empty;
        public Image sourcesMark;
        private Material material;

        /// <summary>
        /// The shader property id is looked up once and shared by all instances.
        /// </summary>
        static private readonly int Offset = Shader.PropertyToID("_index");

        private void Awake()
        {
            if (button) button.onClick.AddListener(SelectCell);
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            Module<MapModule>.Instance.SeasonModule.OnSeasonChanged += OnSeasonChanged;
        }

        protected override void OnDisable()
        {
            Module<MapModule>.Instance.SeasonModule.OnSeasonChanged -= OnSeasonChanged;
            base.OnDisable();
        }

        private void OnSeasonChanged(Season season)
        {
            // Errors are logged here so they do not escape into the season event, where they would
            // stop the handlers registered after this one.
            try
            {
                RefreshUI();
            }
            catch (System.Exception e)
            {
                Debug.LogException(e);
            }
        }

        protected override void RefreshUI(Ground data)
        {
            // Null data returns before anything is touched, so the cell keeps whatever it last
            // showed.
            if (data == null)
            {
                return;
            }

            sourcesMark.gameObject.SetActive(false);
            // An ID of -1 shows only the placeholder and leaves the mark hidden and the material
            // unchanged.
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

            // Only the x component of the agency for this ground is used, as the texture index.
            var groundAgency = MapGroundDisplaySubModule.GetGroundAgency(data, Vector3Int.one);
            // The copy is made once from the icon's current material, so setting _index changes
            // this cell only.
            if (!material)
            {
                material = new Material(icon.material);
            }

            material.SetInt(Offset, groundAgency.x);
            icon.material = material;
        }

        private void OnDestroy()
        {
            if (material)
            {
                // The copied material is destroyed with the widget; passing true also allows it to
                // be destroyed if it is an asset.
                DestroyImmediate(material, true);
            }

            material = null;
        }

        protected override bool Tipsable => true;

        protected override bool TryGetRedPoint(Ground data, out string nodeFullName)
        {
            if (data == null)
            {
                return base.TryGetRedPoint(data, out nodeFullName);
            }

            // For example, ground ID 12 gives "Build.Envirounment.Ground.12".
            nodeFullName = $"Build.Envirounment.Ground.{data.ID}";
            return true;
        }

        protected override GameObject GetTipsData()
        {
            var detialTips = ObjectTable.GetUIDataInstance("GroundDetialTips");
            detialTips.GetComponent<GroundDetialTips>().SetData(GenericData);
            return detialTips;
        }
    }
}
