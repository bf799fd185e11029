/*
 * Turns an Avalonia Color into a solid brush with full opacity for one-way bindings; a null value
 * gives a brush of the default (all channels zero) colour, any other type gives null, and
 * converting back throws.
 */
using System.Globalization;
using Avalonia.Data.Converters;
using Avalonia.Media;
using Avalonia.Media.Immutable;

namespace TalneNex.Converters
{
	public class ColorToBrushConverter : IValueConverter
	{
		public static readonly ColorToBrushConverter Instance = new();

		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			if (value == null) return new ImmutableSolidColorBrush(default, 1);
			if (value is Color c) return new ImmutableSolidColorBrush(c, 1);
			return null;
		}

		public object ConvertBack(object value, Type targetType,
			object parameter, CultureInfo culture)
		{
			throw new NotSupportedException();
		}
	}
}
