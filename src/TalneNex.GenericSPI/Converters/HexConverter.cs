/*
 * Three Avalonia value converters, each of which strips every character outside its allowed set:
 * hex keeps 0-9 and A-F in either case and uppercases them, decimal keeps digits, and binary keeps
 * 0 and 1. Convert and ConvertBack are identical, so the filter applies both to shown values and
 * to typed text, and a non-string input becomes an empty string.
 */
using Avalonia.Data.Converters;
using System.Globalization;
using System.Text.RegularExpressions;

namespace TalneNex.GenericSPI.Converters
{
    public class HexConverter : IValueConverter
    {
        public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
        {
            // "0x1f" becomes "01F" because the x is dropped and the leading zero stays.
            return Regex.Replace(value as string ?? "", @"[^0-9A-Fa-f]", "").ToUpper();
        }

        public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
        {
            return Regex.Replace(value as string ?? "", @"[^0-9A-Fa-f]", "").ToUpper();
        }
    }

    public class DecConverter : IValueConverter
    {
        public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
        {
            // A minus sign is stripped too, so "-12" becomes "12".
            return Regex.Replace(value as string ?? "", @"[^0-9]", "");
        }

        public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
        {
            return Regex.Replace(value as string ?? "", @"[^0-9]", "");
        }
    }

    public class BinConverter : IValueConverter
    {
        public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
        {
            return Regex.Replace(value as string ?? "", @"[^0-1]", "");
        }

        public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
        {
            return Regex.Replace(value as string ?? "", @"[^0-1]", "");
        }
    }
}
