/*
 * Declares three service contracts: one for login and PIN changes, one for pay groups and payruns,
 * and one for payment summaries with leave items. Each extends IBaseService, and each method is
 * asynchronous and returns a RestSharp IRestResponse with a typed body. Every method takes the
 * username as its first argument, and dates are passed as plain strings.
 */
using System.Threading.Tasks;
using ObveLia.NetPayMobile.Core.BusinessLayer.Entities.WebResponses;
using RestSharp;

namespace ObveLia.NetPayMobile.Core.ServiceAccessLayer.Contracts
{
    public interface ILoginService : IBaseService
    {
        Task<IRestResponse<LoginResponse>> PostLoginWithPassword(string username, string password);
        Task<IRestResponse<LoginResponse>> PostLoginWithPin(string username, string pin);
        /// <summary>
        /// Changing the PIN takes the password, not the current PIN, along with the new one.
        /// </summary>
        Task<IRestResponse<PinResponse>> PostChangePin(string username, string password, string newPin);
    }

    public interface IPayGroupsService : IBaseService
    {
        Task<IRestResponse<PayGroupsResponse>> GetRetrievePayGroups(string username);

        Task<IRestResponse<PayGroupsResponse>> GetRetrievePayrun(string username, string payGroupId, string payPeriod);

        /// <summary>
        /// dcDateTime is passed as a string, so no date format is enforced here; isManualPay is a
        /// plain flag on the same call.
        /// </summary>
        Task<IRestResponse<PayGroupsResponse>> PostProcessAndAuthorisePayrun(string username, string payGroupId, string payPeriod, string dcDateTime, bool isManualPay);

        Task<IRestResponse<PayGroupsResponse>> GetRetrieveLast5Payments(string username, string payGroupId);

        Task<IRestResponse<OneTouchPayResponse>> GetValidateOneTouchPay(string username, string payGroupId, string payPeriod);

        /// <summary>
        /// Returns OneTouchPayResponse, like the validation call above, not PayGroupsResponse.
        /// </summary>
        Task<IRestResponse<OneTouchPayResponse>> PostCreatePayPacket(string username, string payGroupId, string payPeriod, string employeeId, string dcDate);
    }

    public interface IPaymentSummaryService : IBaseService
    {
        Task<IRestResponse<PaymentSummaryResponse>> GetRetrievePaymentSummary(string username, string payGroupId, string payPeriod);

        Task<IRestResponse<EmployeePayDetailsResponse>> GetRetrieveEmployeePayDetails(string username, string payPacketId);

        Task<IRestResponse<EmployeePayDetailsResponse>> GetRetrieveUnpaidEmployeeDetails(string username, string employeeId, string payPeriod);

        /// <summary>
        /// jsonObject is typed object, so the compiler does not check the shape of the saved body.
        /// </summary>
        Task<IRestResponse<EditedFieldResponse>> PostSaveField(string username, string payPacketId, object jsonObject);

        /// <summary>
        /// Clearing pay returns a PaymentSummaryResponse rather than an EditedFieldResponse.
        /// </summary>
        Task<IRestResponse<PaymentSummaryResponse>> PostClearPay(string username, object jsonObject);

        Task<IRestResponse<EditedFieldResponse>> PostSaveUnpaidEmployee(string username, string payPeriod, string employeeId, object jsonObject);

        Task<IRestResponse<EditedFieldResponse>> PostSaveLeaveItem(string username, string payPeriod, string employeeId, object jsonObject);

        Task<IRestResponse<NewLeaveItemResponse>> GetRetrieveLeaveBalancesAndTypes(string username, string employeeId, string payPeriod, string payPacketId);

        Task<IRestResponse<LeaveDetailsResponse>> GetRetrieveLeaveItem(string username, string leaveId);

        /// <summary>
        /// fromDate and toDate are strings, so this signature does not check their format.
        /// </summary>
        Task<IRestResponse<LeaveDetailsResponse>> GetRetrieveLeaveHoursAndRates(string username, string leaveId, string employeeId, string payPacketId, 
            string leaveCode, string payPeriod, string fromDate, string toDate);

        Task<IRestResponse<EditedFieldResponse>> PostClearLeaveItem(string username, string leaveId);
    }
}
