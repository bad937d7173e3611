/*
 * Loads one employee's pay details for a period, turns them into headed groups of rows for an
 * expandable list, and routes each edit to another screen with string dictionaries or request
 * objects as navigation data. PayPacketId chooses the path: -1 marks an employee with no packet
 * yet, whose details are fetched by employee and period. For such an employee, Days Paid and a DC
 * date must be set and saved, and the save returns a real packet id. The edit methods all read
 * EmployeePayDetails.Data, so they assume a successful load has already happened. ClearPay sends
 * the inherited clear list, which EmployeeChecked may already have filled.
 */
using System;
using System.Collections.Generic;
using Cirrious.MvvmCross.ViewModels;
using ObveLia.NetPayMobile.Core.BusinessLayer.Entities;
using ObveLia.NetPayMobile.Core.BusinessLayer.Entities.ViewModels.ModelConstants;
using ObveLia.NetPayMobile.Core.BusinessLayer.Managers.Contracts;
using ObveLia.NetPayMobile.Core.BusinessLayer.Entities.WebResponses;
using ObveLia.NetPayMobile.Core.BusinessLayer.Entities.WebRequests;
using NetPayMobile.Core.BusinessLayer.Entities.WebResponses;
using RestSharp;

namespace ObveLia.NetPayMobile.Core.BusinessLayer.Entities.ViewModels.PayGroups.PaymentSummary
{
	public class EmployeePayDetailsViewModel : BasePaymentSummaryViewModel
	{
        public const string NavName = "EmployeePayDetails";
        private readonly IPaymentSummaryManager _paymentSummaryManager;
        /// <summary>
        /// The whole REST response is kept, and the edit and list-building methods read its Data.
        /// It is only assigned after the response passes IsResponseOkAndHandleError, so a failed
        /// reload keeps the previous details.
        /// </summary>
        private IRestResponse<EmployeePayDetailsResponse> _employeePayDetails;

        public IRestResponse<EmployeePayDetailsResponse> EmployeePayDetails
        {
            get
            {
                return _employeePayDetails;
            }
            set
            {
                _employeePayDetails = value;
                RaisePropertyChanged(() => EmployeePayDetails);
            }
        }

        private List<ExpandableListViewHeading> _listViewData;
        public List<ExpandableListViewHeading> ListViewData
        {
            get
            {
                return _listViewData;
            }
            set
            {
                _listViewData = value;
                RaisePropertyChanged(() => ListViewData);
            }
        }

        /// <summary>
        /// Controls whether the Add Leave Item heading is built.
        /// </summary>
        public bool IsUserReadOnly()
        {
            return IsUserReadOnly(_paymentSummaryManager);
        }

        public EmployeePayDetailsViewModel(IPaymentSummaryManager paymentSummaryManager)
        {
            _paymentSummaryManager = paymentSummaryManager;
            // An empty list is created here so that EmployeeChecked and ClearPay can add to it
            // straight away.
            ClearPayList = new ClearPayListWrapper();
        }

        /// <summary>
        /// This is async void, so callers cannot await it; every exception is caught and passed to
        /// HandleUncaughtException. With packet id -1 the unpaid-employee endpoint is queried by
        /// employee id and pay period; otherwise the packet id alone is sent.
        /// </summary>
        public async void GetEmployeePayDetails()
        {
            try
            {
                IsLoading = true;
                IRestResponse < EmployeePayDetailsResponse > employeePayDetails;
                if (PayPacketId == -1)
                {
                    employeePayDetails = await _paymentSummaryManager.RetrieveUnpaidEmployeeDetails(EmployeeId.ToString(), PayPeriod);
                }
                else
                {
                    employeePayDetails = await _paymentSummaryManager.RetrieveEmployeePayDetails(PayPacketId.ToString());
                }
                // Loading is switched off before the response check, so any error handling runs
                // after the busy state ends.
                IsLoading = false;

                if (IsResponseOkAndHandleError<EmployeePayDetailsResponse>(employeePayDetails))
                {
                    EmployeePayDetails = employeePayDetails;
                    // Built after EmployeePayDetails is assigned, because every Add* builder reads
                    // from it.
                    ListViewData = BuildExpandableListView();
                }
            }
            catch (Exception ex)
            {
                IsLoading = false;
                HandleUncaughtException(ex);
            }
        }
        public void GoToPaymentSummary()
        {
            RequestNavigation("PaymentSummary",null);
        }

