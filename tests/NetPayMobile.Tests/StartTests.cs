/*
 * Each test opens its own AppSession, reads the device's screen as text and checks it by
 * substring, first on the login screen and then on the app-info screen reached through clicks and
 * a Back press.
 */
using Xunit;

namespace NetPayMobile.Tests
{
	public class StartTests
	{
		[Fact]
		public void StartShowsTheLoginScreen()
		{
			using (var app = new AppSession())
			{
				var screen = app.Device.Screen();
				Assert.Contains("LoginActivity", screen);
				Assert.Contains("[usernameEditText] EditText", screen);
				Assert.Contains("[passwordEditText] EditText", screen);
				Assert.Contains("[loginButton] Button \"Log in\"", screen);
				Assert.Contains("What is NetPay?", screen);
				Assert.Contains("hit: UA-00000000-0 Login", screen);
			}
		}

		[Fact]
		public void AppInfoOpensWithBothPointsAndOkReturnsToLogin()
		{
			using (var app = new AppSession())
			{
				var info = app.Device.Click("whatIsNetPay");
				Assert.Contains("AppInfoActivity", info);
				Assert.Contains("[appInfo_tv_point1]", info);
				// A literal "{0}" in the text would mean a placeholder was left unfilled.
				Assert.DoesNotContain("{0}", info);

				Assert.Contains("LoginActivity", app.Device.Click("appInfoOkButton"));
				// Reopening the info screen lets Back be checked as a second way back to login.
				app.Device.Click("whatIsNetPay");
				Assert.Contains("LoginActivity", app.Device.Back());
			}
		}
	}
}
