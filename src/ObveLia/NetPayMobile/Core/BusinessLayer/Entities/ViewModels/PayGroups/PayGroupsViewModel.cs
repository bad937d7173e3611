/*
 * Backs a web-page view of pay groups that talks to native code through URLs and script strings.
 * The view passes each intercepted URL to JavaScriptUrlLoadOverride, which picks an action from a
 * substring of the URL and reads its arguments from the query string. Data-returning actions store
 * a NativeBridge call, with the raw response body as its argument, in PayGroupsQuery or
 * Last5PaymentsQuery, and the change notification lets the view run it in the page. The other
 * actions fetch or validate data through IPayGroupsManager, then request navigation with the
 * response as the argument.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using RestSharp;
using System.Web;
using ObveLia.NetPayMobile.Core.BusinessLayer.Entities.WebResponses;
using ObveLia.NetPayMobile.Core.BusinessLayer.Managers.Contracts;

namespace ObveLia.NetPayMobile.Core.BusinessLayer.Entities.ViewModels.PayGroups
{
    public class PayGroupsViewModel : BaseViewModel
    {
        private readonly IPayGroupsManager _payGroupsManager;

        /// <summary>
        /// These hold the latest script to run; each assignment raises a change even when the text
        /// is the same.
        /// </summary>
        private string _payGroupsQuery;
        private string _last5PaymentsQuery;

        public PayGroupsViewModel(IPayGroupsManager payGroupsManager)
        {
            _payGroupsManager = payGroupsManager;
        }

        public string PayGroupsQuery
        {
            get { return _payGroupsQuery; }
            set
            {
                _payGroupsQuery = value;
                RaisePropertyChanged(() => PayGroupsQuery);
            }
        }

        public string Last5PaymentsQuery
        {
            get { return _last5PaymentsQuery; }
            set
            {
                _last5PaymentsQuery = value;
                RaisePropertyChanged(() => Last5PaymentsQuery);
            }
        }

        public string LoadRolesQuery
        {
            get
            {
                // Built on each read from the manager's current roles; for example, roles "R"
                // gives NativeBridge.loadRoles('R');.
                return string.Format("NativeBridge.loadRoles('{0}');", GetUserRoles(_payGroupsManager));
            }
        }

        public string SetBrandSourceQuery(string brand)
        {
            return string.Format("NativeBridge.setSource('{0}');", brand);
        }

        public async void GetPayGroups()
        {
            try
            {
                IsLoading = true;
                var response = await _payGroupsManager.RetrievePayGroups();
                IsLoading = false;

                if (IsResponseOkAndHandleError(response))
                {
                    // response.Content is the body text, placed verbatim as a script argument, so
                    // the page call runs only if the body is a valid JavaScript expression such as
                    // JSON.
                    PayGroupsQuery = string.Format("NativeBridge.getPayGroupsReturned({0});", response.Content);
                }
            }
            catch (Exception ex)
            {
                IsLoading = false;
                HandleUncaughtException(ex);
            }
        }

        /// <summary>
        /// Example: counts of 0 normal, 0 manual DC and 3 manual non-DC pays are not all zero, so
        /// the pay run is passed on for navigation.
        /// </summary>
        public async void GetPayrun(string payGroupId, string payPeriodDateTime)
        {
            try
            {
                IsLoading = true;
                var response = await _payGroupsManager.RetrievePayrun(payGroupId, payPeriodDateTime);
                IsLoading = false;

                if (IsResponseOkAndHandleError(response))
                {
                    // If the pay run is blank, don't navigate and alert the user.
                    if (response.Data.NoOfNormalPays == 0 && response.Data.NoOfManualPaysDc == 0 && response.Data.NoOfManualPaysNonDc == 0)
                    {
                        await ShowAlertAsync("There are no pays to process this pay period.");
                    }
                    else
                    {
                        // The group id from the request is copied onto the data because
                        // ProcessAndAuthoriseViewModel, whose NavName matches this navigation,
                        // submits using PayRun.PayGroupId.
                        response.Data.PayGroupId = payGroupId;
                        RequestNavigation("ProcessAndAuthorise", response.Data);
                    }
                }
            }
            catch (Exception ex)
            {
                IsLoading = false;
                HandleUncaughtException(ex);
            }
        }

        /// <summary>
        /// Unlike the other requests here, this one leaves IsLoading unchanged.
        /// </summary>
        public async void GetLast5Payments(string groupId)
        {
            try
            {
                var response = await _payGroupsManager.RetrieveLast5Payments(groupId);
                    if (IsResponseOkAndHandleError(response))
                    {
                        Last5PaymentsQuery = string.Format("NativeBridge.getPaymentsReturned({0});", response.Content);
                    }
            }
            catch(Exception ex)
            {
                HandleUncaughtException(ex);
            }
        }

        /// <summary>
        /// A non-empty Message takes precedence and is shown instead of navigating. Employees is
        /// checked only when Message is empty, and if both are empty nothing is shown or navigated.
        /// </summary>
        public async void GeneratePays(string payGroupId, string payPeriodDateTime)
            {
            try
            {
                IsLoading = true;
                var response = await _payGroupsManager.ValidateOneTouchPay(payGroupId, payPeriodDateTime);

                if (IsResponseOkAndHandleError(response))
                {
                    if (!string.IsNullOrEmpty(response.Data.Message)) {
                        await ShowAlertAsync(response.Data.Message);
                    }
                    else if (!string.IsNullOrEmpty(response.Data.Employees))
                    {
                        response.Data.PayGroupId = payGroupId;
                        response.Data.PayPeriodDateTime = payPeriodDateTime;
                        RequestNavigation("EditDcDate", response.Data);
                    }
                }

                IsLoading = false;
            }
            catch (Exception ex)
            {
                IsLoading = false;
                HandleUncaughtException(ex);
            }
            }

        /// <summary>
        /// Starts one CreatePayPacket request per employee at once, waits for all of them, then
        /// checks the responses in employee order and stops at the first failure or returned
        /// Message. Example: with three employees where the second returns a Message, that Message
        /// is shown, the third response is not examined, and no success alert appears. An empty
        /// array completes WhenAll immediately and reports success.
        /// </summary>
        private async Task CreatePayPackets(string payGroupId, string payPeriodDateTime, string[] employees, DateTime dcDate)
        {
            var tasks = new List<Task<IRestResponse<OneTouchPayResponse>>>();

            foreach (var employee in employees)
            {
                tasks.Add(_payGroupsManager.CreatePayPacket(payGroupId, payPeriodDateTime, employee, dcDate.ToString("yyyy-MM-dd")));
            }

            await Task.WhenAll(tasks.ToArray());

            var created = true;
            foreach (var task in tasks)
            {
                // Result does not block here because WhenAll has already completed every task; if
                // any request faulted, the await above threw first.
                var createdResponse = task.Result;

                if (IsResponseOkAndHandleError(createdResponse))
                {
                    if (!string.IsNullOrEmpty(createdResponse.Data.Message))
                    {
                        created = false;
                        await ShowAlertAsync(createdResponse.Data.Message);
                        break;
                    }
                }
                else
                {
                    // The failed status has already produced its own dialog or navigation in
                    // IsResponseOkAndHandleError, so no further alert is added.
                    created = false;
                    break;
                }
            }

            if (created)
            {
                await ShowAlertAsync("Pay packets have been created.");
            }
        }

        public void JavaScriptUrlLoadOverride(string url)
        {
            // The URL is parsed before dispatch so that its query string can be read; a URL that
            // is not absolute makes this throw before any branch runs.
            var uri = new Uri(url);

            // Branches are tested in order against the whole URL, query included, and only the
            // first match runs.
            if (url.Contains("getPayGroups"))
            {
                GetPayGroups();
            }
            else if (url.Contains("getPayments"))
            {
                // The action name doubles as the query key holding the pay group id; for example,
                // ?getPayments=7 gives "7", and a missing key gives null.
                var payGroupId = HttpUtility.ParseQueryString(uri.Query).Get("getPayments");
                GetLast5Payments(payGroupId);
            }
            else if (url.Contains("launchProcessAndAuthorise"))
            {
                var payGroupId = HttpUtility.ParseQueryString(uri.Query).Get("launchProcessAndAuthorise");
                var payPeriodDateTime = HttpUtility.ParseQueryString(uri.Query).Get("payPeriod");
                GetPayrun(payGroupId, payPeriodDateTime);
            }
            else if (url.Contains("launchPaymentSummary"))
            {
                var payGroupId = HttpUtility.ParseQueryString(uri.Query).Get("launchPaymentSummary");
                var payPeriod = HttpUtility.ParseQueryString(uri.Query).Get("payPeriod");

                var parameters = new Dictionary<string, string>();
                parameters.Add("PayGroupId", payGroupId);
                parameters.Add("PayPeriod", payPeriod);

                RequestNavigation("PaymentSummary", parameters);
            }
            else if (url.Contains("launchSetup"))
            {
                var payGroupId = HttpUtility.ParseQueryString(uri.Query).Get("launchSetup");
                var payPeriodDateTime = HttpUtility.ParseQueryString(uri.Query).Get("payPeriod");

                GeneratePays(payGroupId, payPeriodDateTime);
            }
        }
    }
}
