/*
 * Enumerates the three branded app themes, stored as a byte.
 */
using Android.App;

namespace ObveLia.NetPayMobile.AndroidApp
{
    public enum Theme : byte
    {
        SmartPayroll,
        Netpay,
        EdgePayroll
    };
}
