using System.Globalization;
using Streamline.Presentation.Services;

namespace Streamline.Presentation.Converters;

/// <summary>
/// A FontAwesome icon name (or one of its search terms) to the icon's glyph; an unknown name gives
/// an empty text.
/// </summary>
public class FontAwesomeIconConverter : IValueConverter
{
    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        FontAwesomeService.GetIconUnicode(value as string) ?? string.Empty;

    public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        throw new NotSupportedException();
}
