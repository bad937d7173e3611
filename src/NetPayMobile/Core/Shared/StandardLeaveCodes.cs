/*
 * Holds leave type codes as string constants and marks a subset of them as Baps leaves.
 */
using System.Collections.Generic;

namespace NetPayMobile.Core.Shared
{
    public static class StandardLeaveCodes
    {
        public const string AnnualLeave = "A";
        public const string SickLeave = "S";
        public const string Lieu = "L";
        public const string LongService = "LS";
        public const string AltPublicHoliday = "AP";
        public const string AnnualLeaveClearancePayment = "CP";
        public const string SickLeaveEarned = "SE";
        public const string LieuEarned = "LE";
        public const string LieuTaken = "LT";
        public const string LongServiceEarned = "LSE";
        public const string AltPublicHolidayEarned = "APE";
        public const string AltPublicHolidayTaken = "APT";
        public const string LeaveWithoutPay = "LWO";
        public const string ParentalLeave = "PL";
        public const string ClearancePayment = "CP";
        public const string AnnualLeaveCashUp = "ALC";
        public const string BereavementLeave = "BR";
        public const string StatutoryHolidayTaken = "SHT";
        public const string SpecialLeave = "OTHER_LEAVE_TYPE";
        /// <summary>
        /// Members are SickLeave, SickLeaveEarned, BereavementLeave, StatutoryHolidayTaken,
        /// AltPublicHolidayEarned and AltPublicHolidayTaken. Annual, lieu and long service codes
        /// are not members. The set uses the default string comparer, so matches are exact and
        /// case-sensitive.
        /// </summary>
        public static readonly HashSet<string> BapsLeaves = new HashSet<string>()
        {
            SickLeave,
            SickLeaveEarned,
            BereavementLeave,
            StatutoryHolidayTaken,
            AltPublicHolidayEarned,
            AltPublicHolidayTaken
        };

        /// <summary>
        /// A null code returns false rather than throwing.
        /// </summary>
        public static bool IsBapsLeave(string leaveCode)
        {
            return BapsLeaves.Contains(leaveCode);
        }
    }
}
