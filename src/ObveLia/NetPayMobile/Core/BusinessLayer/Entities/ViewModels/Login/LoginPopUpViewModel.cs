/*
 * Base for the login screen's pop-ups, whose dismiss command returns to the login page; the two
 * subclasses add only their navigation names.
 */
using Cirrious.MvvmCross.ViewModels;
using ObveLia.NetPayMobile.Core.BusinessLayer.Entities.ViewModels.ModelConstants;

namespace ObveLia.NetPayMobile.Core.BusinessLayer.Entities.ViewModels.Login
{
	public abstract class LoginPopUpViewModel : BaseViewModel
	{
		public MvxCommand DismissCommand
		{
			get
			{
				// A new command object is built on every get.
				return new MvxCommand(() => RequestNavigation(NavLoginPage));
			}
		}
	}

	public class AppInfoViewModel : LoginPopUpViewModel
	{
		public const string NavName = "AppInfo";
	}

	public class ForgotPasswordViewModel : LoginPopUpViewModel
	{
		public const string NavName = "ForgotPassword";
	}
}
