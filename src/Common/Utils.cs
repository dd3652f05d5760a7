using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace AlvoZa.Crm.JavascriptAudit.Common
{
    public static class Utils
    {
        /// <summary>
        /// Extension method to check if the enumerable is null or empty...
        /// </summary>
        /// <typeparam name="T">generic enumerable</typeparam>
        /// <param name="list">enumerable list</param>
        /// <returns>true if empty</returns>
        public static bool IsNullOrEmpty<T>(this IEnumerable<T> list)
        {
            // Count() walks the whole sequence for non-collections; Any() would stop at the first
            // item.
            return list == null || list.Count() == 0;
        }
        /// <summary>
        /// Return a value or Empty value
        /// </summary>
        /// <param name="theString"> string</param>
        /// <returns>the string, or empty when null</returns>
        public static string Norm(this string theString)
        {
            // Null and empty both become string.Empty, so callers never get null back.
            if (!string.IsNullOrEmpty(theString))
                return theString;
            return string.Empty;
        }
    }
}
