using System;
using System.IO;
using AndroidDevice;
using PayrollApi;
using Xunit;

// The app, the Mvx IoC and the device share static state: one session at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace NetPayMobile.Tests
{
	/// <summary>
	/// A fresh payroll API stand-in on a free loopback port and a fresh device with its own data folder,
	/// started as the README starts them.
	/// </summary>
	public sealed class AppSession : IDisposable
	{
		private readonly string _dataFolder;

		public ApiServer Api { get; }
		public Device Device { get; private set; }

		public AppSession(string dataFolder = null)
		{
			Api = ApiHost.Start();
			_dataFolder = dataFolder ?? Path.Combine(Path.GetTempPath(), "netpay-device-" + Guid.NewGuid().ToString("N"));
			Device = Device.Start(Api.BaseUrl, _dataFolder);
		}

		/// <summary>Stops the device and starts it again on the same data folder, as after closing the app.</summary>
		public string Restart()
		{
			Device.Dispose();
			Device = Device.Start(Api.BaseUrl, _dataFolder);
			return Device.Screen();
		}

		/// <summary>Types the credentials on the login screen and taps Log in.</summary>
		public string LogIn(string username, string password = "Passw0rd!")
		{
			Device.Type("usernameEditText", username);
			Device.Type("passwordEditText", password);
			return Device.Click("loginButton");
		}

		public void Dispose()
		{
			Device.Dispose();
			Api.Dispose();
			try
			{
				Directory.Delete(_dataFolder, true);
			}
			catch (IOException)
			{
			}
		}
	}
}
