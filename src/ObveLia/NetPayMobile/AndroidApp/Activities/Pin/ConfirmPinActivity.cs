/*
 * Implements the PIN keypad screens and the password step that completes a PIN change. PinActivity
 * owns the shared layout: it mirrors the view model's Pin in four display boxes, brands the keypad
 * and routes named navigation requests. SetPinActivity takes the first entry and, on "ConfirmPin",
 * hands it and the password to ConfirmPinActivity through intent extras; a "ConfirmPassword"
 * request then carries the PIN to ConfirmPasswordActivity, which ends in Settings or logout. A
 * null "Password" extra marks a change started from settings, with title bar, up button and hidden
 * banner, while a non-null one, as LoginActivity sends, keeps the banner and ignores Back.
 * PinLoginActivity reuses the keypad for sign-in.
 */
using System;
using Android.App;
using Android.Content;
using ObveLia.NetPayMobile.Core.BusinessLayer.Entities.ViewModels.Pin;
using Android.Content.PM;
using Android.OS;
using Android.Views;
using Android.Widget;
using ObveLia.NetPayMobile.AndroidApp.Activities.Base;
using ObveLia.NetPayMobile.AndroidApp.Activities.PayGroups;
using ObveLia.NetPayMobile.Core;

namespace ObveLia.NetPayMobile.AndroidApp.Activities.Pin
{
	[Activity (Label = "Change PIN", ScreenOrientation = ScreenOrientation.Portrait, NoHistory = true)]			

	public class ConfirmPinActivity : PinActivity
	{
		string firstPIN;

		new public ConfirmPinViewModel ViewModel {
			get { return (ConfirmPinViewModel)base.ViewModel; }
			set { base.ViewModel = value; }
		}

		public override string pinScreentext()
		{
			return GetString (Resource.String.pinactivity_Confirm);
		}

		protected override void OnCreate (Bundle bundle)
		{
			// The theme must be chosen before base.OnCreate inflates the Pin layout, so the
			// password extra is read first; a missing extra gives null and the title-bar theme.
			password = Intent.GetStringExtra ("Password");

			if (password == null) {
				SetTheme (Resource.Style.myAppWithTitleBar);
			} else {
				SetTheme (Resource.Style.myApp);
			}

			base.OnCreate (bundle);
			// FirstPin is the entry made on the set screen and is handed to the view model along
			// with the password, which may be null.
			firstPIN = Intent.GetStringExtra ("FirstPin");

			ViewModel.FirstPin = firstPIN;
			ViewModel.Password = password;

			// Null password means a change from settings: hide the banner and show an up arrow in
			// the action bar.
			if (password == null) 
			{
				var banner = FindViewById<ImageView> (Resource.Id.pinBanner);
				banner.Visibility = ViewStates.Gone;

				var actionBar = SupportActionBar;
				actionBar.SetDisplayHomeAsUpEnabled (true);
				actionBar.SetHomeButtonEnabled(true);
			}

			progress.SetMessage (GetString (Resource.String.mesage_changing_pin));
		}

		protected override void OnResume ()
		{
			base.OnResume ();
			GARegisterScreenHit ("Confirm Pin");
		}

		/// <summary>
		/// Any menu item, in practice the up arrow, restarts entry at SetPinActivity, and returning
		/// true marks it handled.
		/// </summary>
		public override bool OnOptionsItemSelected(IMenuItem item)
		{
			StartActivity(typeof (SetPinActivity));

			return true;
		}


		/// <summary>
		/// With a non-null password nothing happens and the base handler is skipped, so Back is
		/// ignored on that path.
		/// </summary>
		public override void OnBackPressed ()
		{
			if (password == null) {
				StartActivity (typeof(SetPinActivity)); 	
			}
		}

	}

	public abstract class PinActivity : BaseMvxActionBarActivity
	{
		Spinner _serverSpinner;

		TextView firstChar, secondChar, thirdChar, fourthChar;

		/// <summary>
		/// Boxes in display order; index i shows the (i+1)th PIN digit.
		/// </summary>
		TextView[] displayBoxes;
		protected string password;

		public new BasePinViewModel ViewModel {
			get { return (BasePinViewModel)base.ViewModel; }
			set { base.ViewModel = value; }
		}

