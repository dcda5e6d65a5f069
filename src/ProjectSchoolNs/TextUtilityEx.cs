/*
 * Lets any string call TextProcess directly; the call forwards the string and the optional dynamic
 * property to TextUtility.TextProcess.
 */
namespace ProjectSchoolNs
{
    public static class TextUtilityEx
    {
        /// <summary>
        /// 处理字符串的扩展写法，同 TextUtility.TextProcess
        /// </summary>
        public static string TextProcess(this string data, Zennerix.Common.DynamicPorperty dynamicPorperty = null)
        {
            return TextUtility.TextProcess(data, dynamicPorperty);
        }
    }
}
