/*
 * Shows and confirms a direct credit date, opened from one of five screens that each pass their
 * data as a JSON string extra under their own key. OnCreate checks those keys in a fixed order,
 * deserializes the first one found into the view model, and stores the key in IntentCameFrom.
 * Every later way out reads that key to rebuild the extras the originating screen expects: view
 * model requests through OnNavigationRequest, and menu or up taps through OnOptionsItemSelected.
 * The save item opens a date picker, and the picked date comes back through UpdateViewModel.
 */
using System;

using Android.App;
using Android.Content;
using Android.Runtime;
using Android.OS;
using Android.Views;
using Android.Widget;
using Android.Support.V7.App;
using RestSharp;
using NetPayMobile.Core.BusinessLayer.Entities.ViewModels.PayGroups.DcDate;
using NetPayMobile.Core.BusinessLayer.Entities.WebResponses;
using ObveLia.NetPayMobile.AndroidApp.Activities.Base;
using ObveLia.NetPayMobile.Core.BusinessLayer.Entities.WebResponses;
using ObveLia.NetPayMobile.AndroidApp.Activities.PayGroups.PaymentSummary;
using ObveLia.NetPayMobile.Core.BusinessLayer.Entities.WebRequests;

namespace ObveLia.NetPayMobile.AndroidApp.Activities.PayGroups.DcDate
{
    /// <summary>
    /// With NoHistory the activity does not stay on the back stack once left, so each return path
    /// starts the target activity again with freshly built extras instead of finishing back to it.
    /// </summary>
    [Activity(Theme = "@style/myAppWithTitleBar", NoHistory = true, ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait)]
    public class EditDcDateActivity : BaseMvxActionBarActivity
    {
        /// <summary>
        /// Typed view of the base view model; the cast throws InvalidCastException if the base
        /// holds another type.
        /// </summary>
        public EditDcDateViewModel ViewModel
        {
            get { return (EditDcDateViewModel)base.ViewModel; }
            set { base.ViewModel = value; }
        }

        protected override void OnCreate(Android.OS.Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            #region View models

            // Only the first matching key is used, so if an intent carried several, the earlier
            // branch wins. If none match, no model is filled and IntentCameFrom keeps whatever
            // value the view model already had.
            if (Intent.HasExtra("PayGroupModelData"))
            {
                // This path fills EditForPayGroup only and leaves SelectedDcDate untouched.
                ViewModel.EditForPayGroup = SimpleJson.DeserializeObject<OneTouchPayResponse>(Intent.GetStringExtra("PayGroupModelData"));
                ViewModel.IntentCameFrom = "PayGroupModelData";
            }

            else if (Intent.HasExtra("EmployeeDetailsViewModelData"))
            {
                var employeeDetailsData = SimpleJson.DeserializeObject<EditDcForEmployee>(Intent.GetStringExtra("EmployeeDetailsViewModelData"));
                ViewModel.EmployeePayDetails = employeeDetailsData;
                // Only the employee path seeds SelectedDcDate, from the TempDcDate it was sent, so
                // the picker later opens on that date instead of today.
                ViewModel.SelectedDcDate = employeeDetailsData.TempDcDate;
                ViewModel.IntentCameFrom = "EmployeeDetailsViewModelData";
            }

            else if (Intent.HasExtra("LeaveDetailModelData"))
            {
                ViewModel.LeaveItem = SimpleJson.DeserializeObject<EditedLeaveItem>(Intent.GetStringExtra("LeaveDetailModelData"));
                ViewModel.IntentCameFrom = "LeaveDetailModelData";
            }
            else if (Intent.HasExtra("EditPayModelData"))
            {
                ViewModel.EditPay = SimpleJson.DeserializeObject<EditPayForEmployee>(Intent.GetStringExtra("EditPayModelData"));
                ViewModel.IntentCameFrom = "EditPayModelData";

            }
            else if (Intent.HasExtra("EditAmountModelData"))
            {
                ViewModel.EditAmount = SimpleJson.DeserializeObject<EditAmountForEmployee>(Intent.GetStringExtra("EditAmountModelData"));
                ViewModel.IntentCameFrom = "EditAmountModelData";
            }

            #endregion

            // The up arrow enabled here is not the save item, so its taps land in the switch of
            // OnOptionsItemSelected.
            var ab = SupportActionBar;
            ab.SetDisplayHomeAsUpEnabled(true);
            ab.SetHomeButtonEnabled(true);

            progress.SetMessage(GetString(Resource.String.loading_content));
            // The layout must be set before the FindViewById calls below, which return views from
            // it.
            SetContentView(Resource.Layout.EdtiDcDate);

            // The label is filled once here from SelectedDcDateDisplay.
            FindViewById<TextView>(Resource.Id.edit_dc_date_textview).Text = ViewModel.SelectedDcDateDisplay;
            Title = "Confirm Direct Credit Date";
            FindViewById<Button>(Resource.Id.ConfirmEditDCDateButton).SetBackgroundResource(ResourceManager.Button);
        }

