using System.Globalization;

namespace Streamline.Presentation.Converters;

/// <summary>
/// A colour written as text ("#4C70A9", "4C70A9", "Red") to the colour; text that is no colour
/// gives transparent.
/// </summary>
public class StringToColorConverter : IValueConverter
{
    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        var text = (value as string)?.Trim();
        if (string.IsNullOrEmpty(text)) return Colors.Transparent;
        if (Color.TryParse(text, out var color)) return color;
        return Color.TryParse("#" + text, out color) ? color : Colors.Transparent;
    }

    public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        throw new NotSupportedException();
}
