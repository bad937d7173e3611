using System;
using System.Globalization;
using Cirrious.CrossCore.Converters;

namespace ObveLia.NetPayMobile.Core.BusinessLayer.Entities.ViewModels.Converters
{
	/// <summary>
	/// Converts a boolean value to the negation of that value.
	/// <para>
	/// Convert true   to false
	/// </para>
	/// <para>
	/// Convert false  to true
	/// </para>
	/// <para>
	/// ConvertBack true   to false
	/// </para>
	/// <para>
	/// ConvertBack false  to true
	/// </para>
	/// </summary>
	public class BooleanNegationConverter : MvxValueConverter<Boolean, Boolean>
	{
		/// <summary>
		/// Both directions negate, so a two-way binding keeps the source and the view in step.
		/// </summary>
		protected override Boolean Convert(Boolean value, Type targetType, Object parameter, CultureInfo culture)
		{
			return !value;
		}

		protected override Boolean ConvertBack(Boolean value, Type targetType, Object parameter, CultureInfo culture)
		{
			return !value;
		}
	}
}
