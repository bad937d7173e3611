/*
 * Runs the sign-in screen and two side screens, an app-info page and a forgot-password page, each
 * bound to its own view model through the shared action-bar base activity. Each screen applies
 * branded images and strings from ResourceManager in OnCreate and reports a screen name on every
 * resume. View models move between screens by calling OnNavigationRequest with a name such as
 * "SetPin" or "LoginPage"; names that match no branch do nothing. All three activities are
 * NoHistory, so they leave the back stack once another screen starts, which is why the side
 * screens start LoginActivity themselves on Back.
 */
using System;
using Android.App;
using Android.OS;
using Android.Views;
using Android.Widget;
using ObveLia.NetPayMobile.AndroidApp.Activities.Base;
using ObveLia.NetPayMobile.Core.BusinessLayer.Entities.ViewModels.Login;
using Android.Graphics.Drawables;
using ObveLia.NetPayMobile.Core;
using Android.Content;
using ObveLia.NetPayMobile.AndroidApp.Activities.Pin;
using ObveLia.NetPayMobile.AndroidApp.Activities.PayGroups;
using Android.Content.PM;

namespace ObveLia.NetPayMobile.AndroidApp.Activities.Login
{
	[Activity(MainLauncher = false, 
		Theme = "@style/myApp", 
		ScreenOrientation = ScreenOrientation.Portrait,
		NoHistory = true)]

	public class LoginActivity : BaseMvxActionBarActivity
	{
		Spinner _serverSpinner;

		/// <summary>
		/// Typed view of the base view model; the cast throws if a different view-model type was
		/// attached.
		/// </summary>
		public new LoginViewModel ViewModel {
			get { return (LoginViewModel)base.ViewModel; }
			set { base.ViewModel = value; }
		}

		protected override void OnCreate (Bundle bundle)
		{
			base.OnCreate (bundle);

			SetContentView (Resource.Layout.Login);

			var banner = FindViewById<ImageView> (Resource.Id.loginBanner);
			var button = FindViewById<Button> (Resource.Id.loginButton);

			banner.SetImageResource (ResourceManager.LoginBanner);

			button.SetBackgroundResource (ResourceManager.Button);

			// Only the message of the inherited progress dialog is set here; it is shown and
			// hidden elsewhere.
			progress.SetMessage (GetString (Resource.String.message_logging_in));

			var textView = FindViewById<TextView>(Resource.Id.whatIsNetPay);
			var appName = this.Resources.GetString(ResourceManager.AppName);
			// Builds the link text from the branded app name, so an app name of X gives "What is
			// X?".
			textView.SetText(String.Format("What is {0}?", appName), TextView.BufferType.Normal);
		}

		protected override void OnResume ()
		{
			base.OnResume ();
			GARegisterScreenHit ("Login");
		}

		public override void OnNavigationRequest (string navigationName, object parameter)
		{
			if (navigationName == "SetPin") {
				var intent = new Intent (this, typeof(SetPinActivity));
				// The password goes to the PIN screen as a "Password" extra. Because it is
				// non-null there, SetPinActivity uses the myApp theme, keeps its banner and
				// ignores Back.
				intent.PutExtra ("Password", (string)parameter);
				StartActivity (intent);
			} else if (navigationName == "AppInfo") {
				StartActivity (typeof(AppInfoActivity));
			} else if (navigationName == "ForgotPassword") {
				StartActivity (typeof(ForgotPasswordActivity));
			} else if (navigationName == "Landing") {
				StartActivity (typeof(ObveLia.NetPayMobile.AndroidApp.Activities.PayGroups.PayGroupsActivity));
			} 

		}
	}

	[Activity (NoHistory = true, Theme = "@style/myAppWithTitleBar",ScreenOrientation = ScreenOrientation.Portrait)]
	public class AppInfoActivity : BaseMvxActionBarActivity
	{
		protected override void OnCreate (Bundle bundle)
		{
			base.OnCreate (bundle);

			SetContentView (Resource.Layout.AppInfo);

			var okButton = FindViewById<Button> (Resource.Id.appInfoOkButton);
			var appInfoPointOneText = FindViewById<TextView> (Resource.Id.appInfo_tv_point1);
			var appInfoPointTwoText = FindViewById<TextView> (Resource.Id.appInfo_tv_point2);

			var brand = Resources.GetString(ResourceManager.BrandName);
			var app = Resources.GetString (ResourceManager.AppName);
			var brandSite = Resources.GetString (ResourceManager.BrandWebsite);

			// Title also serves as the screen name reported in OnResume, so changing this text
			// changes what is recorded.
			Title = String.Format ("What is {0}?", app);

			okButton.SetBackgroundResource (ResourceManager.Button);

			// The appinfo_point1 format string receives the app name as {0} and the brand name as
			// {1}; point 2 receives the brand as {0} and the website as {1}.
			appInfoPointOneText.SetText (String.Format (Resources.GetString (Resource.String.appinfo_point1), app, brand), TextView.BufferType.Normal);

			appInfoPointTwoText.SetText(String.Format (Resources.GetString (Resource.String.appinfo_point2), brand, brandSite), TextView.BufferType.Normal);
		}

		protected override void OnResume ()
		{
			base.OnResume ();
			GARegisterScreenHit (Title);
		}

		public new AppInfoViewModel ViewModel {
			get { return (AppInfoViewModel)base.ViewModel; }
			set { base.ViewModel = value; }
		}
			
		public override void OnNavigationRequest (string navigationName, object parameter)
		{
			if (navigationName == "LoginPage") {
				StartActivity (typeof(LoginActivity));
			}
		}

		/// <summary>
		/// LoginActivity is NoHistory, so no entry is left to return to; Back starts a fresh login
		/// screen and the base handler is never called.
		/// </summary>
		public override void OnBackPressed ()
		{
			StartActivity (typeof(LoginActivity));
		}
	}

	[Activity (NoHistory = true, Theme = "@style/myApp", ScreenOrientation = ScreenOrientation.Portrait)]
	public class ForgotPasswordActivity : BaseMvxActionBarActivity
	{
		protected override void OnCreate (Bundle bundle)
		{
			base.OnCreate (bundle);

			SetContentView (Resource.Layout.ForgotPassword);

			var forgotPasswordBanner = FindViewById<ImageView> (Resource.Id.forgotPasswordBanner);
			var okButton = FindViewById<Button> (Resource.Id.forgotPW_btn_ok);

			forgotPasswordBanner.SetImageResource (ResourceManager.Flag);

			okButton.SetBackgroundResource (ResourceManager.Button);
		}

		protected override void OnResume ()
		{
			base.OnResume ();
			GARegisterScreenHit ("Forgot Password");
		}

		public new ForgotPasswordViewModel ViewModel {
			get { return (ForgotPasswordViewModel)base.ViewModel; }
			set { base.ViewModel = value; }
		}

		public override void OnNavigationRequest (string navigationName, object parameter)
		{
			if (navigationName == "LoginPage") {
				StartActivity (typeof(LoginActivity));
			}
		}

		/// <summary>
		/// Same as the info page: Back always opens a new LoginActivity rather than finishing
		/// normally.
		/// </summary>
		public override void OnBackPressed ()
		{
			StartActivity (typeof (LoginActivity));
		}
	}
}
