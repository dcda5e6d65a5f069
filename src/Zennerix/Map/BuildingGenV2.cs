/*
 * Turns a set of occupied grid cells into building geometry data: marching-square tiles for each
 * 2x2 window, straight wall runs along exposed cell sides, and flat floor meshes grouped by height
 * level. GetMarchingSquareTiled and GetEdge both take an occupy list with an optional parallel
 * style list, where style[i] belongs to occupy[i]. GetEdge walks sideways from each exposed side
 * through a recursive local function. That walk shares its progress through static fields, above
 * all newTempMark, which records for each cell the directions already covered by a line. GenFloor
 * collects floor quads per cell height in MeshCahce buffers and emits one Mesh per height.
 */
using FrameworkNs;
using FrameworkNs.UtilitiesNs;
using ProjectSchoolNs.WorldNs;
using UnityEngine;
using CydaLin;
using System.Collections.Generic;
using Zennerix.Map.Object;
using System;

namespace Zennerix.Map
{
    /// <summary>
    /// One straight wall run along the exposed side dir of a row of cells, starting at startPos and
    /// spanning length steps; stateS and stateE record why the run stopped at its start and at its
    /// end.
    /// </summary>
    public struct Line
    {
        public bool topEmpty;
        public bool downEmpty;
        public bool nearGround;
        public Vector3Int startPos;
        public int length;
        public FourDirIndex dir;
        public int Style;
        public CornerState stateS;
        public CornerState stateE;
        /// <summary>
        /// Grid y counts floor levels and each level is 2.5 world units tall, so startPos (4,2,1)
        /// maps to (4,5,1).
        /// </summary>
        public Vector3 WstartPos => new Vector3(startPos.x, startPos.y * 2.5f, startPos.z);
        /// <summary>
        /// Cross(d, down) is the negative of rightDirVector, so the end lies length units from the
        /// start along -rightDirVector.
        /// </summary>
        public Vector3 WEndPos => WstartPos + Vector3.Cross(dirVector.normalized, Vector3.down) * length;
        /// <summary>
        /// The corner points sit half a cell out along dir, on the cell boundary, and half a cell
        /// past the end cell of the run; GetEdgeEnd mirrors this with the opposite side offset.
        /// </summary>
        public Vector3 GetEdgeStart => WstartPos + (dirVector + Vector3.Cross(dirVector.normalized, Vector3.up)) * 0.5f;
        public Vector3 GetEdgeEnd => WEndPos + (dirVector + Vector3.Cross(dirVector.normalized, Vector3.down)) * 0.5f;

        public Vector3 dirVector => (DirToolKit.FourDir[(int)dir]);
        public Vector3 rightDirVector => Vector3.Cross(DirToolKit.FourDir[(int)dir], Vector3.up);

        public (Vector3, Quaternion, Vector3) GetEdgeTrans(bool isOutSide)
        {
            // The z scale length + 1 matches the span from GetEdgeStart to GetEdgeEnd: length
            // units between the end cells plus half a cell at each end, so a run of 3 cells
            // (length 2) gets scale 3.
            return (GetEdgeEnd, Quaternion.LookRotation(rightDirVector, Vector3.up), new Vector3(1, 1, length + 1));
        }

        public (Vector3, Quaternion, Vector3) GetStartCornerTrans(bool isOutSide)
        {
            return (GetEdgeStart, Quaternion.LookRotation(rightDirVector, Vector3.up), Vector3.one);
        }

        public (Vector3, Quaternion, Vector3) GetEndCornerTrans(bool isOutSide)
        {
            return (GetEdgeEnd, Quaternion.LookRotation(rightDirVector, Vector3.up), Vector3.one);
        }
    }

    public static class BuildingGenV2
    {
        static Line tempLine;

        static Dictionary<Vector3Int, SByte> newTempMark;

