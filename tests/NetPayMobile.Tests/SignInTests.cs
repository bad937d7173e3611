/*
 * Covers signing in through the AppSession device: password login, the one-time PIN offer, PIN
 * setup, PIN login, the settings switch and session expiry. It then checks BaseViewModel's
 * response handling and LoginManager against fakes. Keys turns a digit string into PIN pad taps
 * and returns the last screen, and SetUpPin uses it to leave alice with a PIN. Restart shows which
 * start screen the stored PIN state leads to. The manager test changes static session state, so it
 * resets that state in a finally block.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using Android.OS;
using ObveLia.NetPayMobile.AndroidApp;
using ObveLia.NetPayMobile.Core.BusinessLayer.Entities.ViewModels;
using ObveLia.NetPayMobile.Core.BusinessLayer.Entities.WebResponses;
using ObveLia.NetPayMobile.Core.BusinessLayer.Managers;
using ObveLia.NetPayMobile.Core.DataAccessLayer;
using ObveLia.NetPayMobile.Core.DataAccessLayer.Contracts;
using ObveLia.NetPayMobile.Core.ServiceAccessLayer;
using ObveLia.NetPayMobile.Core.ServiceAccessLayer.Contracts;
using NetPayMobile.Core.Shared;
using RestSharp;
using Xunit;

namespace NetPayMobile.Tests
{
	/// <summary>Sign-in jobs: password login, forgot password, PIN setup, PIN login, settings, session expiry.</summary>
	public class SignInTests
	{
		/// <summary>
		/// Loading this asset URL asks for pay groups. While the session is valid, the returned
		/// screen contains getPayGroupsReturned.
		/// </summary>
		private const string Groups = "file:///android_asset/Web/PayGroups.html?getPayGroups";

		[Fact]
		public void PasswordLoginOffersPinOnceAndShowsServerErrors()
		{
			using (var app = new AppSession())
			{
				// A first password login raises the Setup PIN dialog.
				var screen = app.LogIn("alice");
				Assert.Contains("[Title] TextView \"Setup PIN\"", screen);
				Assert.Contains("[PositiveButton] Button \"Setup PIN\"", screen);
				Assert.Contains("[NegativeButton] Button \"Maybe later\"", screen);
				Assert.Contains("== PayGroupsActivity", app.Device.Click("NegativeButton"));

				Assert.Contains("== LoginActivity", app.Restart());
				// Logging in again as the same user goes straight to pay groups with no dialog, so
				// the PIN is offered only once.
				screen = app.LogIn("alice");
				Assert.Contains("== PayGroupsActivity", screen);
				Assert.DoesNotContain("dialog", screen);

				app.Restart();
				// The first four wrong attempts get the generic message and the fifth gets the
				// lockout message. OK closes each dialog before the next try so dialogs don't
				// stack.
				for (var i = 1; i <= 5; i++)
				{
					var message = i < 5 ? "Invalid username or password." : "Login attempt exceeded, please contact your payroll helpdesk.";
					Assert.Contains("[Message] TextView \"" + message + "\"", app.LogIn("bob", "wrong"));
					app.Device.Click("OkButton");
				}

				// With the Api disposed the login can't connect, and exactly one error dialog is
				// shown.
				app.Api.Dispose();
				screen = app.LogIn("alice");
				Assert.Contains("[Message] TextView \"There is a problem connecting to NetPay, please try again.\"", screen);
				Assert.Single(app.Device.CurrentActivity.Dialogs);
			}
		}

		[Fact]
		public void ForgotPasswordOkAndBackReturnToLogin()
		{
			using (var app = new AppSession())
			{
				// OK and Back both leave the forgot password page for the login page.
				var screen = app.Device.Click("forgotPassword");
				Assert.Contains("== ForgotPasswordActivity", screen);
				Assert.Contains("[forgotPW_btn_ok] Button \"OK\"", screen);
				Assert.Contains("== LoginActivity", app.Device.Click("forgotPW_btn_ok"));
				app.Device.Click("forgotPassword");
				Assert.Contains("== LoginActivity", app.Device.Back());
			}
		}

		[Fact]
		public void PinSetupAfterFirstLoginConfirmsSavesOrSkips()
		{
			using (var app = new AppSession())
			{
				// After a first login, SetPinActivity uses the myApp theme, shows the banner and
				// has no home menu, and SKIP goes straight to pay groups.
				app.LogIn("carol");
				var screen = app.Device.Click("PositiveButton");
				Assert.Contains("== SetPinActivity", screen);
				Assert.Contains("[pinBanner] ImageView", screen);
				Assert.Contains("[forgotPinKey] TextView \"SKIP\"", screen);
				Assert.DoesNotContain("menu: home", screen);
				Assert.Equal(Resource.Style.myApp, app.Device.CurrentActivity.ThemeResId);
				Assert.Contains("== PayGroupsActivity", app.Device.Click("forgotPinKey"));

				app.Restart();
				app.LogIn("bob");
				app.Device.Click("PositiveButton");
				// SKIP is still offered after four digits are typed.
				Assert.Contains("[forgotPinKey] TextView \"SKIP\"", Keys(app, "1111"));
				Assert.Contains("== PayGroupsActivity", app.Device.Click("forgotPinKey"));

				app.Restart();
				app.LogIn("alice");
				app.Device.Click("PositiveButton");
				// Each digit fills one dot and backspace empties the last filled one.
				screen = Keys(app, "12");
				Assert.Contains("[secondChar] TextView \"•\"", screen);
				Assert.Contains("[thirdChar] TextView \"\"", screen);
				screen = app.Device.Click("backspaceButton");
				Assert.Contains("[firstChar] TextView \"•\"", screen);
				Assert.Contains("[secondChar] TextView \"\"", screen);
				// 1 plus 345 makes four digits, which moves to the confirm page.
				screen = Keys(app, "345");
				Assert.Contains("== ConfirmPinActivity", screen);
				Assert.Contains("\"Confirm your new PIN\"", screen);
				// A different PIN raises a dialog, and OK leaves the confirm page with its dots
				// cleared.
				Assert.Contains("[Message] TextView \"PINs do not match, please try again.\"", Keys(app, "1235"));
				screen = app.Device.Click("OkButton");
				Assert.Contains("== ConfirmPinActivity", screen);
				Assert.DoesNotContain("•", screen);
				Assert.Contains("== PayGroupsActivity", Keys(app, "1345"));

				// A stored PIN makes the next start open PIN login.
				Assert.Contains("== PinLoginActivity", app.Restart());
				Assert.Contains("== PayGroupsActivity", Keys(app, "1345"));
			}
		}

		[Fact]
		public void PinLoginRightWrongThriceAndForgot()
		{
			using (var app = new AppSession())
			{
				SetUpPin(app, "2468");
				var screen = app.Restart();
				Assert.Contains("== PinLoginActivity", screen);
				// The label's line break appears in the screen text as backslash-n.
				Assert.Contains("[forgotPinKey] TextView \"FORGOT\\nPIN\"", screen);
				Assert.Contains("== PayGroupsActivity", Keys(app, "2468"));

				app.Restart();
				Assert.Contains("== LoginActivity", app.Device.Click("forgotPinKey"));

				app.Restart();
				// Two wrong PINs get a retry dialog each, and the third sends the user to the
				// password login. A later password login keeps the PIN working.
				for (var i = 1; i <= 2; i++)
				{
					Assert.Contains("[Message] TextView \"Incorrect PIN, please try again.\"", Keys(app, "1111"));
					app.Device.Click("OkButton");
				}
				Assert.Contains("\"You have exceeded the maximum number of PIN attempts. Please enter your password.\"", Keys(app, "1111"));
				Assert.Contains("== LoginActivity", app.Device.Click("OkButton"));

				Assert.Contains("== PayGroupsActivity", app.LogIn("alice"));
				Assert.Contains("== PinLoginActivity", app.Restart());
				Assert.Contains("== PayGroupsActivity", Keys(app, "2468"));
			}
		}

		[Fact]
		public void SettingsTurnPinOnThroughPasswordAndOff()
		{
			using (var app = new AppSession())
			{
				app.LogIn("alice");
				app.Device.Click("NegativeButton");
				app.Device.Menu("home");
				// Settings open from the home menu with Use PIN off and Change PIN disabled.
				var screen = app.Device.Click("button_open_settings");
				Assert.Contains("== SettingsActivity", screen);
				Assert.Contains("[usePinSwitch] Switch \"Use PIN\" unchecked", screen);
				Assert.Contains("[changePinButton] Button \"Change PIN\" disabled", screen);

				// Opened from settings, SetPinActivity has the title bar theme, no banner and a
				// home menu. Both Back and home return to settings without turning the PIN on.
				screen = app.Device.Click("usePinSwitch");
				Assert.Contains("== SetPinActivity", screen);
				Assert.DoesNotContain("pinBanner", screen);
				Assert.Contains("menu: home", screen);
				Assert.Equal(Resource.Style.myAppWithTitleBar, app.Device.CurrentActivity.ThemeResId);
				Assert.Contains("== SettingsActivity", app.Device.Back());
				app.Device.Click("usePinSwitch");
				Assert.Contains("== SettingsActivity", app.Device.Menu("home"));

				app.Device.Click("usePinSwitch");
				// On each step (set, confirm, confirm password) both Back and home go back exactly
				// one page.
				Assert.Contains("== ConfirmPinActivity", Keys(app, "2222"));
				Assert.Contains("== SetPinActivity", app.Device.Back());
				Keys(app, "2222");
				Assert.Contains("== SetPinActivity", app.Device.Menu("home"));
				Keys(app, "2222");
				Assert.Contains("== ConfirmPasswordActivity", Keys(app, "2222"));
				Assert.Contains("== ConfirmPinActivity", app.Device.Back());
				Keys(app, "2222");
				Assert.Contains("== ConfirmPinActivity", app.Device.Menu("home"));
				Keys(app, "2222");

				app.Device.Type("passwordEditText", "wrong");
				// A wrong password raises a dialog and leaves the user on the page to try again.
				Assert.Contains("[Message] TextView \"Incorrect password.\"", app.Device.Click("okButton"));
				app.Device.Click("OkButton");
				app.Device.Type("passwordEditText", "Passw0rd!");
				screen = app.Device.Click("okButton");
				Assert.Contains("== SettingsActivity", screen);
				Assert.Contains("\"Use PIN\" checked", screen);
				// The newline right after the label shows no " disabled" suffix follows, so Change
				// PIN is now enabled.
				Assert.Contains("[changePinButton] Button \"Change PIN\"\n", screen.Replace("\r", ""));
				Assert.Contains("== SetPinActivity", app.Device.Click("changePinButton"));
				app.Device.Back();
				Assert.Contains("== PayGroupsActivity", app.Device.Back());

				// With the PIN on, restart opens PIN login. Turning the switch off makes the next
				// restart open the password login.
				Assert.Contains("== PinLoginActivity", app.Restart());
				Keys(app, "2222");
				app.Device.Menu("home");
				app.Device.Click("button_open_settings");
				Assert.Contains("\"Use PIN\" unchecked", app.Device.Click("usePinSwitch"));
				Assert.Contains("== LoginActivity", app.Restart());
			}
		}

		[Fact]
		public void ExpiredSessionTakesTheUserToLogin()
		{
			using (var app = new AppSession())
			{
				app.LogIn("alice");
				app.Device.Click("NegativeButton");
				Assert.Contains("getPayGroupsReturned", app.Device.Url(Groups));
				// A zero session length expires the session, so the next request lands on
				// LoginActivity.
				app.Api.SessionLength = TimeSpan.Zero;
				Assert.Contains("== LoginActivity", app.Device.Url(Groups));
			}
		}

		[Fact]
		public void ResponseErrorsShowTheRightDialogOrNavigate()
		{
			using (var app = new AppSession())
			{
				// Probe exposes BaseViewModel's handling, and navigations records each requested
				// page name.
				var probe = new Probe();
				var navigations = new List<string>();
				probe.OnNavigationRequest += (name, arguments) => navigations.Add(name);
				string Check(HttpStatusCode code, bool ok, string error = null, string message = null, bool noBody = false)
				{
					var response = new RestResponse<PinResponse> { StatusCode = code, Data = noBody ? null : new PinResponse { Error = error, Message = message } };
					// result starts as the opposite of ok, so the assert fails if the handler
					// never ran. Posting to the main looper and running it until idle executes the
					// handler there, where its dialogs are shown.
					var result = !ok;
					Looper.MainLooper.Post(() => result = probe.IsResponseOkAndHandleError(response));
					Looper.MainLooper.RunUntilIdle();
					Assert.Equal(ok, result);
					return app.Device.Screen();
				}

				Assert.DoesNotContain("dialog", Check(HttpStatusCode.NoContent, true));
				// 503 shows the connection dialog and never navigates, even with a "Token expired"
				// error.
				Assert.Contains("\"There is a problem connecting to NetPay, please check your internet connection and try again.\"", Check(HttpStatusCode.ServiceUnavailable, false, "Token expired"));
				app.Device.Click("OkButton");
				Assert.Empty(navigations);

				// 401 with "Token expired" logs out with no dialog, and the 403 lockout neither
				// shows a dialog nor navigates again.
				Assert.DoesNotContain("dialog", Check(HttpStatusCode.Unauthorized, false, "Token expired"));
				Assert.Equal(new[] { "Logout" }, navigations);
				Assert.DoesNotContain("dialog", Check(HttpStatusCode.Forbidden, false, "Login attempt exceeded, please log in with your password."));
				Assert.Single(navigations);

				var special = "Oops! Sorry! Something went wrong. Please try again or contact your payroll helpdesk if error persists.";
				// This error text shows a dialog whose OK is PositiveButton, and pressing it
				// navigates to Landing.
				var screen = Check(HttpStatusCode.BadRequest, false, special);
				Assert.Contains("[Message] TextView \"" + special + "\"", screen);
				Assert.Contains("[PositiveButton] Button \"OK\"", screen);
				Assert.Single(navigations);
				app.Device.Click("PositiveButton");
				Assert.Equal(new[] { "Logout", "Landing" }, navigations);

				// Other error text, or a message with no error, is shown as is. A missing body or
				// a 500 with no error falls back to the generic connection message.
				Assert.Contains("[Message] TextView \"You do not have permission to make changes.\"", Check(HttpStatusCode.Forbidden, false, "You do not have permission to make changes."));
				app.Device.Click("OkButton");
				Assert.Contains("[Message] TextView \"Just a notice.\"", Check(HttpStatusCode.BadRequest, false, null, "Just a notice."));
				app.Device.Click("OkButton");
				Assert.Contains("\"There is a problem connecting to NetPay, please try again.\"", Check(0, false, noBody: true));
				app.Device.Click("OkButton");
				Assert.Contains("\"There is a problem connecting to NetPay, please try again.\"", Check(HttpStatusCode.InternalServerError, false));
				app.Device.Click("OkButton");
				Assert.Equal(2, navigations.Count);
				Assert.Empty(app.Device.CurrentActivity.Dialogs);
			}
		}

		[Fact]
		public async Task LoginManagerKeepsFirstTimePinAndTokenRules()
		{
			// The fake reads next and nextPin when called, so setting them just before each call
			// picks that call's answer.
			IRestResponse<LoginResponse> next = null;
			IRestResponse<PinResponse> nextPin = null;
			var service = Fake.Of<ILoginService>(name => name == "PostChangePin" ? (object)nextPin : next);
			var store = new FakePreferenceStore();
			var manager = new LoginManager(service, store);
			try
			{
				// A first login marks IsFirstTimeLogin, stores the token, username and roles, and
				// sets the leave flag.
				next = Answer(HttpStatusCode.OK, new LoginResponse { Token = "t1", Roles = "W", UseLeaveInWeeks = true });
				var result = await manager.Login("alice", "pw");
				Assert.True(result.Data.IsFirstTimeLogin);
				Assert.Equal("t1", BaseService.SessionToken);
				Assert.Equal("alice", manager.LastLoggedInUsername());
				Assert.Equal("W", manager.GetUserRoles());
				Assert.True(GlobalFlags.UseLeaveInWeeks);
				Assert.False(manager.IsPinSet());

				// A rejected SetPin leaves IsPinSet false; a 204 sets it and sends username,
				// password and PIN.
				nextPin = Answer(HttpStatusCode.Unauthorized, new PinResponse { Error = "Incorrect password." });
				await manager.SetPin("1234", "pw");
				Assert.False(manager.IsPinSet());
				nextPin = Answer(HttpStatusCode.NoContent, (PinResponse)null);
				await manager.SetPin("1234", "pw");
				Assert.Equal("PostChangePin(alice,pw,1234)", Fake.CallsOf(service).Last());
				Assert.True(manager.IsPinSet());

				next = Answer(HttpStatusCode.OK, new LoginResponse { Token = "t2", Roles = "W" });
				Assert.False((await manager.Login("alice", "pw")).Data.IsFirstTimeLogin);
				Assert.True(manager.IsPinSet());

				next = Answer(HttpStatusCode.OK, new LoginResponse { Token = "t3", Roles = "W", UseLeaveInWeeks = true });
				// Login with one argument is PIN login; it uses the stored username and replaces
				// the token.
				Assert.Equal("t3", (await manager.Login("1234")).Data.Token);
				Assert.True(GlobalFlags.UseLeaveInWeeks);
				Assert.Equal("PostLoginWithPin(alice,1234)", Fake.CallsOf(service).Last());
				Assert.Equal("t3", BaseService.SessionToken);
				next = Answer(HttpStatusCode.Unauthorized, new LoginResponse { Error = "Incorrect PIN, please try again." });
				// A failed PIN login clears the session token.
				await manager.Login("9999");
				Assert.Null(BaseService.SessionToken);

				next = Answer(HttpStatusCode.Unauthorized, new LoginResponse { Error = "Invalid username or password." });
				// A failed password login changes neither the stored username nor the PIN flag.
				Assert.True((await manager.Login("bob", "bad")).Data.IsFirstTimeLogin);
				Assert.Equal("alice", manager.LastLoggedInUsername());
				Assert.True(manager.IsPinSet());

				next = Answer(HttpStatusCode.OK, new LoginResponse { Token = "t4", Roles = "R" });
				// A different user's login replaces username and roles and clears the PIN flag.
				Assert.True((await manager.Login("bob", "pw")).Data.IsFirstTimeLogin);
				Assert.Equal("bob", manager.LastLoggedInUsername());
				Assert.Equal("R", manager.GetUserRoles());
				Assert.False(manager.IsPinSet());

				// After SkipPin, neither a stored "true" nor "True" makes IsPinSet report true.
				store.SaveDevicePreference(PreferenceStoreKey.IsPinSet, "true");
				manager.SkipPin();
				Assert.False(manager.IsPinSet());
				store.SaveDevicePreference(PreferenceStoreKey.IsPinSet, "True");
				Assert.False(manager.IsPinSet());
			}
			finally
			{
				// SessionToken and UseLeaveInWeeks are static, so they are reset whether or not an
				// assert failed.
				BaseService.SessionToken = null;
				GlobalFlags.UseLeaveInWeeks = false;
			}
		}

		/// <summary>Taps the PIN pad's keys for each digit; returns the last screen.</summary>
		private static string Keys(AppSession app, string digits)
		{
			// Indexed by digit value, so names[d - '0'] picks the key. A non-digit gives an index
			// outside the array and throws. Aggregate discards the empty seed and returns the
			// screen from the last tap.
			var names = new[] { "keyZero", "keyOne", "keyTwo", "keyThree", "keyFour", "keyFive", "keySix", "keySeven", "keyEight", "keyNine" };
			return digits.Aggregate("", (screen, d) => app.Device.Click(names[d - '0']));
		}

		/// <summary>First login of alice with "Setup PIN" and the PIN typed twice.</summary>
		private static void SetUpPin(AppSession app, string pin)
		{
			// The first PIN entry reaches the confirm page and the second lands on pay groups.
			app.LogIn("alice");
			app.Device.Click("PositiveButton");
			Keys(app, pin);
			Assert.Contains("== PayGroupsActivity", Keys(app, pin));
		}

		/// <summary>
		/// Builds a canned response with just a status code and data.
		/// </summary>
		private static IRestResponse<T> Answer<T>(HttpStatusCode code, T data) => new RestResponse<T> { StatusCode = code, Data = data };

		/// <summary>
		/// Subclass of BaseViewModel used to call its response handling directly.
		/// </summary>
		private sealed class Probe : BaseViewModel
		{
		}

		private sealed class FakePreferenceStore : IPreferenceStore
		{
			/// <summary>
			/// Per-key values. A missing key reads as null, a save overwrites, and deleting a
			/// missing key does nothing.
			/// </summary>
			private readonly Dictionary<PreferenceStoreKey, string> _values = new Dictionary<PreferenceStoreKey, string>();

			public string GetDevicePreference(PreferenceStoreKey key) => _values.TryGetValue(key, out var value) ? value : null;

			public void SaveDevicePreference(PreferenceStoreKey key, string value) => _values[key] = value;

			public void DeleteDevicePreference(PreferenceStoreKey key) => _values.Remove(key);

			public void DeleteAllDevicePreferences() => _values.Clear();
		}
	}
}
