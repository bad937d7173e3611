/*
 * Drives the username and password login screen. Start redirects to PIN login if a PIN is stored,
 * and fills in the last username. LoginCommand checks the inputs and calls ILoginManager.Login. A
 * first-time login is then offered PIN setup or sent to the landing page, and every other
 * successful login goes straight to landing.
 */
using System;
using Cirrious.MvvmCross.ViewModels;
using ObveLia.NetPayMobile.Core.BusinessLayer.Entities.ViewModels.ModelConstants;
using ObveLia.NetPayMobile.Core.BusinessLayer.Managers.Contracts;
using ObveLia.NetPayMobile.Core.BusinessLayer.Entities.ViewModels.Pin;

namespace ObveLia.NetPayMobile.Core.BusinessLayer.Entities.ViewModels.Login
{
	public class LoginViewModel : BaseViewModel
	{
		public const string NavLogin = "Login";

		private readonly ILoginManager _loginManager;

		private string _username;
		private string _password;

		public LoginViewModel(ILoginManager loginManager)
		{
			_loginManager = loginManager;
		}

		public override void Start()
		{
			base.Start();

			// Navigation is only requested here; Start still goes on to fill in Username.
			if (_loginManager.IsPinSet())
			{
				RequestNavigation(PinLoginViewModel.NavName);
			}

			Username = _loginManager.LastLoggedInUsername();
		}

		public string Username { get { return _username; } set { _username = value; RaisePropertyChanged(() => Username); } }
		public string Password { get { return _password; } set { _password = value; RaisePropertyChanged(() => Password); } }

		public MvxCommand LoginCommand
		{
			get
			{
				// The async lambda runs as fire-and-forget, so every exception is caught inside
				// it.
				return new MvxCommand(async () =>
											{
												// This early return comes before the try block, so
												// the finally block never runs for it and the typed
												// password is kept.
												if (string.IsNullOrWhiteSpace(Username) || string.IsNullOrWhiteSpace(Password))
												{
													await ShowAlertAsync("Username and password are required");
													return;
												}

												try
												{
													IsLoading = true;
													var result = await _loginManager.Login(Username, Password);
													// Skipped when Login throws, which is why the catch
													// block resets IsLoading itself.
													IsLoading = false;

													// Only the "login attempt exceeded" failure gets an
													// extra alert below, showing the server's own text;
													// the match ignores case through ToLower.
													if (IsResponseOkAndHandleError(result))
													{
														if (result.Data.IsFirstTimeLogin)
														{
															var wantsPin =
																await ShowConfirmAsync("Setup PIN",
																					   "Log in is faster and easier with a PIN",
																					   "Setup PIN",
																					   "Maybe later", false);

															if (wantsPin)
															{
																// The password is passed as the navigation
																// parameter; SetPinViewModel later forwards it so
																// the PIN can be saved.
																RequestNavigation(SetPinViewModel.NavName, Password);
															}
															else
															{
																RequestNavigation(NavLanding);
																// The skip is recorded after the landing navigation
																// is requested.
																_loginManager.SkipPin();
															}
														}
														else
														{
															RequestNavigation(NavLanding);
														}
													}
													else
													{
														if (result.Data != null && result.Data.Error != null && result.Data.Error.ToLower().Contains("login attempt exceeded"))
														{
															await ShowAlertAsync(result.Data.Error);
														}
													}
												}
												catch (Exception ex)
												{
													IsLoading = false;
													HandleUncaughtException(ex);
												}
												finally
												{
													// Clears the password after every attempt, whether
													// it succeeded, failed or threw.
													Password = string.Empty;
												}
											});
			}
		}

		public MvxCommand AppInfoCommand
		{
			get
			{
				return new MvxCommand(() => RequestNavigation(AppInfoViewModel.NavName));
			}
		}

		public MvxCommand ForgotPasswordCommand
		{
			get
			{
				return new MvxCommand(() => RequestNavigation(ForgotPasswordViewModel.NavName));
			}
		}
	}
}
