/*
 * Pay group contract: fetch groups and pay runs, process and authorise a run, fetch recent
 * payments, validate one-touch pay and create pay packets. Every call is async and returns a
 * RestSharp response typed by its payload.
 */
using System.Threading.Tasks;
using RestSharp;
using ObveLia.NetPayMobile.Core.BusinessLayer.Entities.WebResponses;

namespace ObveLia.NetPayMobile.Core.BusinessLayer.Managers.Contracts
{
    public interface IPayGroupsManager : IBaseManager
    {
        Task<IRestResponse<PayGroupsResponse>> RetrievePayGroups();
        Task<IRestResponse<PayGroupsResponse>> RetrievePayrun(string payGroupId, string payPeriod);
        /// <summary>
        /// The DC date goes as a string here and in CreatePayPacket, so callers format it
        /// themselves.
        /// </summary>
        Task<IRestResponse<PayGroupsResponse>> ProcessAndAuthorisePayrun(string payGroupId, string payPeriod, string dcDateTime, bool isManualPay);
        Task<IRestResponse<PayGroupsResponse>> RetrieveLast5Payments(string payGroupId);
        Task<IRestResponse<OneTouchPayResponse>> ValidateOneTouchPay(string payGroupId, string payPeriod);
        Task<IRestResponse<OneTouchPayResponse>> CreatePayPacket(string payGroupId, string payPeriod, string employeeId,
            string dcDate);
    }
}
