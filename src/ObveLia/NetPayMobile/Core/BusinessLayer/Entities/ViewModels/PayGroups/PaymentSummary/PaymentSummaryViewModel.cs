/*
 * Loads a payment summary for one pay group and pay period, and clears the selected pay packets.
 * PayGroupId, PayPeriod and ClearPayList come from BasePaymentSummaryViewModel, and
 * ClearSelectedPays sends the packets held in ClearPayList through IPaymentSummaryManager. After a
 * successful clear, the view model requests navigation to its own screen name.
 */
using System;
using RestSharp;
using ObveLia.NetPayMobile.Core.BusinessLayer.Entities.WebResponses;
using ObveLia.NetPayMobile.Core.BusinessLayer.Managers.Contracts;

namespace ObveLia.NetPayMobile.Core.BusinessLayer.Entities.ViewModels.PayGroups.PaymentSummary
{
    public class PaymentSummaryViewModel : BasePaymentSummaryViewModel
    {
        public const string NavName = "PaymentSummary";

        private readonly IPaymentSummaryManager _paymentSummaryManager;
        private IRestResponse<PaymentSummaryResponse> _paymentSummary;

        /// <summary>
        /// This is a plain auto-property without change notification. It is assigned before
        /// PaymentSummary, so a view reacting to the PaymentSummary change reads the updated value.
        /// </summary>
        public bool NormalPaysExist { get; set;}
        public PaymentSummaryViewModel(IPaymentSummaryManager paymentSummaryManager)
        {
            _paymentSummaryManager = paymentSummaryManager;

            // Created here so that ClearSelectedPays never reads a null wrapper.
            ClearPayList = new ClearPayListWrapper();
        }

        public IRestResponse<PaymentSummaryResponse> PaymentSummary
        {
            get { return _paymentSummary; }
            set
            {
                _paymentSummary = value;
                RaisePropertyChanged(() => PaymentSummary);
            }
        }

        public async System.Threading.Tasks.Task GetPaymentSummary()
        {
            try
            {
                IsLoading = true;
                var response = await _paymentSummaryManager.RetrievePaymentSummary(PayGroupId, PayPeriod);
                IsLoading = false;

                if (IsResponseOkAndHandleError(response))
                {
                    // Assume that normal pays don't exist unless we find they do
                    NormalPaysExist = false;

                    // Determine if normal pays exist based on PacketID not equal to -1
                    foreach (var employee in response.Data.EmployeeNormalPays)
                    {
                        if (employee.PayPacketId != -1)
                        {
                            NormalPaysExist = true;
                            break;
                        }
                    }
                    
                    this.PaymentSummary = response;

                }
            }
            catch (Exception ex)
            {
                IsLoading = false;
                HandleUncaughtException(ex);
            }
        }

        public async System.Threading.Tasks.Task ClearSelectedPays()
        {
            // An empty selection shows an alert and sends no request.
            if (ClearPayList.PayPackets.Count > 0)
            {
                try
                {
                    IsLoading = true;
                    var response = await _paymentSummaryManager.ClearPay(ClearPayList);
                    IsLoading = false;

                    if (IsResponseOkAndHandleError(response))
                    {
                        // Navigation to this view model's own NavName waits until the alert is
                        // dismissed.
                        await ShowAlertAsync(response.Data.Message);
                        RequestNavigation(NavName, null);
                    }
                }
                catch (Exception ex)
                {
                    IsLoading = false;
                    HandleUncaughtException(ex);
                }
            }
            else
            {
                await ShowAlertAsync("There are no pays to be cleared.");
            }
        }

        public void GoToEmployeePayDetails()
        {
            RequestNavigation("EmployeePayDetails", null);
        }

        /// <summary>
        /// The user is read-only when the manager's roles string contains an uppercase R, as
        /// decided by the base overload.
        /// </summary>
        public bool IsUserReadOnly()
        {
            return IsUserReadOnly(_paymentSummaryManager);
        }
    }
}
