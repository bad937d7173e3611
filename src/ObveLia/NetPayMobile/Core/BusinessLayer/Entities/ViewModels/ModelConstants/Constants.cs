/*
 * Holds compile-time strings and numbers shared by view models and screens: date formats, dialog
 * texts, button labels, analytics screen names and the origin keys used by the DC date screen.
 * Because they are const, their values are copied into callers at build time, so changing one
 * needs those callers to be rebuilt. Two separate DateFormat values exist, one per class, for
 * machine and display formats.
 */
namespace ObveLia.NetPayMobile.Core.BusinessLayer.Entities.ViewModels.ModelConstants
{
    public static class Constants
    {
        /// <summary>
        /// Four-digit year, then zero-padded two-digit month and day, separated by hyphens; this
        /// differs from UIConstants.DateFormat, which is meant for display.
        /// </summary>
        public const string DateFormat = "yyyy-MM-dd";
    }

    public static class UIConstants
    {
        #region UNPAID EMPLOYEE

        public const string UnpaidEmployeeDialogTitle = "Unpaid Employee";
        public const string UnpaidEmployeeDialogMessage = "Please fill in Days Paid first";

        public const string ClearEmployeeDialogTitle = "Confirm Clear Selection";
        public const string ClearEmployeeDialogMessage = "Are you sure you want to clear the selected rows?";

        public const string SaveUnpaidEmployeeDialogMessage = "Please save the pay packet first";

        public const string ClearPayDialogTitle = "Clear Pay";
        public const string ClearPayDialogMessage = "Are you sure you want to clear pay?";

        public const string NormalPaysTabTitle = "Normal Pays";

        public const string ManualPaysTabTitle = "Manual Pays";

        public const string ManualPayActivityTitle = "Manual Pay Details";

        public const string NormalPayActivityTitle = "Pay Details";

        public const string NoEmployeesSelectedToastMessage = "No employees selected. No pays cleared.";

        public const string OneTouchPaySuccessMessage = "Pay packets have been created.";

        public const string SavePayDetailsButtonText = "Save";

        #endregion

        #region LEAVE

        public const string DefaultLeaveType = "Select a Leave";

        public const string DefaultFromDate = "Select a Date";

        public const string DefaultToDate = "Select a Date";

        /// <summary>
        /// The hours, rate and leave days defaults are empty, so those fields start blank.
        /// </summary>
        public const string DefaultHours = "";

        public const string DefaultRate = "";

        public const string DefaultLeaveDays = "";

        public const string QuantityLabel = "Quantity";

        /// <summary>
        /// Day, abbreviated month name and year; the month name depends on the culture used for
        /// formatting.
        /// </summary>
        public const string DateFormat = "dd MMM yyyy";

        #region EMPTY, ZERO, AND INVALID

        /// <summary>
        /// Same title and message that EditPayActivity writes out as literals for its empty-field
        /// alert.
        /// </summary>
        public const string EmptyFieldDialogTitle = "Empty Field";
        public const string EmptyFieldDialogMessage = "Please ensure that all fields are filled in";

        public const string ZeroHoursFieldDialogTitle = "Invalid Hours";
        public const string ZeroHoursFieldDialogMessage = "Hours must be greater than zero";

        public const string ZeroDaysFieldDialogTitle = "Invalid Leave Days";
        public const string ZeroDaysFieldDialogMessage = "Leave Days must be greater than zero";

        public const string MaxLeaveAmountDialogTitle = "Maximum Amount Exceeded";
        public const string MaxLeaveAmountDialogMessage = "Amount must be less than $10,000,000";

        /// <summary>
        /// Prefix placed before a name to form the dialog title.
        /// </summary>
        public const string ClearLeaveItemDialogTitlePrefix = "Delete ";
        public const string ClearLeaveItemDialogMessage = "Are you sure you want to clear this leave?";

        #endregion

        /// <summary>
        /// Expands leave section from the beginning of the save operation. 
        /// Avoids collapsing and re-expanding leave section. 
        /// </summary>
        public const bool ExpandLeaveSectionOnSave = true;
        public const int PayDetailsLeaveSectionPos = 1;

        #endregion

        #region PIN SETUP

        public const string LoginWithPinDialogMessage = "Log in is faster and easier with a PIN";

        public const string LoginWithPinDialogTitle = "Setup PIN";

        public const string LoginWithPinPositiveButtonText = "Setup PIN";

        public const string LoginWithPinNegativeButtonText = "Maybe later";

        public const string SkipPinSetupButtonText = "SKIP";

        /// <summary>
        /// The \n splits the button label over two lines.
        /// </summary>
        public const string ForgotPinButtonText = "FORGOT\nPIN";

        public const string NavigateToLandingDialogPositiveText = "OK";

        public const string CredentialErrorMessage = "Username and password are required";

        public const string MisMatchedPinErrorMessage = "PINs do not match, please try again.";

        #endregion

        #region Google Analytics

        #region Tracking ID

        public const string GoogleAnalyticsTrackingId = "UA-00000000-0";

        #endregion

        #region Screen Names

        #region Access Screens (Non Authenticated)

        /// <summary>
        /// Prefixes placed before a leave name to form the analytics screen name for edit and add
        /// screens.
        /// </summary>
        public const string GAEditLeaveItemScreenPrefix = "Edit ";
        public const string GANewLeaveItemScreenPrefix = "Add ";
        public const string GAForgotPasswordScreen = "Forgot Password";
        public const string GALoginScreen = "Login";
        public const string GAPinLoginScreen = "Pin Login";
        public const string GASetPinScreen = "Set Pin";
        public const string GAConfirmPinScreen = "Confirm Pin";
        public const string GAConfirmPasswordScreenName = "Confirm Password";

        #endregion

        #region Screens pre-PIN Setup

        /// <summary>
        /// {0} is a composite-format placeholder, so the text must go through string.Format before
        /// it is shown.
        /// </summary>
        public const string AppInfoScreenName = "What is {0}?";

        #endregion

        #region Screens Authenticated

        public const string LeaveItemScreenName = "Leave Item";
        public const string PaymentSummaryScreenName = "Payment Summary";
        public const string InstantBalancesScreenName = "Instant Balances";
        public const string PayGroupsScreenName = "Pay Groups";
        public const string ProcessAndAuthoriseScreenName = "Process and Authorise";
        public const string ChangePinScreenName = "Change PIN";
        public const string SettingsScreenName = "Settings";

        #endregion

        #endregion

        #endregion

        #region Pay Detail Intent Keys

        /// <summary>
        /// These must equal the literal keys EditDcDateActivity compares IntentCameFrom against;
        /// that activity uses literals, not these constants, so changing one side alone breaks the
        /// match.
        /// </summary>
        public const string CameFromEmployeeDetails = "EmployeeDetailsViewModelData";
        public const string CameFromPayGroup = "PayGroupModelData";
        public const string CameFromLeaveDetail = "LeaveDetailModelData";
        public const string CameFromEditPay = "EditPayModelData";
        public const string CameFromEditAmount = "EditAmountModelData";

        #endregion

    }
}
