/*
 * Edits the rate and quantity of one pay item for an employee. OnCreate copies identity and
 * amounts from intent extras into the view model before inflating the layout, then wires both text
 * fields and adjusts the title and labels from the item's name and allowance flag. The view model
 * drives navigation through OnNavigationRequest: back to EmployeePayDetailsActivity with list
 * state carried along, to EditDcDateActivity with the model as JSON, or an empty-field check. The
 * back key and every menu item lead back to the employee details.
 */
using System;

using Android.App;
using Android.Content;
using Android.Runtime;
using Android.OS;
using Android.Views;
using Android.Widget;
using Android.Graphics;
using Android.Text.Method;
using Android.Text;
using Android.Support.V7.App;
using RestSharp;
using ObveLia.NetPayMobile.Core.BusinessLayer.Entities.ViewModels.PayGroups.PaymentSummary;
using ObveLia.NetPayMobile.Core.BusinessLayer.Entities.WebResponses;
using ObveLia.NetPayMobile.AndroidApp.Activities.Base;

namespace ObveLia.NetPayMobile.AndroidApp.Activities.PayGroups.PaymentSummary
{
    [Activity(Theme = "@style/myAppWithTitleBar", NoHistory = true, ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait)]
    public class EditPayActivity : BaseMvxActionBarActivity
    {
        /// <summary>
        /// Joined to the item name for the title, so Name "Overtime" gives "Edit Overtime".
        /// </summary>
        private const string ActivityTitlePrefix = "Edit ";
        private EditText editRateField;
        private EditText editQuantityField;
        private TextView editQuantityLabel;
        /// <summary>
        /// Holds the multiply symbol shown between the two fields; for salary items it is replaced
        /// by "$".
        /// </summary>
        private TextView xField;

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            var ab = SupportActionBar;
            ab.SetDisplayHomeAsUpEnabled(true);
            ab.SetHomeButtonEnabled(true);

            progress.SetMessage(GetString(Resource.String.loading_content));
            // Runs before SetContentView so the view model is filled before the title and labels
            // below read it.
            LoadEditAmountEmployeeDetails();
            SetContentView(Resource.Layout.EditPayDetail);

            editRateField = FindViewById<EditText>(Resource.Id.edit_rate);
            editQuantityField = FindViewById<EditText>(Resource.Id.edit_quantity);
            editQuantityLabel = FindViewById<TextView>(Resource.Id.edit_rate_label);
            xField = FindViewById<TextView>(Resource.Id.multiply_symbol);

            // Both fields share one AfterTextChanged handler.
            editRateField.AfterTextChanged += TextCursorListener;
            editQuantityField.AfterTextChanged += TextCursorListener;

            string quantityEditable = this.Intent.GetStringExtra("QuantityEditable");
            // A missing or blank "QuantityEditable" leaves the field focusable. Any other value
            // goes to bool.Parse, which accepts only true or false in any case and throws
            // FormatException on other text.
            editQuantityField.FocusableInTouchMode = string.IsNullOrWhiteSpace(quantityEditable)
                ? true : bool.Parse(quantityEditable);

            Title = ActivityTitlePrefix + ViewModel.Name;

            // StartsWith is case-sensitive here, so "Salary" matches but "salary" does not.
            if (ViewModel.Name.StartsWith("Salary"))
            {
                xField.Text = "$";
            }

            if (ViewModel.isAllowance)
            {
                // The label found by the edit_rate_label id is renamed for allowance items.
                editQuantityLabel.Text = "Quantity";
            }

            FindViewById<Button>(Resource.Id.save_button).SetBackgroundResource(ResourceManager.Button);
        }

        protected override void OnResume()
        {
            base.OnResume();
            GARegisterScreenHit(Title);
        }

        /// <summary>
        /// Each key must match what the sender put. A missing PayPacketId, IsManualPay, HoursPerDay
        /// or DaysPerWeek makes the parse throw ArgumentNullException, and a missing EmployeeId
        /// becomes 0. DcDate is the only optional value: missing or empty gives null. decimal.Parse
        /// uses the current culture's separators.
        /// </summary>
        private void LoadEditAmountEmployeeDetails()
        {
            ViewModel.EmployeeId = Intent.GetIntExtra("EmployeeId", 0);
            ViewModel.PayPeriod = Intent.GetStringExtra("PayPeriod");
            ViewModel.PayGroupId = Intent.GetStringExtra("PayGroupId");
            ViewModel.PayPacketId = int.Parse(Intent.GetStringExtra("PayPacketId"));
            ViewModel.IsManualPay = bool.Parse(Intent.GetStringExtra("IsManualPay"));
            ViewModel.isAllowance = Intent.GetBooleanExtra("IsAllowance", false);
            ViewModel.DcDate = String.IsNullOrEmpty(Intent.GetStringExtra("DcDate")) ? (DateTime?)null : DateTime.Parse(Intent.GetStringExtra("DcDate"));
            ViewModel.Name = Intent.GetStringExtra("EditItemName");
            ViewModel.PayType = Intent.GetStringExtra("HeadingName");
            ViewModel.HoursPerDay = decimal.Parse(Intent.GetStringExtra("HoursPerDay"));
            ViewModel.DaysPerWeek = decimal.Parse(Intent.GetStringExtra("DaysPerWeek"));
            ViewModel.PayFrequency = Intent.GetStringExtra("PayFrequency");
            ViewModel.EditQuantityString = Intent.GetStringExtra("EditQuantity");
            ViewModel.EditRateString = Intent.GetStringExtra("EditRate");
        }

