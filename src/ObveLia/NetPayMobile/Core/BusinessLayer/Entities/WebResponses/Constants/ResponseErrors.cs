/*
 * Fixed message texts for server, connection, login and PIN errors.
 */
namespace ObveLia.NetPayMobile.Core.BusinessLayer.Entities.WebResponses.Constants
{
    public static class ResponseErrors
    {
        public const string AwaitingAuthorisationError = "The Pay Group has been processed, awaiting authorisation.";
        public const string InternalServerError = "Oops! Sorry! Something went wrong. Please try again or contact your payroll helpdesk if error persists.";
        /// <summary>
        /// Short lowercase phrases, unlike the full sentences around them.
        /// </summary>
        public const string LoginAttemptExceeded = "login attempt exceeded";
        public const string TokenExpired = "token expired";
        public const string NetPayConnectionError = "There is a problem connecting to NetPay, please try again.";
        public const string GenericErrorMessage = "There is a problem with the connection, please try again.";
        public const string ServiceUnavailableError = "There is a problem connecting to NetPay, please check your internet connection and try again.";
        public const string PinAttemptsExceededError = "You have exceeded the maximum number of PIN attempts. Please enter your password.";
    }
}