        static Vector3Int CheckTarget;
        static Vector3Int Current;
        static Vector3Int Offset;
        /// <summary>
        /// 收集輸入的類型整成一個Key Array
        /// </summary>
        public static List<int> CollectBuildingStyle(List<int> style)
        {
            // Keeps the first occurrence of each value in input order, so {2, 1, 2, 3} gives {2,
            // 1, 3}.
            List<int> uniqueStyle = new List<int>();
            foreach (var s in style)
            {
                if (!uniqueStyle.Contains(s))
                { 
                    uniqueStyle.Add(s); 
                }
            }
            return uniqueStyle;
        }

		/// <summary>
		/// A tile at pos covers the cells pos, pos+x, pos+z and pos+x+z; its State sets bit 0, 1, 2
		/// or 3 when that cell is occupied and, with a style list, has the tile's style, so
		/// mixed-style neighbours yield one tile per style at the same position.
		/// </summary>
		public static List<Tiled> GetMarchingSquareTiled(List<Vector3Int> occupy, List<int> style)
        {
            SByte Check(List<Vector3Int> CurOccupy, Vector3Int pos, int currentStyle)
            {
                // 0 1
                // 2 3
                SByte state = 0;
                if (style != null)
                {
                    // IndexOf returns the first match, so if occupy holds duplicate cells, the
                    // style of the first copy decides.
                    if (CurOccupy.Contains(pos + new Vector3Int(0, 0, 0)) && style[CurOccupy.IndexOf(pos)] == currentStyle) { state = state.SetBit1(0); }
                    if (CurOccupy.Contains(pos + new Vector3Int(1, 0, 0)) && style[CurOccupy.IndexOf(pos + new Vector3Int(1, 0, 0))] == currentStyle) { state = state.SetBit1(1); }
                    if (CurOccupy.Contains(pos + new Vector3Int(0, 0, 1)) && style[CurOccupy.IndexOf(pos + new Vector3Int(0, 0, 1))] == currentStyle) { state = state.SetBit1(2); }
                    if (CurOccupy.Contains(pos + new Vector3Int(1, 0, 1)) && style[CurOccupy.IndexOf(pos + new Vector3Int(1, 0, 1))] == currentStyle) { state = state.SetBit1(3); }
                }
                else
                {
                    if (CurOccupy.Contains(pos + new Vector3Int(0, 0, 0))) { state = state.SetBit1(0); }
                    if (CurOccupy.Contains(pos + new Vector3Int(1, 0, 0))) { state = state.SetBit1(1); }
                    if (CurOccupy.Contains(pos + new Vector3Int(0, 0, 1))) { state = state.SetBit1(2); }
                    if (CurOccupy.Contains(pos + new Vector3Int(1, 0, 1))) { state = state.SetBit1(3); }
                }
                return state;
            }

            List<Vector4> t = new List<Vector4>();
            List<Tiled> tiles = new List<Tiled>();
            foreach (var point in occupy)
            {
                // Offsets -1 and 0 on x and z pick the four tile origins whose window contains
                // this cell: a lone cell at (3,0,5) yields tiles at (2,0,4), (3,0,4), (2,0,5) and
                // (3,0,5), where it fills the +x+z, +z, +x and origin slot.
                for (int x = -1; x < 1; x++)
                {
                    for (int y = -1; y < 1; y++)
                    {
                        Vector3Int curoffset = point + new Vector3Int(x, 0, y);
                        int currentStyle;
                        if (style != null)
                        {
                            currentStyle = style[occupy.IndexOf(point)];
                        }
                        else
                        {
                            currentStyle = 0;
                        }
                        // t keys on position plus style, so a window shared by several cells is
                        // built once per style.
                        if (!t.Contains(new Vector4(curoffset.x, curoffset.y, curoffset.z, currentStyle)))
                        {
                            Tiled tiled = new Tiled();
                            tiled.style = currentStyle;
                            tiled.pos = point + new Vector3Int(x, 0, y);
                            tiled.State = Check(occupy, tiled.pos, currentStyle);
                            tiles.Add(tiled);
                            t.Add(new Vector4(curoffset.x, curoffset.y, curoffset.z, currentStyle));
                        }
                    }
                }
            }
            return tiles;
        }

