/*
 * Builds the wall outline of a room from its occupied grid cells. GeneratorWallBound puts the
 * cells into pointSet and visits each cell's four faces. A face whose neighbor is off the map or
 * outside the room becomes a wall. That wall is grown sideways along the same face into one
 * straight WallLine, followed by a length-1 corner piece at its start. Per-cell, per-direction bit
 * flags mark faces already handled, so each wall run is emitted once. The flags persist between
 * calls and are cleared through changedPoints when each run starts.
 */
using System;
using System.Collections.Generic;
using FrameworkNs;
using FrameworkNs.PoolNs;
using FrameworkNs.UtilitiesNs;
using Zennerix;
using Zennerix.Map;
using Sirenix.OdinInspector;
using UnityEngine;
using CydaLin;

namespace ProjectSchoolNs.WorldNs
{
    //右手边为对比的墙的方向  右手法则  方向为from到to

    #region 墙体结构

    public class WallBound
    {
        
        public void addWall(WallLine wallLine)
        {
            Parts.Add(wallLine);
        }

        public void addWall(Vector3Int _stratPoint, FourDirAxis _dir, int _length,int buildingStyleID)
        {
            Parts.Add(new WallLine(_stratPoint, _dir, _length, WallState.wall,buildingStyleID));
        }
        
        public void addCross(WallLine wallCross)
        {
            Parts.Add(wallCross);
        }
        
        public void addCross(Vector3Int _stratPoint, FourDirAxis _dir,WallState state,int buildingStyleID)
        {
            Parts.Add(new WallLine(_stratPoint, _dir, 1,state,buildingStyleID));
        }
        /// <summary>
        /// Holds both wall runs and corner pieces; a corner is a WallLine of length 1 that is told
        /// apart by its state.
        /// </summary>
        public List<WallLine> Parts = new List<WallLine>();

        public HashSet<int> floor = new HashSet<int>();
    }

    public class WallLine
    {
        public Vector3Int StartPoint;
        public FourDirAxis dir;
        public WallState state;
        public int length;
        /// <summary>
        /// Copied from StartPoint.y in the constructor and not updated if StartPoint is moved
        /// later.
        /// </summary>
        public int floor;
        public int buildingStyleID;
        //顶部边缘属性
        public bool  EdgeTop = false;
        //底部边缘属性
        public bool EdgeDown = false;
        //地面边缘属性
        public bool EdgeGround = false;

        public WallLine(Vector3Int startPoint, FourDirAxis dir, int length, WallState state, int buildingStyleID)
        {
            this.StartPoint = startPoint;
            this.dir = dir;
            this.length = length;
            this.floor = StartPoint.y;
            this.state = state;
            this.buildingStyleID = buildingStyleID;
        }
    }
    #endregion

    #region generator
    
    /// <summary>
    /// 房间的墙体生成器，可以反复调用
    /// </summary>
    public class RoomGenerator
    {
        #region member

        /// <summary>
        /// One sbyte per map cell; bit FourDirToIndex3() of a cell is set once that face has been
        /// checked in the current generation.
        /// </summary>
        private sbyte[,,] checkFlag = null;
        /// <summary>
        /// Cells whose flags were set, so the next run can clear just those cells instead of the
        /// whole array.
        /// </summary>
        private readonly HashSet<Vector3Int> changedPoints = null;
        private readonly HashSet<Vector3Int> pointSet = null;

        #endregion

        #region construct
        
        public RoomGenerator(Vector3Int mapSize)
        {
            checkFlag = new sbyte[mapSize.x,mapSize.y,mapSize.z];

            // Capacity covers every map cell, so neither set has to grow during a run; for
            // example, a 64x4x64 map preallocates 16384 slots for each.
            int maxCapacity = mapSize.x * mapSize.y * mapSize.z;

            this.changedPoints = new HashSet<Vector3Int>(maxCapacity);
            this.pointSet = new HashSet<Vector3Int>(maxCapacity);
        }

        #endregion

        #region internal method

        private void InitCheckFlag()
        {
            if (this.changedPoints.Count <= 0)
                return;

            foreach (var point in this.changedPoints)
                checkFlag[point.x, point.y, point.z] = 0;

            this.changedPoints.Clear();
        }

        private void SetCheckFlag(Vector3Int point, int bit)
        {
            var oldData = checkFlag[point.x, point.y, point.z];
            var newData = oldData.SetBit1(bit);

            if (newData != 0)
                changedPoints.Add(point);

            checkFlag[point.x, point.y, point.z] = newData;
        }
        
        #endregion
        
