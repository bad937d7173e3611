/*
 * Models for adding and viewing leave. NewLeaveItemResponse returns the selectable leave types and
 * one summary per leave code. Each summary has a balance, a temporary balance, and lists of
 * nullable further balances. LeaveDetailsResponse describes one existing leave entry with DateTime
 * bounds, nullable hours, days, rate and amount, flags for what to display, warnings, and weekly
 * hours and days.
 */
using System.Collections.Generic;
using ObveLia.NetPayMobile.Core.BusinessLayer.Entities.WebResponses;

namespace ObveLia.NetPayMobile.Core.BusinessLayer.Entities.WebResponses
{
    public class NewLeaveItemResponse : BaseResponse
    {
        public List<LeaveSummary> LeaveSummaries { get; set; }
        public List<LeaveType> LeaveTypes { get; set; }
    }

    public class LeaveSummary
    {
        public string LeaveCode { get; set; }
        public string Name { get; set; }
        public decimal Balance { get; set; }
        public decimal TempBalance { get; set; }
        public string Unit { get; set; }
        public List<decimal?> Balances { get; set; }
        public List<decimal?> TempBalances { get; set; }
    }

    public class LeaveType
    {
        public string Name { get; set; }
        public string LeaveCode { get; set; }
        public string Unit { get; set; }
        /// <summary>
        /// Returns Name, so anything that formats a LeaveType through ToString shows its name; a
        /// null Name gives null.
        /// </summary>
        public override string ToString() { return Name; }
    }

    public class LeaveDetailsResponse : BaseResponse
    {
        public int LeaveId { get; set; }
        public int PayPacketId { get; set; }
        public string LeaveCode { get; set; }
        public System.DateTime FromDate { get; set; }
        public System.DateTime ToDate { get; set; }
        public decimal? Hours { get; set; }
        public decimal? Days { get; set; }
        public List<decimal?> Duration { get; set; }
        public decimal? Rate { get; set; }
        public decimal? Amount { get; set; }
        public bool DisplayRateAndAmount { get; set; }
        public bool DisplayDays { get; set; }
        public bool? LeaveIsSplit { get; set; }
        public List<string> Warnings { get; set; }
        public int? LeaveRequestId { get; set; }
        public decimal? HoursPerWeek { get; set; }
        public decimal? DaysPerWeek { get; set; }
    }
}
