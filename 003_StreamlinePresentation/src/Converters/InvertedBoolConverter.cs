using System.Globalization;

namespace Streamline.Presentation.Converters;

/// <summary>
/// True for false and false for true (App resource InvertedBoolConverter).
/// </summary>
public class InvertedBoolConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture) => value is not true;

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => value is not true;
}
