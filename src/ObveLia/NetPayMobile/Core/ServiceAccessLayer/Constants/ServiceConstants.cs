/*
 * Holds shared service settings: a request timeout, one base API address per environment, and the
 * names of custom request headers.
 */
namespace ObveLia.NetPayMobile.Core.ServiceAccessLayer.Constants
{
    public static class ServiceConstants
    {
        //60 seconds
        public const int TimeoutMs = 60000;

		/// <summary>
		/// Each base address ends in /api with no trailing slash.
		/// </summary>
		public const string ProductionEndPoint = "https://api.payservice.example/api";

        public const string SanityEndPoint = "http://172.28.25.24:90/api";

        public const string PreReleaseEndPoint = "http://172.28.24.159:90/api";

        public const string UATEndPoint = "http://172.28.24.153:90/api";

        public const string XamarinTestCloudEndPoint = "http://xamarin.testenv.example/api";

        public const string LocalDevEndPoint = "http://172.19.128.133:90/api";

        /// <summary>
        /// Only the header names are set here; the values sent under them are not.
        /// </summary>
        public const string DeviceIdHeaderName = "X-DeviceId";

        public const string UsernameHeaderName = "X-Username";

        public const string ApiKeyHeaderName = "X-ApiKey";

        public const string PinHeaderName = "X-Pin";

        public const string NewPinHeaderName = "X-NewPin";

        public const string ThemeHeaderName = "X-Theme";
    }
}
