/*
 * Shows a pay run's normal and manual pay status, DC amounts and a pay-type choice for processing
 * and authorising. The pay run arrives as a JSON extra from PayGroupsActivity and is stored in
 * ViewModel.PayRun before any view reads it. The pay-type and DC-date choices open picker dialogs.
 * Their results return through UpdateViewModel, which is told apart by dialog title id. The view
 * fields are looked up once in OnCreate, and the grey-out and pay-type handlers depend on them.
 * The back button, the up button and the Landing navigation all start PayGroupsActivity.
 */
using Android.App;
using Android.Graphics;
using Android.Views;
using Android.Widget;
using ObveLia.NetPayMobile.AndroidApp.Activities.Base;
using ObveLia.NetPayMobile.Core.BusinessLayer.Constants;
using ObveLia.NetPayMobile.Core.BusinessLayer.Entities.ViewModels.PayGroups;
using ObveLia.NetPayMobile.Core.BusinessLayer.Entities.WebResponses;
using RestSharp;
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using TextView = Android.Widget.TextView;
using System.Xml.Serialization;
using System.Xml.XPath;
using Android.Support.V7.Widget;
using Android.Content;
using Android.Util;
using Android.Graphics.Drawables;
using ObveLia.NetPayMobile.Core.BusinessLayer;
using ObveLia.NetPayMobile.AndroidApp.Activities.PayGroups.DcDate;
using Android.OS;
using Newtonsoft.Json;
using ObveLia.NetPayMobile.Globalisation;

namespace ObveLia.NetPayMobile.AndroidApp.Activities.PayGroups
{
    [Activity(MainLauncher = false, Label = "Process and Authorise", Theme = "@style/myAppWithTitleBar", ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait, NoHistory = true)]
    public class ProcessAndAuthoriseActivity : ObveLia.NetPayMobile.AndroidApp.Activities.Base.BaseMvxActionBarActivity
    {
        /// <summary>
        /// Typed view of the base view model. The cast throws if the base view model is of another
        /// type.
        /// </summary>
        public ProcessAndAuthoriseViewModel ViewModel
        {
            get { return (ProcessAndAuthoriseViewModel)base.ViewModel; }
            set { base.ViewModel = value; }
        }

        /// <summary>
        /// Index into payTypes: 0 means all pays and 1 means manual pays only. It is kept in step
        /// with ViewModel.IsManualPay and passed as the preselected row of the list picker.
        /// </summary>
        int payTypeInt;
        /// <summary>
        /// These strings are both shown in the picker and compared against its result in
        /// HandlePayTypeSet, so the display text and the matching stay tied together.
        /// </summary>
        string[] payTypes = new string[]{ "All pays", "Manual pays only" };

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            SetContentView(Resource.Layout.activity_process_and_authorise);

			// Reads the JSON that PayGroupsActivity stored under the same extra key.
			var payGroupsResponse = SimpleJson.DeserializeObject<PayGroupsResponse>(Intent.GetStringExtra("PayGroupsResponse"));

			// Must come before the status checks and SetDcAmounts, which all read PayRun.
			ViewModel.PayRun = payGroupsResponse;

            // Must run before the click wiring and greyOutNormalPay, which use the fields it
            // assigns.
            LookUpViewFields();

            // The selector only gets a click handler when the pay type is selectable. Otherwise it
            // is dimmed to 0.4 and does nothing on tap.
            if (ViewModel.IsPayTypeSelectable)
            {
                payTypeContainer.Click += (object sender, EventArgs e) =>
                {
                    DisplayDialog(1);
                };
            }
            else
            {
                payTypeContainer.Alpha = 0.4f;
            }

            // The starting selection comes from the view model. A manual pay run starts on "Manual
            // pays only" with the normal pay section dimmed.
            payTypeInt = 0;
            if (ViewModel.IsManualPay)
            {
                payTypeInt = 1;
                greyOutNormalPay(true);
            }

            payTypeLabel.Text = payTypes[payTypeInt];

            ImageView normalPayStatusImage = FindViewById<ImageView>(Resource.Id.imageview_normal_pay);
            ImageView manualPayStatusImage = FindViewById<ImageView>(Resource.Id.imageview_manual_pay);

            // Only the Processed and Authorised statuses change the image. Any other value keeps
            // the layout's default image.
            if(ViewModel.PayRun.NormalPayRunStatus == (int)PayRunStatus.Processed)
            {
                normalPayStatusImage.SetImageResource(ResourceManager.NormalPayStatus1);
            }
            else if (ViewModel.PayRun.NormalPayRunStatus == (int)PayRunStatus.Authorised)
            {
                normalPayStatusImage.SetImageResource(ResourceManager.NormalPayStatus2);
            }

