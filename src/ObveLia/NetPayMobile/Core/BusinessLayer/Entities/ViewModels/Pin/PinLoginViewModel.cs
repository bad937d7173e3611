/*
 * Logs in with the entered PIN. Navigate sends Pin to ILoginManager.Login and goes to landing on
 * success. When the attempt limit is exceeded, it shows an alert and routes to the forgot-PIN
 * screen.
 */
using System;
using ObveLia.NetPayMobile.Core.BusinessLayer.Entities.ViewModels.ModelConstants;
using ObveLia.NetPayMobile.Core.BusinessLayer.Managers.Contracts;
using Cirrious.MvvmCross.ViewModels;

namespace ObveLia.NetPayMobile.Core.BusinessLayer.Entities.ViewModels.Pin
{
	public class PinLoginViewModel : BasePinViewModel
	{
		public const string NavName = "PinLogin";

		private readonly ILoginManager _loginManager;

		public PinLoginViewModel(ILoginManager loginManager)
		{
			_loginManager = loginManager;
			// The newline splits the label over two lines on the key.
			ForgotPinKeyText = "FORGOT\nPIN";
		}

		public override async void Navigate()
		{
			IsLoading = true;

			try
			{
				var result = await _loginManager.Login(Pin);

				if (IsResponseOkAndHandleError(result))
				{
					RequestNavigation(NavLanding);
				}
				else
				{
					// Case-insensitive substring check against the server's error text.
					if (result.Data != null && result.Data.Error != null && result.Data.Error.ToLower().Contains("login attempt exceeded"))
					{
						await ShowAlertAsync("You have exceeded the maximum number of PIN attempts. Please enter your password.");
						RequestNavigation(NavForgotPin);
					}
				}
			}
			catch (Exception ex)
			{
				HandleUncaughtException(ex);
			}
			finally
			{
				IsLoading = false;
				// Cleared after every attempt, so the next four keys start a fresh PIN.
				Pin = string.Empty;
			}
		}

		public override MvxCommand ForgotPinOrSkipKeyPressed { get { return new MvxCommand(() => RequestNavigation(NavForgotPin)); } }
	}
}
