using Android.Content;
using Cirrious.CrossCore.Converters;
using Cirrious.MvvmCross.Droid.Platform;
using Cirrious.MvvmCross.ViewModels;
using ObveLia.NetPayMobile.Core;
using ObveLia.NetPayMobile.Core.BusinessLayer.Entities.ViewModels.Converters;
using ObveLia.NetPayMobile.Core.ServiceAccessLayer;

namespace ObveLia.NetPayMobile.AndroidApp
{
	/// <summary>
	/// MvvmCross setup: the app (services, store, managers), the value converters by name and,
	/// when NETPAY_API_URL is set, the web API to use.
	/// </summary>
	public class Setup : MvxAndroidSetup
	{
		public Setup(Context applicationContext) : base(applicationContext)
		{
		}

		protected override IMvxApplication CreateApp()
		{
			var app = new MvxApp();

			// After MvxApp, whose services set the production default.
			var apiUrl = System.Environment.GetEnvironmentVariable("NETPAY_API_URL");
			if (!string.IsNullOrWhiteSpace(apiUrl))
			{
				BaseService.Environment = BaseService.Environments.Dev;
				BaseService.BaseUrl = apiUrl;
			}

			return app;
		}

		protected override void FillValueConverters(IMvxValueConverterRegistry registry)
		{
			registry.AddOrOverwrite("BooleanNegation", new BooleanNegationConverter());
			registry.AddOrOverwrite("DecimalToCurrencyString", new DecimalToCurrencyStringConverter());
		}
	}
}
