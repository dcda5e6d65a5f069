/*
 * Static helpers for the four horizontal grid directions and wider sets of direction offsets. Two
 * enums stand for the four directions. The code treats FourDirIndex as an integer 0 to 3 in the
 * order forward, right, back, left that FourDir uses. FourDirAxis follows the order PositiveZ,
 * PositiveX, NegativeZ, NegativeX, which FourDirToIndex3 and FourDirFromIndex3 fix. Turning adds
 * to that index modulo 4, each step being a quarter turn clockwise seen from above, and the
 * conversions to vectors, Euler angles and rotations all keep that same order.
 */
using System;
using System.Runtime.CompilerServices;
using Unity.Mathematics;
using UnityEngine;

namespace Zennerix
{
    public static class DirToolKit
    {
        /// <summary>
        /// isLeft adds 3, one step back in index order, and otherwise adds 1: from 0 (forward) left
        /// gives 3 and right gives 1. dir is expected to be in 0 to 3.
        /// </summary>
        public static int CrossDirInt(int dir, bool isLeft)
        {
            return isLeft ? (dir + 3) % 4 : (dir+1)%4;
        }
        
        /// <summary>
        /// Same quarter turn as CrossDirInt, on the enum.
        /// </summary>
        public static FourDirIndex CrossDir(FourDirIndex dir, bool isLeft)
        {
            return isLeft ? (FourDirIndex)(((int)dir + 3) % 4) : (FourDirIndex)(((int)dir + 1) % 4);
        }
        
        /// <summary>
        /// Anything other than the four axes, such as None, falls back to forward.
        /// </summary>
        public static FourDirIndex ToDirIndex(this FourDirAxis index)
        {
            switch (index)
            {
                case FourDirAxis.PositiveZ:
                    return FourDirIndex.forward;
                case FourDirAxis.PositiveX:
                    return FourDirIndex.right;
                case FourDirAxis.NegativeZ:
                    return FourDirIndex.back;
                case FourDirAxis.NegativeX:
                    return FourDirIndex.left;
                default:
                    return FourDirIndex.forward;
            }
        }
        
        /// <summary>
        /// Goes through FourDirFromIndex3, so it relies on both enums sharing the 0 to 3 order.
        /// </summary>
        public static FourDirAxis ToDirAxis(this FourDirIndex index)
        {
            return FourDirFromIndex3((int)index);
        }
        
        /// <summary>
        /// The int overload of Random.Range excludes its upper bound, so one of the four entries of
        /// fourDirIndex comes back, never None.
        /// </summary>
        public static FourDirAxis RandomDir()
        {
            return fourDirIndex[UnityEngine.Random.Range(0, fourDirIndex.Length)];
        }

        /// <summary>
        /// Wraps any integer into 0 to 3 before indexing FourDir. C# % keeps the sign, so -1 gives
        /// -1 and is lifted to 3 (left), while 5 gives 1 (right).
        /// </summary>
        public static Vector3Int DirVector(this FourDirIndex dir)
        {
            var d=(int)dir%4;
            if (d < 0)
            {
                d += 4;
            }
            return FourDir[d];
        }
        
        /// <summary>
        /// Half turn: 1 (right) becomes 3 (left).
        /// </summary>
        public static int GetOppositeDirIndex(int dir)
        {
            return (dir + 2) % 4;
        }
        
        public static FourDirIndex Opposite(this FourDirIndex dir)
        {
            return (FourDirIndex)(((int)dir + 2) % 4);
        }
        
        /// <summary>
        /// Adds n quarter turns in index order.
        /// </summary>
        public static FourDirIndex Offset(this FourDirIndex dir, int n)
        {
            return (FourDirIndex)(((int)dir + n) % 4);
        }

        /// <summary>
        /// Heading in degrees around Y, 90 per clockwise quarter turn from PositiveZ; None maps to
        /// 0.
        /// </summary>
        public static int FourDirAxistoEulerY(this FourDirAxis dir)
        {
            switch (dir)
            {
                case FourDirAxis.PositiveZ:
                    return 0;
                case FourDirAxis.PositiveX:
                    return 90;
                case FourDirAxis.NegativeZ:
                    return 180;
                case FourDirAxis.NegativeX:
                    return 270;
                default:
                    return 0;
            }
        }
        public static Vector3 FourDirAxis2Euler(this FourDirAxis dir)
        {
            return new Vector3(0,FourDirAxistoEulerY(dir), 0);
        }
        /// <summary>
        /// None and any other value give None.
        /// </summary>
        public static FourDirAxis GetOppositeDirAxis(this FourDirAxis dir)
        {
            switch (dir)
            {
                case FourDirAxis.NegativeZ:
                    return FourDirAxis.PositiveZ;
                case FourDirAxis.NegativeX:
                    return FourDirAxis.PositiveX;
                case FourDirAxis.PositiveZ:
                    return FourDirAxis.NegativeZ;
                case FourDirAxis.PositiveX:
                    return FourDirAxis.NegativeX;
                default:
                    return FourDirAxis.None;
            }
        }
        /// <summary>
        /// In FourDirToIndex3 order, Negative true turns one step clockwise and false one step
        /// back: PositiveZ gives PositiveX or NegativeX.
        /// </summary>
        public static FourDirAxis FourDirOffect(this FourDirAxis dir,bool Negative)
        {
            switch (dir)
            {
                case FourDirAxis.NegativeZ:
                    return Negative?FourDirAxis.NegativeX:FourDirAxis.PositiveX;
                case FourDirAxis.NegativeX:
                    return Negative?FourDirAxis.PositiveZ:FourDirAxis.NegativeZ;
                case FourDirAxis.PositiveZ:
                    return Negative?FourDirAxis.PositiveX:FourDirAxis.NegativeX;
                case FourDirAxis.PositiveX:
                    return Negative?FourDirAxis.NegativeZ:FourDirAxis.PositiveZ;
                default:
                    return FourDirAxis.None;
            }
        }

