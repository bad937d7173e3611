/*
 * Exposes the PIN setting, reading its state from ILoginManager and sending the user to the
 * ChangePin screen to turn it on or change it.
 */
using ObveLia.NetPayMobile.Core.BusinessLayer.Managers.Contracts;
using Cirrious.MvvmCross.ViewModels;

namespace ObveLia.NetPayMobile.Core.BusinessLayer.Entities.ViewModels.Settings
{
    public class SettingsViewModel : BaseViewModel
    {
        public const string NavName = "Settings";
        public const string NavChangePin = "ChangePin";

        private readonly ILoginManager _loginManager;

        public SettingsViewModel(ILoginManager loginManager)
        {
            _loginManager = loginManager;
        }

        public bool IsUsePin
        {
            // Turning the switch on only navigates, and the change notification makes the view
            // re-read IsPinSet rather than keep the value it sent.
            get { return _loginManager.IsPinSet(); }
            set
            {
                if (value)
                {
                    RequestNavigation(NavChangePin, null);
                }
                else
                {
                    _loginManager.TurnPinOff();
                }

                RaisePropertyChanged(() => IsUsePin);
            }
        }

        public MvxCommand ChangePinCommand
        {
            get
            {
                // The command can execute only while a PIN is set, and it asks the login manager
                // on each evaluation.
                return new MvxCommand(() =>
                {
                    RequestNavigation(NavChangePin, null);
                },
                () => IsUsePin);
            }
        }
    }
}
