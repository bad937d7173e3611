using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Gms.Analytics;
using Android.OS;
using Android.Text;
using Android.Widget;
using Cirrious.MvvmCross.Droid.Views;
using MyPayAndroid.Fragments.Dialogs;
using ObveLia.NetPayMobile.Core.BusinessLayer.Entities.ViewModels;
using ObveLia.NetPayMobile.Core.BusinessLayer.Entities.ViewModels.ModelConstants;
using ObveLia.NetPayMobile.Core.ServiceAccessLayer;

namespace ObveLia.NetPayMobile.AndroidApp.Activities.Base
{
	/// <summary>
	/// Base of every screen: listens to the view model's navigation requests and IsLoading (shown
	/// with progress), and opens the shared dialogs and pickers, whose answers come back through
	/// UpdateViewModel.
	/// </summary>
	public abstract class BaseMvxActionBarActivity : MvxActionBarActivity
	{
		public enum AlertDialogType
		{
			Dipole = 0,
			Neutral = 1
		}

		protected ProgressDialog progress;

		protected override void OnCreate(Bundle bundle)
		{
			// Made before base.OnCreate, which builds the view model and calls OnViewModelSet.
			progress = new ProgressDialog(this);
			progress.SetCancelable(false);
			base.OnCreate(bundle);
		}

		protected override void OnViewModelSet()
		{
			base.OnViewModelSet();
			var viewModel = ViewModel as BaseViewModel;
			if (viewModel == null)
			{
				return;
			}
			viewModel.OnNavigationRequest += OnNavigationRequest;
			viewModel.PropertyChanged += HandleIsLoadingChanged;
			ShowProgress(viewModel.IsLoading);
		}

		protected override void OnDestroy()
		{
			progress.Dismiss();
			base.OnDestroy();
		}

		private void HandleIsLoadingChanged(object sender, PropertyChangedEventArgs e)
		{
			if (e.PropertyName == "IsLoading")
			{
				ShowProgress(((BaseViewModel)sender).IsLoading);
			}
		}

		private void ShowProgress(bool show)
		{
			if (show && !IsFinishing)
			{
				progress.Show();
			}
			else if (!show)
			{
				progress.Dismiss();
			}
		}

		public virtual void OnNavigationRequest(string navigationName, object parameter)
		{
		}

		public void GARegisterScreenHit(string screenName)
		{
			var tracker = GoogleAnalytics.GetInstance(this).NewTracker(UIConstants.GoogleAnalyticsTrackingId);
			tracker.SetScreenName(screenName);
			tracker.Send(new HitBuilders.ScreenViewBuilder().Build());
		}

		/// <summary>
		/// Ends the session and starts the login screen the launcher would pick, clearing the
		/// screens behind.
		/// </summary>
		public void NavigateToLoginPage()
		{
			BaseService.SessionToken = null;
			var intent = new Intent(this, SplashActivity.LoginActivityType());
			intent.AddFlags(ActivityFlags.ClearTask | ActivityFlags.NewTask);
			StartActivity(intent);
		}

		/// <summary>
		/// As BaseViewModel.ShowDialog: neutral dialogs wire only the neutral handler, to the
		/// positive button.
		/// </summary>
		public void ShowAlertDialog(string title, string message, bool cancelable, EventHandler neutralHandler, EventHandler positiveHandler, EventHandler negativeHandler, AlertDialogType alertDialogType, string positiveButtonText = "OK", string negativeButtonText = "Cancel")
		{
			var ft = FragmentManager.BeginTransaction();
			var dialog = new Messages(this, message);
			dialog.Cancelable = cancelable;
			dialog.SetTitle(title);

			if (alertDialogType == AlertDialogType.Dipole)
			{
				dialog.SetPositiveButton(positiveButtonText, positiveHandler);
				dialog.SetNegativeButton(negativeButtonText, negativeHandler);
			}
			else
			{
				dialog.SetPositiveButton(positiveButtonText, neutralHandler);
			}

			dialog.Show(ft, "messageDialogFragment");
		}

		/// <summary>
		/// Opens a date picker on the date (current culture's format, today when unreadable); the
		/// picked date arrives in UpdateViewModel as a DateTime.
		/// </summary>
		public void ShowDatePicker(string date, int titleId)
		{
			DateTime value;
			if (!DateTime.TryParse(date, out value))
			{
				value = DateTime.Today;
			}
			var picker = new DatePickerDialog(this, (s, e) => UpdateViewModel(e.Date, titleId), value.Year, value.Month - 1, value.Day);
			picker.SetTitle(titleId);
			picker.Show();
		}

		/// <summary>
		/// Opens a single-choice list of the items' texts; the picked item itself arrives in
		/// UpdateViewModel.
		/// </summary>
		public void ShowListPicker<T>(List<T> items, int titleId, int selectedIndex)
		{
			new AlertDialog.Builder(this)
				.SetTitle(titleId)
				.SetSingleChoiceItems(items.Select(i => i.ToString()).ToArray(), selectedIndex, (s, e) =>
				{
					((IDialogInterface)s).Dismiss();
					UpdateViewModel(items[e.Which], titleId);
				})
				.Show();
		}

		public virtual void UpdateViewModel(object value, int dialogTitleId)
		{
		}

		/// <summary>
		/// AfterTextChanged handler that keeps the cursor at the end of the edited text.
		/// </summary>
		protected void TextCursorListener(object sender, AfterTextChangedEventArgs e)
		{
			var editText = sender as EditText;
			if (editText != null && editText.Text != null)
			{
				editText.SetSelection(editText.Text.Length);
			}
		}
	}
}