        public MvxCommand GoToPaymentSummaryCommand
        {
            get
            {
                // A new command is created on each read of the property.
                return new MvxCommand(() => GoToPaymentSummary());
            }
        }
        public async System.Threading.Tasks.Task ClearPay()
        {
            try
            {
                IsLoading = true;
                // Adds the current packet to the shared list, which may already hold packets
                // checked through EmployeeChecked (or this packet from a failed try); all of them
                // are sent together.
                if (!ClearPayList.Contains(PayPacketId))
                {
                    ClearPayList.PayPackets.Add(new PayPacket(PayPacketId));
                }
                // The list is not emptied here, whether the call succeeds or fails.
                IRestResponse<PaymentSummaryResponse> clearPayResult = await _paymentSummaryManager.ClearPay(ClearPayList);
                IsLoading = false;
                if (IsResponseOkAndHandleError(clearPayResult))
                {
                    GoToPaymentSummary();
                }
            }
            catch (Exception ex)
            {
                IsLoading = false;
                HandleUncaughtException(ex);
            }
            
        }

        /// <summary>
        /// Works as a three-step gate. With no Days Paid, the user is sent to enter it. With no DC
        /// date, the current details are copied into an EditDcForEmployee and the DC date screen is
        /// opened; TempDcDate is still null in that copy. Only when both are present is the unpaid
        /// employee saved.
        /// </summary>
        public async void SaveDetails()
        {
            try
            {
                if (EmployeePayDetails.Data.DaysPaid == null)
                {
                    ForceDaysPaidInput();
                    return;
                }
                else if (EmployeePayDetails.Data.TempDcDate == null)
                {
                    var payDetails = EmployeePayDetails.Data;
                    var request = new EditDcForEmployee
                    {
                        PayPeriod = PayPeriod,
                        EmployeeId = EmployeeId,
                        PayPacketId = payDetails.PayPacketId,
                        EmployeeName = payDetails.EmployeeName,
                        NetPay = payDetails.NetPay,
                        DaysPaid = payDetails.DaysPaid,
                        TempDcDate = payDetails.TempDcDate,
                        Payments = payDetails.Payments,
                        Leaves = payDetails.Leaves,
                        OneOffPayments = payDetails.OneOffPayments,
                        Allowances = payDetails.Allowances,
                        Deductions = payDetails.Deductions,
                        EmployeeInfo = payDetails.EmployeeInfo,
                        PayGroupId = PayGroupId,
                        IsManualPay = IsManualPay
                    };
                    RequestNavigation("EditDcDate", request);
                    return;
                }
                IsLoading = true;
                var editedDaysPaid = new EditedDaysPaid();
                // Neither cast can throw, because both fields were checked for null above.
                editedDaysPaid.DaysPaid = (decimal)EmployeePayDetails.Data.DaysPaid;
                // The date is sent as yyyy-MM-dd, for example 2000-01-31.
                editedDaysPaid.DcDate = ((DateTime)EmployeePayDetails.Data.TempDcDate).ToString("yyyy-MM-dd");
                var saveResult = await _paymentSummaryManager.SaveUnpaidEmployee(PayPeriod, EmployeeId.ToString(), editedDaysPaid);
                IsLoading = false;
                if (IsResponseOkAndHandleError(saveResult))
                {
                    // The returned id replaces -1, so a navigation back to this screen takes the
                    // by-packet branch of GetEmployeePayDetails.
                    PayPacketId = saveResult.Data.PayPacketId;
                    GoToEmployeePayDetails();
                }
            }
            catch (Exception ex)
            {
                IsLoading = false;
                HandleUncaughtException(ex);
            }
        }

        public void GoToEmployeePayDetails()
        {
            RequestNavigation(NavName, null);
        }

