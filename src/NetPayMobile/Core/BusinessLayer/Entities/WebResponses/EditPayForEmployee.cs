/*
 * Defines plain data carriers that hand an edit in progress to the date-edit view-model.
 * EditAmountForEmployee and EditPayForEmployee carry the employee, pay period and pay packet id
 * plus a pending change object (daysPaidObject or Changes), whose DcDate is filled in just before
 * saving. EditDcForEmployee extends the employee pay details response with the ids that save
 * needs.
 */
using ObveLia.NetPayMobile.Core.BusinessLayer.Entities.WebRequests;
using ObveLia.NetPayMobile.Core.BusinessLayer.Entities.WebResponses;

namespace NetPayMobile.Core.BusinessLayer.Entities.WebResponses
{
    public class EditAmountForEmployee
    {
        public int EmployeeId { get; set; }
        public string PayPeriod { get; set; }
        public string PayGroupId { get; set; }
        public bool IsManualPay { get; set; }
        public string PayFrequency { get; set; }
        /// <summary>
        /// SaveAmount reads this value to choose between the create and update calls, then
        /// overwrites it with the id the server returns.
        /// </summary>
        public int PayPacketId { get; set; }
        public string FieldName { get; set; }
        public string EditAmount { get; set; }
        public EditedDaysPaid daysPaidObject { get; set; }
        public EditAmountForEmployee() { }
    }

    public class EditPayForEmployee
    {
        public int EmployeeId { get; set; }
        public string PayPeriod { get; set; }
        public string PayGroupId { get; set; }
        public bool IsManualPay { get; set; }
        public int PayPacketId { get; set; }
        public bool isAllowance { get; set; }
        public string Name { get; set; }
        public string PayType { get; set; }
        public decimal HoursPerDay { get; set; }
        public decimal DaysPerWeek { get; set; }
        public string PayFrequency { get; set; }
        public decimal EditQuantity { get; set; }
        public decimal EditRate { get; set; }
        public EditFieldWrapper Changes { get; set; }
        public EditPayForEmployee() { }
    }

    public class EditDcForEmployee : EmployeePayDetailsResponse
    {
        public int EmployeeId { get; set; }
        public string PayPeriod { get; set; }
        public string PayGroupId { get; set; }
        public bool IsManualPay { get; set; }
        public EditDcForEmployee() { }
    }
}
