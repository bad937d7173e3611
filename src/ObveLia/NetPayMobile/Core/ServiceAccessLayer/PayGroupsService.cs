/*
 * Calls the pay group endpoints. Each method builds the route from its arguments, adds the
 * active-session headers and runs the request on a new client from BaseService. It returns the
 * task without awaiting it. Values are joined into paths and query strings as given, and the POST
 * calls send no body.
 */
using RestSharp;
using System.Threading.Tasks;
using ObveLia.NetPayMobile.Core.BusinessLayer.Entities.WebResponses;
using ObveLia.NetPayMobile.Core.ServiceAccessLayer.Contracts;

namespace ObveLia.NetPayMobile.Core.ServiceAccessLayer
{
    public class PayGroupsService : BaseService, IPayGroupsService
    {
        public Task<IRestResponse<PayGroupsResponse>> GetRetrievePayGroups(string username)
        {
            var request = new RestRequest("/paygroups/v1");
            AddActiveSessionRequestHeaders(request, username);
            return GetRestClient().ExecuteGetTaskAsync<PayGroupsResponse>(request);
        }

        public Task<IRestResponse<PayGroupsResponse>> GetRetrieveLast5Payments(string username, string payGroupId)
        {
            var request = new RestRequest("/paygroup/v1/" + payGroupId);
            AddActiveSessionRequestHeaders(request, username);
            return GetRestClient().ExecuteGetTaskAsync<PayGroupsResponse>(request);
        }

        public Task<IRestResponse<PayGroupsResponse>> GetRetrievePayrun(string username, string payGroupId, string payPeriod)
        {
            // payPeriod is sent as a query parameter here but as a path segment in the one-touch
            // calls.
            var request = new RestRequest("/payrun/v1/" + payGroupId + "?PayPeriod=" + payPeriod);
            AddActiveSessionRequestHeaders(request, username);
            return GetRestClient().ExecuteGetTaskAsync<PayGroupsResponse>(request);
        }

        public Task<IRestResponse<PayGroupsResponse>> PostProcessAndAuthorisePayrun(string username, string payGroupId, string payPeriod, string dcDateTime, bool isManualPay)
        {
            // Interpolating a bool gives "True" or "False", so the query reads isManualPay=True or
            // isManualPay=False.
            var request = new RestRequest($"/payrun/v1/{payGroupId}?PayPeriod={payPeriod}&DcDateTime={dcDateTime}&isManualPay={isManualPay}");
            AddActiveSessionRequestHeaders(request, username);
            return GetRestClient().ExecutePostTaskAsync<PayGroupsResponse>(request);
        }

        public Task<IRestResponse<OneTouchPayResponse>> GetValidateOneTouchPay(string username, string payGroupId, string payPeriod)
        {
            var request = new RestRequest("/validonetouchpay/v1/" + payGroupId + "/" + payPeriod);
            AddActiveSessionRequestHeaders(request, username);
            return GetRestClient().ExecuteGetTaskAsync<OneTouchPayResponse>(request);
        }

        public Task<IRestResponse<OneTouchPayResponse>> PostCreatePayPacket(string username, string payGroupId, string payPeriod, string employeeId, string dcDate)
        {
            // The route order is pay group, period, employee, DC date; for example, values G1, P1,
            // 42 and D1 give /createpaypacket/v2/G1/P1/42/D1.
            var request = new RestRequest("/createpaypacket/v2/" + payGroupId + "/" + payPeriod + "/" + employeeId + "/" + dcDate);
            AddActiveSessionRequestHeaders(request, username);
            return GetRestClient().ExecutePostTaskAsync<OneTouchPayResponse>(request);
        }
    }
}
