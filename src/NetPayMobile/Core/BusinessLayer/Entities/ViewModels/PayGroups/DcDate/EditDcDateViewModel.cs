/*
 * Backs a screen where the user picks a Dc date and submits it for one of several edit flows.
 * Before SubmitCommand runs, the caller sets IntentCameFrom and the matching payload
 * (EditForPayGroup, EmployeePayDetails, LeaveItem, EditPay or EditAmount). The command switches on
 * IntentCameFrom to one save method, which writes the date as yyyy-MM-dd into that payload and
 * calls a manager. On an ok response the save copies the returned pay packet id back onto the
 * payload, and GoToPreviousPage navigates back using the same key.
 */
using ObveLia.NetPayMobile.Core;
using ObveLia.NetPayMobile.Core.BusinessLayer.Entities.ViewModels;
using ObveLia.NetPayMobile.Core.BusinessLayer.Entities.WebRequests;
using ObveLia.NetPayMobile.Core.BusinessLayer.Entities.WebResponses;
using ObveLia.NetPayMobile.Core.BusinessLayer.Managers.Contracts;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using NetPayMobile.Core.BusinessLayer.Entities.WebResponses;

namespace NetPayMobile.Core.BusinessLayer.Entities.ViewModels.PayGroups.DcDate
{
    [Serializable]
    public class EditDcDateViewModel : BaseViewModel
    {
        public const string NavName = "EditDcDate";

        //private variables
        private DateTime? _selectedDcDate;
        private string _intentCameFrom;
        private readonly IPayGroupsManager _payGroupsManager;
        private readonly IPaymentSummaryManager _paymentSummaryManager;

        /// <summary>
        /// Raises notifications for both properties, since SelectedDcDateDisplay is computed from
        /// the same field.
        /// </summary>
        public DateTime? SelectedDcDate
        {
            get
            {
                return _selectedDcDate;
            }
            set
            {
                _selectedDcDate = value;
                RaisePropertyChanged(() => SelectedDcDate);
                RaisePropertyChanged(() => SelectedDcDateDisplay);
            }
        }

        public string SelectedDcDateDisplay
        {
            get
            {
                // Shows abbreviated weekday, two-digit day, abbreviated month and four-digit year
                // in the current culture. A null date shows the prompt text instead.
                return _selectedDcDate != null ? _selectedDcDate.Value.ToString("ddd, dd MMM yyyy") : "Please select date";
            }
        }

        public OneTouchPayResponse EditForPayGroup { get; set; }
        public EditDcForEmployee EmployeePayDetails { get; set; }
        public EditedLeaveItem LeaveItem { get; set; }
        public EditPayForEmployee EditPay { get; set; }
        public EditAmountForEmployee EditAmount { get; set; }

        /// <summary>
        /// Routing key read by both SubmitCommand and GoToPreviousPage; a null or unmatched value
        /// makes both do nothing.
        /// </summary>
        public string IntentCameFrom
        {
            get { return _intentCameFrom; }
            set { _intentCameFrom = value; }
        }

        public EditDcDateViewModel(IPayGroupsManager payGroupsManager, IPaymentSummaryManager paymentSummaryManager)
        {
            _payGroupsManager = payGroupsManager;
            _paymentSummaryManager = paymentSummaryManager;
        }

        /// <summary>
        /// Three edit flows share the EmployeePayDetails destination, and only the leave flow
        /// passes true as the second argument. A null or unknown key matches no case and does not
        /// navigate.
        /// </summary>
        public void GoToPreviousPage()
        {
            switch (_intentCameFrom)
            {
                case "PayGroupModelData":
                    RequestNavigation(NavLanding);
                    break;
                case "EmployeeDetailsViewModelData":
                case "EditPayModelData":
                case "EditAmountModelData":
                    RequestNavigation("EmployeePayDetails");
                    break;
                case "LeaveDetailModelData":
                    RequestNavigation("LeaveDeatils", true);
                    break;
            }
        }

        /// <summary>
        /// Splits the comma-separated Employees string into one pay packet request per entry;
        /// "a,b,c" gives three requests. An empty string sends nothing and shows no alert.
        /// SelectedDcDate must be set, because its Value is read.
        /// </summary>
        public async Task GeneratePays()
        {
            if (!string.IsNullOrEmpty(EditForPayGroup.Employees))
            {
                string[] employees = EditForPayGroup.Employees.Split(',');
                await CreatePayPackets(EditForPayGroup.PayGroupId, EditForPayGroup.PayPeriodDateTime, employees, _selectedDcDate.Value);
            }
        }

        private async Task CreatePayPackets(string payGroupId, string payPeriodDateTime, string[] employees, DateTime dcDate)
        {
            // Every request is started before any is awaited, so they run concurrently. If any one
            // throws, WhenAll rethrows and SubmitCommand's catch handles it.
            var tasks = new List<Task<RestSharp.IRestResponse<OneTouchPayResponse>>>();
            foreach (var employee in employees)
            {
                tasks.Add(_payGroupsManager.CreatePayPacket(payGroupId, payPeriodDateTime, employee, dcDate.ToString("yyyy-MM-dd")));
            }
            await Task.WhenAll(tasks.ToArray());

            // Responses are checked in request order. An ok response with a non-empty Message
            // shows that message and marks failure, but checking continues. A response that fails
            // IsResponseOkAndHandleError stops the loop at once. The success alert and navigation
            // back happen only when every response is ok with no message.
            bool created = true;
            foreach (var task in tasks)
            {
                var response = task.Result;
                if (IsResponseOkAndHandleError(response))
                {
                    if (!string.IsNullOrEmpty(response.Data.Message))
                    {
                        created = false;
                        await ShowAlertAsync(response.Data.Message);
                    }
                }
                else
                {
                    created = false;
                    break;
                }
            }
            if (created)
            {
                await ShowAlertAsync("Pay packets have been created.");
                GoToPreviousPage();
            }
        }

