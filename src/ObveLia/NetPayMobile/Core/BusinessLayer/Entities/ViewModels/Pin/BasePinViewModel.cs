/*
 * Shared keypad logic for the PIN screens. KeyPressed appends each key until Pin reaches
 * MaximumPinLength and then calls the subclass's Navigate. BackSpacePressed drops the last
 * character. Subclasses supply Navigate and the forgot-or-skip key command.
 */
using System.Collections.Generic;
using System.Windows.Input;
using Cirrious.MvvmCross.ViewModels;
using ObveLia.NetPayMobile.Core.BusinessLayer.Entities.ViewModels.ModelConstants;

namespace ObveLia.NetPayMobile.Core.BusinessLayer.Entities.ViewModels.Pin
{
	public abstract class BasePinViewModel : BaseViewModel
	{
		public const int MaximumPinLength = 4;
		public const string NavForgotPin = "ForgotPin";

		private string _pin;
		private string _forgotPinKeyText;
		private string _password;

		public abstract MvxCommand ForgotPinOrSkipKeyPressed { get; }

		public string Pin { get { return _pin; } set { _pin = value; RaisePropertyChanged(() =>Pin); } }
		public string ForgotPinKeyText { get { return _forgotPinKeyText; } set { _forgotPinKeyText = value; RaisePropertyChanged(() => ForgotPinKeyText); } }
		public string Password { get { return _password; } set { _password = value; RaisePropertyChanged(() => Password); } }

		public abstract void Navigate();

		public BasePinViewModel()
		{
			// Starting from an empty string lets KeyPressed read Pin.Length without a null check.
			Pin = string.Empty;
		}

		public ICommand KeyPressed
		{
			get
			{
				return new MvxCommand<string>(param =>
				{
					// Appends only while fewer than four characters are present; for example "123"
					// plus "4" gives "1234".
					if (string.IsNullOrWhiteSpace(Pin) || Pin.Length < MaximumPinLength)
					{
						Pin += param;
					}

					// Navigate runs whenever Pin is full after a press, including presses that
					// added nothing because Pin was already full.
					if (Pin.Length >= MaximumPinLength)
					{
						Navigate();
					}
				});
			}
		}

		public MvxCommand BackSpacePressed
		{
			get
			{
				return new MvxCommand(() =>
				{
					if (!string.IsNullOrWhiteSpace(Pin) && Pin.Length > 0)
					{
						Pin = Pin.Remove(Pin.Length - 1);
					}
				});
			}
		}
	}
}
