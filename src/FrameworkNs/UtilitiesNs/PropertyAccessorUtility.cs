using System;
using System.Reflection;

namespace FrameworkNs.UtilitiesNs
{
    /// <summary>
    /// Reads a value without knowing its type.
    /// </summary>
    public interface IGetter
    {
        object GetObject();
    }

    public static class PropertyAccessorUtility
    {
        private class StaticPropertyGetter : IGetter
        {
            private readonly MethodInfo getMethod;

            public StaticPropertyGetter(MethodInfo getMethod)
            {
                this.getMethod = getMethod;
            }

            public object GetObject()
            {
                return getMethod.Invoke(null, null);
            }
        }

        /// <summary>
        /// A getter of a static property of a simple type (a number, bool, string or enum); null
        /// for any other property.
        /// </summary>
        public static IGetter GetPropertyAccessor(PropertyInfo propertyInfo)
        {
            MethodInfo getMethod = propertyInfo.GetGetMethod(true);
            if (getMethod == null || !getMethod.IsStatic || propertyInfo.GetIndexParameters().Length > 0)
            {
                return null;
            }
            Type type = propertyInfo.PropertyType;
            if (!type.IsPrimitive && !type.IsEnum && type != typeof(string) && type != typeof(decimal))
            {
                return null;
            }
            return new StaticPropertyGetter(getMethod);
        }
    }
}