        public EditPayViewModel ViewModel
        {
            get { return (EditPayViewModel)base.ViewModel; }
            set { base.ViewModel = value; }
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            // Every menu item, including the up arrow, takes the same route back as the back key.
            ViewModel.GoToEmployeePayDetails();
            return true;
        }

        public void NavigateToEditDcDate(object parameter)
        {
            Intent editDcDatePage = new Intent(this, typeof(ObveLia.NetPayMobile.AndroidApp.Activities.PayGroups.DcDate.EditDcDateActivity));
            // The key makes EditDcDateActivity take its edit pay branch, which later rebuilds this
            // activity's extras on return.
            editDcDatePage.PutExtra("EditPayModelData", SimpleJson.SerializeObject(parameter));
            StartActivity(editDcDatePage);
        }

        public override void OnNavigationRequest(string navigationName, object parameter)
        {
            if (navigationName == "EmployeePayDetails")
            {
                NavigateToEmployeePayDetails();
            }
            else if (navigationName == "EditRateAndQuantity")
            {
                // The check only runs when the view model passes the FieldValidation action. A
                // field holding only spaces counts as empty.
                if (parameter is BasePaymentSummaryViewModel.UIAction && (BasePaymentSummaryViewModel.UIAction)parameter == BasePaymentSummaryViewModel.UIAction.FieldValidation)
                {
                    if (string.IsNullOrWhiteSpace(editQuantityField.Text) ||
                       string.IsNullOrWhiteSpace(editRateField.Text))
                    {
                        // In the empty case IsFieldValid is set to true, and a neutral alert with
                        // a no-op click handler is shown.
                        ViewModel.IsFieldValid = true;
                        ShowAlertDialog("Empty Field", "Please ensure that all fields are filled in", false,
                         (s, e) => { }, null, null, AlertDialogType.Neutral);
                    }
                }
            }
            else if (navigationName == "Logout")
            {
                NavigateToLoginPage();
            }
            else if (navigationName == "EditDcDate")
            {
                NavigateToEditDcDate(parameter);
            }
        }
        
        /// <summary>
        /// Carries list state from this activity's own intent. When it was opened from
        /// EditDcDateActivity, those keys are absent, so count 0, position 0 and a null list state
        /// go forward.
        /// </summary>
        private void NavigateToEmployeePayDetails()
        {
            var expandedGroupsCount = Intent.GetIntExtra("ExpandedGroupsCount", 0);

            Intent employeePayDetails = new Intent(this, typeof(EmployeePayDetailsActivity));
            employeePayDetails.PutExtra("PayPacketId", ViewModel.PayPacketId.ToString());
            employeePayDetails.PutExtra("PayGroupId", ViewModel.PayGroupId);
            employeePayDetails.PutExtra("PayPeriod", ViewModel.PayPeriod);
            employeePayDetails.PutExtra("IsManualPay", ViewModel.IsManualPay.ToString());
            employeePayDetails.PutExtra("EmployeeId", ViewModel.EmployeeId);
            employeePayDetails.PutExtra("ExpandedGroupsCount", expandedGroupsCount);
            for (var i = 0; i < expandedGroupsCount; i++)
            {
                employeePayDetails.PutExtra("ExpandedGroup" + i, Intent.GetIntExtra("ExpandedGroup" + i, 0));
            }
            employeePayDetails.PutExtra("list_pos", Intent.GetIntExtra("list_pos", 0));
            employeePayDetails.PutExtra("list_state", Intent.GetParcelableExtra("list_state"));
            employeePayDetails.PutExtra("item_pos", Intent.GetIntExtra("item_pos", 0));
            StartActivity(employeePayDetails);
        }

        public override void OnBackPressed()
        {
            // Back takes the same view model route as the menu items, and base is not called.
            ViewModel.GoToEmployeePayDetails();
        }
    }
}
