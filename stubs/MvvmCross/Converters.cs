// Stand-in for MvvmCross 3 value converters (Cirrious.CrossCore.Converters): typed converters and the registry by name.
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Cirrious.CrossCore.Converters
{
	public interface IMvxValueConverter
	{
		object Convert(object value, Type targetType, object parameter, CultureInfo culture);
		object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture);
	}

	public abstract class MvxValueConverter<TFrom, TTo> : IMvxValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			// Unlike MvvmCross, whose typed converter casts the value straight to TFrom, this stub
			// first passes it through ChangeType, so null becomes TFrom's default and text or
			// another numeric type is converted in the current culture instead of failing the
			// cast.
			return Convert((TFrom)MvxValueConverterRegistry.ChangeType(value, typeof(TFrom)), targetType, parameter, culture);
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			return ConvertBack((TTo)MvxValueConverterRegistry.ChangeType(value, typeof(TTo)), targetType, parameter, culture);
		}

		protected virtual TTo Convert(TFrom value, Type targetType, object parameter, CultureInfo culture)
		{
			throw new NotImplementedException();
		}

		protected virtual TFrom ConvertBack(TTo value, Type targetType, object parameter, CultureInfo culture)
		{
			throw new NotImplementedException();
		}
	}

	public interface IMvxValueConverterRegistry
	{
		void AddOrOverwrite(string name, IMvxValueConverter converter);
		IMvxValueConverter Find(string name);
	}

	public class MvxValueConverterRegistry : IMvxValueConverterRegistry
	{
		private readonly Dictionary<string, IMvxValueConverter> _converters = new Dictionary<string, IMvxValueConverter>();

		public void AddOrOverwrite(string name, IMvxValueConverter converter)
		{
			_converters[name] = converter;
		}

		/// <summary>By registered name; a name written with its ValueConverter/Converter suffix is found too.</summary>
		public IMvxValueConverter Find(string name)
		{
			IMvxValueConverter converter;
			if (_converters.TryGetValue(name, out converter) || _converters.TryGetValue(StripSuffix(name), out converter))
			{
				return converter;
			}
			return null;
		}

		public static string StripSuffix(string name)
		{
			foreach (var suffix in new[] { "ValueConverter", "Converter" })
			{
				if (name.EndsWith(suffix, StringComparison.Ordinal) && name.Length > suffix.Length)
				{
					return name.Substring(0, name.Length - suffix.Length);
				}
			}
			return name;
		}

		/// <summary>Value to type as bindings and converters need it (null to default, text parsed in the current culture).</summary>
		public static object ChangeType(object value, Type type)
		{
			var underlying = Nullable.GetUnderlyingType(type);
			if (value == null || (underlying != null && value as string == ""))
			{
				return type.IsValueType && underlying == null ? Activator.CreateInstance(type) : null;
			}
			if (type.IsInstanceOfType(value))
			{
				return value;
			}
			type = underlying ?? type;
			if (type == typeof(string))
			{
				return value.ToString();
			}
			if (type.IsEnum)
			{
				return Enum.Parse(type, value.ToString());
			}
			return System.Convert.ChangeType(value, type, CultureInfo.CurrentCulture);
		}
	}
}
