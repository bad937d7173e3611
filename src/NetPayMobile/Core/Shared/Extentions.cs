/*
 * Reads a list of nullable leave balances by position: index 0 is hours, 1 is days and 2 is weeks.
 */
using System.Collections.Generic;

namespace NetPayMobile.Core.Shared
{
    public static class Extentions
    {
        /// <summary>
        /// Weeks is chosen only when hours and days are both null; otherwise hours beats days. For
        /// example, [5, 2, null] gives "Hours", and all nulls give an empty string.
        /// </summary>
        public static string GetUnit(this IList<decimal?> balances)
        {
            if (balances[0] == null && balances[1] == null && balances[2] != null)
            {
                return "Weeks";
            }
            if (balances[0] != null) return "Hours"; else if (balances[1] != null) return "Days"; else return string.Empty;
        }

        /// <summary>
        /// Uses the same order as GetUnit, returning 0, 1, 2 or null.
        /// </summary>
        public static int? GetUnitId(this IList<decimal?> balances)
        {
            if (balances[0] == null && balances[1] == null && balances[2] != null)
            {
                return 2;
            }
            if (balances[0] != null) return 0; else if (balances[1] != null) return 1; else return null;
        }

        public static decimal? GetWeeksBalance(this IList<decimal?> balances)
        {
            return balances[2];
        }

        public static decimal? GetBalance(this IList<decimal?> balances)
        {
            return balances[0] ?? balances[1];
        }
    }
}