        #region Navigations

        /// <summary>
        /// Reopens this same activity with parameter serialized under the employee key, so the new
        /// instance's OnCreate takes the employee branch.
        /// </summary>
        public void NavigateToEditDcDate(object parameter)
        {
            Intent editDcDatePage = new Intent(this, typeof(EditDcDateActivity));
            editDcDatePage.PutExtra("EmployeeDetailsViewModelData", SimpleJson.SerializeObject(parameter));
            StartActivity(editDcDatePage);
        }

        /// <summary>
        /// Always passes LeaveItem as the model and forwards expandLeave, which only the leave
        /// branch of SetExtraForEmployeeDetailActivity reads.
        /// </summary>
        public void NavigateToEmployeePayDetails(bool? expandLeave = false)
        {
            SetExtraForEmployeeDetailActivity(ViewModel.LeaveItem, expandLeave);
        }

        protected override void OnResume()
        {
            base.OnResume();
            // Title was set in OnCreate, so the screen hit is reported as "Confirm Direct Credit
            // Date".
            GARegisterScreenHit(Title);
        }

        /// <summary>
        /// Builds the EmployeePayDetailsActivity intent from the model type matching
        /// IntentCameFrom; a non-null objectModel takes precedence over the view model's copy.
        /// Every branch sends EmployeeId, PayPeriod and PayGroupId as they are, and PayPacketId and
        /// IsManualPay as strings. For "PayGroupModelData" or any other value, no extras are added
        /// but the activity still starts.
        /// </summary>
        private void SetExtraForEmployeeDetailActivity(object objectModel, bool? expandLeave = false)
        {
            Intent employeeDetails = new Intent(this, typeof(EmployeePayDetailsActivity));

            #region Same Intent Put Extras
			
			// PayPacketId, PayGroupId, PayPeriod, IsManualPay, EmployeeId 

            if (ViewModel.IntentCameFrom == "EmployeeDetailsViewModelData")
            {
                // Casting a null objectModel gives null, so ?? falls back to the view model's
                // copy; a non-null object of another type throws InvalidCastException.
                var employeePayDetails = (EditDcForEmployee) objectModel ?? ViewModel.EmployeePayDetails;

                employeeDetails.PutExtra("EmployeeId", employeePayDetails.EmployeeId);
                employeeDetails.PutExtra("PayPeriod", employeePayDetails.PayPeriod);
                employeeDetails.PutExtra("PayGroupId", employeePayDetails.PayGroupId);
                employeeDetails.PutExtra("PayPacketId", employeePayDetails.PayPacketId.ToString());
                employeeDetails.PutExtra("IsManualPay", employeePayDetails.IsManualPay.ToString());
            }

            else if (ViewModel.IntentCameFrom == "EditPayModelData")
            {
                var employeePayDetails = (EditPayForEmployee)objectModel ?? ViewModel.EditPay;

                employeeDetails.PutExtra("EmployeeId", employeePayDetails.EmployeeId);
                employeeDetails.PutExtra("PayPeriod", employeePayDetails.PayPeriod);
                employeeDetails.PutExtra("PayGroupId", employeePayDetails.PayGroupId);
                employeeDetails.PutExtra("PayPacketId", employeePayDetails.PayPacketId.ToString());
                employeeDetails.PutExtra("IsManualPay", employeePayDetails.IsManualPay.ToString());
            }

            else if (ViewModel.IntentCameFrom == "EditAmountModelData")
            {
                var employeePayDetails = (EditAmountForEmployee)objectModel ?? ViewModel.EditAmount;

                employeeDetails.PutExtra("EmployeeId", employeePayDetails.EmployeeId);
                employeeDetails.PutExtra("PayPeriod", employeePayDetails.PayPeriod);
                employeeDetails.PutExtra("PayGroupId", employeePayDetails.PayGroupId);
                employeeDetails.PutExtra("PayPacketId", employeePayDetails.PayPacketId.ToString());
                employeeDetails.PutExtra("IsManualPay", employeePayDetails.IsManualPay.ToString());
            }

            else if (ViewModel.IntentCameFrom == "LeaveDetailModelData")
            {
                var employeePayDetails = (EditedLeaveItem)objectModel ?? ViewModel.LeaveItem;
                // The leave path copies the caller's list state from this activity's own intent
                // unchanged. For example, a count of 2 copies ExpandedGroup0 and ExpandedGroup1,
                // and missing keys come through as 0.
                var expandedGroupsCount = Intent.GetIntExtra("ExpandedGroupsCount", 0);

                employeeDetails.PutExtra("EmployeeId", employeePayDetails.EmployeeId);
                employeeDetails.PutExtra("PayPeriod", employeePayDetails.PayPeriod);
                employeeDetails.PutExtra("PayGroupId", employeePayDetails.PayGroupId);
                employeeDetails.PutExtra("PayPacketId", employeePayDetails.PayPacketId.ToString());
                employeeDetails.PutExtra("IsManualPay", employeePayDetails.IsManualPay.ToString());
                // expandLeave must be non-null here, because .Value throws
                // InvalidOperationException on null.
                employeeDetails.PutExtra("ExpandLeave", expandLeave.Value);
                employeeDetails.PutExtra("ExpandedGroupsCount", expandedGroupsCount);
                for (var i = 0; i < expandedGroupsCount; i++)
                {
                    employeeDetails.PutExtra("ExpandedGroup" + i, Intent.GetIntExtra("ExpandedGroup" + i, 0));
                }
                employeeDetails.PutExtra("list_pos", Intent.GetIntExtra("list_pos", 0));
                employeeDetails.PutExtra("list_state", Intent.GetParcelableExtra("list_state"));
                employeeDetails.PutExtra("item_pos", Intent.GetIntExtra("item_pos", 0));
            }
            #endregion

            StartActivity(employeeDetails);
        }

