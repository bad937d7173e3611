/*
 * Lists of employees in the normal and the manual pays, each with id, name, amount paid and pay
 * packet id.
 */
using System.Collections.Generic;

namespace ObveLia.NetPayMobile.Core.BusinessLayer.Entities.WebResponses
{
    public class PaymentSummaryResponse : BaseResponse
    {
        public List<Employee> EmployeeNormalPays { get; set; }
        public List<Employee> EmployeeManualPays { get; set; }
    }

    public class Employee
    {
        public int EmployeeId { get; set; }
        public string EmployeeName { get; set; }
        public decimal AmountPaid { get; set; }
        public int PayPacketId { get; set; }
    }
}