        public WallBound GeneratorWallBound(Area room)
        {
            // Must run first, or flags left from the previous room would make faces look already
            // checked and walls would be dropped.
            InitCheckFlag();
            WallBound resultBound = new WallBound();
            
            using (var scope = CollectionPool.GetCollectionScope(out List<Vector3Int> posList))
            {
                room.GetTotalOccupy(posList);
                pointSet.Clear();
                foreach (var point in posList)
                {
                    pointSet.Add(point);
                    resultBound.floor.Add(point.y);
                }
                if (posList.Count == 0)
                {
                    return resultBound;
                }
                foreach (var point in pointSet)
                {
                    //检查四面墙
                    CheckBound(resultBound, point, FourDirAxis.PositiveZ);
                    CheckBound(resultBound, point, FourDirAxis.NegativeZ);
                    CheckBound(resultBound, point, FourDirAxis.PositiveX);
                    CheckBound(resultBound, point, FourDirAxis.NegativeX);
                }

            }

            return resultBound;
        }

        private void CheckBound(WallBound wallbound,  Vector3Int pos, FourDirAxis dir)
        {
            //检查该面是否存在或者检查过
            if (checkFlag[pos.x, pos.y, pos.z].GetBit(dir.FourDirToIndex3()))
                return;
            //标记检查
            SetCheckFlag(pos,  dir.FourDirToIndex3());

            // The neighbor across this face; a wall exists when it is off the map or not part of
            // the room.
            var checkPos = pos + dir.DirVector();
            
            //如果越界或者检查的的地方为空
            if (!Module<MapModule>.Instance.CheckPointInMap(checkPos.x, checkPos.y, checkPos.z) || !pointSet.Contains(checkPos))
            {
                //存在墙
                WallLine tempWallLine = new WallLine(pos, dir.FourDirOffect(false), 1,WallState.wall,0);
                
                //继续检查左会有墙
                ContinueCheckLeft( pos + dir.FourDirOffect(true).DirVector(), dir, tempWallLine);
                
                //继续检查右侧是否有墙
                ContinueCheckRight( pos + dir.FourDirOffect(false).DirVector(), dir, tempWallLine);
                
                //将一条线段的墙体存储
                wallbound.addWall(tempWallLine);
                
                //根据墙的起始点进行检查角落添加角落墙
                var tempCheckPos = tempWallLine.StartPoint + dir.FourDirOffect(true).DirVector();

                // The corner type depends on the cell just past the wall's start on the left side.
                // Example: for a row A,B,C with open space in front, first checked at B, the wall
                // grows left to A and right to C, giving a length-3 wall starting at A; the cell
                // beyond A is empty, so the corner is exteriorCorner.
                var state = WallState.interiorCorner;
                
                if (!Module<MapModule>.Instance.CheckPointInMap(tempCheckPos.x, tempCheckPos.y, tempCheckPos.z) || !pointSet.Contains(tempCheckPos))
                    state = WallState.exteriorCorner;
                    
                wallbound.addCross(tempWallLine.StartPoint, dir, state,0);
            }
        }
        //递归查询当前面的左边墙
        private void ContinueCheckLeft(Vector3Int pos, FourDirAxis dir, WallLine tempWallLine)
        {
            //点不在地图内时直接跳过检查
            if(!Module<MapModule>.Instance.CheckPointInMap(pos.x, pos.y, pos.z))
                return;

            // Marks this cell's face as handled, so the outer loop does not start a second,
            // overlapping wall from it.
            SetCheckFlag(pos, dir.FourDirToIndex3());

            var checkPos = pos + dir.DirVector();
            if(!pointSet.Contains(pos))
                return;
            //检查相邻点是否在房间外
            if (!Module<MapModule>.Instance.CheckPointInMap(checkPos.x,checkPos.y,checkPos.z) ||!pointSet.Contains(checkPos))
            {
                //墙的起始位置向预检查点移动
                tempWallLine.StartPoint+=dir.FourDirOffect(true).DirVector();
                // Growing left moves the start one cell left and lengthens the run, so StartPoint
                // stays at the leftmost cell.
                tempWallLine.length++;

                // Recursion stops at the first cell that is off the map, outside the room, or has
                // a room neighbor in front; its depth grows with the wall length.
                ContinueCheckLeft(pos+ dir.FourDirOffect(true).DirVector(), dir, tempWallLine);
            }
        }
        //递归查询当前面的右边墙
        private void ContinueCheckRight(Vector3Int pos, FourDirAxis dir, WallLine tempWallLine)
        {
            if(!Module<MapModule>.Instance.CheckPointInMap(pos.x, pos.y, pos.z))
                return;
        
            SetCheckFlag(pos, dir.FourDirToIndex3());
            
            var checkPos = pos+ dir.DirVector();
            if(!pointSet.Contains(pos))
                return;
            //检查相邻点是否在房间外
            if (!Module<MapModule>.Instance.CheckPointInMap(checkPos.x,checkPos.y,checkPos.z) ||!pointSet.Contains(checkPos))
            {
                // Growing right keeps the start fixed and only lengthens the run.
                tempWallLine.length++;

                ContinueCheckRight(pos+ dir.FourDirOffect(false).DirVector(), dir, tempWallLine);
            }
        }

    }
    #endregion
    

}