        /// <summary>
        /// Handles navigation names raised by the view model; a name not listed here does nothing.
        /// The "LeaveDeatils" spelling must match the sender exactly.
        /// </summary>
        public override void OnNavigationRequest(string navigationName, object parameter)
        {
            if (navigationName == "Landing")
            {
                StartActivity(typeof(PayGroupsActivity));
            }

            else if (navigationName == "Logout")
            {
                NavigateToLoginPage();
            }

            else if (navigationName == "EmployeePayDetails")
            {
                // parameter is cast to the model type of the current origin; a null parameter
                // falls back to the view model's own copy.
                SetExtraForEmployeeDetailActivity(parameter); // TakesIn EditDcForEmployee
            }

            else if (navigationName == "LeaveDeatils")
            {
                // parameter as bool? yields null for anything that is not a bool, and that null
                // reaches the .Value read in the leave branch.
                NavigateToEmployeePayDetails(parameter as bool?); // Takes in whether the leave group opens expanded
            }

        }
        #endregion

        /// <summary>
        /// Any item other than save, including the up arrow, returns to the screen named by
        /// IntentCameFrom. True is always returned, so the item counts as handled.
        /// </summary>
        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            if (item.ItemId == Resource.Id.save_dc_date_menu)
            {
                // DisplayDialog ignores its id argument.
                DisplayDialog(0);
            }
            else
            {
                switch (ViewModel.IntentCameFrom)
                {
                    case "PayGroupModelData":
                        StartActivity(typeof(PayGroupsActivity));
                        break;

                    case "EmployeeDetailsViewModelData":
                        // expandLeave is left at its default of false.
                        SetExtraForEmployeeDetailActivity(ViewModel.EmployeePayDetails);
                        break;

                    case "LeaveDetailModelData":
                                               
                        // Returns to LeaveDetailsActivity with the leave's identity. The numeric
                        // and flag values are sent as strings.
                        Intent leaveDetails = new Intent(this, typeof(LeaveDetailsActivity));
                        leaveDetails.PutExtra("EmployeeId", ViewModel.LeaveItem.EmployeeId);
                        leaveDetails.PutExtra("PayPeriod", ViewModel.LeaveItem.PayPeriod);
                        leaveDetails.PutExtra("PayGroupId", ViewModel.LeaveItem.PayGroupId);
                        leaveDetails.PutExtra("PayPacketId", ViewModel.LeaveItem.PayPacketId.ToString());
                        leaveDetails.PutExtra("IsManualPay", ViewModel.LeaveItem.IsManualPay.ToString());
                        leaveDetails.PutExtra("LeaveId", ViewModel.LeaveItem.LeaveId.ToString());
                        leaveDetails.PutExtra("LeaveType", ViewModel.LeaveItem.SelectedLeaveTypeName.ToString());

                        // DcDate is added only when set, so the receiver finds the key absent
                        // instead of receiving an empty date.
                        if (ViewModel.LeaveItem.DcDate != null)
                            leaveDetails.PutExtra("DcDate", ViewModel.LeaveItem.DcDate.ToString());
                        leaveDetails.PutExtra("PaymentUnit", ViewModel.LeaveItem.PaymentUnit.ToString());
                        StartActivity(leaveDetails);
                        break;

                    case "EditPayModelData":
                        // Rebuilds the extras that EditPayActivity's loader parses. HoursPerDay,
                        // DaysPerWeek, PayPacketId and IsManualPay go as strings, and IsAllowance
                        // goes as a bool. DcDate and QuantityEditable are not sent, so there
                        // DcDate becomes null and the quantity field stays focusable.
                        Intent editPayDetails = new Intent(this, typeof(EditPayActivity));
                        editPayDetails.PutExtra("EmployeeId", ViewModel.EditPay.EmployeeId);
                        editPayDetails.PutExtra("PayPeriod", ViewModel.EditPay.PayPeriod);
                        editPayDetails.PutExtra("PayGroupId", ViewModel.EditPay.PayGroupId);
                        editPayDetails.PutExtra("PayPacketId", ViewModel.EditPay.PayPacketId.ToString());
                        editPayDetails.PutExtra("IsManualPay", ViewModel.EditPay.IsManualPay.ToString());
                        editPayDetails.PutExtra("IsAllowance", ViewModel.EditPay.isAllowance);
                        editPayDetails.PutExtra("EditItemName", ViewModel.EditPay.Name);
                        editPayDetails.PutExtra("HeadingName", ViewModel.EditPay.PayType);
                        editPayDetails.PutExtra("HoursPerDay", ViewModel.EditPay.HoursPerDay.ToString());
                        editPayDetails.PutExtra("DaysPerWeek", ViewModel.EditPay.DaysPerWeek.ToString());
                        editPayDetails.PutExtra("PayFrequency", ViewModel.EditPay.PayFrequency);
                        editPayDetails.PutExtra("EditQuantity", ViewModel.EditPay.EditQuantity.ToString());
                        editPayDetails.PutExtra("EditRate", ViewModel.EditPay.EditRate.ToString());
                        StartActivity(editPayDetails);
                        break;

                    case "EditAmountModelData":
                        // Unlike the other branches, PayGroupId is converted with ToString here.
                        Intent editAmountPayDetails = new Intent(this, typeof(EditAmountActivity));
                        editAmountPayDetails.PutExtra("EmployeeId", ViewModel.EditAmount.EmployeeId);
                        editAmountPayDetails.PutExtra("PayPeriod", ViewModel.EditAmount.PayPeriod);
                        editAmountPayDetails.PutExtra("PayGroupId", ViewModel.EditAmount.PayGroupId.ToString());
                        editAmountPayDetails.PutExtra("PayPacketId", ViewModel.EditAmount.PayPacketId.ToString());
                        editAmountPayDetails.PutExtra("IsManualPay", ViewModel.EditAmount.IsManualPay.ToString());
                        editAmountPayDetails.PutExtra("PayFrequency", ViewModel.EditAmount.PayFrequency);
                        editAmountPayDetails.PutExtra("EditItemName", ViewModel.EditAmount.FieldName);
                        editAmountPayDetails.PutExtra("EditAmount", ViewModel.EditAmount.EditAmount);
                        StartActivity(editAmountPayDetails);
                        break;
                }
            }
            return true;
        }

