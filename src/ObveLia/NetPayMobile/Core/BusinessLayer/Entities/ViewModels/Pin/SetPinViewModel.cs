/*
 * First step of PIN setup. Once four digits are entered, it hands Password and Pin to ConfirmPin
 * in one dictionary. The skip key leads to landing only when a Password was supplied.
 */
using System.Collections.Generic;
using ObveLia.NetPayMobile.Core.BusinessLayer.Entities.ViewModels.ModelConstants;
using ObveLia.NetPayMobile.Core.BusinessLayer.Managers.Contracts;
using Cirrious.MvvmCross.ViewModels;

namespace ObveLia.NetPayMobile.Core.BusinessLayer.Entities.ViewModels.Pin
{
	public class SetPinViewModel : BasePinViewModel
	{
		public const string NavName = "SetPin";

		public SetPinViewModel()
		{
			// Shows "SKIP" on the forgot key once a non-null Password arrives.
			PropertyChanged += (sender, e) =>
								{
									if (e.PropertyName == this.GetPropertyName(() => Password) && !IsSetPinFromSettingsMode)
									{
										ForgotPinKeyText = "SKIP";
									}
								};
		}

		public override void Navigate()
		{
			// Dictionary.Add throws on a duplicate key, so PasswordKey and PinKey must stay
			// distinct. A null Password is stored as a null value.
			var parameters = new Dictionary<string, string>();
			parameters.Add(PayPacketConstants.PasswordKey, Password);
			parameters.Add(PayPacketConstants.PinKey, Pin);
			RequestNavigation(ConfirmPinViewModel.NavName, parameters);
		}

		public override MvxCommand ForgotPinOrSkipKeyPressed
		{
			get
			{
				return new MvxCommand(() =>
										{
											if (!IsSetPinFromSettingsMode)
											{
												RequestNavigation(NavLanding);
											}
										});
			}
		}

		/// <summary>
		/// A null Password means this is the settings flow, where skipping is disabled.
		/// </summary>
		private bool IsSetPinFromSettingsMode
		{
			get
			{
				return Password == null;
			}
		}
	}
}
