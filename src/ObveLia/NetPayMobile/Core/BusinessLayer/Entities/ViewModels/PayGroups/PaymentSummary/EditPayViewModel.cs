/*
 * Lets the user edit the rate and quantity of one pay item for an employee and see the resulting
 * total as they type. EditRateString and EditQuantityString normalise the input, cap it by
 * allowance or general limits, and update the decimal properties. Each change then calls
 * CalculateTotal, which fills EditTotal. SaveQuantityAndRate builds a one-item change list. With
 * no DcDate, it hands the list and the screen state to the date screen. Once a date is set, it
 * saves through the payment summary manager and returns to the employee pay details screen.
 */
#region using directives
using System;
using System.Collections.Generic;
using Cirrious.MvvmCross.ViewModels;
using ObveLia.NetPayMobile.Core.BusinessLayer.Entities.ViewModels.ModelConstants;
using ObveLia.NetPayMobile.Core.BusinessLayer.Entities.WebRequests;
using ObveLia.NetPayMobile.Core.BusinessLayer.Entities.WebResponses;
using ObveLia.NetPayMobile.Core.BusinessLayer.Managers.Contracts;
using NetPayMobile.Core.BusinessLayer.Entities.WebResponses;
#endregion

namespace ObveLia.NetPayMobile.Core.BusinessLayer.Entities.ViewModels.PayGroups.PaymentSummary
{
    public class EditPayViewModel : BasePaymentSummaryViewModel
    {
        public const string NavName = "EditRateAndQuantity";
        public const string CheckEmptyFieldDialogTitle = "Empty Field";
        public const string CheckEmptyFieldDialogMessage = "Please ensure that all fields are filled in";
        public const string CheckEmptyFieldDialogButtonMessage = "OK";
        public EmployeePayDetailsResponse originalPayDetails;

        public bool isAllowance; //to indicate if differnet decimal places are required

        /// <summary>
        /// Decimal places for rate (4), allowance quantity (4) and other quantities (2). The
        /// 2-place value also applies to DaysPerWeek, HoursPerDay and StandardQuantity.
        /// </summary>
        public const int EditRateDp = 4;
        public const int EditAllowanceQuantityDp = 4;
        public const int EditQuantityDp = 2;
        private readonly IPaymentSummaryManager _paymentSummaryManager;
        public EmployeePayDetailsResponse editedPayDetails;
        private decimal _daysPerWeek;
        private decimal _hoursPerDay;
        private decimal _standardQuantity;

        private decimal _editRate;
        private string _editRateString;

        private decimal _editQuantity;
        private string _editQuantityString;

        private decimal _editTotal;

        private string _name;

        private string _payType;

        public EditPayViewModel(IPaymentSummaryManager paymentSummaryManager)
        {
            _paymentSummaryManager = paymentSummaryManager;
        }

        public bool IsFieldValid { get; set; }


        public decimal DaysPerWeek
        {
            get { return _daysPerWeek; }
            // Both setters pass the value through GetFormattedDecimal with 2 places, so
            // StandardQuantity is computed from the formatted values.
            set { _daysPerWeek = GetFormattedDecimal(value, EditQuantityDp); }
        }

        public decimal HoursPerDay
        {
            get { return _hoursPerDay; }
            set { _hoursPerDay = GetFormattedDecimal(value, EditQuantityDp); }
        }

        public string PayFrequency { get; set; }

        public decimal StandardQuantity
        {
            get
            {

                // The getter recomputes the value for weekly, fortnightly and monthly frequencies,
                // which overwrites anything stored by the setter. For example, 7.5 hours a day and
                // 5 days a week give 37.5 for "W", 75 for "F" and 150 for "M". Any other frequency
                // returns whatever was last stored.
                switch (PayFrequency)
                {

                    case ("W"):
                        _standardQuantity = HoursPerDay * DaysPerWeek;
                        break;
                    case ("F"):
                        _standardQuantity = HoursPerDay * DaysPerWeek * 2;
                        break;
                    case ("M"):
                        _standardQuantity = HoursPerDay * DaysPerWeek * 4;
                        break;
                }

                return _standardQuantity;
            }

            set { _standardQuantity = GetFormattedDecimal(value, EditQuantityDp); }
        }

