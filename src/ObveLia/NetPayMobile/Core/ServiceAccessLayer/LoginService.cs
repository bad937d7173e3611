/*
 * Builds the sign-in REST requests and runs them through the base client as asynchronous POSTs.
 * Password login sends the credentials as a JSON body. PIN login sends them as headers with no
 * body, and both login calls add the device id and theme headers. Changing the PIN uses the user's
 * active-session headers instead, with the new PIN in a header and the current password in the
 * body.
 */
using RestSharp;
using System.Threading.Tasks;
using ObveLia.NetPayMobile.Core.BusinessLayer.Entities.WebResponses;
using ObveLia.NetPayMobile.Core.ServiceAccessLayer.Constants;
using ObveLia.NetPayMobile.Core.ServiceAccessLayer.Contracts;

namespace ObveLia.NetPayMobile.Core.ServiceAccessLayer
{
    /// <summary>
    /// Sign-in calls: password and PIN login send the device and theme headers; changing the PIN
    /// is a signed-in call.
    /// </summary>
    public class LoginService : BaseService, ILoginService
    {
        public Task<IRestResponse<LoginResponse>> PostLoginWithPassword(string username, string password)
        {
            var request = new RestRequest("/login/v1", Method.POST);
            AddDeviceIdHeaderToRequest(request);
            AddThemeHeaderToRequest(request);
            request.AddJsonBody(new { Username = username, Password = password });
            return GetRestClient().ExecutePostTaskAsync<LoginResponse>(request);
        }

        public Task<IRestResponse<LoginResponse>> PostLoginWithPin(string username, string pin)
        {
            var request = new RestRequest("/pinlogin/v1", Method.POST);
            AddDeviceIdHeaderToRequest(request);
            AddThemeHeaderToRequest(request);
            request.AddHeader(ServiceConstants.UsernameHeaderName, username);
            request.AddHeader(ServiceConstants.PinHeaderName, pin);
            // There is no JSON body here: the username and PIN go only in the headers added above.
            return GetRestClient().ExecutePostTaskAsync<LoginResponse>(request);
        }

        public Task<IRestResponse<PinResponse>> PostChangePin(string username, string password, string newPin)
        {
            var request = new RestRequest("/pin/v1", Method.POST);
            // No device or theme header is added to this request; it relies only on the session
            // headers for this username.
            AddActiveSessionRequestHeaders(request, username);
            request.AddHeader(ServiceConstants.NewPinHeaderName, newPin);
            request.AddJsonBody(new { Password = password });
            return GetRestClient().ExecutePostTaskAsync<PinResponse>(request);
        }
    }
}
