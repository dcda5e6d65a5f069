/*
 * Mesh helpers and marching-squares samplers for cell grids. AddFace appends a triangle, and
 * CopyMesh clones and registers a mesh. The samplers take occupied cells, visit the four squares
 * that have each cell as a corner, and build a 4-bit corner mask per square: bit 0 for the
 * square's own cell, bit 1 for +x, bit 2 for +z and bit 3 for +x+z. They reuse static sets and
 * lists between calls, so calls must not overlap, and a returned shared list is overwritten by the
 * next call.
 */
using System.Collections.Generic;
using ProjectSchoolNs.DynamicAssetNs;
using Sirenix.Utilities;
using UnityEngine;
using CydaLin;

namespace Zennerix.Procedural
{
    public class ProceduralUtility
    {
        /// <summary>
        /// Grid cell payload; only id is stored, and it is the value the style samplers compare and
        /// take maxima of.
        /// </summary>
        public struct GridData
        {
            public int id;

            public GridData(int id)
            {
                this = default(GridData);
                this.id = id;
            }


            public GridData(Vector3Int pos, int id)
            {
                this = default(GridData);
                this.id = id;
            }
        }

        public static void AddFace(Mesh data, Vector3 p1, Vector3 p2, Vector3 p3)
        {
            // Copies all existing data and reassigns whole arrays, so each call costs time in
            // proportion to the mesh size; new indices follow the old count, e.g. a 6-vertex mesh
            // gets triangle 6, 7, 8.
            var vertices = new List<Vector3>(data.vertices);
            vertices.AddRange(new[] { p1, p2, p3 });
            var triangles = new List<int>(data.triangles);
            triangles.AddRange(new[]
                { vertices.Count - 3, vertices.Count - 2, vertices.Count - 1 });
            // Vertices are assigned before triangles so the new indices are already in range when
            // the triangles are set.
            data.vertices = vertices.ToArray();
            data.triangles = triangles.ToArray();
        }


        public static Mesh CopyMesh(Mesh data, Mesh oldMesh = null)
        {
            if (data == null)
                return null;
            // Returns a clone and leaves data untouched; a null input gives null.
            Mesh next = UnityEngine.Object.Instantiate(data);
            if (DynamicAssetManager.HasInstance)
                DynamicAssetManager.Instance.GlobalDynamicAssetProvider.Register(next);
            return next;
        }

        private static HashSet<Vector3Int> OccupySet = new HashSet<Vector3Int>();

        /// <summary>
        /// Returns the shared tileds list, which is cleared and refilled on each call, so copy it
        /// before calling again. Example: one cell at the origin yields squares (-1,0,-1) with mask
        /// 8, (-1,0,0) with mask 2, (0,0,-1) with mask 4 and (0,0,0) with mask 1.
        /// </summary>
        public static List<(Vector3Int point, sbyte config)> GenMarchingSquareTiled(List<Vector3Int> occupy)
        {
            sbyte Check(Vector3Int pos)
            {
                sbyte result = 0; //default（all empty）
                if (OccupySet.Contains(pos + new Vector3Int(0, 0, 0)))
                {
                    result = result.SetBit1(0);
                }

                if (OccupySet.Contains(pos + new Vector3Int(1, 0, 0)))
                {
                    result = result.SetBit1(1);
                }

                if (OccupySet.Contains(pos + new Vector3Int(0, 0, 1)))
                {
                    result = result.SetBit1(2);
                }

                if (OccupySet.Contains(pos + new Vector3Int(1, 0, 1)))
                {
                    result = result.SetBit1(3);
                }


                return result;
            }

            OccupySet.Clear();
            OccupySet.AddRange(occupy);
            tileds.Clear();
            checkMark.Clear();
            foreach (var o in occupy)
            {
                // Offsets -1 and 0 in x and z give the four squares that have this cell as a
                // corner; y is never offset, so each layer is sampled on its own.
                for (int x = -1; x < 1; x++)
                {
                    for (int z = -1; z < 1; z++)
                    {
                        var pos = o + new Vector3Int(x, 0, z);
                        // checkMark keeps a square shared by neighbouring cells from being emitted
                        // twice.
                        if (!checkMark.Contains(pos))
                        {
                            var state = Check(pos);
                            tileds.Add((pos, state));
                            checkMark.Add(pos);
                        }
                    }
                }
            }

            return tileds;
        }

        private static HashSet<Vector3Int> checkMark = new HashSet<Vector3Int>();

        private static List<(Vector3Int, sbyte)> tileds = new List<(Vector3Int, sbyte)>();

        //fuse style to find
        //cutoff style to find
        public enum DifferentStyleMode
        {
            fuse,
            cutOff,
            None
        }

