namespace ProjectSchoolNs.UINs
{
    /// <summary>
    /// Prompt tips shown beside a UI element; the two enums tell on which side of it they sit.
    /// </summary>
    public class PromptInfoTips
    {
        public enum EViewAushHorizonalPos
        {
            Right,
        }

        public enum EViewAushVerticalPos
        {
            MidLine,
        }
    }
}
