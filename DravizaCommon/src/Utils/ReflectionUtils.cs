using System;

namespace Draviza.Common.Utils
{
    public static class ReflectionUtils
    {
        /// <summary>
        /// True where <paramref name="type"/> is <paramref name="baseType"/> or derives from it.
        /// </summary>
        public static bool IsSubClass(Type type, Type baseType)
        {
            return type == baseType || type.IsSubclassOf(baseType);
        }
    }
}
