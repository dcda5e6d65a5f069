/*
 * Chooses a pivot and an offset for a panel placed at a screen position, so the panel extends away
 * from the nearer screen edges.
 */
using UnityEngine;

public static class dirCecker
{
    /// <summary>
    /// Screen halves are split the same way as in HighlightFrame: 0 or 2 for x, and 6 or 0 for y.
    /// Example on a 1920x1080 screen: (100, 900) gives 0 + 0 = UpperLeft, with pivot (0,1) and
    /// offset (20,-20). (1500, 100) gives 2 + 6 = LowerRight, with pivot (1,0) and offset (-20,20).
    /// Any other value returns zero vectors.
    /// </summary>
    public static (Vector2, Vector2) GetPivotFromPos(Vector3 pos)
    {
        int widthH = pos.x < Screen.width * 0.5f ? 0 :
                     pos.x >= Screen.width * 0.5f ? 2 : 1;
        int widthV = pos.y < Screen.height * 0.5f ? 6 :
                     pos.y >= Screen.height * 0.5f ? 0 : 3;

        switch ((IdentifyArea) (widthH + widthV))
        {
            case IdentifyArea.UpperLeft:
            case IdentifyArea.UpperCenter:
            case IdentifyArea.MiddleLeft:
            case IdentifyArea.MiddleCenter:
                return (new Vector2(0f, 1f), new Vector2(20f, -20f));
            case IdentifyArea.UpperRight:
                return (new Vector2(1f, 1f), new Vector2(-20f, -20f));
            case IdentifyArea.MiddleRight:
                return (new Vector2(1f, 1f), new Vector2(-20f, 0f));
            case IdentifyArea.LowerLeft:
            case IdentifyArea.LowerCenter:
                return (new Vector2(0f, 0f), new Vector2(20f, 20f));
            case IdentifyArea.LowerRight:
                return (new Vector2(1f, 0f), new Vector2(-20f, 20f));
            default:
                return (Vector2.zero, Vector2.zero);
        }
    }

    /// <summary>
    /// Values 0 to 8 number a three-by-three screen grid row by row from the top left.
    /// </summary>
    public enum IdentifyArea
    {
        none =-1,
        UpperLeft,
        UpperCenter,
        UpperRight,
        MiddleLeft,
        MiddleCenter,
        MiddleRight,
        LowerLeft,
        LowerCenter,
        LowerRight,
    }
}
