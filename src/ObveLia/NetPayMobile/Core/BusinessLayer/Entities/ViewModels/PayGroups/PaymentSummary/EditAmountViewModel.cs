/*
 * Lets the user edit one numeric pay field of an employee, such as Days Paid, and save it. Text
 * typed into EditAmountString is normalised and capped, then mirrored into the decimal EditAmount.
 * SaveAmount then works in two passes. When no DcDate is set, it navigates to the date screen with
 * the current state. Once a date is present, it sends the value through the payment summary
 * manager and returns to the employee pay details screen, carrying over the PayPacketId the server
 * reports.
 */
#region using directives
using System;
using Cirrious.MvvmCross.ViewModels;
using ObveLia.NetPayMobile.Core.BusinessLayer.Entities.ViewModels;
using ObveLia.NetPayMobile.Core.BusinessLayer.Entities.ViewModels.ModelConstants;
using ObveLia.NetPayMobile.Core.BusinessLayer.Entities.WebRequests;
using ObveLia.NetPayMobile.Core.BusinessLayer.Entities.WebResponses;
using ObveLia.NetPayMobile.Core.BusinessLayer.Managers.Contracts;
using NetPayMobile.Core.BusinessLayer.Entities.WebResponses;
using RestSharp;
#endregion

namespace ObveLia.NetPayMobile.Core.BusinessLayer.Entities.ViewModels.PayGroups.PaymentSummary
{
    public class EditAmountViewModel : BasePaymentSummaryViewModel
    {
        public const string NavName = "EditAmount";
        public const string CheckEmptyFieldDialogTitle = "Empty Field";
        public const string CheckEmptyFieldDialogMessage = "Please fill the empty field";
        public const string CheckEmptyFieldDialogButtonMessage = "OK";
        public const string InvalidAmountDialogTitle = "Invalid Amount";
        public const string InvalidAmountDialogMessage = "Please enter a number greater than 0";
        public const string InvalidAmountDialogButtonMessage = "OK";
        public EmployeePayDetailsResponse originalPayDetails;
        private readonly IPaymentSummaryManager _paymentSummaryManager;
        public EmployeePayDetailsResponse editedPayDetails;
        private decimal _editAmount;
        private string _editAmountString;

        private string _name;

        public EditAmountViewModel(IPaymentSummaryManager paymentSummaryManager)
        {
            _paymentSummaryManager = paymentSummaryManager;
        }

        public DateTime? DcDate { get; set; }

        /// <summary>
        /// Number of decimal places allowed for the entered value: 2 for "Days Paid" and 4 for
        /// every other field name.
        /// </summary>
        public int DpLen
        {
            get
            {
                switch (Name)
                {
                    case "Days Paid":
                        return 2;
                    default:
                        return 4;

                }
            }
        }

        public bool IsFieldValid { get; set; }


        public decimal EditAmount
        {
            get { return _editAmount; }
            set
            {
                _editAmount = value;

                RaisePropertyChanged(()=>EditAmount);
            }
        }

        public string PayFrequency { get; set; }


        /// <summary>
        /// The DP input is based on what field the employee is editing.
        /// </summary>
        public string EditAmountString
        {
            get
            {
                return _editAmountString;
            }
            set
            {
                // A lone decimal point becomes "0." so the decimal.Parse below gets a leading
                // digit while the user is still typing.
                if (value == ".")
                {
                    _editAmountString = "0.";
                }

                else
                {
                    switch (Name)
                    {
                        case "Days Paid":
                            // Days Paid values above PayPacketConstants.DaysPaidLimit are replaced
                            // by the limit itself; smaller values are formatted to DpLen places.
                            _editAmountString = decimal.Parse(value) > PayPacketConstants.DaysPaidLimit ? PayPacketConstants.DaysPaidLimit.ToString() : GetFormattedDecimalStr(value, DpLen);
                            break;
                        default:
                            _editAmountString = GetFormattedDecimalStr(value, 4);
                            break;
                    }
                }
                // Keeps the decimal EditAmount in step with the text on every change;
                // decimal.Parse throws on empty or non-numeric text.
                EditAmount = decimal.Parse(_editAmountString);

                RaisePropertyChanged(() => EditAmountString);
            }
        }

        public MvxCommand SaveAmountCommand
        {
            get { return new MvxCommand(() => SaveAmount()); }
        }


        public string Name
        {
            get
            {
                return _name;
            }
            set
            {
                _name = value;

                RaisePropertyChanged(()=>Name);
            }
        }

        public async void SaveAmount()
        {
            IsFieldValid = false;
            // The save stops here whenever IsFieldValid is true after validateFields runs with
            // this screen's NavName.
            validateFields(NavName);
            if (IsFieldValid)
            {
                return;
            }

            try
            {
                IsLoading = true;

                // The value is always sent as DaysPaid, whatever the field Name is.
                var editedPay = new EditedDaysPaid { DaysPaid = EditAmount };

                // Without a date, nothing is saved yet: the screen state and the built
                // EditedDaysPaid go to the "EditDcDate" screen instead.
                if (DcDate == null)
                {
                    var editableObject = new EditAmountForEmployee
                    {
                        PayPeriod = PayPeriod,
                        PayGroupId = PayGroupId,
                        PayPacketId = PayPacketId,
                        EmployeeId = EmployeeId,
                        IsManualPay = IsManualPay,
                        FieldName = Name,
                        PayFrequency = PayFrequency,
                        EditAmount = EditAmountString,
                        daysPaidObject = editedPay
                    };

                    RequestNavigation("EditDcDate", editableObject);
                }
                else
                {
                    IRestResponse<EditedFieldResponse> response = null;

                    if (Name == "Days Paid")
                    {
                        // The date is sent in ISO form, e.g. 2 March gives "yyyy-MM-dd" as 03 for
                        // the month and 02 for the day.
                        editedPay.DcDate = DcDate.Value.ToString("yyyy-MM-dd");
                        // An employee who is not on manual pay and has no pay packet (PayPacketId
                        // -1) is saved as unpaid by pay period and employee id; in every other
                        // case the field is saved against the existing pay packet.
                        response = !IsManualPay && PayPacketId == -1
                                       ? await _paymentSummaryManager.SaveUnpaidEmployee(PayPeriod, EmployeeId.ToString(),
                                                                                         editedPay)
                                       : await _paymentSummaryManager.SaveField(PayPacketId.ToString(), editedPay);
                    }
                    if (IsResponseOkAndHandleError(response))
                    {
                        // Adopts the pay packet id returned by the server, so a packet created by
                        // an unpaid-employee save is the one used from now on.
                        PayPacketId = response.Data.PayPacketId;
                        GoToEmployeePayDetails();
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

        public void GoToEmployeePayDetails()
        {
            RequestNavigation("EmployeePayDetails");
        }
    }
}
