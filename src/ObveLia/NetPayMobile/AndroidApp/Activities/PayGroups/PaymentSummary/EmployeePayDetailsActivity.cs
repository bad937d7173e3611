/*
 * Shows one employee's pay details as an expandable list, using an MvvmCross view model. OnCreate
 * copies identifiers from the launching Intent into the view model and asks it to load the
 * details. When the view model raises PropertyChanged for ListViewData, SetUpListView builds the
 * list: footer button, adapter, expanded groups and restored scroll state. The view model's
 * navigation requests come back through OnNavigationRequest, which starts other activities. Most
 * of those intents carry the shared employee fields plus the list's saved state, scroll offset and
 * expanded group indexes, so a new instance of this screen can rebuild the same view.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Content.Res;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Runtime;
using Android.Support.V7.App;
using Android.Views;
using Android.Widget;
using Cirrious.MvvmCross.ViewModels;
using ObveLia.NetPayMobile.AndroidApp.Activities.PayGroups.DcDate;
using ObveLia.NetPayMobile.AndroidApp.Activities.Base;
using ObveLia.NetPayMobile.Core.BusinessLayer.Entities.ViewModels.ModelConstants;
using ObveLia.NetPayMobile.Core.BusinessLayer.Entities.ViewModels.PayGroups.PaymentSummary;
using RestSharp;
using AlertDialog = Android.App.AlertDialog;
using Color = Android.Graphics.Color;

namespace ObveLia.NetPayMobile.AndroidApp.Activities.PayGroups.PaymentSummary
{
    /// <summary>
    /// NoHistory keeps this activity out of the back stack once the user leaves it, so coming back
    /// means a new instance that rebuilds its list from Intent extras.
    /// </summary>
    [Activity(Theme = "@style/myAppWithTitleBar", NoHistory = true, ScreenOrientation = ScreenOrientation.Portrait)]
    public class
        EmployeePayDetailsActivity : BaseMvxActionBarActivity
    {
        /// <summary>
        /// Group positions to expand when the list is built. They are filled from the
        /// "ExpandedGroupsCount"/"ExpandedGroupN" extras and written back out by StoreListState;
        /// the list is public and the adapter is also given this activity.
        /// </summary>
        public List<int> expandedGroups;
        /// <summary>
        /// Intent extra keys shared by StoreListState, which writes them, and RestoreListState,
        /// which reads them.
        /// </summary>
        public const string ExpandableListFirstPosKey = "list_pos";
        public const string ExpandableListStateKey = "list_state";
        public const string ExpandableListItemPositionKey = "item_pos";

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            // progress comes from the base activity; its message is set before the load starts.
            progress.SetMessage(GetString(Resource.String.LoadingEmployeeDetails));
            // Subscribing before GetEmployeePayDetails means a ListViewData change raised during
            // the load still reaches SetUpListView.
            ViewModel.PropertyChanged += PayPacketViewModelChanged;
            // Must exist before SetUpListView runs, because SetupExpandedGroups appends to it.
            expandedGroups = new List<int>();
            var actionBar = SupportActionBar;
            actionBar.SetDisplayHomeAsUpEnabled(true);
            actionBar.SetHomeButtonEnabled(true);
            // The layout must be set before any FindViewById call below or in SetUpListView.
            SetContentView(Resource.Layout.EmployeePayDetails);
            // A missing EmployeeId extra becomes 0.
            ViewModel.EmployeeId = this.Intent.GetIntExtra("EmployeeId", 0);
            ViewModel.PayPeriod = this.Intent.GetStringExtra("PayPeriod");
            ViewModel.PayGroupId = this.Intent.GetStringExtra("PayGroupId");
            // PayPacketId and IsManualPay travel as strings, for example "-1" and "True", as
            // written by PutBasicEmployeeDetails and RefreshActivity. A missing or malformed extra
            // makes int.Parse or bool.Parse throw here.
            ViewModel.PayPacketId = int.Parse(this.Intent.GetStringExtra("PayPacketId"));
            ViewModel.IsManualPay = bool.Parse(this.Intent.GetStringExtra("IsManualPay"));
            ViewModel.GetEmployeePayDetails();
            // This title is also the name reported in OnResume.
            Title = ViewModel.IsManualPay ? "Manual Pay Details" : "Pay Details";
            var title = FindViewById<TextView>(Resource.Id.EmployeePayDetails_Name);
            title.SetBackgroundResource(ResourceManager.MainColor);
            var listView = FindViewById<ExpandableListView>(Resource.Id.expandableListView);

            // The divider colour comes from ResourceManager, so it can follow the app's colour
            // scheme.
            var divider = new ColorDrawable(Resources.GetColor(ResourceManager.ListDividerColor));
            // Assigning Divider resets the height to the drawable's intrinsic height, so the
            // original height is read first and put back afterwards.
            var dividerHeight = listView.DividerHeight;
            listView.Divider = divider;
            listView.DividerHeight = dividerHeight;
            // Uses the same drawable between child rows so groups and children look alike.
            listView.SetChildDivider(divider);
        }

        protected override void OnResume()
        {
            base.OnResume();
            // Records a screen hit under the Title chosen in OnCreate.
            GARegisterScreenHit(Title);
        }

        /// <summary>
        /// Restores the list to where StoreListState left it in the previous instance. Nothing is
        /// restored unless a saved Parcelable state is present; the two positions default to 0.
        /// </summary>
        private void RestoreListState()
        {
            var listState = ((IParcelable)Intent.GetParcelableExtra(ExpandableListStateKey));
            var firstPos = Intent.GetIntExtra(ExpandableListFirstPosKey, 0);
            var itemPos = Intent.GetIntExtra(ExpandableListItemPositionKey, 0);

            if (listState != null)
            {
                var listView = FindViewById<ExpandableListView>(Resource.Id.expandableListView);
                listView.OnRestoreInstanceState(listState);
                // Scrolls so flat position firstPos sits itemPos pixels from the top. For example,
                // 5 and -12 put row 5 twelve pixels above the top edge, as it was when saved.
                listView.SetSelectionFromTop(firstPos, itemPos);
            }
        }

        /// <summary>
        /// Builds the list each time the view model reports new ListViewData. It must run after the
        /// load, because it reads EmployeePayDetails.Data.
        /// </summary>
        private void SetUpListView()
        {
            var listView = FindViewById<ExpandableListView>(Resource.Id.expandableListView);
            // Read-only users get no footer button, so they cannot save or clear pay.
            if (!ViewModel.IsUserReadOnly())
            {
                var footer = LayoutInflater.Inflate(Resource.Layout.ListFooter, null);
                listView.AddFooterView(footer);
                var button = footer.FindViewById<Button>(Resource.Id.ListFooter_Button);
                button.SetBackgroundResource(ResourceManager.ButtonGo);
                // PayPacketId -1 marks a packet that has not been saved yet. In that case the
                // button reads "Save" and saves directly; otherwise it keeps its layout text and
                // clears pay after confirmation.
                if (ViewModel.PayPacketId == -1)
                {
                    button.Text = "Save";
                }
                button.Click += (sender, e) =>
                {
                    if (ViewModel.PayPacketId != -1)
                    {
                        ShowAlertDialog("Clear Pay", "Are you sure you want to clear pay?", false, null,
                            (a, b) =>
                            {
                                ViewModel.ClearPay();
                            }, (a, b) =>
                            {
                            }, AlertDialogType.Dipole, "OK",
                            "Cancel");
                    }
                    else
                    {
                        ViewModel.SaveDetails();
                    }
                };
            }
            // Expanded groups are gathered before the adapter is set, but ExpandGroup is only
            // called after SetAdapter, since expanding needs the adapter's groups.
            SetupExpandedGroups();
            listView.SetAdapter(new ExpandableListAdapter(this, ViewModel.ListViewData));
            foreach (var expandedGroup in expandedGroups)
            {
                listView.ExpandGroup(expandedGroup);
            }

            listView.ChildClick += OnChildClick;
            listView.GroupClick += OnGroupClick;

            var title = FindViewById<TextView>(Resource.Id.EmployeePayDetails_Name);
            title.Text = ViewModel.EmployeePayDetails.Data.EmployeeName;
            title.SetBackgroundResource(ResourceManager.MainColor);

            // The first group opens by itself when its total is below 1, for example 0 or 0.5.
            // ElementAt(0) throws if ListViewData is empty.
            if (ViewModel.ListViewData.ElementAt(0).TotalAmount < 1)
            {
                listView.ExpandGroup(0);
            }

            // Runs after the expansions so the saved state and scroll offset apply to the expanded
            // layout.
            RestoreListState();

            if (Intent.GetBooleanExtra("ExpandLeave", false))
            {
                // The "ExpandLeave" extra opens the leave section at the fixed position from
                // UIConstants.
                listView.ExpandGroup(UIConstants.PayDetailsLeaveSectionPos);
            }
        }

        /// <summary>
        /// A group titled "Add Leave Item" acts as a button. Setting Handled to true stops it from
        /// expanding and opens a new leave item instead. Every other group is left unhandled, so it
        /// toggles as usual.
        /// </summary>
        private void OnGroupClick(object sender, ExpandableListView.GroupClickEventArgs e)
        {
            if (ViewModel.ListViewData.ElementAt(e.GroupPosition).Title == "Add Leave Item")
            {
                e.Handled = true;
                ViewModel.GoToLeaveDetails("Add Leave Item", PayPacketConstants.NewLeaveItemId);
            }
            else
            {
                e.Handled = false;
            }
        }

        /// <summary>
        /// Reads the group indexes that StoreListState wrote. For example, a count of 2 with
        /// ExpandedGroup0=1 and ExpandedGroup1=3 adds 1 and 3. A missing index extra adds 0.
        /// </summary>
        private void SetupExpandedGroups()
        {
            var expandedGroupSize = Intent.GetIntExtra("ExpandedGroupsCount", 0);
            
            for (var x = 0; x < expandedGroupSize; x++)
            {
                expandedGroups.Add(Intent.GetIntExtra("ExpandedGroup" + x.ToString(), 0));
            }
        }

        /// <summary>
        /// Hides the base property with a typed view, cast from base.ViewModel.
        /// </summary>
        public new EmployeePayDetailsViewModel ViewModel
        {
            get { return (EmployeePayDetailsViewModel)base.ViewModel; }
            set { base.ViewModel = value; }
        }

        /// <summary>
        /// Turns the view model's navigation names into activity starts. Each name must match the
        /// string the view model sends exactly, and unknown names are ignored.
        /// </summary>
        public override void OnNavigationRequest(string navigationName, object parameter)
        {
            if (navigationName == "PaymentSummary")
            {
                NavigateToPaymentSummary();
            }
            if (navigationName == "EditRateAndQuantity")
            {
                NavigateToEditPay(parameter);
            }
            if (navigationName == "EditAmount")
            {
                NavigateToEditAmount(parameter);
            }
            if (navigationName == "LeaveDeatils")
            {
                NavigateToLeaveDetails(parameter);
            }
            if (navigationName == "EmployeePayDetails")
            {
                // A RequestSave action asks the user to save the packet first. Any other parameter
                // reloads this screen through RefreshActivity.
                if (parameter is BasePaymentSummaryViewModel.UIAction && (BasePaymentSummaryViewModel.UIAction)parameter == BasePaymentSummaryViewModel.UIAction.RequestSave)
                {
                    ShowAlertDialog("Unpaid Employee", "Please save the pay packet first", false, null,
                        (a, b) =>
                        {
                            ViewModel.SaveDetails();
                        }, (a, b) =>
                        {
                        }, AlertDialogType.Dipole, "Save", "Cancel");
                }
                else
                {
                    RefreshActivity();
                }
            }
            if (navigationName == "Logout")
            {
                NavigateToLoginPage();
            }
            if (navigationName == "EditDcDate")
            {
                NavigateToEditDcDate(parameter);
            }
        }

        /// <summary>
        /// The parameter must be a Dictionary&lt;string, string&gt;. The indexer throws
        /// KeyNotFoundException if any of its five keys is missing.
        /// </summary>
        public void NavigateToLeaveDetails(object parameter)
        {
            var activityIntent = new Intent(this, typeof(LeaveDetailsActivity));
            var navigationParameter = (Dictionary<string, string>)parameter;
            PutBasicEmployeeDetails(activityIntent);
            activityIntent.PutExtra("EmployeeName", navigationParameter["EmployeeName"]);
            activityIntent.PutExtra("LeaveId", navigationParameter["LeaveId"]);
            activityIntent.PutExtra("LeaveType", navigationParameter["LeaveType"]);
            activityIntent.PutExtra("DcDate", navigationParameter["DcDate"]);
            activityIntent.PutExtra("PaymentUnit", navigationParameter["PaymentUnit"]);
            // List state is stored so the leave screen can pass it back when it returns here.
            StoreListState(activityIntent);
            StartActivity(activityIntent);
        }

        /// <summary>
        /// Starts a new instance with the same identifiers so the details load again. No list state
        /// is passed, so the list opens unscrolled and only auto-expands groups.
        /// </summary>
        public void RefreshActivity()
        {
            var activityIntent = new Intent(this, typeof(EmployeePayDetailsActivity));
            activityIntent.PutExtra("PayGroupId", ViewModel.PayGroupId);
            activityIntent.PutExtra("PayPeriod", ViewModel.PayPeriod);
            activityIntent.PutExtra("PayPacketId", ViewModel.PayPacketId.ToString());
            activityIntent.PutExtra("IsManualPay", ViewModel.IsManualPay.ToString());
            activityIntent.PutExtra("EmployeeId", ViewModel.EmployeeId);
            StartActivity(activityIntent.AddFlags(ActivityFlags.ClearTop));
        }

        /// <summary>
        /// Passes only the pay group, period and manual flag; no employee or list state goes along.
        /// </summary>
        public void NavigateToPaymentSummary()
        {
            Intent activityIntent = new Intent(this, typeof(PaymentSummaryActivity));
            activityIntent.PutExtra("PayGroupId", ViewModel.PayGroupId);
            activityIntent.PutExtra("PayPeriod", ViewModel.PayPeriod);
            activityIntent.PutExtra("IsManualPay", ViewModel.IsManualPay.ToString());
            StartActivity(activityIntent);
        }

        public void NavigateToEditPay(object parameter)
        {
            var activityIntent = new Intent(this, typeof(EditPayActivity));
            Dictionary<string, string> navigationParameter = (Dictionary<string, string>)parameter;

            // TryGetValue leaves missing keys as null, so those extras are put as null strings.
            // IsAllowance is the exception: it is read with the indexer and bool.Parse, so it must
            // be present and parseable.
            navigationParameter.TryGetValue("EditItemName", out var editItemName);
            navigationParameter.TryGetValue("EditQuantity", out var editQuantity);
            navigationParameter.TryGetValue("EditRate", out var editRate);
            
            navigationParameter.TryGetValue("HeadingName", out var headingName);
            navigationParameter.TryGetValue("EditAmount", out var amount);

            navigationParameter.TryGetValue("HoursPerDay", out var hoursPerDay);
            navigationParameter.TryGetValue("DaysPerWeek", out var daysPerWeek);

            navigationParameter.TryGetValue("PayFrequency", out var payFrequency);
            navigationParameter.TryGetValue("QuantityEditable", out var quantityEditable);

            PutBasicEmployeeDetails(activityIntent);
            activityIntent.PutExtra("EditQuantity", editQuantity);
            activityIntent.PutExtra("EditRate", editRate);
            activityIntent.PutExtra("EditItemName", editItemName);
            activityIntent.PutExtra("EditAmount", amount);

            activityIntent.PutExtra("HeadingName", headingName);
            activityIntent.PutExtra("HoursPerDay", hoursPerDay);
            activityIntent.PutExtra("DaysPerWeek", daysPerWeek);
            activityIntent.PutExtra("PayFrequency", payFrequency);

            activityIntent.PutExtra("QuantityEditable", quantityEditable);

            activityIntent.PutExtra("IsAllowance", bool.Parse(navigationParameter["IsAllowance"]));
            // TempDcDate is sent as a yyyy-MM-dd string.
            activityIntent.PutExtra("DcDate",
                $"{ViewModel.EmployeePayDetails.Data.TempDcDate:yyyy-MM-dd}");
            StoreListState(activityIntent);
            StartActivity(activityIntent);
        }

        public void NavigateToEditAmount(object parameter)
        {
            var activityIntent = new Intent(this, typeof(EditAmountActivity));
            Dictionary<string, string> navigationParameter = ((Dictionary<string, string>)parameter);
            navigationParameter.TryGetValue("EditItemName", out var editItemName);
            navigationParameter.TryGetValue("EditAmount", out var editAmount);

            navigationParameter.TryGetValue("HeadingName", out var headingName);
            navigationParameter.TryGetValue("PayFrequency", out var payFrequency);

            PutBasicEmployeeDetails(activityIntent);
            activityIntent.PutExtra("EditAmount", editAmount);
            activityIntent.PutExtra("EditItemName", editItemName);
            activityIntent.PutExtra("HeadingName", headingName);
            activityIntent.PutExtra("PayFrequency", payFrequency);
            activityIntent.PutExtra("DcDate", $"{ViewModel.EmployeePayDetails.Data.TempDcDate:yyyy-MM-dd}");
            StoreListState(activityIntent);
            StartActivity(activityIntent);
        }

        public void NavigateToEditDcDate(object parameter)
        {
            var activityIntent = new Intent(this, typeof(EditDcDateActivity));
            // The whole parameter goes as JSON from RestSharp's SimpleJson. No list state is
            // stored for this screen.
            activityIntent.PutExtra("EmployeeDetailsViewModelData", SimpleJson.SerializeObject(parameter));
            StartActivity(activityIntent);
        }

        /// <summary>
        /// Writes the values OnCreate reads back, in the same forms: PayPacketId and IsManualPay as
        /// strings and EmployeeId as an int. PaymentUnit needs EmployeePayDetails to be loaded.
        /// </summary>
        private void PutBasicEmployeeDetails(Intent intent)
        {
            intent.PutExtra("PayPacketId", ViewModel.PayPacketId.ToString());
            intent.PutExtra("PayGroupId", ViewModel.PayGroupId);
            intent.PutExtra("PayPeriod", ViewModel.PayPeriod);
            intent.PutExtra("IsManualPay", ViewModel.IsManualPay.ToString());
            intent.PutExtra("EmployeeId", ViewModel.EmployeeId);
            intent.PutExtra("PaymentUnit", ViewModel.EmployeePayDetails.Data.EmployeeInfo.PaymentUnit.ToString());
        }

        /// <summary>
        /// Saves the scroll position, list state and expanded group indexes into the intent for
        /// RestoreListState and SetupExpandedGroups. Top is the first visible view's offset, or 0
        /// when the list shows no rows.
        /// </summary>
        private void StoreListState(Intent intent)
        {
            var listView = FindViewById<ExpandableListView>(Resource.Id.expandableListView);
            var index = listView.FirstVisiblePosition;
            IParcelable state = listView.OnSaveInstanceState();

            View intemView = listView.GetChildAt(0);
            var top = (intemView == null) ? 0 : intemView.Top;

            intent.PutExtra(ExpandableListFirstPosKey, index);
            intent.PutExtra(ExpandableListStateKey, state);
            intent.PutExtra(ExpandableListItemPositionKey, top);
            intent.PutExtra("ExpandedGroupsCount", expandedGroups.Count);
            
            for (var x = 0; x < expandedGroups.Count; x++)
            {
                // Keys ExpandedGroup0 to ExpandedGroup(n-1) match the loop in SetupExpandedGroups.
                intent.PutExtra("ExpandedGroup" + x.ToString(), expandedGroups.ElementAt(x));
            }
        }

        public override void OnBackPressed()
        {
            // Back goes through the view model instead of finishing the activity.
            ViewModel.GoToPaymentSummary();
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            //Back button pressed
            ViewModel.GoToPaymentSummary();
            // Any menu item, not only home, is treated as back and reported as handled.
            return true;
        }

        /// <summary>
        /// Only editable children respond, and only for users who are not read-only. Rows in the
        /// "Leave" group open leave details by title and LeaveId. Other rows open amount editing
        /// when AmountType is Number, and rate-and-quantity editing otherwise, passing the child
        /// and group titles.
        /// </summary>
        public void OnChildClick(object sender, ExpandableListView.ChildClickEventArgs e)
        {
            if (ViewModel.ListViewData.ElementAt(e.GroupPosition).SubHeadings.ElementAt(e.ChildPosition).IsEditable && !ViewModel.IsUserReadOnly())
            {
                if (ViewModel.ListViewData.ElementAt(e.GroupPosition).Title == "Leave")
                {
                    ViewModel.GoToLeaveDetails(ViewModel.ListViewData
                        .ElementAt(e.GroupPosition).SubHeadings.ElementAt(e.ChildPosition).Title, ViewModel.ListViewData
                       .ElementAt(e.GroupPosition).SubHeadings.ElementAt(e.ChildPosition).LeaveId);
                }
                else
                {
                    if (ViewModel.ListViewData
                        .ElementAt(e.GroupPosition).SubHeadings.ElementAt(e.ChildPosition).AmountType != AmountType.Number)
                    {
                       ViewModel.EditRateAndQuantity(ViewModel.ListViewData.ElementAt(e.GroupPosition).SubHeadings
                           .ElementAt(e.ChildPosition).Title, ViewModel.ListViewData.ElementAt(e.GroupPosition).Title);
                    }
                    else
                    {
                        ViewModel.EditAmount(ViewModel.ListViewData.ElementAt(e.GroupPosition).SubHeadings
                            .ElementAt(e.ChildPosition).Title, ViewModel.ListViewData.ElementAt(e.GroupPosition).Title);
                    }
                }
            }
        }

        private void PayPacketViewModelChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only ListViewData changes rebuild the list; other property changes are ignored.
            if (e.PropertyName == ViewModel.GetPropertyName(() => ViewModel.ListViewData))
            {
                SetUpListView();
            }
        }
    }
}
