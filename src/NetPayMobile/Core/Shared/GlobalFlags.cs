/*
 * Process-wide switch, off by default, that any code can set.
 */
namespace NetPayMobile.Core.Shared
{
    public static class GlobalFlags
    {
        public static bool UseLeaveInWeeks { get; set; } = false;
    }
}
