using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Draviza.Common.Utils
{
    /// <summary>
    /// Asks of a list which types its items have. "Exact" compares the runtime type; otherwise an
    /// item of a subclass counts too.
    /// </summary>
    public static class ListCompareTools
    {
        public static bool Contains(this IEnumerable list, Type type)
        {
            return CountContains(list, type) > 0;
        }

        public static int CountContains(this IEnumerable list, Type type)
        {
            return list.Cast<object>().Count(type.IsInstanceOfType);
        }

        public static bool ContainsExactly(this IEnumerable list, Type type)
        {
            return list.Cast<object>().Any(item => item != null && item.GetType() == type);
        }

        /// <summary>
        /// Whether the list holds items and each is of one of the types; false for an empty list.
        /// </summary>
        public static bool ContainsOnly(this IEnumerable list, params Type[] types)
        {
            return list.Cast<object>().Any() && list.Cast<object>().All(item => types.Any(type => type.IsInstanceOfType(item)));
        }

        public static bool ContainsOnlyExactType(this IEnumerable list, Type type)
        {
            return list.Cast<object>().All(item => item != null && item.GetType() == type);
        }

        /// <summary>
        /// Whether the list holds the type, a base class of it or an interface it implements.
        /// </summary>
        public static bool ContainsType(this IEnumerable<Type> types, Type type)
        {
            return types.Any(t => t.IsAssignableFrom(type));
        }
    }
}
