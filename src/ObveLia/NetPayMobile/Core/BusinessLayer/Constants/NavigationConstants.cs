namespace ObveLia.NetPayMobile.Core.BusinessLayer.Constants
{
    /// <summary>
    /// Navigation names as the view models send them.
    /// </summary>
    public static class NavigationConstants
    {
        public const string Landing = "Landing";
        public const string Logout = "Logout";
        public const string ProcessAndAuthorise = "ProcessAndAuthorise";
        public const string PaymentSummary = "PaymentSummary";
        public const string EditDcDate = "EditDcDate";
    }
}
