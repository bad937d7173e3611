/*
 * Result of validating or creating a one-touch pay: employees as one string, a nullable DcDate,
 * pay group and pay period.
 */
using System;

namespace ObveLia.NetPayMobile.Core.BusinessLayer.Entities.WebResponses
{
    public class OneTouchPayResponse : BaseResponse
    {
        public string Employees { get; set; }
        public DateTime? DcDate { get; set; }
        public string PayGroupId { get; set; }
        public string PayPeriodDateTime { get; set; }
    }
}
