using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;

namespace Lormetra.Segments.UI.Converters;

/// <summary>
/// Converte os três canais RGB de um material do Revit num <see cref="SolidColorBrush"/>.
///
/// Os valores do Revit (<c>ARGBColor.Red/Green/Blue</c>) chegam ao WPF como <see cref="int"/>,
/// fora do intervalo 0-255 da <see cref="Color"/>; por isso o conversor satura (clamp)
/// cada canal no intervalo válido antes de criar a cor.
/// </summary>
public sealed class RgbToBrushConverter : IMultiValueConverter
{
    public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
    {
        // Null or fewer than three values give a transparent brush rather than an exception.
        if (values == null || values.Length < 3)
        {
            return Brushes.Transparent;
        }

        // Any value Convert.ToInt32 cannot read, such as a non-numeric object, also yields
        // transparent.
        try
        {
            byte r = Clamp(values[0]);
            byte g = Clamp(values[1]);
            byte b = Clamp(values[2]);
            return new SolidColorBrush(Color.FromRgb(r, g, b));
        }
        catch
        {
            return Brushes.Transparent;
        }
    }

    public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
    {
        throw new NotSupportedException();
    }

    private static byte Clamp(object value)
    {
        int v = System.Convert.ToInt32(value, CultureInfo.InvariantCulture);
        // Out-of-range channels saturate, so 300 becomes 255 and -5 becomes 0.
        return (byte)Math.Max(0, Math.Min(255, v));
    }
}
