/*
 * DirectionSet packs four direction flags into the low four bits of an int. DirectionCondition
 * states, per direction, whether a flag is required, forbidden or ignored. TileInfo pairs a floor
 * type with one DirectionSet for walls and one for windows. DirectionSet.isMeetCondition compares
 * a set against a condition, direction by direction.
 */
#define enablelog
using UnityEngine;
using CydaLin;
namespace PlaceFinderTools
{
    /// <summary>
    /// 四个方向的状态
    /// </summary>
    public class DirectionSet
    {
        /// <summary>
        /// int, 0~15, 低四位对应NESW. 访问directionValue=0给某个方位赋值
        /// </summary>
        private int m_direction;
        /// <summary>
        /// 方位值，低四位对应NESW(从低到高)。可以直接取值赋值。
        /// </summary>
        public int directionValue
        {
            get
            {
                return m_direction;
            }
            set
            {
                // Values outside 0~15 are refused with a warning and the previous value is kept,
                // so assigning 16 leaves the set unchanged.
                if (value >= 0 && value <= 15)
                {
                    m_direction = value;
                }
                else
                {
                    Debug.LogWarningFormat("尝试为DirectionSet设置0~15以外的数字：{0}，设置无效。", value);
                }
            }
        }
        /// <summary>
        /// 北位方向
        /// </summary>
        public bool north
        {
            get
            {
                // North is bit 0, east bit 1, south bit 2 and west bit 3. So directionValue 5
                // (binary 0101) means north and south are set.
                return m_direction.GetBit(0);
            }
            set
            {
                m_direction = m_direction.SetBit(0, value);
            }
        }
        /// <summary>
        /// 东位方向
        /// </summary>
        public bool east
        {
            get
            {
                return m_direction.GetBit(1);
            }
            set
            {
                m_direction = m_direction.SetBit(1, value);
            }
        }
        /// <summary>
        /// 南位方向
        /// </summary>
        public bool south
        {
            get
            {
                return m_direction.GetBit(2);
            }
            set
            {
                m_direction = m_direction.SetBit(2, value);
            }
        }
        /// <summary>
        /// 西位方向
        /// </summary>
        public bool west
        {
            get
            {
                return m_direction.GetBit(3);
            }
            set
            {
                m_direction = m_direction.SetBit(3, value);
            }
        }

        private int BoolToInt(bool b) {
            return b ? 1 : 0;
        }

        /// <summary>
        /// 方向是否符合条件
        /// </summary>
        /// <returns>方向是否符合条件</returns>
        /// <param name="condition">方向条件</param>
        public bool isMeetCondition(DirectionCondition condition)
        {
            // Each direction matches when its condition is -1 or equals the flag read as 0 or 1.
            // So 0 demands absence, 1 demands presence, and any other value, such as 2, can never
            // match. Example: condition (1,-1,0,-1) passes for directionValue 1 (north only), but
            // fails for 5 because south is set where 0 is required.
            bool n_meetCondition = condition.northCondition == -1 || condition.northCondition == BoolToInt(north);
            bool e_meetCondition = condition.eastCondition == -1 || condition.eastCondition == BoolToInt(east);
            bool s_meetCondition = condition.southCondition == -1 || condition.southCondition == BoolToInt(south);
            bool w_meetCondition = condition.westCondition == -1 || condition.westCondition == BoolToInt(west);
            return n_meetCondition && e_meetCondition && s_meetCondition && w_meetCondition;
        }
    }
    /// <summary>
    /// 格子放置条件config
    /// </summary>
    public class TileConditionConfig
    {
        public enum ConditionType
        {
            /// <summary>
            /// 同一个房间，可以规定长条形等
            /// </summary>
            rectangle,
            /// <summary>
            /// 凹角走廊区
            /// </summary>
            concaveCorner
        }

        /// <summary>
        /// 放置条件
        /// </summary>
        public TileCondition[,] conditions;
    }
    /// <summary>
    /// 格子的放置条件
    /// </summary>
    public class DirectionCondition
    {
        /// <summary>
        /// 对应的条件，-1为任意
        /// </summary>
        public int northCondition = -1;
        /// <summary>
        /// 对应的条件，-1为任意
        /// </summary>
        public int eastCondition = -1;
        /// <summary>
        /// 对应的条件，-1为任意
        /// </summary>
        public int southCondition = -1;
        /// <summary>
        /// 对应的条件，-1为任意
        /// </summary>
        public int westCondition = -1;

        /// <summary>
        /// Each argument follows the field rule: -1 means any, 0 means absent, 1 means present.
        /// </summary>
        public DirectionCondition(int north, int east, int south, int west)
        {
            northCondition = north;
            eastCondition = east;
            southCondition = south;
            westCondition = west;
        }
    }

    /// <summary>
    /// 格子的信息
    /// </summary>
    public class TileInfo
    {
        /// <summary>
        /// 地板
        /// </summary>
        public FloorType floorType;
        /// <summary>
        /// 墙体
        /// </summary>
        public DirectionSet wall;
        /// <summary>
        /// 窗户
        /// </summary>
        public DirectionSet window;

        /// <summary>
        /// Both sets are created here, so they are never null after construction. GetMapState's
        /// nested initializer wall={directionValue=...} assigns into these existing instances and
        /// would throw without them.
        /// </summary>
        public TileInfo()
        {
            wall = new DirectionSet();
            window = new DirectionSet();
        }
    }
}