		protected override void OnCreate (Bundle bundle)
		{
			base.OnCreate (bundle);

			SetContentView (Resource.Layout.Pin);

			firstChar = FindViewById<TextView> (Resource.Id.firstChar);
			secondChar = FindViewById<TextView> (Resource.Id.secondChar);
			thirdChar = FindViewById<TextView> (Resource.Id.thirdChar);
			fourthChar = FindViewById<TextView> (Resource.Id.fourthChar);

			displayBoxes = new TextView[] {firstChar, secondChar, thirdChar, fourthChar};

			// pinScreentext is abstract and is called during base setup, before a subclass's own
			// OnCreate continues, so overrides must not rely on state set after base.OnCreate.
			FindViewById<TextView> (Resource.Id.pinInfoTextView).Text = pinScreentext();

			// setting up the listeners for the changes to the pin. 

			ViewModel.PropertyChanged += (sender, e) => {
				// Redraws the boxes on each Pin change. For Pin "12" with a maximum of 4, boxes 0
				// and 1 get a bullet, then the second loop runs i = 4 and 3 and clears boxes 3 and
				// 2. Pin must be non-null and no longer than the four boxes, or indexing fails.
				if(e.PropertyName == ViewModel.GetPropertyName(() => ViewModel.Pin)){
					for (int i = 0; i < ViewModel.Pin.Length; ++i) {
						displayBoxes[i].Text = "•";	
					}
					for (int i = BasePinViewModel.MaximumPinLength; i > ViewModel.Pin.Length; --i) {
						displayBoxes[i-1].Text = string.Empty;
					}
				}
			};


			var banner = FindViewById<ImageView> (Resource.Id.pinBanner);
			var keyOne = FindViewById<TextView> (Resource.Id.keyOne);
			var keyTwo = FindViewById<TextView> (Resource.Id.keyTwo);
			var keyThree= FindViewById<TextView> (Resource.Id.keyThree);
			var keyFour= FindViewById<TextView> (Resource.Id.keyFour);
			var keyFive = FindViewById<TextView> (Resource.Id.keyFive);
			var keySix = FindViewById<TextView> (Resource.Id.keySix);
			var keySeven = FindViewById<TextView> (Resource.Id.keySeven);
			var keyEight = FindViewById<TextView> (Resource.Id.keyEight);
			var keyNine = FindViewById<TextView> (Resource.Id.keyNine);
			var keyZero = FindViewById<TextView> (Resource.Id.keyZero);
			var lineOne = FindViewById<TextView> (Resource.Id.lineOne);
			var lineTwo = FindViewById<TextView> (Resource.Id.lineTwo);
			var lineThree = FindViewById<TextView> (Resource.Id.lineThree);
			var lineFour = FindViewById<TextView> (Resource.Id.lineFour);
			var lineFive = FindViewById<TextView> (Resource.Id.lineFive);
			var lineSix = FindViewById<TextView> (Resource.Id.lineSix);
			var lineSeven = FindViewById<TextView> (Resource.Id.lineSeven);
			var lineEigth = FindViewById<TextView> (Resource.Id.lineEight);
			var lineNine = FindViewById<TextView> (Resource.Id.lineNine);
			var lineZero = FindViewById<TextView> (Resource.Id.lineZero);
			var backspaceButton = FindViewById<ImageView> (Resource.Id.backspaceButton);
			var colorLayout = FindViewById <LinearLayout> (Resource.Id.colour_layout);

			// The rest of setup only applies branded drawables and colours from ResourceManager to
			// the boxes, keys, divider lines, backspace and background.
			banner.SetImageResource (ResourceManager.Banner);
			firstChar.SetBackgroundResource (ResourceManager.PinInput);
			secondChar.SetBackgroundResource (ResourceManager.PinInput);
			thirdChar.SetBackgroundResource (ResourceManager.PinInput);
			fourthChar.SetBackgroundResource (ResourceManager.PinInput);


			keyOne.SetTextColor (Resources.GetColor (ResourceManager.PinpadKeyTextColor));
			keyTwo.SetTextColor (Resources.GetColor (ResourceManager.PinpadKeyTextColor));
			keyThree.SetTextColor (Resources.GetColor (ResourceManager.PinpadKeyTextColor));
			keyFour.SetTextColor (Resources.GetColor (ResourceManager.PinpadKeyTextColor));
			keyFive.SetTextColor (Resources.GetColor (ResourceManager.PinpadKeyTextColor));
			keySix.SetTextColor (Resources.GetColor (ResourceManager.PinpadKeyTextColor));
			keySeven.SetTextColor (Resources.GetColor (ResourceManager.PinpadKeyTextColor));
			keyEight.SetTextColor (Resources.GetColor (ResourceManager.PinpadKeyTextColor));
			keyNine.SetTextColor (Resources.GetColor (ResourceManager.PinpadKeyTextColor));
			keyZero.SetTextColor  (Resources.GetColor (ResourceManager.PinpadKeyTextColor));

			lineOne.SetBackgroundResource (ResourceManager.PinpadKeyLine);
			lineTwo.SetBackgroundResource (ResourceManager.PinpadKeyLine);
			lineThree.SetBackgroundResource (ResourceManager.PinpadKeyLine);
			lineFour.SetBackgroundResource (ResourceManager.PinpadKeyLine);
			lineFive.SetBackgroundResource (ResourceManager.PinpadKeyLine);
			lineSix.SetBackgroundResource (ResourceManager.PinpadKeyLine);
			lineSeven.SetBackgroundResource (ResourceManager.PinpadKeyLine);
			lineEigth.SetBackgroundResource (ResourceManager.PinpadKeyLine);
			lineNine.SetBackgroundResource (ResourceManager.PinpadKeyLine);
			lineZero.SetBackgroundResource (ResourceManager.PinpadKeyLine);

			backspaceButton.SetImageResource (ResourceManager.Backspace);

			colorLayout.SetBackgroundColor (Resources.GetColor(ResourceManager.BackgroundColor));
		}

