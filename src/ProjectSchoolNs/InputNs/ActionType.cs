/*
 * Input action ids grouped in blocks: 1000 back, 1500 view and floor control, 2000 time speed,
 * 2500 object editing, 3000 course, 3500 bag and interact. Values are explicit, so reordering
 * lines leaves them unchanged, and a new entry should take an unused id in its block.
 */
namespace ProjectSchoolNs.InputNs
{

    public enum ActionType
    {
        Back = 1000,
        MoveView = 1500,
        RotateViewLeft = 1501,
        RotateViewRight = 1502,
        FloorUp = 1503,
        FloorDown = 1504,
        ChangeWall = 1505,

        SwitchTimeMode = 2000,
        TimeSpeed1 = 2001,
        TimeSpeed2 = 2002,
        TimeSpeed4 = 2003,

        RemoveObject = 2500,
        BatchRemoveObject = 2501,
        RotateObjectLeft = 2502,
        RotateObjectRight = 2503,
        SwitchBuildMode=2504,

        CopyCourse = 3000,
        CancelCourse = 3001,

        OpenBag = 3500,
        Interact=3501,
    }
}
