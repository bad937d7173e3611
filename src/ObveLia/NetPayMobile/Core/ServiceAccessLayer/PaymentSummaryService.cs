/*
 * REST calls for payment summaries, pay packets, unpaid employees and leave. Every request carries
 * the active-session headers for the given username. GET requests are built inline, while POSTs go
 * through Post, which adds a JSON body only when one is given. Each method returns RestSharp's
 * task without awaiting it, so results and errors reach the caller through that task. Ids, periods
 * and dates are concatenated into the path and query string exactly as passed.
 */
using RestSharp;
using System.Threading.Tasks;
using ObveLia.NetPayMobile.Core.BusinessLayer.Entities.WebResponses;
using ObveLia.NetPayMobile.Core.ServiceAccessLayer.Contracts;

namespace ObveLia.NetPayMobile.Core.ServiceAccessLayer
{
    /// <summary>
    /// Thin REST wrappers for the payment summary, pay packet and leave calls; each sends the
    /// active-session headers for the given user. Values are joined into the URL as given.
    /// </summary>
    public class PaymentSummaryService : BaseService, IPaymentSummaryService
    {
        public Task<IRestResponse<PaymentSummaryResponse>> GetRetrievePaymentSummary(string username, string payGroupId, string payPeriod)
        {
            // For example, pay group 12 and period 2 give /paymentsummary/v1/12?PayPeriod=2. A
            // null period turns into an empty "PayPeriod=".
            var request = new RestRequest("/paymentsummary/v1/" + payGroupId + "?PayPeriod=" + payPeriod);
            AddActiveSessionRequestHeaders(request, username);
            return GetRestClient().ExecuteGetTaskAsync<PaymentSummaryResponse>(request);
        }

        public Task<IRestResponse<EmployeePayDetailsResponse>> GetRetrieveEmployeePayDetails(string username, string payPacketId)
        {
            // No method is passed, so this uses RestRequest's default, GET.
            var request = new RestRequest("/paypacket/v1/" + payPacketId);
            AddActiveSessionRequestHeaders(request, username);
            return GetRestClient().ExecuteGetTaskAsync<EmployeePayDetailsResponse>(request);
        }

        public Task<IRestResponse<EmployeePayDetailsResponse>> GetRetrieveUnpaidEmployeeDetails(string username, string employeeId, string payPeriod)
        {
            var request = new RestRequest("/unpaidemployee/v1/" + employeeId + "?PayPeriod=" + payPeriod);
            AddActiveSessionRequestHeaders(request, username);
            return GetRestClient().ExecuteGetTaskAsync<EmployeePayDetailsResponse>(request);
        }

        public Task<IRestResponse<EditedFieldResponse>> PostSaveField(string username, string payPacketId, object jsonObject)
        {
            // This is the same path as GetRetrieveEmployeePayDetails, so only the HTTP method
            // separates reading a pay packet from saving a field on it.
            return Post<EditedFieldResponse>("/paypacket/v1/" + payPacketId, username, jsonObject);
        }

        public Task<IRestResponse<PaymentSummaryResponse>> PostClearPay(string username, object jsonObject)
        {
            // The path carries no id; the pay packets to clear travel only in the body.
            return Post<PaymentSummaryResponse>("/clearpay/v1", username, jsonObject);
        }

        public Task<IRestResponse<EditedFieldResponse>> PostSaveUnpaidEmployee(string username, string payPeriod, string employeeId, object jsonObject)
        {
            // This is the same path and query as the unpaid-employee GET, sent as a POST with the
            // edited data.
            return Post<EditedFieldResponse>("/unpaidemployee/v1/" + employeeId + "?PayPeriod=" + payPeriod, username, jsonObject);
        }

        public Task<IRestResponse<EditedFieldResponse>> PostSaveLeaveItem(string username, string payPeriod, string employeeId, object jsonObject)
        {
            // Saving a leave item is addressed by employee and period. Reading one in
            // GetRetrieveLeaveItem uses the same /leaveitem/v1/ prefix but the leave id.
            return Post<EditedFieldResponse>("/leaveitem/v1/" + employeeId + "?PayPeriod=" + payPeriod, username, jsonObject);
        }

        public Task<IRestResponse<NewLeaveItemResponse>> GetRetrieveLeaveBalancesAndTypes(string username, string employeeId, string payPeriod, string payPacketId)
        {
            // For example, employee 5, period 3 and packet 9 give
            // /leavebalances/v1/5?PayPeriod=3&PayPacketId=9.
            var request = new RestRequest("/leavebalances/v1/" + employeeId + "?PayPeriod=" + payPeriod + "&PayPacketId=" + payPacketId);
            AddActiveSessionRequestHeaders(request, username);
            return GetRestClient().ExecuteGetTaskAsync<NewLeaveItemResponse>(request);
        }

        public Task<IRestResponse<LeaveDetailsResponse>> GetRetrieveLeaveItem(string username, string leaveId)
        {
            var request = new RestRequest("/leaveitem/v1/" + leaveId);
            AddActiveSessionRequestHeaders(request, username);
            return GetRestClient().ExecuteGetTaskAsync<LeaveDetailsResponse>(request);
        }

        public Task<IRestResponse<LeaveDetailsResponse>> GetRetrieveLeaveHoursAndRates(string username, string leaveId, string employeeId, string payPacketId,
            string leaveCode, string payPeriod, string fromDate, string toDate)
        {
            // Interpolation turns a null argument into an empty string, so a missing leave id is
            // sent as "LeaveId=" with no value rather than left out.
            var request = new RestRequest($"/leavehoursandrates/v1/{employeeId}?LeaveId={leaveId}&PayPacketId={payPacketId}&LeaveCode={leaveCode}&PayPeriod={payPeriod}&FromDate={fromDate}&ToDate={toDate}");
            AddActiveSessionRequestHeaders(request, username);
            return GetRestClient().ExecuteGetTaskAsync<LeaveDetailsResponse>(request);
        }

        public Task<IRestResponse<EditedFieldResponse>> PostClearLeaveItem(string username, string leaveId)
        {
            // The body is null, so Post skips AddJsonBody and the request carries only the path id
            // and the headers.
            return Post<EditedFieldResponse>("/clearleaveitem/v1/" + leaveId, username, null);
        }

        /// <summary>
        /// A signed-in POST; a non-null body goes as JSON.
        /// </summary>
        private Task<IRestResponse<T>> Post<T>(string resource, string username, object jsonObject) where T : new()
        {
            // POST is set explicitly here; the GET requests above rely on RestRequest's default
            // method.
            var request = new RestRequest(resource, Method.POST);
            AddActiveSessionRequestHeaders(request, username);
            // Only a non-null body is serialized; a null body sends the POST with no JSON content.
            if (jsonObject != null)
            {
                request.AddJsonBody(jsonObject);
            }
            return GetRestClient().ExecutePostTaskAsync<T>(request);
        }
    }
}
