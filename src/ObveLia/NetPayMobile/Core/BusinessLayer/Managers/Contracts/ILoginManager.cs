/*
 * Login contract covering password or PIN sign-in, PIN setup, skipping and turning the PIN off,
 * and queries for PIN state and the last username; network calls are async RestSharp responses.
 */
using System.Threading.Tasks;
using RestSharp;
using ObveLia.NetPayMobile.Core.BusinessLayer.Entities.WebResponses;

namespace ObveLia.NetPayMobile.Core.BusinessLayer.Managers.Contracts
{
    public interface ILoginManager : IBaseManager
    {
        Task<IRestResponse<LoginResponse>> Login(string username, string password);
        Task<IRestResponse<PinResponse>> SetPin(string pin, string userPassword);
        void SkipPin();
        /// <summary>
        /// Overload chosen by its single argument, the PIN.
        /// </summary>
        Task<IRestResponse<LoginResponse>> Login(string pin);

        bool IsPinSet();
        string LastLoggedInUsername();
        void TurnPinOff();
    }
}
