/*
 * Declares the asynchronous payment summary operations. These load a pay group's summary for a
 * period, an employee's pay details, leave balances and leave items, and save or clear fields, pay
 * and leave. Every method returns a task of a RestSharp IRestResponse with a typed body, so the
 * HTTP status and the body come back together. The signatures parallel IPaymentSummaryService,
 * minus its leading username argument.
 */
using System.Threading.Tasks;
using RestSharp;
using ObveLia.NetPayMobile.Core.BusinessLayer.Entities.WebResponses;
using ObveLia.NetPayMobile.Core.BusinessLayer.Entities;

namespace ObveLia.NetPayMobile.Core.BusinessLayer.Managers.Contracts
{
    public interface IPaymentSummaryManager : IBaseManager
    {
        Task<IRestResponse<PaymentSummaryResponse>> RetrievePaymentSummary(string payGroupId, string payPeriod);

        Task<IRestResponse<EmployeePayDetailsResponse>> RetrieveEmployeePayDetails(string payPacketId);

        Task<IRestResponse<EmployeePayDetailsResponse>> RetrieveUnpaidEmployeeDetails(string employeeId, string payPeriod);

        /// <summary>
        /// Bodies are typed as object, so the compiler does not check their shape.
        /// </summary>
        Task<IRestResponse<EditedFieldResponse>> SaveField(string payGroupId, object jsonObject);

        Task<IRestResponse<PaymentSummaryResponse>> ClearPay(object jsonObject);

        Task<IRestResponse<EditedFieldResponse>> SaveUnpaidEmployee(string payPeriod, string employeeId, object jsonObject);

        Task<IRestResponse<NewLeaveItemResponse>> RetrieveLeaveBalancesAndTypes(string employeeId, string payPeriod, string payPacketId);

        Task<IRestResponse<LeaveDetailsResponse>> RetrieveLeaveItem(string leaveId);

        Task<IRestResponse<LeaveDetailsResponse>> RetrieveLeaveHoursAndRates(string leaveId, string employeeId, string payPacketId,
           string leaveCode, string payPeriod, string fromDate, string toDate);

        Task<IRestResponse<EditedFieldResponse>> SaveLeaveItem(string payPeriod, string employeeId, object jsonObject);

        Task<IRestResponse<EditedFieldResponse>> ClearLeaveItem(string leaveId);
    }
}
