/*
 * Shared base for REST services. Static settings choose the server, hold the session token and a
 * per-install device id. Helpers build a RestClient and add the headers each request needs.
 * Setting Environment chooses BaseUrl, and the first service constructed picks Production if
 * nothing was chosen. The DeviceId is created once and kept in the preference store.
 */
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using ObveLia.NetPayMobile.Core.DataAccessLayer.Contracts;
using RestSharp;
using System;
using ObveLia.NetPayMobile.Core.DataAccessLayer;
using Cirrious.CrossCore;
using ObveLia.NetPayMobile.Core.ServiceAccessLayer.Constants;

namespace ObveLia.NetPayMobile.Core.ServiceAccessLayer
{
    public abstract class BaseService
    {
        private static Environments _environment;
        private static string _deviceId;

        public BaseService()
        {
            // Production is the default until an environment has been chosen.
            if (BaseUrl == null)
            {
                Environment = Environments.Production; // use production as default
            }
        }

        public enum Environments
        {
            Production,
            Dev,
            UAT,
            UATProd,
            XamarinTestCloud
        }

        /// <summary>
        /// Static, so changing it moves every service to the new server; only Production and Dev
        /// are handled, and any other value throws after _environment has already been updated.
        /// </summary>
        public static Environments Environment
        {
            get { return _environment; }
            set
            {
                _environment = value;
                // Resets any custom certificate check on the process-wide ServicePointManager
                // before the new URL is set.
                ServicePointManager.ServerCertificateValidationCallback = null;
                switch (_environment)
                {
                    case Environments.Production:
                        BaseUrl = "https://api.payroll-service.example/api";
                        break;
                    case Environments.Dev:
                        BaseUrl = string.Empty;
                        break;
                    default:
                        throw new Exception("Unknown environment, please configure new environment in BaseService.cs");
                }
            }
        }

        public static string BaseUrl { get; set; }

        public static string SessionToken { get; set; }

        public static string DeviceId
        {
            get
            {
                // Resolved lazily through the Mvx container and cached. A stored id that is
                // missing or equal to Guid.Empty is replaced with a new GUID and saved, so the
                // same id is sent on later runs.
                if (_deviceId == null)
                {
                    var preferenceStore = Mvx.Resolve<IPreferenceStore>();
                    var deviceId = preferenceStore.GetDevicePreference(PreferenceStoreKey.DeviceId);

                    if (deviceId == null || deviceId == Guid.Empty.ToString())
                    {
                        deviceId = Guid.NewGuid().ToString();
                        preferenceStore.SaveDevicePreference(PreferenceStoreKey.DeviceId, deviceId);
                    }

                    _deviceId = deviceId;
                }
                return _deviceId;
            }
        }

        /// <summary>
        /// Builds a new client on each call, using the BaseUrl current at that moment and the
        /// shared timeout.
        /// </summary>
        protected RestClient GetRestClient()
        {
            return new RestClient()
            {
                BaseUrl = new Uri(BaseUrl),
                Timeout = ServiceConstants.TimeoutMs
            };
        }

        protected void AddDeviceIdHeaderToRequest(RestRequest request)
        {
            request.AddHeader("X-DeviceId", DeviceId);
        }

        protected void AddThemeHeaderToRequest(RestRequest request)
        {
            request.AddHeader("X-Theme", "SMART");
        }

        /// <summary>
        /// Sends the device id, the username and SessionToken as X-ApiKey; after a failed login
        /// SessionToken is null.
        /// </summary>
        protected void AddActiveSessionRequestHeaders(RestRequest request, string username)
        {
            AddDeviceIdHeaderToRequest(request);
            request.AddHeader("X-Username", username);
            request.AddHeader("X-ApiKey", SessionToken);
        }
    }
}