        private async Task SaveEmployeeDetails()
        {
            // Like the other save paths, nothing happens until a date is picked. DaysPaid must
            // also be set.
            if (!_selectedDcDate.HasValue)
            {
                return;
            }
            // The picked date is kept on the payload as TempDcDate, and the request body is
            // formatted from there.
            EmployeePayDetails.TempDcDate = _selectedDcDate.Value;
            EditedDaysPaid changes = new EditedDaysPaid()
            {
                DaysPaid = EmployeePayDetails.DaysPaid.Value,
                DcDate = EmployeePayDetails.TempDcDate.Value.ToString("yyyy-MM-dd")
            };
            var response = await _paymentSummaryManager.SaveUnpaidEmployee(
                EmployeePayDetails.PayPeriod,
                EmployeePayDetails.EmployeeId.ToString(),
                changes);
            // The returned pay packet id is stored on the shared payload before navigating, so the
            // previous screen sees it.
            if (IsResponseOkAndHandleError(response))
            {
                EmployeePayDetails.PayPacketId = response.Data.PayPacketId;
                GoToPreviousPage();
            }
        }

        /// <summary>
        /// The date is written into LeaveItem itself, so the whole item goes out as the request
        /// body.
        /// </summary>
        private async Task SaveLeave()
        {
            if (SelectedDcDate.HasValue)
            {
                LeaveItem.DcDate = string.Format("{0:yyyy-MM-dd}", SelectedDcDate.Value);
                var response = await _paymentSummaryManager.SaveLeaveItem(LeaveItem.PayPeriod, LeaveItem.EmployeeId.ToString(), LeaveItem);
                if (IsResponseOkAndHandleError(response))
                {
                    LeaveItem.PayPacketId = response.Data.PayPacketId;
                    GoToPreviousPage();
                }
            }
        }

        /// <summary>
        /// Only DcDate on Changes is overwritten; the rest of Changes is sent as the caller
        /// prepared it.
        /// </summary>
        private async Task SaveQuantityAndRate()
        {
            if (SelectedDcDate.HasValue)
            {
                EditPay.Changes.DcDate = SelectedDcDate.Value.ToString("yyyy-MM-dd");
                var response = await _paymentSummaryManager.SaveUnpaidEmployee(EditPay.PayPeriod, EditPay.EmployeeId.ToString(), EditPay.Changes);
                if (IsResponseOkAndHandleError(response))
                {
                    EditPay.PayPacketId = response.Data.PayPacketId;
                    GoToPreviousPage();
                }
            }
        }

        /// <summary>
        /// A request is sent only for the "Days Paid" field. A non-manual pay whose PayPacketId is
        /// -1 goes through SaveUnpaidEmployee; any other case updates by packet id through
        /// SaveField.
        /// </summary>
        private async Task SaveAmount()
        {
            if (SelectedDcDate.HasValue)
            {
                RestSharp.IRestResponse<EditedFieldResponse> response = null;
                if (EditAmount.FieldName == "Days Paid")
                {
                    EditAmount.daysPaidObject.DcDate = SelectedDcDate.Value.ToString("yyyy-MM-dd");
                    if (!EditAmount.IsManualPay && EditAmount.PayPacketId == -1)
                    {
                        response = await _paymentSummaryManager.SaveUnpaidEmployee(
                               EditAmount.PayPeriod,
                               EditAmount.EmployeeId.ToString(),
                               EditAmount.daysPaidObject);
                    }
                    else
                    {
                        response = await _paymentSummaryManager.SaveField(
                                EditAmount.PayPacketId.ToString(),
                                EditAmount.daysPaidObject);
                    }
                }

                if (IsResponseOkAndHandleError(response))
                {
                    EditAmount.PayPacketId = response.Data.PayPacketId;
                    GoToPreviousPage();
                }
            }
        }

        /// <summary>
        /// Each get builds a new command. IsLoading is cleared on both the normal path and the
        /// catch path. Any exception from a save path goes to HandleUncaughtException instead of
        /// escaping the async lambda.
        /// </summary>
        public Cirrious.MvvmCross.ViewModels.MvxCommand SubmitCommand
        {
            get
            {
                return new Cirrious.MvvmCross.ViewModels.MvxCommand(async () =>
                {
                    try
                    {
                        IsLoading = true;
                        switch (_intentCameFrom)
                        {
                            case "PayGroupModelData":
                                await GeneratePays();
                                break;
                            case "EmployeeDetailsViewModelData":
                                await SaveEmployeeDetails();
                                break;
                            case "LeaveDetailModelData":
                                await SaveLeave();
                                break;
                            case "EditPayModelData":
                                await SaveQuantityAndRate();
                                break;
                            case "EditAmountModelData":
                                await SaveAmount();
                                break;
                        }
                        IsLoading = false;
                    }
                    catch (Exception exception)
                    {
                        IsLoading = false;
                        HandleUncaughtException(exception);
                    }
                });
            }
        }

    }
}
