/*
 * Abstract base giving every response an Error and a Message string.
 */
namespace ObveLia.NetPayMobile.Core.BusinessLayer.Entities.WebResponses
{
    public abstract class BaseResponse
    {
        public string Error { get; set; }
        public string Message { get; set; }
    }
}
