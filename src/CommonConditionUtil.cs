/// <summary>
/// Returns the condition's message when it implements ICommonConditionMessage and supplies one;
/// otherwise, including on a failed lookup, returns an empty string.
/// </summary>
public static class CommonConditionUtil
{
    public static string GetMessage(this ICommonCondition commonCondition)
    {
        if (commonCondition is ICommonConditionMessage commonConditionMessage)
        {
            if (commonConditionMessage.TryGetMessage(out string message))
            {
                return message;
            }
        }
        return string.Empty;
    }
}
