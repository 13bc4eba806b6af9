using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace Lormetra.WhyHidden.Converters;

/// <summary>
/// Returns Visible when the value is non-null, Collapsed when null or empty string.
/// Input: object (string or any)
/// Output: System.Windows.Visibility
/// </summary>
[ValueConversion(typeof(object), typeof(System.Windows.Visibility))]
public sealed class NullToVisibilityConverter : IValueConverter
{
    /// <summary>
    /// Strings are tested first so that an empty string collapses too; any other non-null value,
    /// even 0 or false, is Visible.
    /// </summary>
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        if (value is string str)
            return string.IsNullOrEmpty(str)
                ? System.Windows.Visibility.Collapsed
                : System.Windows.Visibility.Visible;

        return value is null
            ? System.Windows.Visibility.Collapsed
            : System.Windows.Visibility.Visible;
    }

    /// <summary>
    /// One-way converter; binding back is not supported.
    /// </summary>
    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        => throw new NotSupportedException();
}
