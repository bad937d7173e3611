/*
 * Drives a screen for viewing and editing one leave item in a pay packet, and keeps a running
 * leave balance in step with the amounts entered. GetLeaveBalancesAndTypes loads balances and
 * leave types into dictionaries keyed by name and, for an existing item, chains into GetLeaveItem.
 * Changing the leave type or either date calls GetLeaveDetails, which fetches hours, days, rate
 * and dates and pushes them through the string setters. Those setters clamp input, update the
 * numeric mirrors, recompute amount and weeks, and rebuild the displayed balance from a stored
 * baseline (TempBalance or TempBalances). The _isGettingLeaveItem flag is shared state that stops
 * nested fetches while a response is being applied. GlobalFlags.UseLeaveInWeeks switches between
 * one balance per category and three-entry lists indexed 0 hours, 1 days, 2 weeks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ObveLia.NetPayMobile.Core.BusinessLayer.Entities.ViewModels.ModelConstants;
using ObveLia.NetPayMobile.Core.BusinessLayer.Entities.WebRequests;
using ObveLia.NetPayMobile.Core.BusinessLayer.Entities.WebResponses;
using ObveLia.NetPayMobile.Core.BusinessLayer.Managers.Contracts;
using RestSharp;
using NetPayMobile.Core.Shared;

namespace ObveLia.NetPayMobile.Core.BusinessLayer.Entities.ViewModels.PayGroups.PaymentSummary
{
    public class LeaveDetailsViewModel : BasePaymentSummaryViewModel
    {
        /// <summary>
        /// Screen name handed to validateFields when SaveLeave checks the fields.
        /// </summary>
        public const string NavName = "LeaveDeatils";
        /// <summary>
        /// While null, SaveLeave does not save but navigates to "EditDcDate" with the edited item;
        /// once set, it is sent in the save request as a yyyy-MM-dd date.
        /// </summary>
        public DateTime? DcDate { get; set; }
        /// <summary>
        /// Starts true. While true, the Hours, Days and Weeks setters skip balance updates unless
        /// the item is new. The first RateStr assignment sets it to false, so the order in which
        /// fields are filled from a response decides which of them touch the balance.
        /// </summary>
        public bool PageLoading { get; set; } = true;
        /// <summary>
        /// Set while a leave fetch is in flight or its response is being applied. GetLeaveDetails
        /// returns at once while it is true, and UpdateLeaveBalance does nothing while it is true.
        /// </summary>
        private bool _isGettingLeaveItem;
        /// <summary>
        /// Starts as Write from the constructor and is replaced by SetUserRole after each
        /// successful fetch.
        /// </summary>
        public UserRoles UserRole { get; set; }

        private List<LeaveType> _leaveTypesList;
        /// <summary>
        /// Created lazily as an empty list, then replaced with a copy of the dictionary values each
        /// time LeaveTypes is assigned.
        /// </summary>
        public List<LeaveType> LeaveTypesList { get { return _leaveTypesList ?? (_leaveTypesList = new List<LeaveType>());  } set { _leaveTypesList = value; RaisePropertyChanged(() => LeaveTypesList); } }

        /// <summary>
        /// Picked by SetUserRole. Split leave or "Annual Leave Clearance Payment" gives ReadOnly,
        /// "Annual Leave Cash Up" gives WriteAndReadOnlyDate, a response carrying a LeaveRequestId
        /// gives WriteOnlyRate, and anything else gives Write.
        /// </summary>
        public enum UserRoles
        {
            ReadOnly, WriteOnlyRate, WriteAndReadOnlyDate, Write
        }

        private readonly IPaymentSummaryManager _paymentSummaryManager;

        public LeaveDetailsViewModel(IPaymentSummaryManager paymentSummaryManager)
        {
            _paymentSummaryManager = paymentSummaryManager;
            ClearPayList = new ClearPayListWrapper();
            this.UserRole = UserRoles.Write;
        }

        #region Properties

        #region IsNewLeaveItem

        /// <summary>
        /// True when SelectedLeaveId equals the new-item constant. In that case
        /// GetLeaveBalancesAndTypes does not load a saved item, and the quantity setters update
        /// balances even while PageLoading is still true.
        /// </summary>
        public bool IsNewLeaveItem
        {
            get { return (this.SelectedLeaveId == PayPacketConstants.NewLeaveItemId); }
        }

        #endregion IsNewLeaveItem

        #region NewLeaveItemResponse

        private IRestResponse<NewLeaveItemResponse> _newLeaveItemResponse;

        /// <summary>
        /// Holds the successful response from GetLeaveBalancesAndTypes from which the balance and
        /// type dictionaries are built.
        /// </summary>
        public IRestResponse<NewLeaveItemResponse> NewLeaveItemResponse
        {
            get { return _newLeaveItemResponse; }
            set { _newLeaveItemResponse = value; RaisePropertyChanged(() => NewLeaveItemResponse); }
        }

        #endregion NewLeaveItemResponse

        #region LeaveDetailsResponse

        private IRestResponse<LeaveDetailsResponse> _leaveDetailsResponse;

        /// <summary>
        /// The last leave-details response. GetLeaveDetails rolls back to its dates on a failed
        /// fetch, and SaveLeave reads its LeaveIsSplit, so it must hold data before saving.
        /// GetLeaveItem assigns it even when the response was not OK.
        /// </summary>
        public IRestResponse<LeaveDetailsResponse> LeaveDetailsResponse
        {
            get { return _leaveDetailsResponse; }
            set { _leaveDetailsResponse = value; RaisePropertyChanged(() => LeaveDetailsResponse); }
        }

        #endregion LeaveDetailsResponse

        #region LeaveDetails

        private LeaveDetailsResponse _leaveDetails;

        public LeaveDetailsResponse LeaveDetails
        {
            get { return _leaveDetails; }
            set { _leaveDetails = value; RaisePropertyChanged(() => LeaveDetails); }
        }

        #endregion LeaveDetails

        #region LeaveBalances

        Dictionary<string, LeaveSummary> _leaveBalances;

        /// <summary>
        /// Keyed by leave summary Name. Every lookup goes through ResolveLeaveTypeName, so a
        /// selected type such as "Sick Leave Taken" finds the "Sick Leave" entry.
        /// </summary>
        public Dictionary<string, LeaveSummary> LeaveBalances
        {
            get { return _leaveBalances; }
            set { _leaveBalances = value; RaisePropertyChanged(() => LeaveBalances); }
        }

        #endregion

        #region LeaveTypes

        Dictionary<string, LeaveType> _leaveTypes;

        /// <summary>
        /// The setter reads value.Values to rebuild LeaveTypesList, so it needs a non-null
        /// dictionary. The keys must match the SelectedLeaveTypeName values, because
        /// GetLeaveDetails and SaveLeave index this dictionary with that name.
        /// </summary>
        public Dictionary<string, LeaveType> LeaveTypes
        {
            get { return _leaveTypes; }
            set
            {
                _leaveTypes = value;
                LeaveTypesList = new List<LeaveType>(value.Values);
                RaisePropertyChanged(() => LeaveTypes);
            }
        }

        #endregion

        #region SelectedLeaveId

        /// <summary>
        /// Sent as a string to the retrieve and clear calls, and compared with the new-item
        /// constant by IsNewLeaveItem.
        /// </summary>
        public int SelectedLeaveId { get; set; }

        #endregion

        #region IsFieldValid

        /// <summary>
        /// SaveLeave reads it straight after validateFields and stops without saving when it is
        /// false.
        /// </summary>
        public bool IsFieldValid { get; set; }

        #endregion

        #region LeaveTypePickerValue

        private string _leaveTypePickerValue;

        /// <summary>
        /// Mirrors SelectedLeaveTypeName each time the selected type changes.
        /// </summary>
        public string LeaveTypePickerValue
        {
            get { return _leaveTypePickerValue; }
            set { _leaveTypePickerValue = value; RaisePropertyChanged(() => LeaveTypePickerValue); }
        }

        #endregion

        #region SelectedLeaveTypeNameProperty

        private string _selectedLeaveTypeName;
        private string _previousSelectedLeaveTypeName;

        public string SelectedLeaveTypeName
        {
            get { return _selectedLeaveTypeName; }
            set
            {
                if (_selectedLeaveTypeName != value)
                {
                    // Before switching type, the outgoing category's Balance (and, in weeks mode,
                    // Balances) is reset to its baseline, so the old category does not keep
                    // showing the amounts entered under it.
                    var outgoingLeaveCategoryKey = ResolveLeaveTypeName();
                    // The key is resolved before _selectedLeaveTypeName is overwritten, so it
                    // names the outgoing category. The first assignment, made while the name is
                    // still null, skips the reset.
                    if (SelectedLeaveTypeName != null && LeaveBalances != null &&
                        LeaveBalances.ContainsKey(outgoingLeaveCategoryKey))
                    {
                        LeaveBalances[outgoingLeaveCategoryKey].Balance = LeaveBalances[outgoingLeaveCategoryKey].TempBalance;
                        if (GlobalFlags.UseLeaveInWeeks)
                        {
                            LeaveBalances[outgoingLeaveCategoryKey].Balances = new List<decimal?>(LeaveBalances[outgoingLeaveCategoryKey].TempBalances);
                        }
                        RaisePropertyChanged(() => LeaveBalances);
                    }
                    // Kept so that GetLeaveDetails can switch back to this type if the fetch for
                    // the new type fails.
                    _previousSelectedLeaveTypeName = _selectedLeaveTypeName;
                    _selectedLeaveTypeName = value;
                    LeaveTypePickerValue = value;
                    // The fetch is async void, so the setter raises its change notification
                    // without waiting for the new hours and rates.
                    GetLeaveDetails();
                    RaisePropertyChanged(() => SelectedLeaveTypeName);
                }
            }
        }

        #endregion

        #region FromDatePickerValueProperty

        private DateTime? _fromDatePickerValue;

        /// <summary>
        /// Returns today until it is assigned. Setting FromDate copies into this value, but setting
        /// this value does not change FromDate.
        /// </summary>
        public DateTime FromDatePickerValue
        {
            get { return _fromDatePickerValue ?? DateTime.Today; }
            set { _fromDatePickerValue = value; RaisePropertyChanged(() => FromDatePickerValue); }
        }

        #endregion

        #region ToDatePickerValueProperty

        private DateTime? _toDatePickerValue;

        public DateTime ToDatePickerValue
        {
            get { return _toDatePickerValue ?? DateTime.Today; }
            set { _toDatePickerValue = value; RaisePropertyChanged(() => ToDatePickerValue); }
        }

        #endregion

        #region FromDateProperty

        private DateTime? _fromDate;

        /// <summary>
        /// The getter falls back to today, but GetLeaveDetails tests _fromDate itself. A fetch
        /// therefore waits until both dates have really been assigned, unless the type is "Annual
        /// Leave Cash Up".
        /// </summary>
        public DateTime FromDate
        {
            get { return _fromDate ?? DateTime.Today; }
            set
            {
                _fromDate = value;
                FromDatePickerValue = value;
                // Setting the previous name equal to the current one means a failed fetch after a
                // date change restores the earlier dates rather than switching the type back.
                _previousSelectedLeaveTypeName = SelectedLeaveTypeName;
                GetLeaveDetails();
                RaisePropertyChanged(() => FromDate);
            }
        }

        #endregion

        #region ToDateProperty

        private DateTime? _toDate;

        /// <summary>
        /// Works like FromDate: it copies into the picker value, marks the current type as previous
        /// and triggers a fetch.
        /// </summary>
        public DateTime ToDate
        {
            get { return _toDate ?? DateTime.Today; }
            set
            {
                _toDate = value;
                ToDatePickerValue = value;
                _previousSelectedLeaveTypeName = SelectedLeaveTypeName;
                GetLeaveDetails();
                RaisePropertyChanged(() => ToDate);
            }
        }

        #endregion

        decimal? _hoursPerWeek;
        decimal? _daysPerWeek;

        /// <summary>
        /// Filled from the weeks-mode response, with a missing value becoming 0. GetWeeksValue uses
        /// them to turn hours or days into weeks.
        /// </summary>
        public decimal? HoursPerWeek { get { return _hoursPerWeek; } set { _hoursPerWeek = value; } }
        public decimal? DaysPerWeek { get { return _daysPerWeek; } set { _daysPerWeek = value; } }

        #region HoursStrProperty

        private string _hoursStr;

        /// <summary>
        /// Clamps the entry to the range 0 to LeaveHoursLimit. For example, "-3" becomes "0" and
        /// anything above the limit becomes the limit's text. Unparseable text leaves decimalValue
        /// at 0 and so falls through to GetFormattedDecimalStr with 4 places.
        /// </summary>
        public string HoursStr
        {
            get { return _hoursStr; }
            set
            {
                decimal decimalValue;
                decimal.TryParse(value, out decimalValue);
                if (decimalValue > PayPacketConstants.LeaveHoursLimit)
                {
                    _hoursStr = PayPacketConstants.LeaveHoursLimit.ToString();
                }
                else if (decimalValue < 0)
                {
                    _hoursStr = 0.ToString();
                }
                else
                {
                    _hoursStr = GetFormattedDecimalStr(value, 4);
                }

                // An empty string maps to zero. Any other result is parsed strictly, so it has to
                // be numeric text at this point.
                if (_hoursStr != string.Empty)
                    Hours = decimal.Parse(_hoursStr);
                else
                    Hours = decimal.Zero;

                // Weeks are recomputed before the amount, because in weeks mode the annual-leave
                // amount is Rate times Weeks.
                CalculateWeeks();
                CalculateAmount();

                // Balances are left alone during the initial load of a saved item, so the loaded
                // quantity is not subtracted twice from a baseline that already accounts for it.
                if (!PageLoading || IsNewLeaveItem)
                {
                    if (GlobalFlags.UseLeaveInWeeks)
                    {
                        UpdateLeaveBalanceLIW(0, Hours); // Leave unit = Hours => unitId = 0
                    }
                    else
                    {
                        UpdateLeaveBalance();
                    }
                }

                RaisePropertyChanged(() => HoursStr);
            }
        }

        #endregion HoursStrProperty

        #region RateStrProperty

        private string _rateStr;

        /// <summary>
        /// Clamps to the range 0 to LeaveRateLimit with 4 decimal places. It changes only Rate and
        /// the amount, never a balance.
        /// </summary>
        public string RateStr
        {
            get { return _rateStr; }
            set
            {
                decimal decimalValue;
                decimal.TryParse(value, out decimalValue);
                if (decimalValue > PayPacketConstants.LeaveRateLimit)
                {
                    _rateStr = PayPacketConstants.LeaveRateLimit.ToString();
                }
                else if (decimalValue < 0)
                {
                    _rateStr = 0.ToString();
                }
                else
                {
                    _rateStr = GetFormattedDecimalStr(value, 4);
                }

                Rate = _rateStr != string.Empty ? decimal.Parse(_rateStr) : decimal.Zero;

                CalculateAmount();

                RaisePropertyChanged(() => RateStr);
                // The first rate ends the loading phase. In SetPropertyFromResponse this happens
                // after HoursStr and before DaysStr, so the days value from that response already
                // goes through the balance update.
                if (PageLoading)
                    PageLoading = false;
            }
        }

        #endregion RateStrProperty

        #region DaysStrProperty

        private string _daysStr;

        /// <summary>
        /// Clamps to the range 0 to LeaveDaysLimit with 2 decimal places. It does not recompute the
        /// amount, because the amount uses Hours or Weeks only.
        /// </summary>
        public string DaysStr
        {
            get { return _daysStr; }
            set
            {
                decimal decimalValue;
                decimal.TryParse(value, out decimalValue);
                if (decimalValue > PayPacketConstants.LeaveDaysLimit)
                {
                    _daysStr = PayPacketConstants.LeaveDaysLimit.ToString();
                }
                else if (decimalValue < 0)
                {
                    _daysStr = 0.ToString();
                }
                else
                {
                    _daysStr = GetFormattedDecimalStr(value, 2);
                }

                if (_daysStr != string.Empty)
                    Days = decimal.Parse(_daysStr);
                else
                    Days = decimal.Zero;


                if (!PageLoading || IsNewLeaveItem)
                {
                    if (GlobalFlags.UseLeaveInWeeks)
                    {
                        UpdateLeaveBalanceLIW(1, Days); // Leave unit = Days => unitId = 1
                    }
                    else
                    {
                        UpdateLeaveBalance();
                    }
                }

                RaisePropertyChanged(() => DaysStr);

                // Runs after the balance update and the notification. In weeks mode, if the
                // payment unit is Days, it can overwrite WeeksStr.
                CalculateWeeks();
            }
        }

        #endregion DaysStrProperty

        /// <summary>
        /// Reads a property of this instance by name through reflection and casts it to decimal.
        /// The name must match a decimal property such as Hours or Days; GetProperty returns null
        /// for an unknown name, and the call then throws.
        /// </summary>
        private decimal GetValueFor(string propertyName)
        {
            return (decimal)(this.GetType().GetProperty(propertyName).GetValue(this, null));
        }

        /// <summary>
        /// Converts the value of the named unit into weeks using the matching per-week figure. Any
        /// unit name other than "Hours" or "Days" gives 0.
        /// </summary>
        private decimal GetWeeksValue(string paymentUnitName)
        {
            decimal weeksValue = 0m;
            if(paymentUnitName == "Hours")
            {
                weeksValue = LeavePeriodHelper.HoursToWeeks(this.GetValueFor(paymentUnitName), this.HoursPerWeek);
            }
            else if(paymentUnitName == "Days")
            {
                weeksValue = LeavePeriodHelper.DaysToWeeks(this.GetValueFor(paymentUnitName), this.DaysPerWeek);
            }
            return weeksValue;
        }

        /// <summary>
        /// Acts only in weeks mode and only for "Annual Leave" or "Annual Leave Cash Up", compared
        /// with spaces removed. It needs a non-null SelectedLeaveTypeName.
        /// </summary>
        public void CalculateWeeks()
        {
            if(GlobalFlags.UseLeaveInWeeks)
            {
                if(this.SelectedLeaveTypeName.Replace(" ", "") == "AnnualLeave" || this.SelectedLeaveTypeName.Replace(" ", "") == "AnnualLeaveCashUp")
                {
                    // Turns the item's byte unit id into a property name that GetValueFor and
                    // GetWeeksValue can read.
                    string paymentUnitName = global::NetPayMobile.Core.Shared.PaymentUnitHelper.PaymentUnitNameFromId(PaymentUnit);
                    // Only a positive quantity writes WeeksStr, so clearing hours or days to zero
                    // leaves the previous weeks figure in place.
                    if(this.GetValueFor(paymentUnitName) > 0)
                    {
                        decimal weeksValue = GetWeeksValue(paymentUnitName);
                        WeeksStr = string.Format("{0:0.00}", weeksValue);
                    }
                }
            }
        }

        #region WeeksStrProperty

        private string _weeksStr;

        /// <summary>
        /// Clamps to the range 0 to LeaveWeeksLimit with 2 decimal places. When CalculateWeeks sets
        /// it, this setter also recomputes the amount and updates the weeks entry of the balance.
        /// </summary>
        public string WeeksStr
        {
            get { return _weeksStr; }
            set
            {
                decimal decimalValue;
                decimal.TryParse(value, out decimalValue);
                if (decimalValue > PayPacketConstants.LeaveWeeksLimit)
                {
                    _weeksStr = PayPacketConstants.LeaveWeeksLimit.ToString();
                }
                else if (decimalValue < 0)
                {
                    _weeksStr = 0.ToString();
                }
                else
                {
                    _weeksStr = GetFormattedDecimalStr(value, 2);
                }

                if (_weeksStr != string.Empty)
                    Weeks = decimal.Parse(_weeksStr);
                else
                    Weeks = decimal.Zero;

                CalculateAmount();

                if (!PageLoading || IsNewLeaveItem)
                {
                    if (GlobalFlags.UseLeaveInWeeks)
                    {
                        UpdateLeaveBalanceLIW(2, Weeks); // Leave unit = Weeks => unitId = 2
                    }
                    else
                    {
                        UpdateLeaveBalance();
                    }
                }

                RaisePropertyChanged(() => WeeksStr);
            }
        }

        #endregion WeeksStrProperty
        
        /// <summary>
        /// Numeric mirrors of the string fields, written only through the string setters and sent
        /// as they are in the save request.
        /// </summary>
        public decimal Hours { get; set; }

        public decimal Rate { get; set; }

        public decimal Days { get; set; }

        public decimal Weeks { get; set; }

        /// <summary>
        /// Unit id that CalculateWeeks converts to a property name to decide whether hours or days
        /// drive the weeks figure.
        /// </summary>
        public byte PaymentUnit { get; set; }

        private decimal _amount;

        /// <summary>
        /// The getter formats the stored decimal as currency in the current culture. The setter
        /// uses TryParse with default styles, so empty or unparseable text, including a
        /// currency-formatted string, stores 0.
        /// </summary>
        public string Amount
        {
            get { return _amount.ToString("C2"); }
            set
            {
                decimal.TryParse(value, out _amount);
                RaisePropertyChanged(() => Amount);
            }
        }

        #endregion Properties
        
        /// <summary>
        /// Loads a saved item. It first moves the balance baseline so that it excludes this item's
        /// own quantity. It then applies the dates with the fetch suppressed, fills the fields and
        /// rebuilds the displayed balance. Errors are handled here because the method is async
        /// void.
        /// </summary>
        public async void GetLeaveItem()
        {
            try
            {
                _isGettingLeaveItem = true;

                IsLoading = true;
                IRestResponse<LeaveDetailsResponse> response = await _paymentSummaryManager.RetrieveLeaveItem(SelectedLeaveId.ToString());
                IsLoading = false;

                if (IsResponseOkAndHandleError(response))
                {
                    var leaveCategoryKey = ResolveLeaveTypeName();
                    // The baseline is raised by the saved quantity for taken leave and lowered for
                    // earned leave. For example, with a balance of 40 hours and a saved 8 hours
                    // taken, TempBalance becomes 48, and re-entering 8 hours then shows 48 − 8 =
                    // 40.
                    if (LeaveBalances.ContainsKey(leaveCategoryKey))
                    {
                        if (GlobalFlags.UseLeaveInWeeks)
                        {
                            UpdateTempBalances(response.Data.Duration);
                        }
                        else
                        {
                            // Only "Hours" and "Days" units adjust the single baseline; any other
                            // unit leaves it unchanged.
                            if (LeaveBalances[leaveCategoryKey].Unit == "Hours")
                            {
                                if (response.Data.Hours.HasValue)
                                    if (SelectedLeaveTypeName.Contains("Earned"))
                                    {
                                        LeaveBalances[leaveCategoryKey].TempBalance -= response.Data.Hours.Value;
                                    }
                                    else
                                    {
                                        LeaveBalances[leaveCategoryKey].TempBalance += response.Data.Hours.Value;
                                    }

                            }
                            if (LeaveBalances[leaveCategoryKey].Unit == "Days")
                            {
                                if (response.Data.Days.HasValue)
                                    if (SelectedLeaveTypeName.Contains("Earned"))
                                    {
                                        LeaveBalances[leaveCategoryKey].TempBalance -= response.Data.Days.Value;
                                    }
                                    else
                                    {
                                        LeaveBalances[leaveCategoryKey].TempBalance += response.Data.Days.Value;
                                    }
                            }
                        }
                    }

                    // The flag is still set here, so these date setters' calls to GetLeaveDetails
                    // return without fetching.
                    FromDate = response.Data.FromDate;
                    ToDate = response.Data.ToDate;

                    SetUserRole(response);
                    if (GlobalFlags.UseLeaveInWeeks)
                    {
                        SetPropertyFromResponseLIW(response);
                        UpdateLeaveBalanceLIW(response.Data.Duration);
                    }
                    else
                    {
                        SetPropertyFromResponse(response);
                        UpdateLeaveBalance();
                    }
                }

                LeaveDetailsResponse = response;
                _isGettingLeaveItem = false;
            }
            catch (Exception e)
            {
                // On any exception the flag is cleared and the screen leaves for the employee pay
                // details.
                IsLoading = false;
                _isGettingLeaveItem = false;
                HandleUncaughtException(e);
                GoToEmployeePayDetails();
            }
        }

        /// <summary>
        /// Maps the selected type name to a balance key. "Taken" or "Earned" is removed and the
        /// result trimmed, for example "Sick Leave Taken" becomes "Sick Leave", and "Annual Leave
        /// Cash Up" maps to "Annual Leave". A null name gives an empty key, and only the first
        /// matching rule applies.
        /// </summary>
        private string ResolveLeaveTypeName()
        {
            var ret = SelectedLeaveTypeName ?? string.Empty;

            if (ret.Contains("Taken"))
            {
                ret = ret.Replace("Taken", string.Empty).Trim();
            }
            else if (ret.Contains("Earned"))
            {
                ret = ret.Replace("Earned", string.Empty).Trim();
            }
            else if (ret == "Annual Leave Cash Up")
            {
                ret = "Annual Leave";
            }

            return ret;
        }

        /// <summary>
        /// Fetches hours, days, rate and dates for the current type and date range. The guard skips
        /// the fetch while one is in flight or before types load. It also skips on the "Select a
        /// Leave" placeholder or a missing date, except for "Annual Leave Cash Up", which then
        /// fetches with dates defaulting to today.
        /// </summary>
        private async void GetLeaveDetails()
        {
                if (_isGettingLeaveItem || LeaveTypes == null || (SelectedLeaveTypeName == "Select a Leave" || !_fromDate.HasValue || !_toDate.HasValue) && (SelectedLeaveTypeName != "Annual Leave Cash Up"))
                {
                    return;
                }

            try
            {
                IsLoading = true;
                _isGettingLeaveItem = true;

                // Indexing LeaveTypes by the selected name throws for an unknown name; the catch
                // below handles that. Dates are sent without a time-zone offset.
                IRestResponse<LeaveDetailsResponse> response =
                    await _paymentSummaryManager.RetrieveLeaveHoursAndRates(SelectedLeaveId.ToString(),
                        EmployeeId.ToString(), PayPacketId.ToString(), LeaveTypes[SelectedLeaveTypeName].LeaveCode, PayPeriod, FromDate.ToString("yyyy-MM-dd'T'HH:mm:ss"), ToDate.ToString("yyyy-MM-dd'T'HH:mm:ss"));

                IsLoading = false;

                if (IsResponseOkAndHandleError(response))
                {
                    // Assigning the dates re-enters their setters while the flag is still set, so
                    // no second fetch starts. The flag is cleared only afterwards, so the field
                    // setters that follow can update the balance.
                    FromDate = response.Data.FromDate;
                    ToDate = response.Data.ToDate;
                    _isGettingLeaveItem = false;

                    if (GlobalFlags.UseLeaveInWeeks)
                    {
                        SetPropertyFromResponseLIW(response);
                    }
                    else
                    {
                        SetPropertyFromResponse(response);
                    }

                    SetUserRole(response);

                    LeaveDetailsResponse = response;
                }
                else
                {
                    // On failure the screen is rolled back to the last good response. Both
                    // branches re-enter setters, whose fetch returns at once while the flag is set.
                    if (LeaveDetailsResponse != null)
                    {
                        if (_previousSelectedLeaveTypeName != null && !_previousSelectedLeaveTypeName.Equals(SelectedLeaveTypeName))
                        {
                            SelectedLeaveTypeName = _previousSelectedLeaveTypeName;
                        }
                        else
                        {
                            FromDate = LeaveDetailsResponse.Data.FromDate;
                            ToDate = LeaveDetailsResponse.Data.ToDate;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // The finally block clears the flag whether the request succeeded, failed or
                // threw. The early return above runs before the try block, so it never touches the
                // flag.
                IsLoading = false;
                HandleUncaughtException(e);
            }
            finally
            {
                _isGettingLeaveItem = false;
            }
        }

        /// <summary>
        /// The order matters: RateStr ends PageLoading, so HoursStr is applied under the old
        /// loading state and DaysStr under the new one. A response amount, when present, replaces
        /// the amount just computed from rate and hours.
        /// </summary>
        private void SetPropertyFromResponse(IRestResponse<LeaveDetailsResponse> response)
        {
            if (response.Data.Hours.HasValue)
            {
                HoursStr = response.Data.Hours.ToString();
            }
            else
            {
                HoursStr = string.Empty;
            }

            if (response.Data.Rate.HasValue)
            {
                RateStr = response.Data.Rate.ToString();
            }
            else
            {
                RateStr = string.Empty;
            }

            if (response.Data.Days.HasValue)
            {
                DaysStr = response.Data.Days.ToString();
            }
            else
            {
                DaysStr = string.Empty;
            }

            if (response.Data.Amount.HasValue)
            {
                Amount = response.Data.Amount.Value.ToString();
            }
        }

        /// <summary>
        /// Per-week figures are set first because the HoursStr and DaysStr setters call
        /// CalculateWeeks, which reads them. Duration is indexed 0 hours, 1 days, 2 weeks, and for
        /// annual types a positive hours or days value can overwrite the weeks just set. An empty
        /// Amount stores 0.
        /// </summary>
        private void SetPropertyFromResponseLIW(IRestResponse<LeaveDetailsResponse> response)
        {
            HoursPerWeek = response.Data.HoursPerWeek ?? 0;
            DaysPerWeek = response.Data.DaysPerWeek ?? 0;

            WeeksStr = response.Data.Duration[2]?.ToString() ?? string.Empty;
            HoursStr = response.Data.Duration[0]?.ToString() ?? string.Empty;
            DaysStr = response.Data.Duration[1]?.ToString() ?? string.Empty;
            RateStr = response.Data.Rate?.ToString() ?? string.Empty;
            Amount = response.Data.Amount?.ToString() ?? string.Empty;
        }

        /// <summary>
        /// Conditions are checked in order, so split leave or a clearance payment makes the item
        /// read-only even when a leave request id is present.
        /// </summary>
        private void SetUserRole(IRestResponse<LeaveDetailsResponse> response)
        {
            if ((response.Data.LeaveIsSplit.HasValue && response.Data.LeaveIsSplit.Value == true) || (SelectedLeaveTypeName == "Annual Leave Clearance Payment"))
            {
                UserRole = UserRoles.ReadOnly;
            }
            else if (SelectedLeaveTypeName == "Annual Leave Cash Up")
            {   // Restrict user from changing dates on Cash Up type
                UserRole = UserRoles.WriteAndReadOnlyDate;
            }
            else if (response.Data.LeaveRequestId.HasValue)
            {
                UserRole = UserRoles.WriteOnlyRate;
            }
            else
            {
                UserRole = UserRoles.Write;
            }
        }

        /// <summary>
        /// Entry point for the screen. Balances are stored before GetLeaveItem runs, because
        /// GetLeaveItem looks up the selected category in them.
        /// </summary>
        public async void GetLeaveBalancesAndTypes()
        {
            try
            {
                IsLoading = true;
                IRestResponse<NewLeaveItemResponse> response =
                    await
                        _paymentSummaryManager.RetrieveLeaveBalancesAndTypes(EmployeeId.ToString(),
                            PayPeriod, PayPacketId.ToString());

                IsLoading = false;

                if (IsResponseOkAndHandleError(response))
                {
                    NewLeaveItemResponse = response;
                    LeaveBalances = GetLeaveBalances(response);
                    LeaveTypes = GetLeaveTypes(response);
                    if (!IsNewLeaveItem)
                    {
                        GetLeaveItem();
                    }
                }
            }
            catch (Exception e)
            {
                IsLoading = false;
                HandleUncaughtException(e);
                GoToEmployeePayDetails();
            }
        }

        /// <summary>
        /// Copies each Balance into TempBalance as the baseline for later edits. In weeks mode it
        /// copies the first three Balances entries into a separate list, so later edits to Balances
        /// leave the baseline intact. Dictionary.Add throws on a duplicate Name.
        /// </summary>
        private Dictionary<string, LeaveSummary> GetLeaveBalances(IRestResponse<NewLeaveItemResponse> response)
        {
            var dicLeaveBalances = new Dictionary<string, LeaveSummary>();

            foreach (var balance in response.Data.LeaveSummaries)
            {
                if (GlobalFlags.UseLeaveInWeeks)
                {
                    balance.TempBalances = new List<decimal?>
                    {
                        balance.Balances[0],
                        balance.Balances[1],
                        balance.Balances[2]
                    };
                }

                balance.TempBalance = balance.Balance;
                dicLeaveBalances.Add(balance.Name, balance);
            }

            return dicLeaveBalances;
        }

        /// <summary>
        /// Rebuilds the balance from the baseline: TempBalance minus the entered quantity for taken
        /// leave, plus for earned leave. For example, a baseline of 48, a "Days" unit and Days 2
        /// give 46 taken or 50 earned. It is skipped while a fetch is being applied or when the
        /// category has no balance.
        /// </summary>
        private void UpdateLeaveBalance()
        {
            var leaveCategoryKey = ResolveLeaveTypeName();

            if (!_isGettingLeaveItem && LeaveBalances.ContainsKey(leaveCategoryKey))
            {
                if (SelectedLeaveTypeName.Contains("Earned"))
                {
                    LeaveBalances[leaveCategoryKey].Balance = LeaveBalances[leaveCategoryKey].TempBalance + GetLeaveHoursOrDays(LeaveBalances[leaveCategoryKey]);
                }
                else
                {
                    if (LeaveBalances.ContainsKey(leaveCategoryKey))
                    {
                        LeaveBalances[leaveCategoryKey].Balance = LeaveBalances[leaveCategoryKey].TempBalance - GetLeaveHoursOrDays(LeaveBalances[leaveCategoryKey]);
                    }
                }
                RaisePropertyChanged(() => LeaveBalances);
            }
        }

        /// <summary>
        /// Updates one entry of the three-entry balance from its baseline; unitId follows the
        /// Duration order. A null value gives a null entry, because lifted decimal arithmetic
        /// yields null.
        /// </summary>
        private void UpdateLeaveBalanceLIW(int unitId, decimal? value)
        {
            var leaveCategoryKey = ResolveLeaveTypeName();
            if (SelectedLeaveTypeName.Contains("Earned"))
            {
                LeaveBalances[leaveCategoryKey].Balances[unitId] = LeaveBalances[leaveCategoryKey].TempBalances[unitId] + value;
            }
            else
            {
                if (LeaveBalances.ContainsKey(leaveCategoryKey))
                {
                    LeaveBalances[leaveCategoryKey].Balances[unitId] = LeaveBalances[leaveCategoryKey].TempBalances[unitId] - value;
                }
            }
            RaisePropertyChanged(() => LeaveBalances);
        }

        /// <summary>
        /// Applies all three durations of a loaded item in the order hours, days, weeks.
        /// </summary>
        private void UpdateLeaveBalanceLIW(List<decimal?> durations)
        {
            UpdateLeaveBalanceLIW(0, durations[0]);
            UpdateLeaveBalanceLIW(1, durations[1]);
            UpdateLeaveBalanceLIW(2, durations[2]);
        }

        /// <summary>
        /// The weeks-mode counterpart of the baseline adjustment in GetLeaveItem: the saved
        /// durations are added back for taken leave and subtracted for earned leave, entry by
        /// entry.
        /// </summary>
        private void UpdateTempBalances(List<decimal?> durations)
        {
            string leaveCategoryKey = ResolveLeaveTypeName();
            if (SelectedLeaveTypeName.Contains("Earned"))
            {
                LeaveBalances[leaveCategoryKey].TempBalances[0] = LeaveBalances[leaveCategoryKey].TempBalances[0] - durations[0];
                LeaveBalances[leaveCategoryKey].TempBalances[1] = LeaveBalances[leaveCategoryKey].TempBalances[1] - durations[1];
                LeaveBalances[leaveCategoryKey].TempBalances[2] = LeaveBalances[leaveCategoryKey].TempBalances[2] - durations[2];
            }
            else
            {
                LeaveBalances[leaveCategoryKey].TempBalances[0] = LeaveBalances[leaveCategoryKey].TempBalances[0] + durations[0];
                LeaveBalances[leaveCategoryKey].TempBalances[1] = LeaveBalances[leaveCategoryKey].TempBalances[1] + durations[1];
                LeaveBalances[leaveCategoryKey].TempBalances[2] = LeaveBalances[leaveCategoryKey].TempBalances[2] + durations[2];
            }
        }

        /// <summary>
        /// Keyed by type Name, the same text that SelectedLeaveTypeName holds. A duplicate name
        /// makes Add throw.
        /// </summary>
        private Dictionary<string, LeaveType> GetLeaveTypes(IRestResponse<NewLeaveItemResponse> response)
        {
            var dicLeaveTypes = new Dictionary<string, LeaveType>();

                foreach (var type in response.Data.LeaveTypes)
                {
                    dicLeaveTypes.Add(type.Name, type);
                }

            return dicLeaveTypes;
        }

        /// <summary>
        /// Returns Days when the category unit is "Days" and Hours for every other unit.
        /// </summary>
        private decimal GetLeaveHoursOrDays(LeaveSummary leaveType)
        {
            if (leaveType.Unit == "Days")
            {
                return Days;
            }
            return Hours;
        }

        /// <summary>
        /// In weeks mode, annual types are paid Rate times Weeks; every other case uses Rate times
        /// Hours and never Days. For example, rate 25 and 7.5 hours give "187.50", which the Amount
        /// setter parses back.
        /// </summary>
        private void CalculateAmount()
        {
            if(GlobalFlags.UseLeaveInWeeks)
            {
                if(this.SelectedLeaveTypeName.Replace(" ", "") == "AnnualLeave" || this.SelectedLeaveTypeName.Replace(" ", "") == "AnnualLeaveCashUp")
                {
                    Amount = (Rate * Weeks).ToString("0.00");
                    return;
                }
            }

            Amount = (Rate*Hours).ToString("0.00");
        }

        public void GoToEmployeePayDetails(object parameter = null)
        {
            RequestNavigation("EmployeePayDetails", parameter);
        }

        /// <summary>
        /// After validation succeeds, a missing DcDate diverts to the date screen, passing a fuller
        /// item with employee, pay group, manual-pay flag and type name. Otherwise the leave is
        /// saved with DcDate. On success the returned PayPacketId is stored before navigating back
        /// with true.
        /// </summary>
        public async void SaveLeave()
        {
            try
            {
                validateFields(NavName);

                if (!IsFieldValid)
                    return;

                if (DcDate == null)
                {
                    var editedLeave = new EditedLeaveItem
                    {
                        LeaveId = SelectedLeaveId,
                        PayPacketId = PayPacketId,
                        LeaveCode = LeaveTypes[SelectedLeaveTypeName].LeaveCode,
                        FromDate = FromDate.ToString("yyyy-MM-dd'T'HH:mm:ss"),
                        ToDate = ToDate.ToString("yyyy-MM-dd'T'HH:mm:ss"),
                        Hours = Hours,
                        Days = Days,
                        Rate = Rate,
                        LeaveIsSplit = LeaveDetailsResponse.Data.LeaveIsSplit,
                        EmployeeId = EmployeeId,
                        PayPeriod = PayPeriod,
                        PayGroupId = PayGroupId,
                        IsManualPay = IsManualPay,
                        SelectedLeaveTypeName = SelectedLeaveTypeName
                    };

                    RequestNavigation("EditDcDate", editedLeave);
                    return;
                }

                IsLoading = true;

                var requestParameters = new EditedLeaveItem
                {
                    LeaveId = SelectedLeaveId,
                    PayPacketId = PayPacketId,
                    LeaveCode = LeaveTypes[SelectedLeaveTypeName].LeaveCode,
                    FromDate = FromDate.ToString("yyyy-MM-dd'T'HH:mm:ss"),
                    ToDate = ToDate.ToString("yyyy-MM-dd'T'HH:mm:ss"),
                    Hours = Hours,
                    Days = Days,
                    Rate = Rate,
                    LeaveIsSplit = LeaveDetailsResponse.Data.LeaveIsSplit,
                    DcDate = string.Format("{0:yyyy-MM-dd}", DcDate.Value)
                };

                IRestResponse<EditedFieldResponse> response = await _paymentSummaryManager.SaveLeaveItem(PayPeriod, EmployeeId.ToString(), requestParameters);

                IsLoading = false;

                if (IsResponseOkAndHandleError(response))
                {
                    PayPacketId = response.Data.PayPacketId;
                    GoToEmployeePayDetails(true);
                }
            }
            catch (Exception e)
            {
                IsLoading = false;
                HandleUncaughtException(e);
            }
        }

        /// <summary>
        /// Clears the selected item by id. On success it stores the returned PayPacketId and
        /// navigates back without a parameter; unlike the other loaders, it returns a Task that
        /// callers can await.
        /// </summary>
        public async Task ClearLeave()
        {
            try
            {
                IsLoading = true;
                IRestResponse<EditedFieldResponse> response = await _paymentSummaryManager.ClearLeaveItem(SelectedLeaveId.ToString());
                IsLoading = false;
                if (IsResponseOkAndHandleError(response))
                {
                    PayPacketId = response.Data.PayPacketId;
                    GoToEmployeePayDetails();
                }
            }
            catch (Exception e)
            {
                IsLoading = false;
                HandleUncaughtException(e);
            }
        }
    }
}