		public abstract string pinScreentext();

		public override void OnNavigationRequest (string navigationName, object parameter)
		{
			if (navigationName == "ConfirmPin") {
				// The parameter must be a string dictionary. TryGetValue leaves a missing key as
				// null, so without "Password" the confirm screen gets null and takes the
				// settings-style theme.
				var pins = (System.Collections.Generic.Dictionary<string, string>)parameter;
				var intent = new Intent (this, typeof(ConfirmPinActivity));
				string firstPin, password;
				pins.TryGetValue ("Pin", out firstPin);
				pins.TryGetValue ("Password", out password);
				intent.PutExtra ("FirstPin", firstPin);
				intent.PutExtra ("Password", password);
				StartActivity (intent);
			} else if (navigationName == "ForgotPin") {
				// Forgotten PIN sends the user back to the full login screen.
				StartActivity (typeof(ObveLia.NetPayMobile.AndroidApp.Activities.Login.LoginActivity));
			}
			else if (navigationName == "ConfirmPassword") {
				var intent = new Intent (this, typeof(ConfirmPasswordActivity));
				// Only the PIN travels on; the password step asks for the password itself.
				intent.PutExtra ("Pin", (string)parameter);
				StartActivity (intent);
			} 
			else if (navigationName == "Landing") {
				StartActivity (typeof(ObveLia.NetPayMobile.AndroidApp.Activities.PayGroups.PayGroupsActivity));
			}
			else if (navigationName == "Logout") {
				// NavigateToLoginPage is inherited from the base activity.
				NavigateToLoginPage ();
			}
		}
	}

	[Activity (Label = "Change PIN", 
		MainLauncher = false, 
		ScreenOrientation = ScreenOrientation.Portrait, 
		NoHistory = true)]

	public class SetPinActivity : PinActivity
	{
		public new SetPinViewModel ViewModel {
			get { return (SetPinViewModel)base.ViewModel; }
			set { base.ViewModel = value; }
		}

		public override string pinScreentext()
		{
			return GetString (Resource.String.pinactivity_Set);
		}