        /// <summary>
        /// Builds one GPU instance per visited square, carrying its style id, corner mask and
        /// up/down mask. In fuse mode squares are unique per position; in cutOff mode they are
        /// unique per position and id, so where two ids meet each id gets its own square that sees
        /// only its own corners.
        /// </summary>
        public static List<GPUInstancingObject> GenMarchingSquareTiledStyle(
            Dictionary<Vector3Int, GridData> occupy, DifferentStyleMode differentStyleMode)
        {
            (byte state, int id) Check(Vector3Int pos, in int id)
            {
                int style = 0;
                byte result = 0;
                switch (differentStyleMode)
                {
                    case DifferentStyleMode.fuse:
                        style = FuseCheck(occupy, pos, out result);
                        break;
                    case DifferentStyleMode.cutOff:
                        style = CutOffCheck(occupy, pos, id, out result);
                        break;
                }

                return (result, style);
            }

            // Bit 0 is set when no cell lies directly above pos and bit 1 when none lies below,
            // e.g. a single isolated layer gives 3.
            byte DownUpState(Vector3Int pos)
            {
                byte result = 0;
                if (!occupy.ContainsKey(pos + new Vector3Int(0, 1, 0)))
                {
                    result = result.SetBit1(0);
                }

                if (!occupy.ContainsKey(pos + new Vector3Int(0, -1, 0)))
                {
                    result = result.SetBit1(1);
                }

                return result;
            }

            var tmp = new List<GPUInstancingObject>();
            styleCheckMark.Clear();
            foreach (var o in occupy)
            {
                for (int x = -1; x < 1; x++)
                {
                    for (int z = -1; z < 1; z++)
                    {
                        var pos = o.Key + new Vector3Int(x, 0, z);
                        bool has = false;
                        switch (differentStyleMode)
                        {
                            case DifferentStyleMode.fuse:
                                has = styleCheckMark.Contains((pos, 0));
                                break;
                            case DifferentStyleMode.cutOff:
                                has = styleCheckMark.Contains((pos, o.Value.id));
                                break;
                        }

                        if (!has)
                        {
                            (byte state, int id) = Check(pos, o.Value.id);
                            // The position is merged with 1, rotation and the other vector stay
                            // zero, and the last vector packs style id, corner mask and up/down
                            // mask.
                            tmp.Add(new GPUInstancingObject(0, Vector4.zero, pos.MergeV3AndFloat(1),
                                Vector4.zero,
                                new Vector4(id, state, DownUpState(pos), 0)));

                            switch (differentStyleMode)
                            {
                                case DifferentStyleMode.fuse:
                                    styleCheckMark.Add((pos, 0));
                                    break;
                                case DifferentStyleMode.cutOff:
                                    styleCheckMark.Add((pos, o.Value.id));
                                    break;
                                default:
                                    break;
                            }
                        }
                    }
                }
            }

            return tmp;
        }

        private static HashSet<(Vector3Int, int)> styleCheckMark = new HashSet<(Vector3Int, int)>();

        /// <summary>
        /// Counts every occupied corner regardless of id and returns the largest id among them, or
        /// 0 when none; e.g. id 2 at the own cell and id 5 at +x+z give mask 9 and style 5.
        /// </summary>
        private static int FuseCheck(Dictionary<Vector3Int, GridData> occupy, Vector3Int pos, out byte result)
        {
            int tmpId = 0;
            result = 0; //default（all empty）
            Vector3Int tmp = pos + new Vector3Int(0, 0, 0);
            if (occupy.ContainsKey(tmp))
            {
                result = result.SetBit1(0);
                tmpId = Mathf.Max(tmpId, occupy[tmp].id);
            }

            tmp = pos + new Vector3Int(1, 0, 0);
            if (occupy.ContainsKey(tmp))
            {
                result = result.SetBit1(1);

                tmpId = Mathf.Max(tmpId, occupy[tmp].id);
            }

            tmp = pos + new Vector3Int(0, 0, 1);
            if (occupy.ContainsKey(tmp))
            {
                result = result.SetBit1(2);

                tmpId = Mathf.Max(tmpId, occupy[tmp].id);
            }

            tmp = pos + new Vector3Int(1, 0, 1);
            if (occupy.ContainsKey(tmp))
            {
                result = result.SetBit1(3);
                tmpId = Mathf.Max(tmpId, occupy[tmp].id);
            }

            return tmpId;
        }

        /// <summary>
        /// Counts only corners whose id equals the given id, so for non-negative ids the style is
        /// that id when any corner matches and 0 otherwise; with the same layout and id 2, the mask
        /// is 1 and the style 2.
        /// </summary>
        private static int CutOffCheck(Dictionary<Vector3Int, GridData> occupy, Vector3Int pos, in int id, out byte result)
        {
            int tmpId = 0;
            result = 0; //default（all empty）
            Vector3Int tmp = pos + new Vector3Int(0, 0, 0);
            if (occupy.ContainsKey(tmp) && id == occupy[tmp].id)
            {
                result = result.SetBit1(0);
                tmpId = Mathf.Max(tmpId, occupy[tmp].id);
            }

            tmp = pos + new Vector3Int(1, 0, 0);
            if (occupy.ContainsKey(tmp) && id == occupy[tmp].id)
            {
                result = result.SetBit1(1);

                tmpId = Mathf.Max(tmpId, occupy[tmp].id);
            }

            tmp = pos + new Vector3Int(0, 0, 1);
            if (occupy.ContainsKey(tmp) && id == occupy[tmp].id)
            {
                result = result.SetBit1(2);

                tmpId = Mathf.Max(tmpId, occupy[tmp].id);
            }

            tmp = pos + new Vector3Int(1, 0, 1);
            if (occupy.ContainsKey(tmp) && id == occupy[tmp].id)
            {
                result = result.SetBit1(3);
                tmpId = Mathf.Max(tmpId, occupy[tmp].id);
            }

            return tmpId;
        }
    }
}
