/*
 * Multi-value converter that returns the items of the first bound sequence minus any that equal
 * one of the remaining bound values, keeping order and duplicates. A non-sequence first value
 * yields a binding error.
 */
using System.Collections;
using System.Globalization;
using Avalonia.Data;
using Avalonia.Data.Converters;

namespace TalneNex.Converters
{
	public class ExceptConverter : IMultiValueConverter
	{
		public static readonly ExceptConverter Instance = new();

		public object? Convert(IList<object?> values, Type targetType, object? parameter, CultureInfo culture)
		{
			if (values[0] is not IEnumerable first) return new BindingNotification(new InvalidCastException(), BindingErrorType.Error);
			var except = values.Skip(1).ToList();
			var results = new List<object?>();

			foreach (var element in first)
			{
				// Null elements survive only if no excluded value is null; e.g. first [a, b, null]
				// with excluded [b] gives [a, null].
				var keep = element == null ? except.All(e => e != null) : except.All(e => !element.Equals(e));

				if (keep) results.Add(element);
			}
			return results;
		}
	}
}