        /// <summary>
        /// "Normal Pay" looks up the row by name in Payments; every other heading looks it up in
        /// Allowances. The first row with a matching name is used. Every value is passed as a
        /// string, so numbers and bools use their ToString forms, such as "True" and "False".
        /// </summary>
        public void EditRateAndQuantity(string fieldToEditName, string headingName)
        {
            Pay foundPay = null;
            if (EmployeePayDetails.Data.DaysPaid == null)
            {
                ForceDaysPaidInput();
                return;
            }
            if (headingName == "Normal Pay")
            {
                foreach (NormalPay payment in EmployeePayDetails.Data.Payments)
                {
                    if (fieldToEditName == payment.Name)
                    {
                        foundPay = payment;
                        break;
                    }
                }
            }
            else
            {
                foreach (Pay allowance in EmployeePayDetails.Data.Allowances)
                {
                    if (fieldToEditName == allowance.Name)
                    {
                        foundPay = allowance;
                        break;
                    }     
                }
            }
            var navData = new Dictionary<string, string>();
            navData.Add("EditQuantity", foundPay.Quantity.ToString());
            navData.Add("EditRate", foundPay.Rate.ToString());
            navData.Add("EditItemName", fieldToEditName);
            navData.Add("EditAmount", foundPay.Amount.ToString());
            navData.Add("HeadingName", headingName);
            var empInfo = EmployeePayDetails.Data.EmployeeInfo;
            navData.Add("PayType", empInfo.PayType);
            navData.Add("PayFrequency", empInfo.PayFrequency);
            navData.Add("DaysPerWeek", empInfo.DaysPerWeek.ToString());
            navData.Add("HoursPerDay", empInfo.HoursPerDay.ToString());

            // QuantityEditable comes from whichever of the two pay subtypes the row turned out to
            // be.
            if (foundPay is AllowancePay)
            {
                navData.Add("QuantityEditable", ((AllowancePay)foundPay).EditableQuantity.ToString());
            }
            if (foundPay is NormalPay)
            {
                navData.Add("QuantityEditable", ((NormalPay)foundPay).EditableQuantity.ToString());
            }
            navData.Add("IsAllowance", (foundPay is AllowancePay).ToString());
            RequestNavigation("EditRateAndQuantity", navData);
        }
        /// <summary>
        /// Unless the Add Leave Item button was tapped, the leave list is searched for a row
        /// matching both name and id.
        /// </summary>
        public void GoToLeaveDetails(string leaveType, int leaveId)
        {
            var navData = new Dictionary<string, string>();
            if (EmployeePayDetails.Data.DaysPaid == null)
            {
                ForceDaysPaidInput();
                return;
            }
            if (leaveType != "Add Leave Item")
            {
                foreach (LeavePay leave in EmployeePayDetails.Data.Leaves)
                {
                    if (leave.Name == leaveType && leave.LeaveId == leaveId)
                    {
                        leaveId = leave.LeaveId;
                        break;
                    }
                }
            }
            
            // When the employee has no packet yet, opening an existing leave item or Parental
            // Leave sends this screen a RequestSave action instead. Only a new item of any other
            // leave type goes on to the leave screen.
            if (PayPacketId == -1)
            {
                if (leaveId != PayPacketConstants.NewLeaveItemId || leaveType == "Parental Leave")
                {
                    RequestNavigation(EmployeePayDetailsViewModel.NavName, BasePaymentSummaryViewModel.UIAction.RequestSave);
                    return;
                }
            }
            navData.Add("EmployeeName", EmployeePayDetails.Data.EmployeeName);
            navData.Add("LeaveId", leaveId.ToString());
            navData.Add("LeaveType", leaveType);
            // A null TempDcDate formats to an empty string here.
            navData.Add("DcDate", $"{EmployeePayDetails.Data.TempDcDate:yyyy-MM-dd}");
            navData.Add("PaymentUnit", EmployeePayDetails.Data.EmployeeInfo.PaymentUnit.ToString());
            RequestNavigation("LeaveDeatils", navData);
        }

