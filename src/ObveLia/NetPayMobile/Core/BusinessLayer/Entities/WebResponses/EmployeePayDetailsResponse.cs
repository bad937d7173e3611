/*
 * Response model for one employee's pay packet: net pay, optional days paid and temporary DcDate,
 * and the packet split into lists of normal payments, leave, one-off payments, allowances and
 * deductions. Every list item derives from Pay, so each line has a name, quantity, rate and
 * amount. Leave items add a LeaveId, and normal and allowance items add an EditableQuantity flag.
 * EmployeeInfo holds the pay type, frequency, days per week, hours per day and a byte payment
 * unit.
 */
using System;
using System.Collections.Generic;

namespace ObveLia.NetPayMobile.Core.BusinessLayer.Entities.WebResponses
{
    public class EmployeePayDetailsResponse : BaseResponse
    {
        public int PayPacketId { get; set; }
        public string EmployeeName { get; set; }
        public decimal NetPay { get; set; }
        public decimal? DaysPaid { get; set; }
        public DateTime? TempDcDate { get; set; }

        public List<NormalPay> Payments { get; set; }
        public List<LeavePay> Leaves { get; set; }
        public List<Pay> OneOffPayments { get; set; }
        public List<AllowancePay> Allowances { get; set; }
        public List<Pay> Deductions { get; set; }

        public EmployeeInfo EmployeeInfo { get; set; }
    }

    public class EmployeeInfo
    {
        public string PayType { get; set; }
        public string PayFrequency { get; set; }
        public decimal DaysPerWeek { get; set; }
        public decimal HoursPerDay { get; set; }
        public byte PaymentUnit { get; set; }
    }

    public class Pay
    {
        public string Name { get; set; }
        public decimal Quantity { get; set; }
        public decimal Rate { get; set; }
        public decimal Amount { get; set; }
    }

    public class LeavePay : Pay
    {
        public int LeaveId { get; set; }
    }


    public class AllowancePay : Pay
    {
        public bool EditableQuantity { get; set; }
    }

    public class NormalPay : Pay
    {
        public bool EditableQuantity { get; set; }
    }
}
