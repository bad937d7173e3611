/*
 * Settings screen that shows the Settings layout with an up button. It turns view-model navigation
 * requests into screen changes: change PIN opens SetPinActivity, logout goes to the login page,
 * and any other name is ignored. Back and every action-bar item start PayGroupsActivity instead of
 * finishing, so leaving this screen always lands on the pay groups screen.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Views;
using ObveLia.NetPayMobile.AndroidApp.Activities.Base;
using ObveLia.NetPayMobile.AndroidApp.Activities.Pin;
using ObveLia.NetPayMobile.Core.BusinessLayer.Entities.ViewModels;
using ObveLia.NetPayMobile.Core.BusinessLayer.Entities.ViewModels.ModelConstants;
using ObveLia.NetPayMobile.Core.BusinessLayer.Entities.ViewModels.Settings;

namespace ObveLia.NetPayMobile.AndroidApp.Activities.PayGroups
{
    /// <summary>
    /// PIN settings. NoHistory, like the screens around it, so Back and Up start the pay groups
    /// screen again.
    /// </summary>
    [Activity(Label = "Settings", Theme = "@style/myAppWithTitleBar", ScreenOrientation = ScreenOrientation.Portrait, NoHistory = true)]
    public class SettingsActivity : BaseMvxActionBarActivity
    {
        public new SettingsViewModel ViewModel
        {
            // This is a plain cast, so a base view model of any other type throws
            // InvalidCastException on first access.
            get { return (SettingsViewModel)base.ViewModel; }
            set { base.ViewModel = value; }
        }

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            SetContentView(Resource.Layout.Settings);

            var actionBar = SupportActionBar;
            actionBar.SetDisplayHomeAsUpEnabled(true);
            actionBar.SetHomeButtonEnabled(true);
        }

        protected override void OnResume()
        {
            base.OnResume();
            // The hit is logged on every resume, not only the first time the screen shows.
            GARegisterScreenHit(UIConstants.SettingsScreenName);
        }

        public override void OnNavigationRequest(string navigationName, object parameter)
        {
            if (navigationName == SettingsViewModel.NavChangePin)
            {
                // No "Password" extra: the PIN screens open in change mode.
                StartActivity(typeof(SetPinActivity));
            }
            else if (navigationName == BaseViewModel.NavLogout)
            {
                NavigateToLoginPage();
            }
        }

        public override void OnBackPressed()
        {
            // base.OnBackPressed is never called, so this screen is not finished here. Being
            // NoHistory, it is dropped once PayGroupsActivity starts.
            StartActivity(typeof(PayGroupsActivity));
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            // Every item, not only home, leads to pay groups. Returning true keeps the base from
            // also handling the tap.
            StartActivity(typeof(PayGroupsActivity));
            return true;
        }
    }
}