        /// <summary>
        /// Index order is 0 PositiveZ, 1 PositiveX, 2 NegativeZ, 3 NegativeX; any other value gives
        /// -1.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static int FourDirToIndex3(this FourDirAxis axis)
        {
            switch (axis)
            {
                case FourDirAxis.PositiveZ:
                    return 0;
                case FourDirAxis.PositiveX:
                    return 1;
                case FourDirAxis.NegativeZ:
                    return 2;
                case FourDirAxis.NegativeX:
                    return 3;
                default:
                    return -1;
            }
        }

        /// <summary>
        /// Inverse of FourDirToIndex3; indices outside 0 to 3 give None.
        /// </summary>
        public static FourDirAxis FourDirFromIndex3(int index)
        {
            switch (index)
            {
                case 0:
                    return FourDirAxis.PositiveZ;
                case 1:
                    return FourDirAxis.PositiveX;
                case 2:
                    return FourDirAxis.NegativeZ;
                case 3:
                    return FourDirAxis.NegativeX;
                default:
                    return FourDirAxis.None;
            }
        }

        /// <summary>
        /// Adds the turns of two directions: PositiveX (1) plus NegativeZ (2) is 3, NegativeX.
        /// PositiveZ acts as no turn.
        /// </summary>
        public static FourDirAxis FourDirAdded(FourDirAxis dirA, FourDirAxis dirB)
        {
            return FourDirFromIndex3((FourDirToIndex3(dirA) + FourDirToIndex3(dirB)) % 4);
        }

        /// <summary>
        /// Turns pos around Y by the heading from FourDirAxistoEulerY: for PositiveX, forward
        /// (0,0,1) becomes (1,0,0) and right (1,0,0) becomes (0,0,-1). PositiveZ and any other
        /// value leave pos unchanged.
        /// </summary>
        public static Vector3Int RotateVector3Int(this Vector3Int pos, FourDirAxis dir)
        {
            switch (dir)
            {
                case FourDirAxis.PositiveZ:
                    break;
                case FourDirAxis.PositiveX:
                    return new Vector3Int(pos.z, pos.y, -pos.x);
                case FourDirAxis.NegativeZ:
                    return new Vector3Int(-pos.x, pos.y, -pos.z);
                case FourDirAxis.NegativeX:
                    return new Vector3Int(-pos.z, pos.y, pos.x);
            }

            return pos;
        }

        /// <summary>
        /// Only size is turned and center stays where it was. Components can come out negative,
        /// e.g. size (2,1,3) with PositiveX becomes (3,1,-2).
        /// </summary>
        public static Bounds RotateBounds(Bounds bound, FourDirAxis dir)
        {
            bound.size = RotateVector3(bound.size, dir);
            return bound;
        }

        /// <summary>
        /// Integer counterpart of RotateBounds; position stays, only size is turned, with the same
        /// signs.
        /// </summary>
        public static BoundsInt RotateBoundsInt(BoundsInt bound, FourDirAxis dir)
        {
            bound.size = RotateVector3Int(bound.size, dir);
            return bound;
        }

        public static Vector3 RotateVector3(Vector3 pos, FourDirAxis dir)
        {
            switch (dir)
            {
                case FourDirAxis.PositiveZ:
                    break;
                case FourDirAxis.PositiveX:
                    return new Vector3(pos.z, pos.y, -pos.x);
                case FourDirAxis.NegativeZ:
                    return new Vector3(-pos.x, pos.y, -pos.z);
                case FourDirAxis.NegativeX:
                    return new Vector3(-pos.z, pos.y, pos.x);
            }

            return pos;
        }

        /// <summary>
        /// None and unknown values give zero.
        /// </summary>
        public static Vector3Int DirVector(this FourDirAxis dir)
        {
            switch (dir)
            {
                case FourDirAxis.None:
                    return Vector3Int.zero;
                case FourDirAxis.PositiveZ:
                    return new Vector3Int(0, 0, 1);
                case FourDirAxis.PositiveX:
                    return new Vector3Int(1, 0, 0);
                case FourDirAxis.NegativeZ:
                    return new Vector3Int(0, 0, -1);
                case FourDirAxis.NegativeX:
                    return new Vector3Int(-1, 0, 0);
                    
            }
            return Vector3Int.zero;
        }