		protected override void OnCreate (Bundle bundle)
		{

			password = Intent.GetStringExtra ("Password");

			// Same theme rule as ConfirmPinActivity: it must be set before base.OnCreate inflates
			// the layout.
			if (password == null) {
				SetTheme (Resource.Style.myAppWithTitleBar);
			} else {
				SetTheme (Resource.Style.myApp);
			}

			base.OnCreate (bundle);

			ViewModel.Password = password;

			if (password == null) 
			{
				var banner = FindViewById<ImageView> (Resource.Id.pinBanner);
				banner.Visibility = ViewStates.Gone;

				var actionBar = SupportActionBar;
				actionBar.SetDisplayHomeAsUpEnabled (true);
				actionBar.SetHomeButtonEnabled(true);
			}
		}

		protected override void OnResume ()
		{
			base.OnResume ();
			GARegisterScreenHit ("Set Pin");
		}

		/// <summary>
		/// From settings, Back returns to SettingsActivity; from login, Back does nothing.
		/// </summary>
		public override void OnBackPressed ()
		{
			if (password == null) {
				StartActivity (typeof(SettingsActivity)); 	
			}
		}

		/// <summary>
		/// The up arrow always goes to SettingsActivity, whatever the password.
		/// </summary>
		public override bool OnOptionsItemSelected(IMenuItem item)
		{
			StartActivity(typeof (SettingsActivity));

			return true;
		}
	}

	[Activity (Label = "Change PIN",
		Theme = "@style/myAppWithTitleBar",
		ScreenOrientation = ScreenOrientation.Portrait,
		NoHistory = true)]
	public class ConfirmPasswordActivity : BaseMvxActionBarActivity
	{
		private string pin;

		protected override void OnCreate (Bundle bundle)
		{
			base.OnCreate (bundle);

			// The PIN passed from the confirm screen is stored both here for GoBack and on the
			// view model.
			pin = Intent.GetStringExtra ("Pin");

			ViewModel.Pin = pin;

			SetContentView (Resource.Layout.ConfirmPassword);

			var actionBar = SupportActionBar;
			actionBar.SetDisplayHomeAsUpEnabled (true);
			actionBar.SetHomeButtonEnabled(true);

			// Reuses the change-PIN progress message, since this step finishes the change.
			progress.SetMessage (GetString (Resource.String.mesage_changing_pin));

			var confirmButton = FindViewById<Button> (Resource.Id.okButton);
			confirmButton.SetBackgroundResource (ResourceManager.Button);

		}

		protected override void OnResume ()
		{
			base.OnResume ();
			GARegisterScreenHit ("Confirm Password");
		}

		public override void OnNavigationRequest (string navigationName, object parameter)
		{
			if (navigationName == "Settings") {
				StartActivity (typeof(SettingsActivity));
			} else if (navigationName == "Logout") {
				NavigateToLoginPage ();
			}
		}

		public new ConfirmPasswordViewModel ViewModel {
			get { return (ConfirmPasswordViewModel)base.ViewModel; }
			set { base.ViewModel = value; }
		}

		public override void OnBackPressed ()
		{
			GoBack();
		}

		public override bool OnOptionsItemSelected(IMenuItem item)
		{
			GoBack();

			return true;
		}

		/// <summary>
		/// Starts ConfirmPinActivity with FirstPin only. No Password extra is sent, so that screen
		/// reads null and opens in the settings style with its banner hidden.
		/// </summary>
		private void GoBack()
		{
			var intent = new Intent (this, typeof(ConfirmPinActivity));
			intent.PutExtra ("FirstPin", pin);
			StartActivity (intent);
		}
	}

	[Activity(MainLauncher = false, 
		Theme = "@style/myApp", 
		ScreenOrientation = ScreenOrientation.Portrait,
		NoHistory = true)]

	public class PinLoginActivity : PinActivity
	{
		new public PinLoginViewModel ViewModel {
			get { return (PinLoginViewModel)base.ViewModel; }
			set { base.ViewModel = value; }
		}

		/// <summary>
		/// The sign-in keypad shows no prompt text above the boxes.
		/// </summary>
		public override string pinScreentext()
		{
			return string.Empty;
		}

		protected override void OnCreate (Bundle bundle)
		{
			base.OnCreate (bundle);

			// Replaces the progress message with the logging-in text, since this keypad signs the
			// user in rather than changing the PIN.
			progress.SetMessage (GetString (Resource.String.message_logging_in));
		}

		protected override void OnResume ()
		{
			base.OnResume ();
			GARegisterScreenHit ("Pin Login");
		}
	}

}
