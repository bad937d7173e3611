/*
 * Converts hour or day leave amounts to weeks by dividing by the per-week figure.
 */
namespace NetPayMobile.Core.Shared
{
    public static class LeavePeriodHelper
    {
        /// <summary>
        /// A null or zero value on either side returns 0 instead of dividing; for example, 60 hours
        /// at 40 per week gives 1.5.
        /// </summary>
        public static decimal HoursToWeeks(decimal? hours, decimal? HoursPerWeek)
        {
            if (hours == null || hours == 0 || HoursPerWeek == null || HoursPerWeek == 0)
            {
                return 0m;
            }
            return (decimal)(hours / HoursPerWeek);
        }

        public static decimal DaysToWeeks(decimal? days, decimal? DaysPerWeek)
        {
            if (days == null || days == 0 || DaysPerWeek == null || DaysPerWeek == 0)
            {
                return 0m;
            }
            return (decimal)(days / DaysPerWeek);
        }
    }
}
