/*
 * Login result with the session token, roles string and leave-in-weeks flag; LoginManager sets
 * IsFirstTimeLogin on the client.
 */
namespace ObveLia.NetPayMobile.Core.BusinessLayer.Entities.WebResponses
{
    public class LoginResponse : BaseResponse
    {
        public string Token { get; set; }
        public bool IsFirstTimeLogin { get; set; }
        public string Roles { get; set; }
        public bool UseLeaveInWeeks { get; set; }
    }
}
