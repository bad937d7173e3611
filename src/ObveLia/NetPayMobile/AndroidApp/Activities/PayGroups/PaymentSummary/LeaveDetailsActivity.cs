/*
 * Shows one leave item from an employee's pay packet and lets the user add, edit or clear it.
 * OnCreate copies the employee and pay context from the intent extras into the view model, then
 * starts loading balances and leave types. From then on the screen reacts to view-model property
 * changes: balances refresh the list, a details response sets field visibility, editability and
 * the save item, and date changes update their labels. The user's role decides which inputs take
 * touch focus and whether the save menu item is enabled. Field checks run when the view model
 * sends a FieldValidation navigation request, and the result goes back through IsFieldValid.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq.Expressions;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.OS;
using Android.Support.V7.App;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using ObveLia.NetPayMobile.AndroidApp.Activities.Base;
using ObveLia.NetPayMobile.AndroidApp.Activities.PayGroups.DcDate;
using ObveLia.NetPayMobile.AndroidApp.Adapters;
using ObveLia.NetPayMobile.Core.BusinessLayer.Entities.ViewModels.ModelConstants;
using ObveLia.NetPayMobile.Core.BusinessLayer.Entities.ViewModels.PayGroups.PaymentSummary;
using ObveLia.NetPayMobile.Core.BusinessLayer.Entities.WebResponses;
using NetPayMobile.Core.Shared;
using RestSharp;

namespace ObveLia.NetPayMobile.AndroidApp.Activities.PayGroups.PaymentSummary
{
    /// <summary>
    /// NoHistory drops this activity from the back stack once the user leaves it. Back and up
    /// therefore go through the view model and start EmployeePayDetailsActivity with a new intent
    /// rather than returning to an earlier screen.
    /// </summary>
    [Activity (Label = "Leave Item", ScreenOrientation = ScreenOrientation.Portrait, WindowSoftInputMode = SoftInput.AdjustPan, NoHistory = true, Theme = "@style/myAppWithTitleBar")]
    public class LeaveDetailsActivity : BaseMvxActionBarActivity
    {

        private ListView leaveBalancesListView;
        private View warningViewContainer;
        private TextView fromDateView, toDateView, leaveTypeView, amountView;
        private EditText hoursView, rateView, daysView, weeksView;
        private LinearLayout hoursContainer, rateContainer, amountContainer, daysContainer, weeksContainer;

        /// <summary>
        /// Read only by OnCreateOptionsMenu. It stays false until ApplyUserRoleToEditFields runs,
        /// so the save item is disabled until a details response has arrived.
        /// </summary>
        private bool enableSave;

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            progress.SetMessage (GetString (Resource.String.progress_saving));

            var ab = SupportActionBar;
            ab.SetDisplayHomeAsUpEnabled(true);
            ab.SetHomeButtonEnabled(true);
            SetContentView(Resource.Layout.LeaveDetails);
                
            // The view fields must be found before the handler below can run and before
            // SetupViewListeners attaches listeners to them.
            SetupUIElements();
            // Dispatches on the name of the changed property; changes to any other property are
            // ignored here.
            ViewModel.PropertyChanged += (sender, e) =>
            {
                if(e.PropertyName == ViewModel.GetPropertyName(() => ViewModel.LeaveBalances))
                {
                    SetupLeaveBalancesListView();
                }
                else if(e.PropertyName == ViewModel.GetPropertyName(() => ViewModel.LeaveDetailsResponse))
                {
                    // Visibility is set before editability. Both depend on the same response, and
                    // validation later checks only visible fields.
                    ToggleFieldVisibility();
                    ApplyUserRoleToEditFields();
                }
                else if(e.PropertyName == ViewModel.GetPropertyName(() => ViewModel.FromDate))
                {
                    fromDateView.Text = ViewModel.FromDate.ToString ("dd MMM yyyy");
                }
                else if(e.PropertyName == ViewModel.GetPropertyName(() => ViewModel.ToDate))
                {
                    toDateView.Text = ViewModel.ToDate.ToString ("dd MMM yyyy");
                }
            };

            SetupViewListeners ();
            // Looked up before GetLeaveBalancesAndTypes is called. DisplayWarnings and
            // DismissWarnings use it from ToggleFieldVisibility.
            warningViewContainer = FindViewById(Resource.Id.warningViewContainer);

            //Employee Details
            LoadLeaveDetailsEmployeeInfo();

            TextView name = FindViewById<TextView>(Resource.Id.name);

            name.Text = Intent.GetStringExtra ("EmployeeName");

            // Called after LoadLeaveDetailsEmployeeInfo, so the employee, pay packet and leave ids
            // are already on the view model.
            ViewModel.GetLeaveBalancesAndTypes ();

            //Backgrounds
            TextView circleIcon = FindViewById<TextView>(Resource.Id.circleIcon);
            TextView underlineBackground = FindViewById<TextView>(Resource.Id.underlineBackground);
            Button saveButton = FindViewById<Button> (Resource.Id.saveButton);


            name.SetBackgroundResource (ResourceManager.MainColor);
            circleIcon.SetBackgroundResource (ResourceManager.NormalPayCircle);
            underlineBackground.SetBackgroundResource (ResourceManager.NormalPayUnderline);
            saveButton.SetBackgroundResource (ResourceManager.Button);
        }

        public void NavigateToEditDcDate(object parameter)
        {
            var intent = new Intent (this, typeof(EditDcDateActivity));
            intent.PutExtra ("LeaveDetailModelData", SimpleJson.SerializeObject (parameter));

            StartActivity (intent);
        }

        /// <summary>
        /// Casts the base view model on every get. If the base holds any other view model type, the
        /// cast throws InvalidCastException.
        /// </summary>
        public new LeaveDetailsViewModel ViewModel
        {
            get { return (LeaveDetailsViewModel)base.ViewModel; }
            set { base.ViewModel = value; }
        }

        protected override void OnResume()
        {
            base.OnResume ();
            // The analytics screen name is "Add " or "Edit " followed by the activity title,
            // chosen by IsNewLeaveItem.
            if (ViewModel.IsNewLeaveItem) 
                GARegisterScreenHit("Add " + Title);
            else
                GARegisterScreenHit("Edit " + Title);
        }

        private void SetupUIElements()
        {
            fromDateView = FindViewById<TextView>(Resource.Id.fromLeaveDetail);
            toDateView = FindViewById<TextView>(Resource.Id.toLeaveDetail);
            leaveTypeView = FindViewById<TextView>(Resource.Id.leaveTypes);

            amountView = FindViewById<TextView>(Resource.Id.amountValue);

            hoursView = FindViewById<EditText>(Resource.Id.hoursValue);
            daysView = FindViewById<EditText>(Resource.Id.daysValue);
            weeksView = FindViewById<EditText>(Resource.Id.weeksValue);
            rateView = FindViewById<EditText>(Resource.Id.rateValue);

            hoursContainer = FindViewById<LinearLayout>(Resource.Id.hoursContainer);
            daysContainer = FindViewById<LinearLayout>(Resource.Id.daysContainer);
            weeksContainer = FindViewById<LinearLayout>(Resource.Id.weeksContainer);
            rateContainer = FindViewById<LinearLayout>(Resource.Id.rateContainer);
            amountContainer = FindViewById<LinearLayout>(Resource.Id.amountContainer);

            enableSave = false;
        }

        private void DisplayWarnings(List<string> warnings)
        {

            LinearLayout warningsContainer = FindViewById<LinearLayout> (Resource.Id.warningHolder);
            // Earlier warning rows are removed first, so a second response replaces the list
            // instead of adding to it.
            warningsContainer.RemoveAllViews ();

            //For each warning, load a new warning item view
            foreach (string warning in warnings) {
                // Each warning gets its own inflated row. Passing a null root means the row's
                // layout params come from AddView below.
                LinearLayout warningContainer = (LinearLayout)LayoutInflater.Inflate (Resource.Layout.LeaveDetailsWarningItem, null);
                TextView warningText = warningContainer.FindViewById<TextView> (Resource.Id.warningText);
                warningText.Text = warning;

                var serrano = Typeface.CreateFromAsset (Android.App.Application.Context.Assets, "fonts/SerranoPro-Regular.otf");
                warningText.SetTypeface (serrano, Android.Graphics.TypefaceStyle.Normal);

                warningsContainer.AddView (warningContainer);
            }

            warningViewContainer.Visibility = ViewStates.Visible;
        }

        private void DismissWarnings()
        {
            // Gone rather than Invisible, so the hidden panel takes no space in the layout.
            warningViewContainer.Visibility = ViewStates.Gone;
        }

        private void ToggleFieldVisibility()
        {
            if (ViewModel.LeaveDetailsResponse.Data.DisplayRateAndAmount)
            {
                rateContainer.Visibility = ViewStates.Visible;
                amountContainer.Visibility = ViewStates.Visible;
            }
            else
            {
                rateContainer.Visibility = ViewStates.Gone;
                amountContainer.Visibility = ViewStates.Gone;
            }

            // Weeks mode applies only when the global flag is on and the leave code is exactly "A"
            // or "ALC". In that mode PaymentUnit 0 shows hours, any other value shows days, and
            // weeks is always shown. Otherwise hours is always shown, days follows DisplayDays,
            // and weeks is hidden. These choices matter later because AnyFieldsEmpty and
            // ValidateEditFields check only visible containers.
            if (GlobalFlags.UseLeaveInWeeks && (ViewModel.LeaveDetailsResponse.Data.LeaveCode == "A" || ViewModel.LeaveDetailsResponse.Data.LeaveCode == "ALC")) 
            {
                if (ViewModel.PaymentUnit == 0) {
                    hoursContainer.Visibility = ViewStates.Visible;
                    daysContainer.Visibility = ViewStates.Gone;
                } else {
                    hoursContainer.Visibility = ViewStates.Gone;
                    daysContainer.Visibility = ViewStates.Visible;
                }

                weeksContainer.Visibility = ViewStates.Visible;
            } else {
                hoursContainer.Visibility = ViewStates.Visible;

                if (ViewModel.LeaveDetailsResponse.Data.DisplayDays)
                    daysContainer.Visibility = ViewStates.Visible;
                else
                    daysContainer.Visibility = ViewStates.Gone;

                weeksContainer.Visibility = ViewStates.Gone;
            }

            // A null or empty warning list hides the panel.
            if (ViewModel.LeaveDetailsResponse.Data.Warnings != null && ViewModel.LeaveDetailsResponse.Data.Warnings.Count > 0)
                DisplayWarnings(ViewModel.LeaveDetailsResponse.Data.Warnings);
            else
                DismissWarnings();
        }

        private void ApplyUserRoleToEditFields()
        {

            // Weeks is locked first and none of the branches below unlocks it, so the weeks field
            // never takes touch focus.
            SetFieldsEditable(false, weeksView);

            switch (ViewModel.UserRole)
            {
                // A read-only user can still save, but only when the item is new.
                case LeaveDetailsViewModel.UserRoles.ReadOnly:
                      SetFieldsEditable(false, hoursView, rateView, daysView, weeksView);
                      EnableSave(ViewModel.IsNewLeaveItem);
                      break;

                case LeaveDetailsViewModel.UserRoles.Write:
                     SetFieldsEditable(true, hoursView, rateView, daysView);
                     EnableSave(true);
                     break;

                case LeaveDetailsViewModel.UserRoles.WriteOnlyRate:
                     SetFieldsEditable(false, hoursView, daysView, weeksView);
                     SetFieldsEditable(true, rateView);
                     EnableSave(true);
                     break;

                // Any role not listed gets the same editable fields and save state as Write.
                default:
                     SetFieldsEditable (true, hoursView, rateView, daysView);
                     EnableSave(true);
                     break;
            };
        }

        /// <summary>
        /// Only FocusableInTouchMode changes. The view stays enabled, but a locked field cannot
        /// take focus by touch, so the keyboard cannot open for it.
        /// </summary>
        private void SetFieldsEditable(bool isEditable, params EditText[] editFields)
        {
            //Set the edit text fields as enabled/disabled
            foreach (var edit in editFields)
            {
                edit.FocusableInTouchMode = isEditable;
            }
        }

        private void EnableSave(bool enable)
        {
            enableSave = enable;
            // Forces the options menu to be rebuilt, which runs OnCreateOptionsMenu again and
            // applies the new enableSave value.
            InvalidateOptionsMenu ();
        }

        private void LoadLeaveDetailsEmployeeInfo()
        {
            // EmployeeId is read as an int extra and defaults to 0. The other numeric and boolean
            // values arrive as strings and are parsed.
            ViewModel.EmployeeId = Intent.GetIntExtra ("EmployeeId", 0);
            ViewModel.PayPeriod = Intent.GetStringExtra ("PayPeriod");
            ViewModel.PayGroupId = Intent.GetStringExtra ("PayGroupId");
            // int.Parse, like the bool.Parse and byte.Parse calls below, throws if the extra is
            // missing or not numeric.
            ViewModel.PayPacketId = int.Parse (Intent.GetStringExtra ("PayPacketId"));

            ViewModel.IsManualPay = bool.Parse (Intent.GetStringExtra ("IsManualPay"));

            ViewModel.SelectedLeaveId = int.Parse (Intent.GetStringExtra ("LeaveId"));
            // A new item shows the placeholder "Select a Leave" instead of a type name from the
            // intent.
            ViewModel.SelectedLeaveTypeName = ViewModel.IsNewLeaveItem ? "Select a Leave" : Intent.GetStringExtra ("LeaveType");

            // A null or empty DcDate extra leaves DcDate null. Any other text goes through
            // Convert.ToDateTime, which uses the current culture and throws on text it cannot
            // parse.
            ViewModel.DcDate = string.IsNullOrEmpty(Intent.GetStringExtra ("DcDate")) ? null : (DateTime?) Convert.ToDateTime(Intent.GetStringExtra ("DcDate"));
            ViewModel.PaymentUnit = byte.Parse(Intent.GetStringExtra("PaymentUnit"));

            if (ViewModel.IsNewLeaveItem) 
            {
                // A new item has nothing to clear, so the clear control is hidden.
                var clearButton = FindViewById<LinearLayout> (Resource.Id.clearButton);
                clearButton.Visibility = ViewStates.Gone;
            }
        }

        private void SetupLeaveBalancesListView()
        {
            // The adapter is built only on the first balances change. Later changes only redraw
            // the rows already shown.
            if(leaveBalancesListView != null)
            {
                leaveBalancesListView.InvalidateViews();
            }
            else
            {
                leaveBalancesListView = FindViewById<ListView>(Resource.Id.leaveBalances);
                // The adapter gets a new list copied from the dictionary's values.
                leaveBalancesListView.Adapter = new LeaveBalancesAdapter(this, new List<LeaveSummary>(ViewModel.LeaveBalances.Values));
                //Set the divider to be invisible, we only want to space the inner list items by 3dp
                leaveBalancesListView.DividerHeight = 0;
            }
        }

        private void SetupViewListeners()
        {
            FindViewById(Resource.Id.fromDateHolder).Click += OnItemClicked;
            FindViewById(Resource.Id.toDateHolder).Click += OnItemClicked;
            FindViewById(Resource.Id.typeHolder).Click += OnItemClicked;
            hoursView.AfterTextChanged += TextCursorListener;
            rateView.AfterTextChanged += TextCursorListener;
            // The weeks field has no listener here, matching the fact that it is never editable.
            daysView.AfterTextChanged += TextCursorListener;

            Button saveButton = FindViewById<Button> (Resource.Id.saveButton);
            // The button looked up as saveButton opens the clear-leave confirmation. Saving itself
            // goes through the selectDone menu item.
            saveButton.Click += OnClearButtonClick;

            FindViewById(Resource.Id.dcDateHolder).Click += OnItemClicked;

            // These placeholders stay until the view model raises FromDate or ToDate.
            fromDateView.Text = "Select a Date";
            toDateView.Text = "Select a Date";
        }

        private void OnItemClicked(object sender, EventArgs e)
        {
            // A sender that is not a View is ignored.
            View v = sender as View;
            if (v == null)
                return;

            switch (v.Id)
            {
                case Resource.Id.fromDateHolder:
                    // The date pickers open only for the Write role; the default role does not get
                    // them.
                    if(ViewModel.UserRole == LeaveDetailsViewModel.UserRoles.Write)
                        ShowDatePicker(ViewModel.FromDate.ToString(), Resource.String.fromDateDialogTitle);
                    break;
                case Resource.Id.toDateHolder:
                    if(ViewModel.UserRole == LeaveDetailsViewModel.UserRoles.Write)
                        ShowDatePicker(ViewModel.ToDate.ToString(), Resource.String.toDateDialogTitle);
                    break;
                case Resource.Id.typeHolder:
                   
                    // Leave type can be changed by Write and by any role not named here.
                    if(ViewModel.UserRole == LeaveDetailsViewModel.UserRoles.ReadOnly || ViewModel.UserRole == LeaveDetailsViewModel.UserRoles.WriteOnlyRate)
                        return;

                    List<LeaveType> list = new List<LeaveType> (ViewModel.LeaveTypes.Values);

                    LeaveType leaveType;
                    // If the selected name is not a key, for example the "Select a Leave"
                    // placeholder, leaveType stays null and IndexOf returns -1.
                    ViewModel.LeaveTypes.TryGetValue(ViewModel.SelectedLeaveTypeName, out leaveType);
                    ShowListPicker(list, Resource.String.leaveTypeDialogTitle, list.IndexOf(leaveType));
                    break;
                case Resource.Id.dcDateHolder:
                    // Tapping the DC date row only hides the warning panel.
                    DismissWarnings();
                    break;
            }
        }

        public override void OnNavigationRequest (string navigationName, object parameter)
        {
            // A parameter that is not a bool becomes null, and NavigateToEmployeePayDetails treats
            // null as false.
            if (navigationName == "EmployeePayDetails")
                NavigateToEmployeePayDetails (parameter as bool?);
            else if (navigationName == "Logout")
                NavigateToLoginPage ();
            else if (navigationName == "LeaveDeatils") {
                // Validation runs only for the FieldValidation action. Any other parameter under
                // this name is ignored.
                var act = parameter as LeaveDetailsViewModel.UIAction?;
                if (act != null && act == LeaveDetailsViewModel.UIAction.FieldValidation) {
                    ValidateEditFields ();
                }
            } else if (navigationName == "EditDcDate") {
                NavigateToEditDcDate (parameter);
            }
        }

        private void ValidateEditFields ()
        {
            // Reset first, so every failing check below leaves the flag false. Only the first
            // failure found is shown.
            ViewModel.IsFieldValid = false;
            if (AnyFieldsEmpty ()) {
                ShowAlertDialog ("Empty Field", "Please ensure that all fields are filled in", false,
                    (sender, e) => { }, null, null, AlertDialogType.Neutral, "OK"
                );
            
            } else if (hoursContainer.Visibility == ViewStates.Visible && hoursView.Text == 0.ToString()) {
                ShowAlertDialog ("Invalid Hours", "Hours must be greater than zero", false,
                    (sender, e) => { }, null, null, AlertDialogType.Neutral, "OK"
                );
            } else if (daysContainer.Visibility == ViewStates.Visible && daysView.Text == 0.ToString()) {
                ShowAlertDialog ("Invalid Leave Days", "Leave Days must be greater than zero", false,
                    (sender, e) => { }, null, null, AlertDialogType.Neutral, "OK"
                );
            } else if (amountContainer.Visibility == ViewStates.Visible && Decimal.Parse (amountView.Text, NumberStyles.Number | NumberStyles.AllowCurrencySymbol) > PayPacketConstants.MaxLeaveAmount) {
                ShowAlertDialog ("Maximum Amount Exceeded", "Amount must be less than $10,000,000", false,
                    (sender, e) => { }, null, null, AlertDialogType.Neutral, "OK"
                );
            } else {
                ViewModel.IsFieldValid = true;
            }

        }

        private bool AnyFieldsEmpty()
        {   
            // && binds tighter than ||, so each line means empty and visible. A hidden empty field
            // never counts.
            return string.IsNullOrWhiteSpace(hoursView.Text) && hoursContainer.Visibility == ViewStates.Visible ||
                string.IsNullOrWhiteSpace(rateView.Text) && rateContainer.Visibility == ViewStates.Visible ||
                string.IsNullOrWhiteSpace(daysView.Text) && daysContainer.Visibility == ViewStates.Visible ||
                string.IsNullOrWhiteSpace(weeksView.Text) && weeksContainer.Visibility == ViewStates.Visible;
                     
        }

        /// <summary>
        /// Rebuilds the pay-details screen from the state this activity was given. Expanded groups,
        /// list position, list state and item position are passed back unchanged.
        /// </summary>
        public void NavigateToEmployeePayDetails(bool? expandLeave = false)
        {
            //Get the expanded group count
            int expandedGroupCount = Intent.GetIntExtra("ExpandedGroupsCount", 0);

            Intent intent = new Intent (this, typeof(EmployeePayDetailsActivity));
            // PayPacketId and IsManualPay are sent as strings, the same way this activity reads
            // them.
            intent.PutExtra ("PayPacketId", ViewModel.PayPacketId.ToString ());
            intent.PutExtra ("PayGroupId", ViewModel.PayGroupId);
            intent.PutExtra ("PayPeriod", ViewModel.PayPeriod);
            intent.PutExtra ("IsManualPay", ViewModel.IsManualPay.ToString ());
            intent.PutExtra ("EmployeeId", ViewModel.EmployeeId);
            // A null expandLeave is sent as false.
            intent.PutExtra ("ExpandLeave", expandLeave.HasValue ? expandLeave.Value : false);
            intent.PutExtra("ExpandedGroupsCount", expandedGroupCount);
            //Get the state array and pass it alog
            for (int i = 0; i < expandedGroupCount; i++) 
            {
                intent.PutExtra("ExpandedGroup" + i, Intent.GetIntExtra("ExpandedGroup" + i, 0));
            }

            intent.PutExtra("list_pos", Intent.GetIntExtra("list_pos", 0));
            intent.PutExtra("list_state", Intent.GetParcelableExtra("list_state"));
            intent.PutExtra("item_pos", Intent.GetIntExtra("item_pos", 0));

            StartActivity (intent);
        }

        public override void OnBackPressed()
        {
            // base is not called, so the activity does not simply finish. Leaving goes through the
            // view model with a null parameter.
            ViewModel.GoToEmployeePayDetails (null);
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            // Every item other than selectDone, including the home/up button, leaves the screen.
            // The method always reports the item as handled.
            if (item.ItemId == Resource.Id.selectDone) {
                ViewModel.SaveLeave ();
            } else {
                ViewModel.GoToEmployeePayDetails (null);
            }

            return true;
        }

        public override bool OnCreateOptionsMenu(Android.Views.IMenu menu)
        {
            MenuInflater.Inflate(Resource.Menu.LeaveSaveMenu, menu);

            //Grab the SelectDone Button and Enabled/Disable
            var save = menu.FindItem(Resource.Id.selectDone);
            // The save item's enabled state comes from enableSave, which ApplyUserRoleToEditFields
            // sets through EnableSave.
            if (save != null) 
            {
                save.SetEnabled (enableSave);
            }

            return base.OnCreateOptionsMenu(menu);
        }

        /// <summary>
        /// The picker callback is routed by dialog title id. A value of the wrong type for that
        /// title is ignored, so no invalid cast can happen. The handler in OnCreate updates the
        /// labels when the view model raises FromDate or ToDate.
        /// </summary>
        public override void UpdateViewModel(object o, int dialogTitleId)
        {
            if (dialogTitleId == Resource.String.fromDateDialogTitle && o is DateTime)
                ViewModel.FromDate = (DateTime)o;
            else if (dialogTitleId == Resource.String.toDateDialogTitle && o is DateTime)
                ViewModel.ToDate = (DateTime)o;
            else if (dialogTitleId == Resource.String.leaveTypeDialogTitle && o is LeaveType)
                ViewModel.SelectedLeaveTypeName = ((LeaveType)o).Name;

        }

        /// <summary>
        /// Opens a two-button dialog titled with the selected leave type name. The handler in the
        /// second slot calls ClearLeave, and the third does nothing.
        /// </summary>
        public void OnClearButtonClick(object sender, EventArgs e) {
            ShowAlertDialog("Delete " + ViewModel.SelectedLeaveTypeName, "Are you sure you want to clear this leave?", false,
                null,
                (sender2, e2) => { ViewModel.ClearLeave(); },
                (sender2, e2) => { },
                AlertDialogType.Dipole
            );
        }
    }
}
