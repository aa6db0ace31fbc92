using System.Globalization;

namespace Streamline.Presentation.Converters;

/// <summary>
/// Whether a view is shown to its height request: false gives 0; true gives the height passed as
/// the parameter, or -1 (the view sizes itself) without one.
/// </summary>
public class BoolToHeightConverter : IValueConverter
{
    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        if (value is not true) return 0d;
        return double.TryParse(parameter?.ToString(), NumberStyles.Float, CultureInfo.InvariantCulture, out var height)
            ? height
            : -1d;
    }

    public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        throw new NotSupportedException();
}
