/*
 * WPF one-way converter that maps each HiddenReason value to a fixed hex color and returns a new
 * SolidColorBrush, so bound items are color-coded by reason. Input that is not a HiddenReason,
 * including null, gets plain gray. An enum value without its own arm falls to #424242. ConvertBack
 * always throws NotSupportedException, so bindings using this converter must not write back.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using Lormetra.WhyHidden.Models;

namespace Lormetra.WhyHidden.Converters;

/// <summary>
/// Returns a SolidColorBrush whose color reflects the HiddenReason type.
/// Input: HiddenReason enum
/// Output: SolidColorBrush
/// </summary>
[ValueConversion(typeof(HiddenReason), typeof(System.Windows.Media.Brush))]
public sealed class HiddenReasonToColorConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        // The type pattern rejects null and boxed values of any other type before the switch runs.
        if (value is not HiddenReason reason)
            return new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Gray);

        var colorHex = reason switch
        {
            HiddenReason.DirectHide => "#E53935",       // red
            HiddenReason.CategoryHidden => "#F57C00",   // orange
            HiddenReason.ViewFilter => "#7B1FA2",       // purple
            HiddenReason.ViewRange => "#1976D2",        // blue
            HiddenReason.SectionBox => "#00838F",       // teal
            HiddenReason.Phase => "#2E7D32",            // green
            HiddenReason.DesignOption => "#F9A825",     // amber
            HiddenReason.Workset => "#5D4037",          // brown
            HiddenReason.CropRegion => "#0097A7",       // cyan
            HiddenReason.DetailLevel => "#546E7A",      // blue-grey
            HiddenReason.TemporaryHide => "#C2185B",    // pink
            HiddenReason.ViewSpecificElement => "#00695C", // teal-dark
            HiddenReason.OverrideGraphics => "#B71C1C", // deep red
            HiddenReason.AnnotationCrop => "#006064",   // cyan-dark
            HiddenReason.RevitLink => "#E65100",        // deep-orange
            HiddenReason.ViewTemplate => "#283593",     // indigo
            HiddenReason.ViewDiscipline => "#558B2F",   // light-green
            _ => "#424242"                              // grey (Unknown)
        };

        // ColorConverter parses the #RRGGBB text into an opaque Color. For example, #E53935
        // becomes R 229, G 57, B 53 with alpha 255. A new brush is created on every call.
        return new System.Windows.Media.SolidColorBrush(
            (System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString(colorHex));
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        => throw new NotSupportedException();
}
