/*
 * Holds a map's editor-set data and turns a land layout texture into land plots, school gates and
 * a per-cell land index. ReadLandByTexture scans every pixel. Transparent pixels are skipped,
 * magenta pixels become gates, and each other distinct color becomes a LandData that collects its
 * cells. It then numbers the lands, gives each gate a facing and the first land found near it, and
 * calls ProcessData to rebuild LandIDMap from each land's occupied cells. GetCutScene picks the
 * opening or ending cutscene.
 */
using System.Collections.Generic;
using Zennerix;
using Zennerix.Map.Object;
using MathfGraph;
using UnityEngine;

namespace ProjectSchoolNs.WorldNs
{
    [CreateAssetMenu(fileName = "MapConfig", menuName = "DataTable/MapData/MapConfig")]
    public class MapConfig : ScriptableObject
    {
        public Sprite Icon;
        public TextAsset Map;
        public I18nText NameI18n;
        public I18nText DescI18n;
        public Vector2 TemperatureRange;
        public GameObject OutsidePrefab;
        public BuildingStyleGroupEnum styleGroup;
        public CutSceneV2 OpenCutScene;
        public CutSceneV2 EndCutScene;
        public MapStyle mapStyle;

        [System.Serializable]
        public struct tempCoinfig
        {
            public int priceConfig;
            public int[] landPrecondition;
        }

        /// <summary>
        /// Per-land price and preconditions, matched by the order in which each land color is first
        /// met in the scan. Lands past the end of this list keep default values.
        /// </summary>
        public List<tempCoinfig> tempCoifig;
        public Texture2D landLayout;
        
        [I18nTextAttribute(true)]
        public List<LandData> Lands;

        /// <summary>
        /// Holds one land index per map cell, filled by ProcessData, with -1 where no land lies.
        /// </summary>
        public int[] LandIDMap;
        
        [System.Serializable]
        public class LandData
        {
            public I18nText nameI18n;
            public int pricePerTiled;
            public Color markColor;
            public int[] landPrecondition;
            public int LvPrecondition;
            public List<Vector3Int> occupy;
            /// <summary>
            /// The land's position in Lands, and the value ProcessData writes into LandIDMap.
            /// </summary>
            public int index;
        }
        
        [System.Serializable]
        public struct SchoolGateConfig
        {
            public Vector3Int position;
            public FourDirAxis dir;
            public int Style;
            /// <summary>
            /// Index of the land the gate belongs to. It stays 0 when no land color is found
            /// nearby.
            /// </summary>
            public int dependLand;
        }

        public List<SchoolGateConfig> gates;

        public TextureAssets facilityGround;

