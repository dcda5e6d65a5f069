/*
 * Named UI layers that a panel context can report, plus a Custom option.
 */
namespace ProjectSchoolNs.UINs
{
    public enum UILayer
    {
        SceneUI,

        BGUI,

        MiddleUI,

        FrontUI,

        TopUI,

        SoftmessageUI,

        UIRoot,

        SoftmessageUIV2 ,
        
        Custom
    }
}