        public decimal EditRate
        {
            get { return _editRate; }
            set
            {
                _editRate = value;

                RaisePropertyChanged(() => EditRate);
            }
        }

        /// <summary>
        /// This property is used for the edit rate edit text in the front end. The dp is input is based on the type the rate belongs to.
        /// Allowances have a different dp to other pay types.
        /// </summary>
        public string EditRateString
        {
            get
            {
                return _editRateString;
            }
            set
            {
                if (value == ".")
                {
                    _editRateString = "0.";
                }
                else
                {
                    // The rate always allows 4 decimal places. The cap depends on isAllowance:
                    // allowances are limited to AllowancesRateLimit, and other pay types to
                    // GeneralRateLimit.
                    _editRateString = GetFormattedDecimalStr(value, EditRateDp);

                    if (isAllowance && decimal.Parse(_editRateString) > PayPacketConstants.AllowancesRateLimit)
                    {
                        _editRateString = PayPacketConstants.AllowancesRateLimit.ToString();
                    }
                    else if(!isAllowance && decimal.Parse(_editRateString) > PayPacketConstants.GeneralRateLimit)
                    {
                        _editRateString = PayPacketConstants.GeneralRateLimit.ToString();
                    }
                }

                // The decimal rate is updated before CalculateTotal, because the total reads
                // EditRate and EditQuantity rather than the strings.
                EditRate = decimal.Parse(_editRateString);
                CalculateTotal();


                RaisePropertyChanged(() => EditRateString);
            }
        }

        public decimal EditQuantity
        {
            get { return _editQuantity; }
            set
            {
                _editQuantity = value;

                RaisePropertyChanged(() => EditQuantity);
            }
        }

        /// <summary>
        /// This property is used for the edit quantity edit text in the front end. The dp is input is based on the type the rate belongs to.
        /// Allowances have a different dp to other pay types.
        /// </summary>
        public string EditQuantityString
        {
            get
            {
                return _editQuantityString;
            }
            set
            {
                if (value == ".")
                {
                    _editQuantityString = "0.";
                }
                else
                {

                    // Allowance quantities keep 4 decimal places and are capped at
                    // AllowancesQuantityLimit. Other quantities keep 2 places and are capped at
                    // GeneralHoursLimit.
                    if (isAllowance)
                    {
                        _editQuantityString = GetFormattedDecimalStr(value, EditAllowanceQuantityDp);
                    }
                    else
                    {
                        _editQuantityString = GetFormattedDecimalStr(value, EditQuantityDp);
                    }

                    if (isAllowance && decimal.Parse(_editQuantityString) > PayPacketConstants.AllowancesQuantityLimit)
                    {
                        _editQuantityString = PayPacketConstants.AllowancesQuantityLimit.ToString();
                    }
                    else if (!isAllowance && decimal.Parse(_editQuantityString) > PayPacketConstants.GeneralHoursLimit)
                    {
                        _editQuantityString = PayPacketConstants.GeneralHoursLimit.ToString();
                    }
                }
                EditQuantity = decimal.Parse(_editQuantityString);
                CalculateTotal();
   
   

                RaisePropertyChanged(() => EditQuantityString);
            }
        }

        public DateTime? DcDate { get; set; }

        private void CalculateTotal()
        {
            // Salary items are prorated: the rate is divided by StandardQuantity and multiplied by
            // the quantity. For example, rate 1500, standard 75 and quantity 80 give 20 × 80 =
            // "1600.00". All other items use quantity × rate, so 7.5 × 12.5 gives "93.75". The
            // two-place string is parsed back in the EditTotal setter.
            EditTotal = Name.StartsWith("Salary")
                            ? ((EditRate/StandardQuantity)*EditQuantity).ToString("0.00")
                            : (EditQuantity*EditRate).ToString("0.00");
        }