        /// <summary>
        /// This is async void: callers return as soon as it starts, and the amount editor only
        /// opens after the alert's task completes. The employee's PayType is used as the heading.
        /// </summary>
        private async void ForceDaysPaidInput()
        {
            await ShowAlertAsync("Unpaid Employee", "Please fill in Days Paid first");
            EditAmount("Days Paid", EmployeePayDetails.Data.EmployeeInfo.PayType);
        }
        /// <summary>
        /// Only "Days Paid" loads a real value; a null Days Paid becomes 0, and any other field
        /// keeps -10. The DC date is sent as dd/MM/yyyy, unlike the yyyy-MM-dd sent for leave, and
        /// a null date gives an empty string.
        /// </summary>
        public void EditAmount(string fieldToEditName, string headingName)
        {
            var amount = new decimal(-10);
            if (fieldToEditName == "Days Paid")
            {
                amount = EmployeePayDetails.Data.DaysPaid ?? decimal.Zero;
            }
            var employeeInfo = EmployeePayDetails.Data.EmployeeInfo;

            var navData = new Dictionary<string, string>();
            
            navData.Add("EditAmount", amount.ToString());
            navData.Add("EditItemName", fieldToEditName);
            navData.Add("HeadingName", headingName);
            navData.Add("FieldToEditName", fieldToEditName);
            navData.Add("PayFrequency", employeeInfo.PayFrequency);
            navData.Add("DcDate", string.Format("{0:dd/MM/yyyy}", EmployeePayDetails.Data.TempDcDate));
            navData.Add("IsManualPay",IsManualPay.ToString());
            RequestNavigation("EditAmount", navData);
        }

        /// <summary>
        /// Headings are added in this order: Normal Pay, Leave, Add Leave Item, One Off Payments,
        /// Allowances, Deductions, Net Pay. Normal Pay, Deductions and Net Pay are always present;
        /// Leave, One Off Payments and Allowances appear only when they have rows.
        /// </summary>
        List<ExpandableListViewHeading> BuildExpandableListView()
        {
            var result = new List<ExpandableListViewHeading>();

            AddNormalPay(result);

            AddLeave(result);

            if (!IsUserReadOnly())
            {
                AddLeaveButton(result);
            }

            AddOneOffPayments(result);

            AddAllowances(result);
            
            AddDeductions(result);

            AddNetPay(result);

            return result;
         }

        void AddNormalPay(List<ExpandableListViewHeading> listViewData)
        {
            List<ExpandableListViewSubHeading> subHeadings = new List<ExpandableListViewSubHeading>();
            foreach (NormalPay pay in EmployeePayDetails.Data.Payments)
            {
                // Rows whose names contain "Termination" are not editable.
                bool isEditable = pay.Name.Contains("Termination") ? false : true;
                subHeadings.Add(new ExpandableListViewSubHeading(pay.Name, pay.Amount, AmountType.Credit, isEditable));
            }
            
            listViewData.Add(new ExpandableListViewHeading("Normal Pay", AmountType.Credit, subHeadings));
            if (EmployeePayDetails.Data.DaysPaid == null)
            {
                // The Days Paid row is inserted after the heading has been added. This still shows
                // in the heading, because the heading holds the same list instance. TotalAmount
                // leaves this row out by its title.
                subHeadings.Insert(0, new ExpandableListViewSubHeading("Days Paid", null, AmountType.Number, true));
            }
            else
            {
                subHeadings.Insert(0, new ExpandableListViewSubHeading("Days Paid", EmployeePayDetails.Data.DaysPaid, AmountType.Number, true));
            }
        }

        void AddOneOffPayments(List<ExpandableListViewHeading> listViewData)
        {
            List<ExpandableListViewSubHeading> subHeadings = new List<ExpandableListViewSubHeading>();
            foreach (Pay pay in EmployeePayDetails.Data.OneOffPayments)
            {
                subHeadings.Add(new ExpandableListViewSubHeading(pay.Name, pay.Amount, AmountType.Credit, false));
            }
            if (subHeadings.Count > 0)
            {
                listViewData.Add(new ExpandableListViewHeading("One Off Payments", AmountType.Credit, subHeadings));
            }
        }

        void AddLeave(List<ExpandableListViewHeading> listViewData)
        {
            List<ExpandableListViewSubHeading> subHeadings = new List<ExpandableListViewSubHeading>();
            foreach (LeavePay leave in EmployeePayDetails.Data.Leaves)
            {
                // Only the row with exactly this name is read-only; every other leave row can be
                // edited and carries its LeaveId.
                bool isEditable = leave.Name != "8.00% Leave Entitlement (Pay as you go)";
                subHeadings.Add(new ExpandableListViewSubHeading(leave.Name, leave.Amount, AmountType.Credit, isEditable, leave.LeaveId));
            }
            if (subHeadings.Count > 0)
            {
                listViewData.Add(new ExpandableListViewHeading("Leave", AmountType.Credit, subHeadings));
            }
        }

