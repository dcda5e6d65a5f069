using System;

namespace ProjectSchoolNs.InputNs
{
    /// <summary>
    /// 指定该属性是一个输入按键选择器，通常用来标记 <see cref="string"/> 或者 <see cref="string"/> 数组
    /// </summary>
    public class InputKeySelectorAttribute : Attribute
    {
    }
}