        public void ReadLandByTexture()
        {
            // True when the point lies outside the layout texture.
            bool OutOfRange(Vector3Int point, Vector3Int size)
            {
                if (point.x < 0 || point.z < 0
                                || point.x >= landLayout.width || point.z >= landLayout.height)
                {
                    return true;
                }

                return false;
            }

            // gates is cleared and refilled and Lands is rebuilt from scratch, so calling again
            // replaces both.
            gates.Clear();
            var dictionary = new Dictionary<Color, LandData>();
            // The scan runs x outer and z inner, which fixes the first-seen order. A color at (0,
            // 0) is met before a new color at (0, 1), so they are numbered 1 and 2.
            for (var x = 0; x < landLayout.width; x++)
            {
                for (var z = 0; z < landLayout.height; z++)
                {
                    var location = new Vector3Int(x, 0, z);
                    var color    = landLayout.GetPixel(x, z);

                    // Transparent pixels are not land, and magenta pixels are gates, handled in
                    // the second pass.
                    if (color.a == 0 || color == new Color(1, 0, 1, 1))
                    {
                        continue;
                    }

                    if (!dictionary.ContainsKey(color))
                    {
                        // Both the key and the value of the name get a label numbered by the count
                        // after adding, so the first color gets 1 and the second gets 2.
                        dictionary.Add(color, new LandData());
                        dictionary[color].nameI18n.Key = $"{dictionary.Count}号空地";
                        dictionary[color].nameI18n.Value = $"{dictionary.Count}号空地";
                        dictionary[color].markColor   = color;
                        dictionary[color].occupy      = new List<Vector3Int>();

                        // With 2 entries in tempCoifig, the third land color finds no entry and
                        // keeps price 0 and null preconditions.
                        if (tempCoifig.Count >= dictionary.Count)
                        {
                            dictionary[color].pricePerTiled = tempCoifig[dictionary.Count - 1].priceConfig;
                            dictionary[color].landPrecondition = tempCoifig[dictionary.Count - 1].landPrecondition;
                        }
                    }

                    dictionary[color].occupy.Add(location);
                }
            }
            
            LandIDMap = new int[landLayout.width * landLayout.height];
            Lands = new List<LandData>();
            int landIndex = 0;
            // Lands are numbered 0, 1, 2 and so on in the dictionary's enumeration order. That
            // index is what goes into LandIDMap.
            foreach (var pair in dictionary)
            {
                pair.Value.index = landIndex;
                Lands.Add(pair.Value);
                landIndex++;
            }
            
            for (var x = 0; x < landLayout.width; x++)
            {
                for (var z = 0; z < landLayout.height; z++)
                {
                    var location = new Vector3Int(x, 0, z);
                    var color    = landLayout.GetPixel(x, z);
                    if (color.a != 0 && color == new Color(1, 0, 1, 1))
                    {
                        SchoolGateConfig gateConfig = default;
                        gateConfig.position = location;
                        int i = 0;

                        // Each of the four neighbours that falls off the texture sets the facing.
                        // When several do, as at a corner, the last one in DirToolKit.FourDir
                        // wins. A gate with no edge neighbour keeps the default facing.
                        foreach (var dir in DirToolKit.FourDir)
                        {
                            var loc = dir + location;
                            if(OutOfRange(loc, new Vector3Int(landLayout.width, 1, landLayout.height)))
                            {
                                gateConfig.dir = DirToolKit.FourDirFromIndex3(i);
                            }

                            i++;
                        }

                        var find = false;
                        // Searches a 5 by 5 window (offsets -2..2, x outer then z) and stops at
                        // the first pixel whose color is a land's markColor. Magenta and
                        // transparent pixels match no land.
                        for (int offsetX = -2; offsetX < 3; offsetX++)
                        {
                            if(find)
                                break;
                            for (int offsetZ = -2; offsetZ < 3; offsetZ++)
                            {
                                if(find)
                                    break;
                                var loc = new Vector3Int(offsetX,0,offsetZ) + location;
                                if (!OutOfRange(loc, new Vector3Int(landLayout.width, 1, landLayout.height)))
                                {
                                    var nearbyColor = landLayout.GetPixel(loc.x, loc.z);
                                    foreach (var land in Lands)
                                    {
                                        if (land.markColor == nearbyColor)
                                        {
                                            gateConfig.dependLand = land.index;
                                            find                  = true;
                                            break;
                                        }
                                    }
                                }
                            }
                        } 
                        
                        gates.Add(gateConfig);
                        
                        
                        
                    }
                }
            }
            // The size has y = 1, so the per-cell array covers just the x by z plane.
            ProcessData(new Vector3Int(landLayout.width, 1, landLayout.height));
        }

        public void ProcessData(Vector3Int mapsize)
        {
            // Sized x times z. Cells in no land's occupy list stay -1.
            LandIDMap = new int[mapsize.x * mapsize.z];
            //=>-1
            Helpers.InitValue(LandIDMap,-1);
            foreach (var land in Lands)
            {
                for (int i = 0; i < land.occupy.Count; i++)
                {
                    var index = CydaLin.Kit.Get3DArrayIndex(mapsize, land.occupy[i]);
                    // A cell listed in several lands ends up with the last land's index.
                    LandIDMap[index] = land.index;
                }
            }
        }
        
        public object GetCutScene(GetMapOpenCutscene.CutsceneType cutsceneType)
        {
            switch (cutsceneType)
            {
                case GetMapOpenCutscene.CutsceneType.openCutscene:
                    return OpenCutScene;
                case GetMapOpenCutscene.CutsceneType.endCutscene:
                    return EndCutScene;
            }

            // Any other cutscene type returns null.
            return null;
        }
    }
}