        void AddAllowances(List<ExpandableListViewHeading> listViewData)
        {
            List<ExpandableListViewSubHeading> subHeadings = new List<ExpandableListViewSubHeading>();
            foreach (Pay pay in EmployeePayDetails.Data.Allowances)
            {
                subHeadings.Add(new ExpandableListViewSubHeading(pay.Name, pay.Amount, AmountType.Credit, true));
            }
            if (subHeadings.Count > 0)
            {
                listViewData.Add(new ExpandableListViewHeading("Allowances", AmountType.Credit, subHeadings));
            }
        }

        void AddDeductions(List<ExpandableListViewHeading> listViewData)
        {
            List<ExpandableListViewSubHeading> subHeadings = new List<ExpandableListViewSubHeading>();
            foreach (Pay pay in EmployeePayDetails.Data.Deductions)
            {
                subHeadings.Add(new ExpandableListViewSubHeading(pay.Name, pay.Amount, AmountType.Debit, false));
            }
            listViewData.Add(new ExpandableListViewHeading("Deductions", AmountType.Debit, subHeadings));
        }

        void AddNetPay(List<ExpandableListViewHeading> listViewData)
        {
            // With null sub-headings, TotalAmount returns this stored NetPay instead of a sum.
            ExpandableListViewHeading netPay = new ExpandableListViewHeading("Net Pay", AmountType.Credit, null);
            netPay.TotalAmount = EmployeePayDetails.Data.NetPay;
            listViewData.Add(netPay);
        }

        void AddLeaveButton(List<ExpandableListViewHeading> listViewData)
        {
            // Has no rows, so its TotalAmount is the default 0. Its title matches the value
            // GoToLeaveDetails checks for.
            ExpandableListViewHeading leaveButton = new ExpandableListViewHeading("Add Leave Item", AmountType.Number , null);
            listViewData.Add(leaveButton);
        }
    }

    public class ExpandableListViewHeading
    {
        public List<ExpandableListViewSubHeading> SubHeadings { get; set; }
        public string Title { get; set; }
        public bool IsExpanded { get; set; }
        private decimal _totalAmount;
        public AmountType AmountType;
        /// <summary>
        /// With sub-headings present, the setter's value is ignored. The getter sums every row
        /// except "Days Paid" and null amounts: Days Paid 5, Ordinary 1000 and Overtime 200 give
        /// 1200.
        /// </summary>
        public decimal TotalAmount
        {
            get
            {
                if (SubHeadings == null)
                {
                    return _totalAmount;
                }
                else
                {
                    decimal result = 0;
                    foreach (ExpandableListViewSubHeading subHeading in SubHeadings)
                    {
                        if (subHeading.Title != "Days Paid" && subHeading.Amount != null)
                        {
                            result += (decimal)subHeading.Amount;
                        }

                    }
                    return result;
                }

            }
            set
            {
                _totalAmount = value;
            }
        }
        public ExpandableListViewHeading(string title, AmountType amountType, List<ExpandableListViewSubHeading> subHeadings)
        {
            this.Title = title;
            this.SubHeadings = subHeadings;
            this.AmountType = amountType;
        }
    }

    public class ExpandableListViewSubHeading
    {
        public string Title;
        public decimal? Amount;
        public AmountType AmountType;
        public bool IsEditable;
        public int LeaveId;
        /// <summary>
        /// Rows that are not leave rows keep the NonLeaveItemId default; only AddLeave passes a
        /// real id.
        /// </summary>
        public ExpandableListViewSubHeading(string title, decimal? amount, AmountType amountType, bool isEditable, int LeaveId = PayPacketConstants.NonLeaveItemId)
        {
            this.Title = title;
            this.Amount = amount;
            this.AmountType = amountType;
            this.IsEditable = isEditable;
            this.LeaveId = LeaveId;

        }
    }
}
