/*
 * Converts direction enum values into unit offsets on a 2D integer grid. Two static lookup tables
 * list the neighbours in rotation order, starting from +x. Each converter switches on the enum and
 * returns the table entry at a fixed index, so the table order and the switch indices must change
 * together. Any value outside the handled cases yields (0,0).
 */
using UnityEngine;

namespace Zennerix
{
    public static class GridTools
    {
        /// <summary>
        /// The arrays are public and mutable, and the converters return their elements, so writing
        /// into them changes every later conversion.
        /// </summary>
        public static Vector2Int[] FourDirGridOffset = new Vector2Int[]{
            new Vector2Int(1, 0),
            new Vector2Int(0, 1),
            new Vector2Int(-1, 0),
            new Vector2Int(0, -1)
        };
        /// <summary>
        /// Even indices hold the four axis steps and odd indices hold the diagonals between them,
        /// so index i+1 lies between i and i+2.
        /// </summary>
        public static Vector2Int[] EightDirGridOffset = new Vector2Int[]{
            new Vector2Int(1, 0),
            new Vector2Int(1, 1),
            new Vector2Int(0, 1),
            new Vector2Int(-1, 1),
            new Vector2Int(-1, 0),
            new Vector2Int(-1, -1),
            new Vector2Int(0, -1),
            new Vector2Int(1, -1)
        };
    
        /// <summary>
        /// This order does not match FourDirGridOffset. Index 0 here is NegativeX, while
        /// FourDirGridOffset[0] is (1,0), so the two arrays must not be indexed together.
        /// </summary>
        public static FourDirAxis[] FourDirList = new FourDirAxis[] {
            FourDirAxis.NegativeX,
            FourDirAxis.NegativeZ,
            FourDirAxis.PositiveX,
            FourDirAxis.PositiveZ
        };
        /// <summary>
        /// 四个基础网格使用
        /// </summary>
        public static Vector2Int FourDirToGridOffect(FourDirAxis dir)
        {
            switch (dir)
            {
                case FourDirAxis.PositiveX:
                    return FourDirGridOffset[0];
                case FourDirAxis.PositiveZ:
                    return FourDirGridOffset[1];
                case FourDirAxis.NegativeX:
                    return FourDirGridOffset[2];
                case FourDirAxis.NegativeZ:
                    return FourDirGridOffset[3];
            }
            // Reached for any enum value not listed above, returning the zero offset (0,0).
            return new Vector2Int();
        }
    
        public static Vector2Int WorldEightDirToGridOffect(WorldEightDirAxis dir)
        {
            switch (dir)
            {
                // North maps to (0,1), so the grid's second component grows northward. EastNorth,
                // for example, gives (1,1).
                case WorldEightDirAxis.East:
                    return EightDirGridOffset[0];
                case WorldEightDirAxis.EastNorth:
                    return EightDirGridOffset[1];
                case WorldEightDirAxis.North:
                    return EightDirGridOffset[2];
                case WorldEightDirAxis.NorthWest:
                    return EightDirGridOffset[3];
                case WorldEightDirAxis.West:
                    return EightDirGridOffset[4];
                case WorldEightDirAxis.WestSouth:
                    return EightDirGridOffset[5];
                case WorldEightDirAxis.South:
                    return EightDirGridOffset[6];
                case WorldEightDirAxis.SouthEast:
                    return EightDirGridOffset[7];
            }
            return new Vector2Int();
        }
    }
}
