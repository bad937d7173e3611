/*
 * Enumerates three time units, hours, days and weeks, for counting payments.
 */
namespace NetPayMobile.Core.Shared
{
    public enum PaymentUnitType
    {
        Hours,
        Days,
        Weeks
    }
}
