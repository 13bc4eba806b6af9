/*
 * Turns three bound values into an opaque SolidColorBrush for a WPF multi-binding. It falls back
 * to a transparent brush when fewer than three values arrive or when any value cannot be converted
 * to an integer.
 */
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;

namespace Lormetra.Segments.UI.Converters;

/// <summary>Expects three values (R, G, B as 0..255) and produces a SolidColorBrush.</summary>
public sealed class RgbToBrushConverter : IMultiValueConverter
{
    public object Convert(object[]? values, Type targetType, object? parameter, CultureInfo culture)
    {
        if (values is null || values.Length < 3)
            return System.Windows.Media.Brushes.Transparent;
        try
        {
            byte r = Clamp(values[0]);
            byte g = Clamp(values[1]);
            byte b = Clamp(values[2]);
            return new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(r, g, b));
        }
        catch
        {
            return System.Windows.Media.Brushes.Transparent;
        }
    }

    public object[] ConvertBack(object? value, Type[] targetTypes, object? parameter, CultureInfo culture)
        => throw new NotSupportedException();

    private static byte Clamp(object value)
    {
        int i = System.Convert.ToInt32(value, CultureInfo.InvariantCulture);
        // Out-of-range numbers are pinned rather than rejected, so 300 becomes 255 and -5 becomes
        // 0. A value too large for an int makes ToInt32 throw, which Convert turns into
        // Transparent.
        return (byte)Math.Max(0, Math.Min(255, i));
    }
}
