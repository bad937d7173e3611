using System;
using Android.App;
using Android.Content.PM;
using Android.OS;
using Cirrious.CrossCore;
using Cirrious.MvvmCross.Droid.Platform;
using ObveLia.NetPayMobile.AndroidApp.Activities.Login;
using ObveLia.NetPayMobile.AndroidApp.Activities.Pin;
using ObveLia.NetPayMobile.Core.BusinessLayer.Managers.Contracts;

namespace ObveLia.NetPayMobile.AndroidApp.Activities
{
	/// <summary>
	/// The app's entry: makes sure Setup has run, then opens PIN login when a PIN is set on this
	/// device, else password login.
	/// </summary>
	[Activity(MainLauncher = true, NoHistory = true, Theme = "@style/myApp", ScreenOrientation = ScreenOrientation.Portrait)]
	public class SplashActivity : Activity
	{
		protected override void OnCreate(Bundle bundle)
		{
			base.OnCreate(bundle);

			MvxAndroidSetupSingleton.EnsureSingletonAvailable(ApplicationContext).EnsureInitialized();

			StartActivity(LoginActivityType());
			Finish();
		}

		/// <summary>
		/// The login screen to open: PIN login when a PIN is set, else password login.
		/// </summary>
		public static Type LoginActivityType()
		{
			return Mvx.Resolve<ILoginManager>().IsPinSet() ? typeof(PinLoginActivity) : typeof(LoginActivity);
		}
	}
}