        /// <summary>
        /// Date picker callback; only the result of the DC date dialog, identified by its title
        /// string id, is applied. A result that is not a DateTime sets SelectedDcDate to null.
        /// </summary>
        public override void UpdateViewModel(object o, int dialogTitleId)
        {
            if (dialogTitleId == Resource.String.select_dc_date_pay_run)
            {
                DateTime? selectedDate = o as DateTime?;
                ViewModel.SelectedDcDate = selectedDate;
            }
        }

        private string[] payTypes = new[] { "All pays", "Manual pays only" };

        private void DisplayDialog(int id)
        {
            // Falls back to today when no date is selected. The date is passed as text from
            // DateTime.ToString, which follows the current culture.
            var dateToShow = (ViewModel.SelectedDcDate.HasValue) ? ViewModel.SelectedDcDate.Value : DateTime.Today;
            // The title id passed here is the same one UpdateViewModel checks, which routes the
            // picked date back.
            ShowDatePicker(dateToShow.ToString(), Resource.String.select_dc_date_pay_run);
        }

        public override void OnBackPressed()
        {
            // base is not called, so the default finish on back does not run; GoToPreviousPage on
            // the view model decides what happens.
            ViewModel.GoToPreviousPage();
        }

        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            // This menu holds the save_dc_date_menu item that OnOptionsItemSelected checks.
            MenuInflater.Inflate(Resource.Menu.edit_dc_date_menu, menu);
            return base.OnCreateOptionsMenu(menu);
        }
    }
}
