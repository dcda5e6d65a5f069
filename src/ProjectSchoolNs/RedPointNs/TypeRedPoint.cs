/*
 * A red point that carries only a type. It has three shared instances, for Important, Warning and
 * Prompt, and the private constructor allows no others. TypeId exposes the enum as an int.
 */
using FrameworkNs.RedPointNs;
using System.Runtime.CompilerServices;

namespace ProjectSchoolNs.RedPointNs
{
    public class TypeRedPoint : IRedPoint
    {
        public static readonly TypeRedPoint Important = new TypeRedPoint(RedPointType.Important);
        public static readonly TypeRedPoint Warning = new TypeRedPoint(RedPointType.Warnning);
        public static readonly TypeRedPoint Prompt = new TypeRedPoint(RedPointType.Prompt);

        private RedPointType type;
        public int TypeId => (int)type;
        public RedPointType Type => type;

        private TypeRedPoint(RedPointType redPointType)
        {
            type = redPointType;
        }
    }
}
