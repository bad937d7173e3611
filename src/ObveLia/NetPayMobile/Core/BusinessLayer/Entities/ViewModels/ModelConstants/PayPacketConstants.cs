/*
 * Shared constants for pay packets and their editing screens. They cover the culture name, the API
 * date pattern, leave and heading labels, and single-letter pay frequency codes. They also hold
 * the keys used to pass values between view models, sentinel item ids, and the upper limits for
 * numeric input.
 */
namespace ObveLia.NetPayMobile.Core.BusinessLayer.Entities.ViewModels.ModelConstants
{
	public static class PayPacketConstants
	{
		public const string CultureInfo = "en-NZ";
		public const string PayPeriod = "PayPeriod";
		public const string PayGroupId = "PayGroupId";
		public const string PayPacketId = "PayPacketId";
		public const string IsManualPay = "IsManualPay";
		/// <summary>
		/// Custom pattern with a quoted literal T, 24-hour hours, and no fractional seconds or
		/// time-zone offset.
		/// </summary>
		public const string ApiDateFormat = "yyyy-MM-dd'T'HH:mm:ss";

		public const string AnnualCashUpName = "Annual Leave Cash Up";
		public const string AnnualLeaveName = "Annual Leave";
		public const string ParentalLeaveName = "Parental Leave";
		public const string AnnualClearanceName = "Annual Leave Clearance Payment";

		/// <summary>
		/// Leave-type label compared as literal text, including the percentage and parentheses.
		/// </summary>
		public const string PayAsYouGoLeaveEntitilementLeaveType = "8.00% Leave Entitlement (Pay as you go)";

		/// <summary>
		/// Sentinel ids: -1 for a new leave item and 0 for a non-leave item, so the two never
		/// collide with each other.
		/// </summary>
		public const int NewLeaveItemId = -1;
		public const int NonLeaveItemId = 0;
		public const int LowerEditLimit = 0;

		public const string EarningHint = "Earned";
		public const string TakenHint = "Taken";

		/// <summary>
		/// Single-letter pay frequency codes: W for weekly, M for monthly, F for fortnightly.
		/// </summary>
		public const string WeeklyPay = "W";
		public const string MonthlyPay = "M";
		public const string FortnightlyPay = "F";

		public const string DaysPaidFieldName = "Days Paid";
		public const string SalaryFieldName = "Salary";

		public const string AllowancesHeading = "Allowances";
		public const string DeductionsHeading = "Deductions";
		public const string NetPayHeading = "Net Pay";
		public const string NormalPayTypeHeading = "Normal Pay";
		public const string ManualPayTypeHeading = "Manual Pay";
		public const string OneOffPaymentsHeading = "One Off Payments";
		public const string LeaveItemHeading = "Leave";
		public const string AddLeaveSectionTitle = "Add Leave Item";

		public const string PaymentsPayType = "Payments";
		public const string OneOffPaymentsPayType = "OneOffPayments";
		public const string LeavePayType = "Leaves";

		// these are shared across multiple platforme. Thus where these const strings are in the constants is rather odd.
		public const string PasswordKey = "Password";
		/// <summary>
		/// PinKey and PasswordKey above name the two entries of the dictionary that
		/// SetPinViewModel.Navigate passes to ConfirmPin.
		/// </summary>
		public const string PinKey = "Pin";

		public const string EditItemNameKey = "EditItemName";
		public const string EditAmountKey = "EditAmount";
		public const string EditQuantityKey = "EditQuantity";
		public const string IsQuantityEditableKey = "QuantityEditable";
		public const string EditRateKey = "EditRate";
		public const string FieldToEditNameKey = "FieldToEditName";
		public const string HeadingNameKey = "HeadingName";
		public const string PayTypeKey = "PayType";
		public const string PayFrequencyKey = "PayFrequency";
		public const string DaysPerWeekKey = "DaysPerWeek";
		public const string HoursPerDayKey = "HoursPerDay";
		public const string EmployeeIdKey = "EmployeeId";
		public const string EmployeeNameKey = "EmployeeName";
		public const string IsNewLeaveItemKey = "IsNewLeaveItem";
		public const string IsAllowanceKey = "IsAllowance";

		public const string LeaveIdKey = "LeaveId";
		public const string LeaveTypeKey = "LeaveType";

		public const string ReadOnlyHint = "R";

		public const string DcDate = "DcDate";

		public const string PaymentUnit = "PaymentUnit";

		// limits
		public static readonly decimal MaxLeaveAmount = 9999999.99m;

		/// <summary>
		/// These limits are static readonly rather than const, so other assemblies read the value
		/// at run time instead of copying it when they compile. Here 999.99 allows three integer
		/// digits and two decimals.
		/// </summary>
		public static readonly decimal GeneralHoursLimit = 999.99m;
		public static readonly decimal GeneralRateLimit = 999999.99m;

		// allowance
		public static readonly decimal AllowancesQuantityLimit = 9999999.9999m;
		/// <summary>
		/// Allowance rates allow four decimal places, while general and leave rates stop at two.
		/// </summary>
		public static readonly decimal AllowancesRateLimit = 9999999.9999m;

		// ordinary
		public static readonly decimal DaysPaidLimit = 99.99m;

		// leave
		public static readonly decimal LeaveRateLimit = 9999999.99m;
		/// <summary>
		/// Leave hours are capped at 999.99, and leave days and weeks at 99.99.
		/// </summary>
		public static readonly decimal LeaveHoursLimit = 999.99m;
		public static readonly decimal LeaveDaysLimit = 99.99m;
		public static readonly decimal LeaveWeeksLimit = 99.99m;
	}
}
