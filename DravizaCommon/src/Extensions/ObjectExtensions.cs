using System.Collections.Generic;

namespace Draviza.Common.Extensions
{
    /// <summary>
    /// Extension methods for any object.
    /// </summary>
    public static class ObjectExtensions
    {
        /// <summary>
        /// Wraps a single item into a new list that holds only this item.
        /// </summary>
        public static List<T> GetList<T>(this T item)
        {
            return new List<T> { item };
        }
    }
}
