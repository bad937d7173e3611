/*
 * MvvmCross converter that formats a decimal as a currency string and parses that string back.
 */
using System;
using System.Globalization;
using Cirrious.CrossCore.Converters;

namespace ObveLia.NetPayMobile.Core.BusinessLayer.Entities.ViewModels.Converters
{
	/// <summary>
	/// Converts a decimal to a readable currency string.
	/// </summary>
	public class DecimalToCurrencyStringConverter : MvxValueConverter<decimal, string>
	{
		protected override string Convert(decimal value, Type targetType, object parameter, CultureInfo cultureInfo)
		{
			// "C2" uses the current thread culture, not the cultureInfo argument; for example
			// 1234.5 becomes "$1,234.50" under en-NZ.
			return value.ToString("C2");
		}

		protected override decimal ConvertBack(string value, Type targetType, object parameter, CultureInfo cultureInfo)
		{
			return decimal.Parse(value, NumberStyles.Currency);
		}
	}
}