            if(ViewModel.PayRun.ManualPayRunStatus == (int)PayRunStatus.Processed)
            {
                manualPayStatusImage.SetImageResource(ResourceManager.ManualPayStatus1);   
            }
            else if(ViewModel.PayRun.ManualPayRunStatus == (int)PayRunStatus.Authorised)
            {
                manualPayStatusImage.SetImageResource(ResourceManager.ManualPayStatus2);
            }

            var payTypeCircle = FindViewById<TextView>(Resource.Id.textview_pay_type_status);
            var manualPayTypeCircle = FindViewById<TextView>(Resource.Id.textview_manual_pay_type_status);
            var normalPayTypeLabel = FindViewById<TextView>(Resource.Id.textview_pay_type_label1);
            var normalDcAmount = FindViewById<TextView>(Resource.Id.textview_normal_dc_amount);
            var manualPaySymbol = FindViewById<TextView>(Resource.Id.textview_pay_symbol);
            var manualPayRunCount = FindViewById<TextView>(Resource.Id.textview_manual_pay);
            var manualDcAmount = FindViewById<TextView>(Resource.Id.textview_manual_dc_amount);
            var goButton = FindViewById<Button>(Resource.Id.button_go);

            payTypeCircle.SetBackgroundResource(ResourceManager.NormalPayCircle);
            manualPayTypeCircle.SetBackgroundResource(ResourceManager.ManualPayCircle);

            normalPayTypeLabel.SetTextColor(Resources.GetColor(ResourceManager.NormalPayColor)); 
            normalDcAmount.SetTextColor(Resources.GetColor(ResourceManager.NormalPayColor));
            manualPaySymbol.SetTextColor(Resources.GetColor(ResourceManager.ManualPayColor));
            manualPayRunCount.SetTextColor(Resources.GetColor(ResourceManager.ManualPayColor));
            manualDcAmount.SetTextColor(Resources.GetColor(ResourceManager.ManualPayColor));
            goButton.SetBackgroundResource(ResourceManager.ButtonGo);
            goButton.SetTextSize(ComplexUnitType.Sp, 14); 
            goButton.SetTextColor(Android.Graphics.Color.White);

            // Gone removes the manual pay block from the layout entirely, not just from view.
            if (ViewModel.IsManualPayHidden)
            {
                this.FindViewById<LinearLayout>(Resource.Id.manual_pay_container).Visibility = ViewStates.Gone;
            }

			var ab = SupportActionBar;
			ab.SetDisplayHomeAsUpEnabled(true);
			ab.SetHomeButtonEnabled(true);

            progress.SetMessage(GetString(Resource.String.loading));

            // Fills both amount labels after PayRun is set.
            SetDcAmounts();
        }

        protected override void OnResume()
        {
            base.OnResume();

            this.GARegisterScreenHit(Title);
        }

        private void LookUpViewFields()
        {
            normalPayTitle = FindViewById<LinearLayout>(Resource.Id.pay_type_detail_title);
            numberOfPaysContainer = FindViewById<LinearLayout>(Resource.Id.number_of_pays_container);
            normalPaysDcAmountContainer = FindViewById<LinearLayout>(Resource.Id.total_paid_amount_container);
            payTypeLabel = FindViewById<TextView>(Resource.Id.label_pay_type);
            editButton = FindViewById<TextView>(Resource.Id.button_edit);
            payTypeContainer = FindViewById<LinearLayout>(Resource.Id.pay_type_selection_container);
        }

        /// <summary>
        /// Dims the three normal pay sections to 0.4 alpha when manual-only is chosen, and restores
        /// them to full opacity otherwise.
        /// </summary>
        private void greyOutNormalPay(bool shouldGreyOut)
        {
            if (shouldGreyOut)
            {
                normalPayTitle.Alpha = 0.4f;
                numberOfPaysContainer.Alpha = 0.4f;
                normalPaysDcAmountContainer.Alpha = 0.4f;
            }
            else
            {
                normalPayTitle.Alpha = 1;
                numberOfPaysContainer.Alpha = 1;
                normalPaysDcAmountContainer.Alpha = 1;
            }
        }

        LinearLayout normalPayTitle;

        LinearLayout numberOfPaysContainer;

        LinearLayout normalPaysDcAmountContainer;