        /// <summary>
        /// Reading gives the stored total as currency text in the current culture. Writing expects
        /// plain numeric text. The save uses the decimal field _editTotal, not this formatted
        /// string.
        /// </summary>
        public string EditTotal
        {
            get
            {
                return _editTotal.ToString("C2");
            }
            set
            {
                _editTotal = decimal.Parse(value);

                RaisePropertyChanged(() => EditTotal);
            }
        }

        public string Name
        {
            get { return _name; }
            set
            {
                _name = value;
                RaisePropertyChanged(() => Name);
            }
        }

        public string PayType
        {
            get
            {
                return _payType;
            }
            set
            {
                _payType = value;
                RaisePropertyChanged(() => PayType);
            } 
        }

        public void GoToEmployeePayDetails()
        {
            RequestNavigation("EmployeePayDetails");
        }


        public MvxCommand SaveQuantityAndRateCommand
        {
            get { return new MvxCommand(() => SaveQuantityAndRate()); }
        }


        public async void SaveQuantityAndRate()
        {
            try
            {
                IsFieldValid = false;
                // The save stops whenever IsFieldValid is true after validateFields runs with this
                // screen's NavName.
                validateFields(NavName);
                if (IsFieldValid)
                {
                    return;
                }

                IsLoading = true;

                var fieldWrapper = new EditFieldWrapper();
                var editedFieldList = new List<EditedField>();
                var editedField = new EditedField();

                // One EditedField carries the total, quantity, rate and name; it is the only entry
                // in ChangesMade.
                editedField.Amount = _editTotal;
                editedField.Quantity = _editQuantity;
                editedField.Rate = _editRate;
                editedField.Name = Name;

                // Maps the three known display pay types to the type names sent in the request
                // ("Payments", "OneOffPayments", "Leaves"). Any other PayType is sent as it is.
                if(PayType == "Normal Pay")
                {
                    editedField.Type = "Payments";
                }
                else if(PayType == "One Off Payments")
                {
                    editedField.Type = "OneOffPayments";
                }
                else if(PayType == "Leave")
                {
                    editedField.Type = "Leaves";
                }
                else
                {
                    editedField.Type = PayType;
                }

                editedFieldList.Add(editedField);

                fieldWrapper.ChangesMade = editedFieldList;

                // Without a date, nothing is saved yet. The full screen state, including the built
                // change list, goes to the "EditDcDate" screen.
                if (DcDate == null)
                {
                    var editableObject = new EditPayForEmployee
                    {
                        PayPeriod = PayPeriod,
                        PayGroupId = PayGroupId,
                        PayPacketId = PayPacketId,
                        EmployeeId = EmployeeId,
                        IsManualPay = IsManualPay,
                        isAllowance = isAllowance,
                        Name = Name,
                        PayType = PayType,
                        HoursPerDay = HoursPerDay,
                        DaysPerWeek = DaysPerWeek,
                        PayFrequency = PayFrequency,
                        EditQuantity = EditQuantity,
                        EditRate = EditRate,
                        Changes = fieldWrapper
                    };
                    RequestNavigation("EditDcDate",editableObject);
                }
                else
                {
                    fieldWrapper.DcDate = DcDate.Value.ToString("yyyy-MM-dd");
                    // Unlike EditAmountViewModel, the route here depends only on PayPacketId. Any
                    // id other than -1 saves against that pay packet, and -1 saves the employee as
                    // unpaid by pay period and employee id, whatever IsManualPay is.
                    var response = PayPacketId != -1 ? await _paymentSummaryManager.SaveField(PayPacketId.ToString(), fieldWrapper) : await _paymentSummaryManager.SaveUnpaidEmployee(PayPeriod, EmployeeId.ToString(), fieldWrapper);
                    if (IsResponseOkAndHandleError(response))
                    {
                        // Adopts the pay packet id returned by the server, so a packet created by
                        // an unpaid-employee save is used from now on.
                        PayPacketId = response.Data.PayPacketId;
                        GoToEmployeePayDetails();
                    }
                }
                IsLoading = false;
            }
            catch (Exception ex)
            {
                // Clears the loading flag on failure too; otherwise the screen would stay in its
                // loading state after an exception.
                IsLoading = false;
                HandleUncaughtException(ex);
            }
        }
    }
}