        /// <summary>
        /// Same vectors as DirVector, as Unity.Mathematics int3.
        /// </summary>
        public static int3 DirInt(this FourDirAxis dir)
        {
            switch (dir)
            {
                case FourDirAxis.None:
                    return int3.zero;
                case FourDirAxis.PositiveZ:
                    return new int3(0, 0, 1);
                case FourDirAxis.PositiveX:
                    return new int3(1, 0, 0);
                case FourDirAxis.NegativeZ:
                    return new int3(0, 0, -1);
                case FourDirAxis.NegativeX:
                    return new int3(-1, 0, 0);
                    
            }
            return int3.zero;
        }
        
        /// <summary>
        /// Kept in FourDirToIndex3 order, so fourDirIndex[i] equals FourDirFromIndex3(i).
        /// </summary>
        public static readonly FourDirAxis[] fourDirIndex = 
        {
            FourDirAxis.PositiveZ,
            FourDirAxis.PositiveX,
            FourDirAxis.NegativeZ,
            FourDirAxis.NegativeX
        };
        public static readonly System.Collections.Generic.Dictionary<SixDirAxis, Vector3Int> sixDirVector = 
            new System.Collections.Generic.Dictionary<SixDirAxis, Vector3Int>() {
            {SixDirAxis.PositiveX, Vector3Int.right},
            {SixDirAxis.NegativeX , Vector3Int.left},
            {SixDirAxis.PositiveY , Vector3Int.up},
            {SixDirAxis.NegativeY , Vector3Int.down},
            {SixDirAxis.PositiveZ , Vector3Int.forward},
            {SixDirAxis.NegativeZ , Vector3Int.back},
            
            };
        
        /// <summary>
        /// Indexed by FourDirIndex value; see DirVector.
        /// </summary>
        public static readonly Vector3Int[] FourDir = {Vector3Int.forward,Vector3Int.right,
            Vector3Int.back,Vector3Int.left};
        
        /// <summary>
        /// Forward is repeated at the end, so entries i and i+1 for i from 0 to 3 give each pair of
        /// neighbouring directions without a modulo.
        /// </summary>
        public static readonly Vector3Int[] FiveDirLoop = {Vector3Int.forward,Vector3Int.right,
            Vector3Int.back,Vector3Int.left,Vector3Int.forward};
        
        /// <summary>
        /// The four horizontal directions first, in FourDir order, then up and down.
        /// </summary>
        public static readonly Vector3Int[] SixDir = {
            Vector3Int.forward,
            Vector3Int.right,
            Vector3Int.back,
            Vector3Int.left,
            Vector3Int.up,
            Vector3Int.down
        };

        /// <summary>
        /// The four horizontal directions plus down, with no up.
        /// </summary>
        public static readonly Vector3Int[] fiveDir = new[]
        {
            Vector3Int.forward,
            Vector3Int.right,
            Vector3Int.back,
            Vector3Int.left,
            Vector3Int.down,
        };

        /// <summary>
        /// Four straight steps, then the four diagonals; entry i matches EightDirIndex[i].
        /// </summary>
        public static readonly Vector3Int[] PlaneEightDir = new[]
        {
            Vector3Int.forward,
            Vector3Int.right,
            Vector3Int.back,
            Vector3Int.left,
            new Vector3Int(1,0,1),
            new Vector3Int(1,0,-1),
            new Vector3Int(-1,0,1),
            new Vector3Int(-1,0,-1),
        };

        /// <summary>
        /// Parallel to PlaneEightDir: North is forward (+Z), East is right (+X), EastNorth is
        /// (1,0,1), and so on.
        /// </summary>
        public static readonly WorldEightDirAxis[] EightDirIndex = new[]
        {
            WorldEightDirAxis.North,
            WorldEightDirAxis.East,
            WorldEightDirAxis.South,
            WorldEightDirAxis.West,
            WorldEightDirAxis.EastNorth,
            WorldEightDirAxis.SouthEast,
            WorldEightDirAxis.NorthWest,
            WorldEightDirAxis.WestSouth
        };

        /// <summary>
        /// PlaneEightDir's entries with zero in front, so the cell itself comes first and every
        /// other index is one higher than in PlaneEightDir.
        /// </summary>
        public static readonly Vector3Int[] PlaneNineDir = new[]
        {
            Vector3Int.zero,
            Vector3Int.forward,
            Vector3Int.right,
            Vector3Int.back,
            Vector3Int.left,
            new Vector3Int(1,0,1),
            new Vector3Int(1,0,-1),
            new Vector3Int(-1,0,1),
            new Vector3Int(-1,0,-1),
        };

        /// <summary>
        /// The four diagonals, in the same order as the last four entries of PlaneEightDir.
        /// </summary>
        public static readonly Vector3Int[] DiagonalDir = new[]
        {
            new Vector3Int(1,0,1),
            new Vector3Int(1,0,-1),
            new Vector3Int(-1,0,1),
            new Vector3Int(-1,0,-1),
        };
    }
}
