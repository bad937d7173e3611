/*
 * Business-layer front for the payment summary, pay packet and leave calls. Each method reads the
 * last logged-in username from the preference store at call time. It then forwards that username
 * and its own arguments, unchanged and in the same order, to the matching IPaymentSummaryService
 * method and returns the service's REST response. Nothing is checked, retried or cached here, so
 * callers receive failed responses exactly as the service returns them.
 */
using ObveLia.NetPayMobile.Core.BusinessLayer.Entities.WebResponses;
using ObveLia.NetPayMobile.Core.BusinessLayer.Managers.Contracts;
using ObveLia.NetPayMobile.Core.DataAccessLayer;
using ObveLia.NetPayMobile.Core.ServiceAccessLayer.Contracts;
using RestSharp;
using System.Threading.Tasks;

namespace ObveLia.NetPayMobile.Core.BusinessLayer.Managers
{
    /// <summary>
    /// Looks up the stored username for each call and passes it on to the service.
    /// </summary>
    public class PaymentSummaryManager : BaseManager, IPaymentSummaryManager
    {
        IPaymentSummaryService _paymentSummaryService;
        public PaymentSummaryManager(IPaymentSummaryService paymentSummaryService,
            DataAccessLayer.Contracts.IPreferenceStore preferenceStore)
        {
            _paymentSummaryService = paymentSummaryService;
            // The field comes from BaseManager. Username reads it, so it must be set before any
            // call.
            _preferenceStore = preferenceStore;
        }

        private string Username
        {
            // The username is read on every call, so a change of logged-in user takes effect at
            // once. With PreferenceStore, a username that was never saved comes back null and is
            // sent on as is.
            get { return _preferenceStore.GetDevicePreference(PreferenceStoreKey.LastLoggedInUsername); }
        }

        public async Task<IRestResponse<PaymentSummaryResponse>> RetrievePaymentSummary(string payGroupId, string payPeriod)
        {
            // For example, RetrievePaymentSummary("12", "2") becomes
            // GetRetrievePaymentSummary(username, "12", "2"). Awaiting here only re-wraps the
            // service task, and its exceptions reach the caller on await.
            return await _paymentSummaryService.GetRetrievePaymentSummary(Username, payGroupId, payPeriod);
        }

        public async Task<IRestResponse<EmployeePayDetailsResponse>> RetrieveEmployeePayDetails(string payPacketId)
        {
            return await _paymentSummaryService.GetRetrieveEmployeePayDetails(Username, payPacketId);
        }

        public async Task<IRestResponse<EmployeePayDetailsResponse>> RetrieveUnpaidEmployeeDetails(string employeeId, string payPeriod)
        {
            return await _paymentSummaryService.GetRetrieveUnpaidEmployeeDetails(Username, employeeId, payPeriod);
        }

        public async Task<IRestResponse<EditedFieldResponse>> SaveField(string payGroupId, object jsonObject)
        {
            // Callers pass the pay packet id here (see IPaymentSummaryManager).
            return await _paymentSummaryService.PostSaveField(Username, payGroupId, jsonObject);
        }

        public async Task<IRestResponse<PaymentSummaryResponse>> ClearPay(object jsonObject)
        {
            // The body is passed through untouched; ClearPayListWrapper is the body type defined
            // for this call.
            return await _paymentSummaryService.PostClearPay(Username, jsonObject);
        }

        public async Task<IRestResponse<EditedFieldResponse>> SaveUnpaidEmployee(string payPeriod, string employeeId, object jsonObject)
        {
            // The argument order is payPeriod then employeeId, the same as the service, even
            // though the URL puts the employee id in the path.
            return await _paymentSummaryService.PostSaveUnpaidEmployee(Username, payPeriod, employeeId, jsonObject);
        }

        public async Task<IRestResponse<NewLeaveItemResponse>> RetrieveLeaveBalancesAndTypes(string employeeId, string payPeriod, string payPacketId)
        {
            return await _paymentSummaryService.GetRetrieveLeaveBalancesAndTypes(Username, employeeId, payPeriod, payPacketId);
        }

        public async Task<IRestResponse<LeaveDetailsResponse>> RetrieveLeaveItem(string leaveId)
        {
            return await _paymentSummaryService.GetRetrieveLeaveItem(Username, leaveId);
        }

        public async Task<IRestResponse<LeaveDetailsResponse>> RetrieveLeaveHoursAndRates(string leaveId, string employeeId, string payPacketId,
           string leaveCode, string payPeriod, string fromDate, string toDate)
        {
            // All seven values are strings passed in the same order, so swapping two still
            // compiles but sends the wrong query values.
            return await _paymentSummaryService.GetRetrieveLeaveHoursAndRates(Username, leaveId, employeeId, payPacketId, leaveCode, payPeriod, fromDate, toDate);
        }

        public async Task<IRestResponse<EditedFieldResponse>> SaveLeaveItem(string payPeriod, string employeeId, object jsonObject)
        {
            return await _paymentSummaryService.PostSaveLeaveItem(Username, payPeriod, employeeId, jsonObject);
        }

        public async Task<IRestResponse<EditedFieldResponse>> ClearLeaveItem(string leaveId)
        {
            // Only the leave id is sent; the service posts this call with no body.
            return await _paymentSummaryService.PostClearLeaveItem(Username, leaveId);
        }
    }
}