        /// <summary>
        /// Returns one Line per maximal run of cells sharing an exposed side; TopBreak and
        /// DownBreak also split runs where the cell above, or below for rows off the ground,
        /// changes between filled and empty.
        /// </summary>
        public static List<Line> GetEdge(List<Vector3Int> occupy, List<int> style, bool TopBreak, bool DownBreak)
        {
            // Also leaves the probed neighbour in the static CheckTarget.
            bool CheckIsEdge(Vector3Int pos, int dir)
            {
                CheckTarget = pos + DirToolKit.FourDir[dir];
                return !occupy.Contains(CheckTarget);
            }

            // Steps sideways from pos one cell per recursion and returns the last cell still in
            // the run; on stopping it writes the reason into stateS for the left walk or stateE
            // for the right walk: _out when the side cell is empty, _in when the side cell's dir
            // neighbour is filled, none for a change above or below, _StyleBreak for a style
            // change.
            Vector3Int Check(Vector3Int pos, int dir, bool isLeft)
            {
                /*重複觸發的問題
                 * 遍歷 A-TOP
                Check 到 B-TOP
                遍歷 B-TOP
                Check 到 A-TOP
                 *                  */
                /// 先將現在位置做紀錄 之後遍歷時會跳過這個方位
                /// 第一次開始的地方比較特別，防止之後遍歷時候觸發，要選擇的點應該是開始與結束
                /// 為了避免結束選到同一個起始點 起始點不做這件事情
                /// isLeft代表正在遍歷左側還是右側
                Current = pos;
                Offset = pos + DirToolKit.FourDir[DirToolKit.CrossDirInt(dir, isLeft)];
                // A cell outside the map ends the walk unmarked and without setting a corner
                // state.
                if (MapModule.Instance.CheckPointInMap(pos))
                {
                    if (!newTempMark.ContainsKey(pos))
                    {
                        newTempMark.Add(pos, 0);
                    }
                    // Marking bit dir on each visited cell lets the outer loop skip cells already
                    // covered by a run in that direction; the seed cell is marked by both walks,
                    // and setting the bit twice keeps it set.
                    newTempMark[pos] = newTempMark[pos].SetBit1(dir);
                }
                else
                {
                    return Current;
                }


                if (!occupy.Contains(Offset))
                {
                    if (!isLeft)
                        tempLine.stateE = CornerState._out;
                    else
                        tempLine.stateS = CornerState._out;
                    return Current;
                }

                if (!CheckIsEdge(Offset, dir))
                {
                    if (!isLeft)
                        tempLine.stateE = CornerState._in;
                    else
                        tempLine.stateS = CornerState._in;
                    return Current;
                }

                // Compares the side cell's empty-above flag with the one recorded for the seed
                // cell, so a run ends where the level above changes between filled and empty.
                if (TopBreak && tempLine.topEmpty != !occupy.Contains(Offset + Vector3Int.up))
                {
                    if (!isLeft)
                        tempLine.stateE = CornerState.none;
                    else
                        tempLine.stateS = CornerState.none;
                    return Current;
                }

                // Rows with y == 0 never split here, matching downEmpty, which is false on the
                // ground row.
                if (Offset.y != 0 & DownBreak && tempLine.downEmpty != !occupy.Contains(Offset + Vector3Int.down))
                {
                    if (!isLeft)
                        tempLine.stateE = CornerState.none;
                    else
                        tempLine.stateS = CornerState.none;
                    return Current;
                }

                /// 如果有輸入風格，風格不同會直接中斷
                if (style != null && style[occupy.IndexOf(Offset)] != style[occupy.IndexOf(Current)])
                {
                    if (!isLeft)
                        tempLine.stateE = CornerState._StyleBreak;
                    else
                        tempLine.stateS = CornerState._StyleBreak;
                    return Current;
                }

                // Recursion depth grows with the run length, one call per cell walked.
                Current = Offset;
                Current = Check(Offset, dir, isLeft);
                return Current;
            }
            List<Line> edges = new List<Line>();
            // Reset per call so marks from an earlier GetEdge call do not suppress edges.
            newTempMark = new Dictionary<Vector3Int, SByte>();
            edges.Clear();

            //導出邊緣的
            int exit = 0;
            int exit2 = 0;
            // Directions form the outer loop, so each cell can seed up to four lines, one per
            // exposed side.
            for (int i = 0; i < 4; i++)
            {
                for (int m = 0; m < occupy.Count; m++)
                {
                    /// 確認此Point在方向上沒有被紀錄過也只有邊緣的點可以
                    if (newTempMark.ContainsKey(occupy[m]) && newTempMark[occupy[m]].GetBit(i))
                    {
                        exit++;
                        continue;
                    }
                    if (CheckIsEdge(occupy[m], i))//判斷是否在邊緣上
                    {
                        // With a style list, this path needs a style entry for every occupy
                        // index; without one, style 0 is used.
                        tempLine.Style = style != null ? style[m] : 0;
                        tempLine.dir = (FourDirIndex)i;
                        tempLine.topEmpty = !occupy.Contains(occupy[m] + Vector3Int.up);
                        tempLine.downEmpty = occupy[m].y != 0 && !occupy.Contains(occupy[m] + Vector3Int.down);
                        tempLine.nearGround = occupy[m].y == 0;
                        // Both walks start from the same seed; the left end becomes startPos and
                        // the right end only serves to measure length.
                        Vector3Int startPos = Check(occupy[m], i, true);
                        Vector3Int EndPos = Check(occupy[m], i, false);
                        tempLine.startPos = startPos;
                        // Both ends lie on one grid row, so Distance is a whole number of steps: a
                        // run of 4 cells gives length 3, a single cell 0.
                        tempLine.length = (int)Vector3Int.Distance(EndPos, startPos);
                        // Line is a struct, so Add stores a copy and later changes to the static
                        // tempLine leave stored lines untouched.
                        edges.Add(tempLine);
                    }
                    else
                    {
                        exit2++;
                    }

                }
            }
            return edges;
        }

