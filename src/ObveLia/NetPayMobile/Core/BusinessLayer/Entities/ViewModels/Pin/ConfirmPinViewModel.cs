/*
 * Second step of PIN setup: it compares the re-entered Pin with FirstPin. On a match with a known
 * Password, it saves the PIN through ILoginManager.SetPin and goes to landing. On a match with a
 * null Password, it forwards the PIN to password confirmation instead. A mismatch shows an alert
 * and clears the entry.
 */
using System;
using ObveLia.NetPayMobile.Core.BusinessLayer.Entities.ViewModels.ModelConstants;
using ObveLia.NetPayMobile.Core.BusinessLayer.Managers.Contracts;
using Cirrious.MvvmCross.ViewModels;

namespace ObveLia.NetPayMobile.Core.BusinessLayer.Entities.ViewModels.Pin
{
	public class ConfirmPinViewModel : BasePinViewModel
	{
		public const string NavName = "ConfirmPin";

		private readonly ILoginManager _loginManager;

		private string _firstPin;

		public ConfirmPinViewModel(ILoginManager loginManager)
		{
			_loginManager = loginManager;

			// Relabels the forgot key as "SKIP" whenever Password is set to a non-null value. The
			// constructor never sets Password, so the label stays unset until then.
			PropertyChanged += (sender, e) =>
								{
									if (e.PropertyName == this.GetPropertyName(() => Password) && !IsSetPinFromSettingsMode)
									{
										ForgotPinKeyText = "SKIP";
									}
								};
		}

		public string FirstPin { get { return _firstPin; } set { _firstPin = value; RaisePropertyChanged(() => FirstPin); } }

		/// <summary>
		/// Runs as async void from KeyPressed, so the caller does not wait for the SetPin call or
		/// the alert.
		/// </summary>
		public override async void Navigate()
		{
			if (Pin == FirstPin)
			{
				if (Password != null)
				{
					try
					{
						IsLoading = true;
						var result = await _loginManager.SetPin(Pin, Password);
						IsLoading = false;

						if (IsResponseOkAndHandleError(result))
						{
							RequestNavigation(NavLanding);
						}
					}
					catch (Exception ex)
					{
						IsLoading = false;
						HandleUncaughtException(ex);
						// Pin is reset here and after a mismatch, but not after an error response.
						Pin = string.Empty;
					}
				}
				else
				{
					// Used before LoggedIn so we must navigate to do the actual call api for setting the Pin
					RequestNavigation(NavConfirmPassword, Pin);
				}
			}
			else
			{
				await ShowAlertAsync("PINs do not match, please try again.");
				Pin = string.Empty;
			}
		}
		public override MvxCommand ForgotPinOrSkipKeyPressed
		{
			get
			{
				return new MvxCommand(() =>
										{
											if (!IsSetPinFromSettingsMode)
											{
												RequestNavigation(NavLanding);
											}
										});
			}
		}

		/// <summary>
		/// A null Password marks the flow started from settings, where the skip key does nothing.
		/// </summary>
		private bool IsSetPinFromSettingsMode
		{
			get
			{
				return Password == null;
			}
		}
	}
}
