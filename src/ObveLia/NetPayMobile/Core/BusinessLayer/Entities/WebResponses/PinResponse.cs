/*
 * Response to a PIN change, holding only the base Error and Message.
 */
namespace ObveLia.NetPayMobile.Core.BusinessLayer.Entities.WebResponses
{
    public class PinResponse : BaseResponse
    {
    }
}