        public static BuildingStyleTable table => ResourcesLoader.buildingStyleTable;

        static Vector3 mapsize => MapModule.Instance.MapSize;
        /// <summary>
        /// Shifts quads by half a cell so each is centred on its integer cell coordinate: pos
        /// (2,0,3) spans x 1.5..2.5 and z 2.5..3.5.
        /// </summary>
        static Vector3 offset => new Vector3(-0.5f, 0, -0.5f);

        public static void AddGroundMeshSquare(List<Vector3> v, List<Vector3> n, List<Vector2> uv, List<int> t, Vector3Int pos)
        {
            int vi = v.Count;
            Vector3 p1 = pos + new Vector3(0, 0, 0);
            Vector3 p2 = pos + new Vector3(1, 0, 0);
            Vector3 p3 = pos + new Vector3(1, 0, 1);
            Vector3 p4 = pos + new Vector3(0, 0, 1);

            // Vertex heights are fixed just above 0 whatever pos.y is; GenFloor carries the level
            // as the Height paired with each mesh.
            p1.y = 0.001f;
            p2.y = 0.001f;
            p3.y = 0.001f;
            p4.y = 0.001f;

            v.Add(offset + p1);
            v.Add(offset + p2);
            v.Add(offset + p3);
            v.Add(offset + p4);

            // UVs use the corners before the half-cell shift divided by the map size, so the map
            // spans 0..1: on a map 64 wide, corner x 32 gives u 0.5.
            Vector2 uv1 = new Vector2(p1.x / mapsize.x, p1.z / mapsize.z);
            Vector2 uv2 = new Vector2(p2.x / mapsize.x, p2.z / mapsize.z);
            Vector2 uv3 = new Vector2(p3.x / mapsize.x, p3.z / mapsize.z);
            Vector2 uv4 = new Vector2(p4.x / mapsize.x, p4.z / mapsize.z);

            uv.Add(uv1);
            uv.Add(uv2);
            uv.Add(uv3);
            uv.Add(uv4);

            n.Add(Vector3.up);
            n.Add(Vector3.up);
            n.Add(Vector3.up);
            n.Add(Vector3.up);

            // Triangles (0,2,1) and (0,3,2) split the quad along its p1–p3 diagonal; indices start
            // at vi, the vertex count before this quad, so many quads share one buffer.
            t.Add(vi + 0);
            t.Add(vi + 2);
            t.Add(vi + 1);

            t.Add(vi + 0);
            t.Add(vi + 3);
            t.Add(vi + 2);

            vi += 4;
        }

