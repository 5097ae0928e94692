using Braratec.Core.Models;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Data;

namespace Braratec.Core.Converters;

/// <summary>
/// 模式等于参数（Camera / Booth / Record）时 Visible
/// </summary>
public class BraratecType2Visibility : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, string language)
    {
        return value is BraratecType type && Enum.TryParse(parameter?.ToString(), out BraratecType target) && type == target
            ? Visibility.Visible
            : Visibility.Collapsed;
    }

    public object ConvertBack(object value, Type targetType, object parameter, string language)
    {
        throw new NotSupportedException();
    }
}
