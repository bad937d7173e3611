/*
 * Forwards pay group requests to IPayGroupsService, adding the username of the last logged-in user
 * from the preference store to each call. Every method reads that username afresh and returns the
 * service's RestSharp response unchanged, so the caller must check statuses and errors. The
 * session token is added by the service layer, not here.
 */
using ObveLia.NetPayMobile.Core.BusinessLayer.Entities.WebResponses;
using ObveLia.NetPayMobile.Core.BusinessLayer.Managers.Contracts;
using ObveLia.NetPayMobile.Core.DataAccessLayer;
using ObveLia.NetPayMobile.Core.ServiceAccessLayer.Contracts;
using RestSharp;
using System.Threading.Tasks;

namespace ObveLia.NetPayMobile.Core.BusinessLayer.Managers
{
    public class PayGroupsManager : BaseManager, IPayGroupsManager
    {
        IPayGroupsService _payGroupsService;
        public PayGroupsManager(IPayGroupsService payGroupsService,
            DataAccessLayer.Contracts.IPreferenceStore preferenceStore)
        {
            _payGroupsService = payGroupsService;
            _preferenceStore = preferenceStore;
        }

        public async Task<IRestResponse<PayGroupsResponse>> RetrievePayGroups()
        {
            // If no password login has saved a username yet, the null value is forwarded as is.
            string username = _preferenceStore.GetDevicePreference(PreferenceStoreKey.LastLoggedInUsername);
            return await _payGroupsService.GetRetrievePayGroups(username);
        }

        /// <summary>
        /// payGroupId is passed on; the service appends it to the request path.
        /// </summary>
        public async  Task<IRestResponse<PayGroupsResponse>> RetrieveLast5Payments(string payGroupId)
        {
            string username = _preferenceStore.GetDevicePreference(PreferenceStoreKey.LastLoggedInUsername);
            return await _payGroupsService.GetRetrieveLast5Payments(username, payGroupId);
        }

        public async Task<IRestResponse<PayGroupsResponse>> RetrievePayrun(string payGroupId, string payPeriod)
        {
            string username = _preferenceStore.GetDevicePreference(PreferenceStoreKey.LastLoggedInUsername);
            return await _payGroupsService.GetRetrievePayrun(username, payGroupId, payPeriod);
        }

        /// <summary>
        /// dcDateTime and isManualPay are passed through as given; the service puts them in the
        /// query string.
        /// </summary>
        public async Task<IRestResponse<PayGroupsResponse>> ProcessAndAuthorisePayrun(string payGroupId, string payPeriod, string dcDateTime, bool isManualPay)
        {
            string username = _preferenceStore.GetDevicePreference(PreferenceStoreKey.LastLoggedInUsername);
            return await _payGroupsService.PostProcessAndAuthorisePayrun(username, payGroupId, payPeriod, dcDateTime, isManualPay);
        }

        public async Task<IRestResponse<OneTouchPayResponse>> ValidateOneTouchPay(string payGroupId, string payPeriod)
        {
            string username = _preferenceStore.GetDevicePreference(PreferenceStoreKey.LastLoggedInUsername);
            return await _payGroupsService.GetValidateOneTouchPay(username, payGroupId, payPeriod);
        }

        /// <summary>
        /// employeeId and dcDate go into the request URL path exactly as given.
        /// </summary>
        public async Task<IRestResponse<OneTouchPayResponse>> CreatePayPacket(string payGroupId, string payPeriod, string employeeId, string dcDate)
        {
            string username = _preferenceStore.GetDevicePreference(PreferenceStoreKey.LastLoggedInUsername);
            return await _payGroupsService.PostCreatePayPacket(username, payGroupId, payPeriod, employeeId, dcDate);
        }
    }
}
