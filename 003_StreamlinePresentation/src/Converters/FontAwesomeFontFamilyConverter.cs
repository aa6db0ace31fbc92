using System.Globalization;
using Streamline.Presentation.Services;

namespace Streamline.Presentation.Converters;

/// <summary>
/// A FontAwesome icon name to the font its glyph is in (solid, regular or brands).
/// </summary>
public class FontAwesomeFontFamilyConverter : IValueConverter
{
    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        FontAwesomeService.GetFontFamily(value as string);

    public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        throw new NotSupportedException();
}
