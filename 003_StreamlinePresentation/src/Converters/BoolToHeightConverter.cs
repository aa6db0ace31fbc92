using System.Globalization;

namespace Streamline.Presentation.Converters;

/// <summary>
/// A height request from a flag (App resource BoolToHeightConverter): 0 for false; for true the
/// height given as the parameter, or -1 (the view's own height) without one.
/// </summary>
public class BoolToHeightConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        if (value is not true)
            return 0d;
        return double.TryParse(parameter?.ToString(), NumberStyles.Float, CultureInfo.InvariantCulture, out var height) ? height : -1d;
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) =>
        throw new NotSupportedException();
}
