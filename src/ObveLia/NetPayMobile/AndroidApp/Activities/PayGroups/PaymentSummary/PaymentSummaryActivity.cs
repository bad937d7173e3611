/*
 * Shows one pay group's payment summary for a pay period as two action-bar tabs, normal pays and
 * manual pays, and lets the user mark employees and clear their pays. OnCreate copies intent
 * extras into the view model and requests the summary. The first PaymentSummary change
 * notification builds both tabs. Each tab's TabListener adds or re-attaches a PaysFragment, which
 * puts a fresh ListViewAdapter on the activity's single shared list view. Row checkboxes write
 * into the activity's CheckedBoxStatus array, and IsEditMode decides whether checkboxes show and
 * whether row clicks navigate. EditAmountActivity reads pay-packet extras and hands the
 * expanded-group and list-position extras back when it returns to employee pay details.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.OS;
using Android.Widget;
using Android.Views;
using Android.Support.V7.App;
using Android.Graphics.Drawables;
using ObveLia.NetPayMobile.Core.BusinessLayer.Entities.ViewModels.PayGroups.PaymentSummary;
using ObveLia.NetPayMobile.AndroidApp.Activities.Base;
using ObveLia.NetPayMobile.AndroidApp.Activities.PayGroups.DcDate;
using Android.Content;
using Android.Content.PM;
using Android.Support.V4.App;
using ObveLia.NetPayMobile.Core.BusinessLayer.Entities.WebResponses;
using System.ComponentModel;
using RestSharp;
using System.Linq.Expressions;
using ActionBar = Android.Support.V7.App.ActionBar;

namespace ObveLia.NetPayMobile.AndroidApp.Activities.PayGroups.PaymentSummary
{
    /// <summary>
    /// NoHistory keeps this activity out of the back stack, so OnBackPressed and the default menu
    /// branch start PayGroupsActivity explicitly instead of finishing.
    /// </summary>
    [Activity(Label = "Payment Summary", Theme = "@style/myAppWithTabs", NoHistory = true, ScreenOrientation = ScreenOrientation.Portrait)]

    public class PaymentSummaryActivity : BaseMvxActionBarActivity
    {
        /// <summary>
        /// Read by ListViewAdapter.GetView to show or hide row checkboxes, and by
        /// PaysFragment.OnListItemClick, which ignores taps while it is true.
        /// </summary>
        public bool IsEditMode;
        public new PaymentSummaryViewModel ViewModel { get { return (PaymentSummaryViewModel)base.ViewModel; } set { base.ViewModel = value; } }
        /// <summary>
        /// One flag per row of the list currently shown, indexed by adapter position. Each
        /// ListViewAdapter constructor replaces the array, so switching tabs discards earlier
        /// selections.
        /// </summary>
        public bool[] CheckedBoxStatus { get; set; }
        /// <summary>
        /// Makes the PropertyChanged handler build the tabs only once, and stops ToggleTabs from
        /// indexing tabs before both exist.
        /// </summary>
        private bool hasLoaded;
        /// <summary>
        /// Assigned only when the options menu is inflated for a user who is not read-only.
        /// hideOption and showOption test IsUserReadOnly before using it.
        /// </summary>
        private IMenu menu;

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            // The loading message is set before GetPaymentSummary starts the request below.
            progress.SetMessage(GetString(Resource.String.AlertDialogLoading));
            SetContentView(Resource.Layout.PaymentSummaryList);

            var listView = FindViewById<ListView>(Resource.Id.PaymentSummaryListView);
            ColorDrawable divider = new ColorDrawable(Resources.GetColor(ResourceManager.ListDividerColor));
            // The current height is read first and written back after the divider is replaced,
            // because assigning a ListView divider resets the divider height to the drawable's
            // intrinsic height.
            int dividerHeight = listView.DividerHeight;

            listView.Divider = divider;
            listView.DividerHeight = dividerHeight;
            ActionBar actionBar = SupportActionBar;
            actionBar.SetDisplayHomeAsUpEnabled(true);
            actionBar.SetHomeButtonEnabled(true);

            IsEditMode = false;
            hasLoaded = false;
            // The handler is subscribed before GetPaymentSummary runs, so the PaymentSummary
            // change that builds the tabs is not missed.
            ViewModel.PropertyChanged += OnPropertyChanged;

            // These two extras are stored on the view model before the summary is requested.
            // OnNavigationRequest later forwards them to the next activity.
            ViewModel.PayPeriod = Intent.GetStringExtra("PayPeriod");
            ViewModel.PayGroupId = Intent.GetStringExtra("PayGroupId");
            ViewModel.GetPaymentSummary();

            //Listen to long press by the user
            RegisterForContextMenu(FindViewById<ListView>(Resource.Id.PaymentSummaryListView));
        }

        protected override void OnResume()
        {
            base.OnResume();
            GARegisterScreenHit(Title);
        }

        private void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Reacts only to the PaymentSummary property, and only the first time, so later
            // notifications never add duplicate tabs.
            if (e.PropertyName == ViewModel.GetPropertyName(() => ViewModel.PaymentSummary) && !hasLoaded)
            {
                //Setup the tabs when the model is loaded
                SupportActionBar.NavigationMode = (int)ActionBarNavigationMode.Tabs;

                // Tabs are added normal first and manual second. ToggleTabs and OnTabSelected rely
                // on index 0 being normal and index 1 being manual. Adding the first tab to an
                // action bar selects it, so the normal tab's OnTabSelected runs here while
                // hasLoaded is still false.
                ActionBar.Tab normalPaysTab = SupportActionBar.NewTab();
                normalPaysTab.SetTabListener(new TabListener<PaysFragment>(this, "normalTab"));
                normalPaysTab.SetCustomView(Resource.Layout.TabTitle);
                SupportActionBar.AddTab(normalPaysTab);

                ActionBar.Tab manualPaysTab = SupportActionBar.NewTab().SetTabListener(new TabListener<PaysFragment>(this, "manualTab"));
                manualPaysTab.SetCustomView(Resource.Layout.TabTitle);
                SupportActionBar.AddTab(manualPaysTab);

                //Set the Tab Titles
                var normalPaysTitle = normalPaysTab.CustomView.FindViewById<TextView>(Resource.Id.tabTitle);
                // Both tabs share the TabTitle layout, so each title TextView is looked up through
                // its own tab's CustomView.
                var manualPaysTitle = manualPaysTab.CustomView.FindViewById<TextView>(Resource.Id.tabTitle);
                normalPaysTitle.Text = "Normal Pays";
                manualPaysTitle.Text = "Manual Pays";

                // Set only after both tabs exist, because ToggleTabs reads tabs 0 and 1.
                hasLoaded = true; // Tabs have finished loading show them

                //Show the Manual Pays tab if there are manual pays and no normal pays to show, unless a normal pay was requested
                bool showManualTab = (ViewModel.PaymentSummary.Data.EmployeeManualPays.Count() > 0 
                    && (ViewModel.PaymentSummary.Data.EmployeeNormalPays.Count() <= 0 || !ViewModel.NormalPaysExist)
                    && Intent.GetStringExtra("IsManualPay") != "False");

                // Example: 3 manual pays and 0 normal pays, with no IsManualPay extra (null is not
                // "False"), gives true and opens the manual tab. If the same data arrives with
                // IsManualPay "False", the normal tab stays selected.
                if(showManualTab)
                {
                    // Selecting the manual tab runs its listener's OnTabSelected, which calls
                    // ToggleTabs(1) now that hasLoaded is true. The tags are also set directly
                    // here.
                    SupportActionBar.SelectTab(manualPaysTab);
                    manualPaysTitle.Tag = "selected";
                    normalPaysTitle.Tag = string.Empty;
                }
                else
                {
                    // The normal tab was selected automatically when it was added, before
                    // hasLoaded was true, so its selected styling is only applied now.
                    ToggleTabs(0);
                }
            }
        }

        /// <summary>
        /// Assumes exactly two tabs. Example: selectedTab 1 gives unselected 0, so tab 1 gets the
        /// "selected" tag and alpha 1.0, and tab 0 gets an empty tag and alpha 0.4.
        /// </summary>
        public void ToggleTabs(int selectedTab)
        {
            if (hasLoaded)
            {
                //Toggle between selected and unselected tabs, giving the selected one a custom 'selected' tag
                int unselected = (selectedTab == 0) ? 1 : 0;
                View selectedTabView = this.SupportActionBar.GetTabAt(selectedTab).CustomView;
                TextView selectedLabel = selectedTabView.FindViewById<TextView>(Resource.Id.tabTitle);
                selectedLabel.Tag = "selected";

                View unselectedTabView = this.SupportActionBar.GetTabAt(unselected).CustomView;
                TextView unselectedLabel = unselectedTabView.FindViewById<TextView>(Resource.Id.tabTitle);
                unselectedLabel.Tag = string.Empty;

                selectedTabView.Alpha = 1.0f;
                unselectedTabView.Alpha = 0.4f;
            }
        }

        /// <summary>
        /// Read-only users get no menu items. Otherwise clear-selections starts hidden and appears
        /// only in edit mode.
        /// </summary>
        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            if (!ViewModel.IsUserReadOnly())
            {
				MenuInflater.Inflate(Resource.Menu.PaymentSummaryActivityControls, menu);
				this.menu = menu;
				hideOption(Resource.Id.action_clear_selections);
			}

            return base.OnCreateOptionsMenu(menu);
        }

        /// <summary>
        /// A long press on the list puts the screen into checkbox edit mode instead of adding
        /// context menu entries.
        /// </summary>
        public override void OnCreateContextMenu(IContextMenu menu, View v, IContextMenuContextMenuInfo menuInfo)
        {
            base.OnCreateContextMenu(menu, v, menuInfo);
            if (!ViewModel.IsUserReadOnly())
            {
                ShowCheckBoxes();
            }
        }

        /// <summary>
        /// Every option is disabled, but only clear-selections is also hidden. The other options
        /// stay visible and greyed out.
        /// </summary>
        private void hideOption(int id)
        {
            if (!ViewModel.IsUserReadOnly())
            {
                IMenuItem item = menu.FindItem(id);
                item.SetEnabled(false);
                if (id == Resource.Id.action_clear_selections)
                {
                    item.SetVisible(false);
                }
            }
        }

        /// <summary>
        /// The counterpart of hideOption: it enables the item and makes only clear-selections
        /// visible again.
        /// </summary>
        private void showOption(int id)
        {
            if (!ViewModel.IsUserReadOnly())
            {
                IMenuItem item = menu.FindItem(id);
                item.SetEnabled(true);
                if (id == Resource.Id.action_clear_selections)
                {
                    item.SetVisible(true);
                }
            }
        }

        /// <summary>
        /// Handles navigation requests raised through the base activity. Names that match no branch
        /// are ignored.
        /// </summary>
        public override void OnNavigationRequest(string navigationName, object parameter)
        {
            if (navigationName == "Landing")
            {
                StartActivity(typeof(PayGroupsActivity));
            }
            else if (navigationName == "EmployeePayDetails")
            {
                var employeePayDetailsActivity = new Intent(this, typeof(EmployeePayDetailsActivity));
                employeePayDetailsActivity.PutExtra("PayGroupId", ViewModel.PayGroupId);
                employeePayDetailsActivity.PutExtra("PayPeriod", ViewModel.PayPeriod);
                // PayPacketId and IsManualPay are sent as strings, while EmployeeId is put as its
                // own type.
                employeePayDetailsActivity.PutExtra("PayPacketId", ViewModel.PayPacketId.ToString());
                employeePayDetailsActivity.PutExtra("IsManualPay", ViewModel.IsManualPay.ToString());
                employeePayDetailsActivity.PutExtra("EmployeeId", ViewModel.EmployeeId);
                StartActivity(employeePayDetailsActivity);
            }
            else if (navigationName == "PaymentSummary")
            {
                var paymentSummaryActivity = new Intent(this, typeof(PaymentSummaryActivity));
                paymentSummaryActivity.PutExtra("PayGroupId", ViewModel.PayGroupId);
                paymentSummaryActivity.PutExtra("PayPeriod", ViewModel.PayPeriod);
                // Opens a new instance of this screen for the same pay group and period without a
                // transition animation, which reloads the summary.
                paymentSummaryActivity.AddFlags(ActivityFlags.NoAnimation);
                StartActivity(paymentSummaryActivity);
            }
            else if (navigationName == "Logout")
            {
                NavigateToLoginPage();
            }
        }

        /// <summary>
        /// Back always goes to the pay groups list, in line with NoHistory on this activity.
        /// </summary>
        public override void OnBackPressed()
        {
            StartActivity(typeof(PayGroupsActivity));
        }

        /// <summary>
        /// Returns true for every item. Unknown ids, including the home/up button, fall to the
        /// default branch and open the pay groups list.
        /// </summary>
        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            switch(item.ItemId)
            {
                case (Resource.Id.action_clear_selections):
                    // Called with false, AnyChecked reports whether any row is checked and leaves
                    // every flag as it was, so the OK handler can still read them.
                    if(AnyChecked(false))
                    {
                        ShowAlertDialog(
                        "Confirm Clear Selection",
                        "Confirm Clear Selection",
                        false,
                            null,
                            (object a, EventArgs b) =>
                            {
                                // The order matters: checked pay packet ids are collected before
                                // ClearSelectedPays runs, and HideCheckBoxes, which resets the
                                // flags, comes last.
                                AddCheckedEmployeesToList();
                                ViewModel.ClearSelectedPays();
                                HideCheckBoxes();
                            },
                            (object a, EventArgs b) =>
                            {
                                //Do nothing
                            },
                            AlertDialogType.Dipole,
                            "OK",
                            "Cancel");
                    }
                    else
                    {
                        Toast.MakeText(this, "No employees selected. No pays cleared.", ToastLength.Long).Show();
                    }
                    break;
                // Despite its name, this item only enters edit mode and shows the checkboxes
                // without ticking any.
                case (Resource.Id.action_select_all):
                    ShowCheckBoxes();
                    break;
                case (Resource.Id.action_select_none):
                    HideCheckBoxes();
                    break;
                // This item is the one that ticks every row, through SelectAll.
                case (Resource.Id.action_select_all_four):
                    SelectAll();
                    break;
                default:
                    StartActivity(typeof(PayGroupsActivity));
                    break;
            }

            return true;
        }

        private void AddCheckedEmployeesToList()
        {
            var listView = FindViewById<ListView>(Resource.Id.PaymentSummaryListView);
            // IsManualPay is set by the selected tab's OnTabSelected, so this picks the same list
            // the adapter is showing. Row i maps to paysList[i]. Example: with flags [true, false,
            // true], the pay packets at positions 0 and 2 are passed to EmployeeChecked.
            List<Employee> paysList = ViewModel.IsManualPay ? ViewModel.PaymentSummary.Data.EmployeeManualPays : ViewModel.PaymentSummary.Data.EmployeeNormalPays;

            for (int i = 0; i < listView.Count; i++)
            {
                if (CheckedBoxStatus[i])
                {
                    ViewModel.EmployeeChecked(paysList[i].PayPacketId);
                }
            }
        }

        /// <summary>
        /// Enters edit mode: clear, select-none and select-all-four are enabled, and select-all is
        /// disabled. InvalidateViews makes GetView run again so the checkboxes appear.
        /// </summary>
        private void ShowCheckBoxes()
        {
            var listView = FindViewById<ListView>(Resource.Id.PaymentSummaryListView);
            showOption(Resource.Id.action_clear_selections);
            hideOption(Resource.Id.action_select_all);
            showOption(Resource.Id.action_select_none);
            showOption(Resource.Id.action_select_all_four);
            IsEditMode = true;
            listView.InvalidateViews();
        }

        /// <summary>
        /// With hide true, every set flag is cleared. With hide false, set flags are rewritten as
        /// true, so nothing changes. Example: [false, true, false] with hide true returns true and
        /// leaves all flags false.
        /// </summary>
        private bool AnyChecked(Boolean hide)
        {
            var listView = FindViewById<ListView>(Resource.Id.PaymentSummaryListView);
            bool isOneChecked = false;

            for (var i = 0; i < listView.Count; i++)
            {
                if (CheckedBoxStatus[i])
                {
                	isOneChecked = true;
                	CheckedBoxStatus[i] = !hide;
                }
            }
            listView.InvalidateViews();
            return isOneChecked;
        }

        /// <summary>
        /// Leaves edit mode: it clears the flags, restores the default menu state and redraws the
        /// rows. OnTabSelected also calls it on every tab switch.
        /// </summary>
        public void HideCheckBoxes()
        {
            AnyChecked(true);

            IsEditMode = false;
            hideOption(Resource.Id.action_clear_selections);
            showOption(Resource.Id.action_select_all);
            hideOption(Resource.Id.action_select_all_four);
            hideOption(Resource.Id.action_select_none);
            var listView = FindViewById<ListView>(Resource.Id.PaymentSummaryListView);
            listView.InvalidateViews();
        }

        /// <summary>
        /// Walks the whole array rather than listView.Count, then redraws. The ticks are only
        /// visible while edit mode shows the checkboxes.
        /// </summary>
        public void SelectAll()
        {
            var listView = FindViewById<ListView>(Resource.Id.PaymentSummaryListView);
            for (var i = 0; i < CheckedBoxStatus.Length; i++)
            {
                CheckedBoxStatus[i] = true;
            }
            listView.InvalidateViews();
        }
    }

    /// <summary>
    /// Serves as the content of one tab. It fills the activity's shared PaymentSummaryListView
    /// rather than the view it returns, and handles row taps for its tab.
    /// </summary>
    class PaysFragment : Android.Support.V4.App.Fragment
    {
        private List<Employee> tableItems; //The table items to be displayed in each tab
        private string fragmentType;
        private PaymentSummaryActivity PaymentSummaryActivity;

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            // The cast requires the fragment to be hosted by PaymentSummaryActivity. The reference
            // is used for the view model and IsEditMode.
            PaymentSummaryActivity = (PaymentSummaryActivity)Activity;
        }

        public void SetType(string type)
        {
            fragmentType = type;
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            // fragmentType comes from SetType, which TabListener calls before adding the fragment.
            // Any value other than "manualTab" shows normal pays.
            tableItems = (fragmentType == "manualTab") ? PaymentSummaryActivity.ViewModel.PaymentSummary.Data.EmployeeManualPays : PaymentSummaryActivity.ViewModel.PaymentSummary.Data.EmployeeNormalPays;
            ListView listView = Activity.FindViewById<ListView>(Resource.Id.PaymentSummaryListView);
            TextView emptyListText = Activity.FindViewById<TextView>(Resource.Id.emptyListTextView);
            // When the tab's list is empty, the empty-list text is shown in place of rows.
            if (tableItems.Count < 1)
            {
                emptyListText.Visibility = ViewStates.Visible;
            }
            else
            {
                emptyListText.Visibility = ViewStates.Gone;
            }
            // A new adapter is built each time the view is created. Its constructor resizes
            // CheckedBoxStatus to this tab's row count.
            listView.Adapter = new ListViewAdapter(Activity, tableItems, null);
            // The fragment's own view is a fresh inflation of the list layout placed in the frame
            // container, while the rows go to the activity's list view above.
            return inflater.Inflate(Resource.Layout.PaymentSummaryList, container, false);
        }

        /// <summary>
        /// Wired to the shared list view by TabListener only while this fragment's tab is selected.
        /// Taps in edit mode are ignored so that they only toggle checkboxes.
        /// </summary>
        public void OnListItemClick(object sender, AdapterView.ItemClickEventArgs e)
        {
            Employee clickedItem = tableItems[e.Position];

            if (!this.PaymentSummaryActivity.IsEditMode)
            {
                // These three values are what OnNavigationRequest's EmployeePayDetails branch puts
                // into the intent, so they are set before navigation is requested.
                this.PaymentSummaryActivity.ViewModel.EmployeeId = clickedItem.EmployeeId;
                this.PaymentSummaryActivity.ViewModel.IsManualPay = (fragmentType == "manualTab") ? true: false;
                this.PaymentSummaryActivity.ViewModel.PayPacketId = clickedItem.PayPacketId;
                this.PaymentSummaryActivity.ViewModel.GoToEmployeePayDetails();
            }
        }
    }

    /// <summary>
    /// One listener per tab. It creates that tab's PaysFragment on first selection, and routes list
    /// item clicks to the selected tab's fragment.
    /// </summary>
    class TabListener<T> : Java.Lang.Object, ActionBar.ITabListener where T : Android.Support.V4.App.Fragment
    {
        private PaysFragment myFragment;
        private readonly PaymentSummaryActivity myActivity;
        private readonly string myTag;
        private ListView listView;
        private TextView emptyListText;

        public TabListener(Activity activity, string tag)
        {
            myActivity = (PaymentSummaryActivity)activity;
            myTag = tag;
            listView = activity.FindViewById<ListView>(Resource.Id.PaymentSummaryListView);
            emptyListText = activity.FindViewById<TextView>(Resource.Id.emptyListTextView);
        }

        public void OnTabSelected(ActionBar.Tab tab, Android.Support.V4.App.FragmentTransaction fragmentTransaction)
        {
            // "normalTab" maps to index 0 and manual pays, and anything else maps to index 1. This
            // matches the order in which the tabs were added.
            int selectedIndex = (myTag == "normalTab") ? 0 : 1;

            myActivity.ViewModel.IsManualPay = (myTag == "normalTab") ? false : true;
            myActivity.ToggleTabs(selectedIndex);
            // Switching tabs always leaves edit mode, so selections never carry over between the
            // normal and manual lists.
            myActivity.HideCheckBoxes();

            // On first selection the fragment is added to the frame. Later selections re-attach
            // it, which recreates its view, so OnCreateView installs a new adapter for this tab.
            if (myFragment == null)
            {
                //Initialize the fragment
                myFragment = new PaysFragment();
                myFragment.SetType(myTag);
                fragmentTransaction.Add(Resource.Id.frame, myFragment);
            }
            else
            {
                //Attach to an existing fragment
                fragmentTransaction.Attach(myFragment);
            }

            //Configure the onclick event for items in the fragment
            listView.ItemClick += myFragment.OnListItemClick;
        }

        /// <summary>
        /// Unhooks this fragment's click handler before detaching it. Without this, a tap would
        /// also reach the fragment of a tab that is no longer shown.
        /// </summary>
        public void OnTabUnselected(ActionBar.Tab tab, Android.Support.V4.App.FragmentTransaction fragmentTransaction)
        {
            if (myFragment != null)
            {
                //Remove the onclick event for items in the fragment, then detach it
                listView.ItemClick -= myFragment.OnListItemClick;
                fragmentTransaction.Detach(myFragment);
            }
        }

        /// <summary>
        /// Reselecting the current tab changes nothing.
        /// </summary>
        public void OnTabReselected(ActionBar.Tab tab, Android.Support.V4.App.FragmentTransaction fragmentTransaction) { }
    }

    /// <summary>
    /// Binds a list of employees to rows that show a name, an amount or "Unpaid", and an optional
    /// checkbox, keeping checkbox state in the activity's CheckedBoxStatus.
    /// </summary>
    class ListViewAdapter : BaseAdapter<string>
    {
        List<Employee> items;
        PaymentSummaryActivity activity;
        bool isInvalidated;

        public ListViewAdapter(Activity context, List<Employee> items, List<bool> checkedStatus)
        {
            this.activity = (PaymentSummaryActivity)context;
            this.items = items;
            // Replaces the activity's flags with an all-false array sized to this list. Example: 5
            // employees give 5 flags, all false.
            activity.CheckedBoxStatus = new bool[items.Count];
            // Starts as true so the first bind outside edit mode clears the flags once.
            this.isInvalidated = true;
        }

        public override long GetItemId(int position)
        {
            return position;
        }

        /// <summary>
        /// The indexer returns the employee name at a position, while GetItemId returns the
        /// position itself.
        /// </summary>
        public override string this[int position]
        {
            get { return items[position].EmployeeName; }
        }

        public override int Count
        {
            get { return items.Count; }
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            Employee item = items[position];

            View view = convertView;
            // A new holder is made on each call, but it is replaced by the stored one when a
            // recycled view is reused.
            ViewHolder viewHolder = new ViewHolder();

            if (view == null) // no view to re-use, create new
            {
                view = activity.LayoutInflater.Inflate(Resource.Layout.PaymentSummaryListContainer, null);
                viewHolder.Checkbox = view.FindViewById<CheckBox>(Resource.Id.checkbox);
                viewHolder.EmployeeName = view.FindViewById<TextView>(Resource.Id.employeeName);
                viewHolder.EmployeeAmount = view.FindViewById<TextView>(Resource.Id.employeeAmmount);

                // Attached once per inflated row. Recycled rows change position, so the handler
                // reads the position from the checkbox tag, which is refreshed on every bind,
                // instead of capturing it.
                viewHolder.Checkbox.Click += (sender, e) =>
                {
                    var checkBoxTag = (CheckBoxTag)((sender as CheckBox).Tag);
                    int currentPosition = checkBoxTag.Position;

                    activity.CheckedBoxStatus[currentPosition] = (viewHolder.Checkbox.Checked);
                };
                view.Tag = viewHolder;
            }
            else // re-use an existing view
            {
                viewHolder = (ViewHolder)view.Tag;
            }

            // The position is re-tagged on every bind so the click handler writes to the flag of
            // the row now shown.
            viewHolder.Checkbox.Tag = new CheckBoxTag(position);

            // In edit mode the checkbox reflects the stored flag. Setting isInvalidated makes the
            // next bind outside edit mode reset the flags.
            if (this.activity.IsEditMode)
            {
                viewHolder.Checkbox.Visibility = ViewStates.Visible;
                viewHolder.Checkbox.Checked = activity.CheckedBoxStatus[position];
                isInvalidated = true;
            }
            else
            {
                viewHolder.Checkbox.Visibility = ViewStates.Gone;
                // Only the first bind after leaving edit mode clears every flag. Later binds skip
                // the loop until edit mode is entered again.
                if (isInvalidated)
                {
                    for (int i = 0; i < activity.CheckedBoxStatus.Length; i++){
                        activity.CheckedBoxStatus[i] = false;
                    }
                    isInvalidated = false;
                }
            }

            viewHolder.EmployeeName.Text = item.EmployeeName;

            var employeeAmountTextView = viewHolder.EmployeeAmount;
            // A PayPacketId of -1 is shown as "Unpaid" in the manual pay colour. Any other value
            // shows AmountPaid with two decimals, for example 1234.5 as "1234.50".
            if (item.PayPacketId == -1)
			{
				employeeAmountTextView.Text = "Unpaid";
				employeeAmountTextView.SetTextColor(activity.Resources.GetColor(ResourceManager.ManualPayColor));
            }
            else
            {
                employeeAmountTextView.Text = item.AmountPaid.ToString("0.00");
                employeeAmountTextView.SetTextColor(activity.Resources.GetColor(ResourceManager.NormalPayColor));
            }

            return view;
        }

        /// <summary>
        /// Derives from Java.Lang.Object so it can be stored in View.Tag.
        /// </summary>
        class ViewHolder: Java.Lang.Object
        {
            public CheckBox Checkbox { get; set; }
            public TextView EmployeeName { get; set; }
            public TextView EmployeeAmount { get; set; }
        }

        /// <summary>
        /// Wraps the row position as a Java object so it can sit in the checkbox Tag.
        /// </summary>
        class CheckBoxTag: Java.Lang.Object
        {
            public int Position { get; set; }

            public CheckBoxTag(int pos)
            {
                this.Position = pos;
            }
        }
    }

    /// <summary>
    /// Edits one amount on an employee's pay. It reads the pay packet context from intent extras,
    /// validates for blank input, and returns to employee pay details with that screen's
    /// expanded-group and list-position extras.
    /// </summary>
    [Activity(Theme = "@style/myAppWithTitleBar", NoHistory = true, ScreenOrientation = ScreenOrientation.Portrait)]
    public class EditAmountActivity : BaseMvxActionBarActivity
    {
        public new EditAmountViewModel ViewModel { get { return (EditAmountViewModel)base.ViewModel; } set { base.ViewModel = value; } }
        /// <summary>
        /// Group indexes read from the incoming extras and sent back unchanged when returning to
        /// EmployeePayDetailsActivity.
        /// </summary>
        private List<int> expandedGroups;
        private const string ActivityPrefix = "Edit ";

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            ActionBar actionBar = SupportActionBar;
            actionBar.SetDisplayHomeAsUpEnabled(true);
            actionBar.SetHomeButtonEnabled(true);

            progress.SetMessage(GetString(Resource.String.AlertDialogLoading));
            // The extras are loaded before the layout is filled, because ViewModel.Name is used
            // for the label and the title just below.
            LoadEditAmountEmployeeDetails();
            // The list must exist before SetupExpandedGroups adds to it further down.
            expandedGroups = new List<int>();
            SetContentView(Resource.Layout.EditAmount);
            FindViewById<TextView>(Resource.Id.txtNameEditAmount).Text = ViewModel.Name;
            var plainText = FindViewById<EditText>(Resource.Id.plainText);
            plainText.AfterTextChanged += TextCursorListener;
            // Restricts the keyboard to numbers with a decimal point.
            plainText.InputType = Android.Text.InputTypes.ClassNumber | Android.Text.InputTypes.NumberFlagDecimal;
            Title = ActivityPrefix + ViewModel.Name;

            SetupExpandedGroups();
            FindViewById<Button>(Resource.Id.btnSaveEditAmount).SetBackgroundResource(ResourceManager.Button);
        }

        protected override void OnResume()
        {
            base.OnResume();
            GARegisterScreenHit(Title);
        }

        private void LoadEditAmountEmployeeDetails()
        {
            // EmployeeId is read as an int extra that defaults to 0. PayPacketId and IsManualPay
            // arrive as strings and are parsed, so both extras must be present and well formed.
            ViewModel.EmployeeId = Intent.GetIntExtra("EmployeeId", 0);
            ViewModel.PayPeriod = Intent.GetStringExtra("PayPeriod");
            ViewModel.PayGroupId = Intent.GetStringExtra("PayGroupId");
            ViewModel.PayPacketId = int.Parse(Intent.GetStringExtra("PayPacketId"));
            ViewModel.IsManualPay = bool.Parse(Intent.GetStringExtra("IsManualPay"));
            ViewModel.PayFrequency = Intent.GetStringExtra("PayFrequency");
            ViewModel.Name = Intent.GetStringExtra("EditItemName");
            ViewModel.EditAmountString = Intent.GetStringExtra("EditAmount");
            // DcDate stays null when the extra is missing or empty. Otherwise the string is parsed
            // as a DateTime.
            ViewModel.DcDate = !String.IsNullOrEmpty(Intent.GetStringExtra("DcDate")) ? DateTime.Parse(Intent.GetStringExtra("DcDate")) : null as DateTime?;
        }

        public void NavigateToEditDcDate(object parameter)
        {
            var editDcDateActivity = new Intent(this, typeof(EditDcDateActivity));
            // The navigation parameter is serialized to JSON with RestSharp's SimpleJson and
            // passed as a single string extra.
            editDcDateActivity.PutExtra("EditAmountModelData", RestSharp.SimpleJson.SerializeObject(parameter));
            StartActivity(editDcDateActivity);
        }

        /// <summary>
        /// Reads the count first and then the numbered keys. Example: a count of 2 reads
        /// "ExpandedGroup0" and "ExpandedGroup1", each defaulting to 0.
        /// </summary>
        private void SetupExpandedGroups()
        {
            int expandedGroupsCount = Intent.GetIntExtra("ExpandedGroupsCount", 0);
            for (int i = 0; i < expandedGroupsCount; i++)
            {
                expandedGroups.Add(Intent.GetIntExtra("ExpandedGroup" + i, 0));
            }
        }

        /// <summary>
        /// Every menu item, including the up button, returns to employee pay details through the
        /// view model.
        /// </summary>
        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            ViewModel.GoToEmployeePayDetails();
            return true;
        }

        public override void OnNavigationRequest(string navigationName, object parameter)
        {
            if (navigationName == "EmployeePayDetails")
            {
                NavigateToEmployeePayDetails();
            }
            else if (navigationName == "EditAmount")
            {
                // Only a FieldValidation request with a blank amount field shows the empty-field
                // alert. Other EditAmount requests do nothing here.
                if (parameter is BasePaymentSummaryViewModel.UIAction && (BasePaymentSummaryViewModel.UIAction)parameter == BasePaymentSummaryViewModel.UIAction.FieldValidation && string.IsNullOrWhiteSpace(FindViewById<EditText>(Resource.Id.plainText).Text))
                {
                    ViewModel.IsFieldValid = true;

                    ShowAlertDialog("Empty Field", "Please fill the empty field", false,
                        new EventHandler(delegate (object s, System.EventArgs a)
                        {
                            // Do nothing
                        }), null, null, AlertDialogType.Neutral, "OK", "Cancel");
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

        private void NavigateToEmployeePayDetails()
        {
            var employeePayDetailsActivity = new Intent(this, typeof(EmployeePayDetailsActivity));
            employeePayDetailsActivity.PutExtra("PayPacketId", ViewModel.PayPacketId.ToString());
            employeePayDetailsActivity.PutExtra("PayGroupId", ViewModel.PayGroupId);
            employeePayDetailsActivity.PutExtra("PayPeriod", ViewModel.PayPeriod);
            employeePayDetailsActivity.PutExtra("IsManualPay", ViewModel.IsManualPay.ToString());
            employeePayDetailsActivity.PutExtra("EmployeeId", ViewModel.EmployeeId);
            // The expanded groups are written as a count plus numbered keys, the same scheme
            // SetupExpandedGroups reads.
            employeePayDetailsActivity.PutExtra("ExpandedGroupsCount", expandedGroups.Count);
            for (int j = 0; j < expandedGroups.Count; j++)
            {
                employeePayDetailsActivity.PutExtra("ExpandedGroup" + j, expandedGroups.ElementAt(j));
            }
            // The list position, saved list state and item position are copied from the incoming
            // intent. Absent values fall back to 0 and null.
            employeePayDetailsActivity.PutExtra("list_pos", Intent.GetIntExtra("list_pos", 0));
            employeePayDetailsActivity.PutExtra("list_state", Intent.GetParcelableExtra("list_state"));
            employeePayDetailsActivity.PutExtra("item_pos", Intent.GetIntExtra("item_pos", 0));
            StartActivity(employeePayDetailsActivity);
        }

        /// <summary>
        /// Back goes through the view model as well, so it ends in the same EmployeePayDetails
        /// navigation as the menu.
        /// </summary>
        public override void OnBackPressed()
        {
            ViewModel.GoToEmployeePayDetails();
        }
    }
}
