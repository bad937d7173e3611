/*
 * A Pay line (name, quantity, rate, amount) tagged with a Type string.
 */
using ObveLia.NetPayMobile.Core.BusinessLayer.Entities.WebResponses;

namespace ObveLia.NetPayMobile.Core.BusinessLayer.Entities.WebRequests
{
    public class EditedField : Pay
    {
        public string Type { get; set; }
    }
}
