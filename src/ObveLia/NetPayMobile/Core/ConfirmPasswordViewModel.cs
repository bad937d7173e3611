/*
 * Drives a screen where the user confirms their password to set a PIN. The PIN arrives through the
 * public Pin field and the password through the bound Password property. ConfirmPasswordCommand
 * sends both to the login manager's SetPin and navigates to Settings on an ok response.
 */
using ObveLia.NetPayMobile.Core.BusinessLayer.Entities.ViewModels;
using ObveLia.NetPayMobile.Core.BusinessLayer.Managers.Contracts;
using System;
using ObveLia.NetPayMobile.Core.BusinessLayer.Entities.WebResponses;

namespace ObveLia.NetPayMobile.Core
{
    public class ConfirmPasswordViewModel : BaseViewModel
    {
        public const string NavName = "ConfirmPassword";
        private string _password;
        private readonly ILoginManager _loginManager;

        public string Pin;

        public string Password
        {
            get
            {
                return _password;
            }
            set
            {
                _password = value;
                RaisePropertyChanged(() => Password);
            }
        }

        public ConfirmPasswordViewModel(ILoginManager loginManager)
        {
            _loginManager = loginManager;
        }

        /// <summary>
        /// The finally block clears Password after every attempt, whether it succeeded, failed the
        /// response check or threw, so the entered text does not stay in the bound field. IsLoading
        /// is cleared on both the normal and exception paths.
        /// </summary>
        public Cirrious.MvvmCross.ViewModels.MvxCommand ConfirmPasswordCommand
        {
            get
            {
                return new Cirrious.MvvmCross.ViewModels.MvxCommand(async () =>
                {
                    try
                    {
                        IsLoading = true;
                        var response = await _loginManager.SetPin(Pin, Password);
                        IsLoading = false;
                        if (IsResponseOkAndHandleError(response))
                        {
                            RequestNavigation("Settings");
                        }
                    }
                    catch (Exception exception)
                    {
                        IsLoading = false;
                        HandleUncaughtException(exception);
                    }
                    finally
                    {
                        Password = string.Empty;
                    }
                });
            }
        }
    }
}
