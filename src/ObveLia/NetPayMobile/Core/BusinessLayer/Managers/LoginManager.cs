/*
 * Signs a user in with a password or a PIN and records the outcome on the device. A successful
 * login stores the returned token in the static BaseService.SessionToken, which later requests
 * send. It also saves the roles string and sets GlobalFlags.UseLeaveInWeeks; a failed login clears
 * the token. The last logged-in username and an IsPinSet flag, stored as lowercase "true" or
 * "false", live in the preference store. PIN login and PIN change take the username from there,
 * and a first-time password login fills it.
 */
using System.Threading.Tasks;
using ObveLia.NetPayMobile.Core.BusinessLayer.Entities.WebResponses;
using ObveLia.NetPayMobile.Core.BusinessLayer.Managers.Contracts;
using ObveLia.NetPayMobile.Core.DataAccessLayer;
using ObveLia.NetPayMobile.Core.DataAccessLayer.Contracts;
using ObveLia.NetPayMobile.Core.ServiceAccessLayer;
using ObveLia.NetPayMobile.Core.ServiceAccessLayer.Contracts;
using NetPayMobile.Core.Shared;
using RestSharp;

namespace ObveLia.NetPayMobile.Core.BusinessLayer.Managers
{
    public class LoginManager : BaseManager, ILoginManager
    {
        private ILoginService _loginService;

        public LoginManager(ILoginService loginService, IPreferenceStore preferenceStore)
        {
            _loginService = loginService;
            _preferenceStore = preferenceStore;
        }

        public async Task<IRestResponse<LoginResponse>> Login(string username, string password)
        {
            var loginResult = await _loginService.PostLoginWithPassword(username, password);

            var lastLoggedInUsername = _preferenceStore.GetDevicePreference(PreferenceStoreKey.LastLoggedInUsername);
            // The stored name is read before any save below, so it still holds the previous user;
            // an empty or blank store, or a different name, counts as a first login.
            var isFirstTimeLogin = string.IsNullOrWhiteSpace(lastLoggedInUsername) || lastLoggedInUsername != username;

            // The flag is set whenever a body came back, even with a non-OK status.
            if (loginResult.Data != null)
            {
                loginResult.Data.IsFirstTimeLogin = isFirstTimeLogin;
            }

            if (loginResult.StatusCode == System.Net.HttpStatusCode.OK && loginResult.Data != null)
            {
                BaseService.SessionToken = loginResult.Data.Token;

                // A new user gets their name saved and IsPinSet reset to false, so IsPinSet
                // reports false until this user sets their own PIN.
                if (isFirstTimeLogin)
                {
                    _preferenceStore.SaveDevicePreference(PreferenceStoreKey.LastLoggedInUsername, username);
                    _preferenceStore.SaveDevicePreference(PreferenceStoreKey.IsPinSet, bool.FalseString.ToLower());
                }

                _preferenceStore.SaveDevicePreference(PreferenceStoreKey.Roles, loginResult.Data.Roles);

                GlobalFlags.UseLeaveInWeeks = loginResult.Data.UseLeaveInWeeks;
            }
            else
            {
                // Any failure, including OK with no body, drops the earlier token.
                BaseService.SessionToken = null;
            }

            return loginResult;
        }

        public async Task<IRestResponse<PinResponse>> SetPin(string pin, string userPassword)
        {
            var username = _preferenceStore.GetDevicePreference(PreferenceStoreKey.LastLoggedInUsername);

            var serviceReponse = await _loginService.PostChangePin(username, userPassword, pin);

            // Only 204 No Content counts as success and marks the PIN as set; any other status
            // leaves the flag unchanged.
            if (serviceReponse.StatusCode == System.Net.HttpStatusCode.NoContent)
            {
                _preferenceStore.SaveDevicePreference(PreferenceStoreKey.IsPinSet, bool.TrueString.ToLower());
            }

            return serviceReponse;
        }

        public void SkipPin()
        {
            TurnPinOff();
        }

        public async Task<IRestResponse<LoginResponse>> Login(string pin)
        {
            // Uses the stored username; unlike the password login, this never changes the stored
            // username or the PIN flag.
            var username = _preferenceStore.GetDevicePreference(PreferenceStoreKey.LastLoggedInUsername);

            var serviceResponse = await _loginService.PostLoginWithPin(username, pin);

            if (serviceResponse.StatusCode == System.Net.HttpStatusCode.OK && serviceResponse.Data != null)
            {
                BaseService.SessionToken = serviceResponse.Data.Token;

                _preferenceStore.SaveDevicePreference(PreferenceStoreKey.Roles, serviceResponse.Data.Roles);

                GlobalFlags.UseLeaveInWeeks = serviceResponse.Data.UseLeaveInWeeks;
            }
            else
            {
                BaseService.SessionToken = null;
            }

            return serviceResponse;
        }

        public bool IsPinSet()
        {
            // Compares with lowercase "true", the form SetPin writes; a missing value or any other
            // text reads as false.
            return _preferenceStore.GetDevicePreference(PreferenceStoreKey.IsPinSet) == bool.TrueString.ToLower();
        }

        public string LastLoggedInUsername()
        {
            return _preferenceStore.GetDevicePreference(PreferenceStoreKey.LastLoggedInUsername);
        }

        public void TurnPinOff()
        {
            _preferenceStore.SaveDevicePreference(PreferenceStoreKey.IsPinSet, bool.FalseString.ToLower());
        }
    }
}
