/*
 * Converts between PaymentUnitType member names and their numeric values.
 */
using System;

namespace NetPayMobile.Core.Shared
{
    public static class PaymentUnitHelper
    {
        /// <summary>
        /// Enum.Parse is case-sensitive here and throws on an unknown name.
        /// </summary>
        public static int PaymentUnitIdFromName(string PaymentUnitName)
        {
            return (int)Enum.Parse(typeof(PaymentUnitType), PaymentUnitName);
        }

        public static string PaymentUnitNameFromId(byte paymentUnit)
        {
            return ((PaymentUnitType)paymentUnit).ToString();
        }
    }
}
