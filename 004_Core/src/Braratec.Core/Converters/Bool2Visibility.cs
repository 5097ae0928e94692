using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Data;

namespace Braratec.Core.Converters;

/// <summary>
/// true → Visible，false → Collapsed
/// </summary>
public class Bool2Visibility : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, string language)
    {
        return value is true ? Visibility.Visible : Visibility.Collapsed;
    }

    public object ConvertBack(object value, Type targetType, object parameter, string language)
    {
        return value is Visibility.Visible;
    }
}
