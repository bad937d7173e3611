/*
 * Pay group summary: counts and DC amounts for normal and manual pays, DcDate, period end and next
 * DC time as strings, and integer run statuses. PayGroupsManager returns it from its retrieval and
 * process calls.
 */
namespace ObveLia.NetPayMobile.Core.BusinessLayer.Entities.WebResponses
{
    public class PayGroupsResponse : BaseResponse
    {
        public string PayGroupId { get; set; }
        public int NoOfNormalPays { get; set; }
        public decimal NormalDcAmount { get; set; }
        public int NoOfManualPaysDc { get; set; }
        public int NoOfManualPaysNonDc { get; set; }
        public decimal ManualPayDcAmount { get; set; }
        public string DcDate { get; set; }
        public string PayPeriodEndDate { get; set; }
        public string NextDcDateTime { get; set; }
        public int NormalPayRunStatus { get; set; }
        public int ManualPayRunStatus { get; set; }
    }
}
