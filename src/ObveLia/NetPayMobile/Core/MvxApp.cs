/*
 * At startup, sets the app-wide default culture and registers the service and manager singletons
 * with the MvvmCross container.
 */
using Cirrious.CrossCore;
using ObveLia.NetPayMobile.Core.ServiceAccessLayer;
using ObveLia.NetPayMobile.Core.ServiceAccessLayer.Contracts;
using ObveLia.NetPayMobile.Core.DataAccessLayer;
using ObveLia.NetPayMobile.Core.DataAccessLayer.Contracts;
using Cirrious.MvvmCross.ViewModels;
using System.Globalization;
using ObveLia.NetPayMobile.Core.BusinessLayer.Managers.Contracts;
using ObveLia.NetPayMobile.Core.BusinessLayer.Managers;

namespace ObveLia.NetPayMobile.Core
{
	public class MvxApp
		: MvxApplication
    {

		public MvxApp()
		{
            // Threads without their own culture format dates and numbers as New Zealand English,
            // including the date display strings in the view-models.
            CultureInfo.DefaultThreadCurrentCulture = CultureInfo.CreateSpecificCulture("en-NZ");
            Mvx.RegisterSingleton<ILoginService>(new LoginService());
            Mvx.RegisterSingleton<IPayGroupsService>(new PayGroupsService());
            Mvx.RegisterSingleton<IPaymentSummaryService>(new PaymentSummaryService());
            Mvx.RegisterSingleton<IPreferenceStore>(new PreferenceStore());
            // The services and preference store are registered first so that Resolve can hand them
            // to each manager's constructor. All three managers share the one IPreferenceStore
            // instance.
            Mvx.RegisterSingleton<ILoginManager>(new LoginManager(Mvx.Resolve<ILoginService>(), Mvx.Resolve<IPreferenceStore>()));
            Mvx.RegisterSingleton<IPayGroupsManager>(new PayGroupsManager(Mvx.Resolve<IPayGroupsService>(), Mvx.Resolve<IPreferenceStore>()));
            Mvx.RegisterSingleton<IPaymentSummaryManager>(new PaymentSummaryManager(Mvx.Resolve<IPaymentSummaryService>(), Mvx.Resolve<IPreferenceStore>()));
		}
	}
}
