/*
 * Wall corner classification with explicit values 0 to 3; none, the zero default, means the cell
 * is not a corner.
 */
using ProjectSchoolNs;

namespace Zennerix.Map
{
    public enum CornerState
    {
        [EnumLabel("不是角")]
        none = 0,       // 不是一个转角
        [EnumLabel("墙内角")]
        _in  = 1,       // 是一个内角 
        [EnumLabel("墙外角")]
        _out = 2,       // 是一个外角
        [EnumLabel("非正常转角")]
        _StyleBreak = 3, // 截断转角 但是生成器认为是一个转角
    }
}
