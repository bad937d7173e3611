/*
 * Request body for one leave entry on a pay packet: leave code, string dates, and optional hours,
 * days, rate, split flag and leave request id. It also names the employee, pay group, pay period,
 * DcDate, manual-pay flag and byte PaymentUnit.
 */
namespace ObveLia.NetPayMobile.Core.BusinessLayer.Entities.WebRequests
{
    public class EditedLeaveItem
    {
        public int LeaveId { get; set; }
        public int PayPacketId { get; set; }
        public string LeaveCode { get; set; }
        public string FromDate { get; set; }
        public string ToDate { get; set; }
        public decimal? Hours { get; set; }
        public decimal? Days { get; set; }
        public decimal? Rate { get; set; }
        public bool? LeaveIsSplit { get; set; }        
        public int? LeaveRequestId { get; set; }
        public string DcDate { get; set; }
        public string PayPeriod { get; set; }
        public int EmployeeId { get; set; }
        public string PayGroupId { get; set; }
        public bool IsManualPay { get; set; }
        public string SelectedLeaveTypeName { get; set; }
        public byte PaymentUnit { get; set; }
    }
}