        /// <summary>
        /// Fills floors with one (Mesh, height) pair per level reached by a cell or by the level
        /// just above a cell.
        /// </summary>
        public static void GenFloor(List<Vector3Int> occupy, List<(Mesh, int Height)> floors)
        {
            HashSet<Vector3Int> allBuildingTile = new HashSet<Vector3Int>();
            Dictionary<int, MeshCahce> meshs = new Dictionary<int, MeshCahce>();

            foreach (var ocp in occupy)
            {
                // HashSet.Add returns false for repeats, so a duplicated cell adds one quad only.
                if (allBuildingTile.Add(ocp))
                {
                    if (!meshs.TryGetValue(ocp.y, out MeshCahce cahce))
                    {
                        // Capacity occupy.Count * 4 leaves room for four vertices per cell on a
                        // level.
                        cahce = new MeshCahce(occupy.Count * 4);
                        meshs[ocp.y] = cahce;
                    }

                    // Cells whose ground ID is 0 get no quad, though their level still gets a
                    // mesh.
                    if (MapModule.Instance.GetGroundID(ocp) != 0)
                    {
                        AddGroundMeshSquare(cahce, ocp);
                    }
                }
            }

            // The second pass caps each column: it adds a quad on the level above a cell unless
            // that cell is itself occupied, placing it in the upper level's mesh.
            foreach (var ocp in occupy)
            {
                var op = ocp + Vector3Int.up;
                if (!allBuildingTile.Contains(op))
                {
                    if (!meshs.TryGetValue(op.y, out MeshCahce cahce))
                    {
                        cahce = new MeshCahce(occupy.Count * 4);
                        meshs[op.y] = cahce;
                    }

                    if (MapModule.Instance.GetGroundID(op) != 0)
                    {
                        AddGroundMeshSquare(cahce, op);
                    }
                }
            }

            floors.ExpansionCapacity(meshs.Count);
            foreach ((var height, var cahce) in meshs)
            {
                var floor = new Mesh();
                floors.Add((floor, height));

                floor.SetVertices(cahce.v);
                floor.SetNormals(cahce.n);
                floor.SetTriangles(cahce.t, 0);
                floor.SetUVs(0, cahce.uv);
            }
        }

        /// <summary>
        /// Parallel buffers for one level's floor; each quad adds four entries to v, n and uv and
        /// six to t.
        /// </summary>
        private class MeshCahce
        {
            public List<Vector3> v;
            public List<Vector3> n;
            public List<Vector2> uv;
            public List<int> t;
            public MeshCahce(int size)
            {
                v = new List<Vector3>(size);
                n = new List<Vector3>(size);
                uv = new List<Vector2>(size);
                t = new List<int>(size);
            }
        }

        private static void AddGroundMeshSquare(MeshCahce meshCahce, Vector3Int point)
        {
            AddGroundMeshSquare(meshCahce.v, meshCahce.n, meshCahce.uv, meshCahce.t, point);
        }
    }
}