        TextView normalPayUnderlineLayout;

        TextView editButton;

        LinearLayout payTypeContainer;

        TextView payTypeLabel;

        /// <summary>
        /// Any item other than the DC date button, including home/up, opens PayGroupsActivity.
        /// Returning true marks every item as handled.
        /// </summary>
        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            if (item.ItemId == Resource.Id.edit_dc_date_button)
            {
                DisplayDialog(0);
            }
            else
            {
				StartActivity(typeof(PayGroupsActivity));
            }
            return true;
        }

        /// <summary>
        /// An id of 0 opens the DC date picker, and any other id opens the pay type list.
        /// </summary>
        void DisplayDialog(int id)
        {
            if (id == 0)
            {
                DateTime date;
                // The date picker starts on the chosen DC date if one is set, and on today
                // otherwise.
                if (ViewModel.SelectedDcDate != null)
                    date = ViewModel.SelectedDcDate.Value;
                else
                    date = DateTime.Today;

                ShowDatePicker(date.ToString(), Resource.String.title_dialog_select_dc_date);
            }
            else
            {
                ShowListPicker(new List<string>(payTypes), Resource.String.title_dialog_select_pay_type, payTypeInt);
            }
        }

        /// <summary>
        /// Routes a dialog result by the title id the dialog was opened with. The pay type comes
        /// back as a string and the date as a DateTime.
        /// </summary>
        public override void UpdateViewModel(object o, int dialogTitleId)
        {
            if (dialogTitleId == Resource.String.title_dialog_select_pay_type)
            {
                HandlePayTypeSet(o as string);
            }
            else if (dialogTitleId == Resource.String.title_dialog_select_dc_date)
            {
                // If o is not a DateTime, `as` gives null, and SelectedDcDate is cleared.
                var date = o as DateTime?;
                ViewModel.SelectedDcDate = date;
            }
        }

        /// <summary>
        /// A string that matches neither option leaves the flag and index unchanged, but the label
        /// is still set to it.
        /// </summary>
        void HandlePayTypeSet(string selectedPayType)
        {
            if (selectedPayType == payTypes[0])
            {
				ViewModel.IsManualPay = false;
                greyOutNormalPay(false);
                payTypeInt = 0;
            }
            else if (selectedPayType == payTypes[1])
            {
				ViewModel.IsManualPay = true;
				greyOutNormalPay(true);
                payTypeInt = 1;
            }

            payTypeLabel.Text = selectedPayType;
        }

        /// <summary>
        /// Landing returns to the pay groups list, and Logout goes to the login page. Any other
        /// name is ignored.
        /// </summary>
        public override void OnNavigationRequest(string navigationName, object parameter)
        {
            if (navigationName == NavigationConstants.Landing)
            {
                StartActivity(typeof(PayGroupsActivity));
            }
            else if (navigationName == NavigationConstants.Logout)
            {
                NavigateToLoginPage();
            }
        }

        public override void OnBackPressed()
        {
            StartActivity(typeof(PayGroupsActivity));
        }

        /// <summary>
        /// Both amounts use the "0.00" format. For example, 1234.5 is shown as "1234.50", with no
        /// thousands separator.
        /// </summary>
        void SetDcAmounts()
        {
            var normalDcAmount = FindViewById<TextView>(Resource.Id.textview_normal_dc_amount);
            normalDcAmount.Text = ViewModel.PayRun.NormalDcAmount.ToString("0.00");

            var manualDcAmount = FindViewById<TextView>(Resource.Id.textview_manual_dc_amount);
            manualDcAmount.Text = ViewModel.PayRun.ManualPayDcAmount.ToString("0.00");
        }

        /// <summary>
        /// The DC date menu item is enabled according to IsDcDateEditable. The null check skips
        /// this when the inflated menu lacks the item.
        /// </summary>
        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            var inflater = this.MenuInflater;
            inflater.Inflate(Resource.Menu.process_and_authorise_menu, menu);

            var editDcDateButton = menu.FindItem(Resource.Id.edit_dc_date_button);

            if (editDcDateButton != null)
                editDcDateButton.SetEnabled(ViewModel.IsDcDateEditable);

            return base.OnCreateOptionsMenu(menu);
        }
    }

    /// <summary>
    /// Carries a drawer view, its slide offset and its new state as event data.
    /// </summary>
    public class ActionBarDrawerEventArgs : EventArgs
    {
        public View DrawerView { get; set; }
        public float SlideOffset { get; set; }
        public int NewState { get; set; }
    }
}
