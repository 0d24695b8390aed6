using System;
using System.Collections.Generic;
using System.Linq;
using Draviza.Common.Utils;

namespace Draviza.Piro.Domain
{
    public static class ListHelper
    {
        /// <summary>
        /// Non generic method to return a List of ModelBase for a ModelBase object.
        /// </summary>
        /// <param name="mb">Object ModelBase</param>
        /// <returns>List of ModelBase</returns>
        public static List<ModelBase> GetList(this ModelBase mb)
        {
            return new List<ModelBase> { mb };
        }

        /// <summary>
        /// Non generic method to cast T_FROM to T_TO list. This only works for upcasting
        /// because T_FROM must be a subtype of T_TO.
        /// </summary>
        /// <typeparam name="T_FROM"></typeparam>
        /// <typeparam name="T_TO"></typeparam>
        /// <param name="listToCopyFrom"></param>
        /// <param name="listToCopyTo"></param>
        /// <returns></returns>
        public static List<T_TO> CastList<T_FROM, T_TO>(this List<T_FROM> listToCopyFrom, List<T_TO> listToCopyTo)
            where T_FROM : T_TO
        {
            foreach (T_FROM realizedType in listToCopyFrom)
            {
                listToCopyTo.Add((T_TO)realizedType);
            }
            return listToCopyTo;
        }

        public static List<T> GetList<T>(ModelBase mb) where T : ModelBase
        {
            return new List<T> { mb as T };
        }

        public static List<T> GetList<T>(this IEnumerable<ModelBase> mbs) where T : ModelBase
        {
            List<T> returnList = new List<T>();

            foreach (ModelBase mb in mbs)
            {
                returnList.Add(mb as T);
            }

            return returnList;
        }

        /// <summary>
        /// Returns the next item, or the previous one when the selected item is last. Returns null
        /// for a single-item list. The list must not be empty.
        /// </summary>
        public static T SelectedIndexOfNextItemInList<T>(this List<T> listOfObjects, T selectedObject) where T : ModelBase
        {
            if (listOfObjects.Count == 1) return null;

            int index = listOfObjects.IndexOf(selectedObject);

            // An item not in the list gives an index of -1, so the first item is returned.
            if (index == listOfObjects.Count - 1)
            {
                return listOfObjects[index - 1];
            }
            else
            {
                return listOfObjects[index + 1];
            }
        }

        /// <summary>
        /// Remove all elements of type <paramref name="typeToRemove"/> from <paramref name="list"/>.
        /// </summary>
        /// <typeparam name="T">A derivation from <see cref="ModelBase"/>.</typeparam>
        /// <param name="list">The input list.</param>
        /// <param name="typeToRemove">The type of the elements which should be removed.</param>
        public static void RemoveTypeFromList<T>(List<T> list, Type typeToRemove) where T : ModelBase
        {
            int i = 0;
            // Matches exact types only, not subclasses. The index stays put after a removal
            // because the following items shift down.
            while (ListCompareTools.Contains((System.Collections.IEnumerable)list, typeToRemove))
            {
                T eventBase = list[i];
                if (eventBase.GetType() == typeToRemove)
                {
                    list.RemoveAt(i);
                } else {
                    i++;
                }
            }
        }
    }
}
