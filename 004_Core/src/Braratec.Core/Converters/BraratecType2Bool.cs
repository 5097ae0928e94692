using Braratec.Core.Models;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Data;

namespace Braratec.Core.Converters;

/// <summary>
/// 模式是否等于参数（Camera / Booth / Record），选中时写回该模式
/// </summary>
public class BraratecType2Bool : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, string language)
    {
        return value is BraratecType type && Enum.TryParse(parameter?.ToString(), out BraratecType target) && type == target;
    }

    public object ConvertBack(object value, Type targetType, object parameter, string language)
    {
        return value is true && Enum.TryParse(parameter?.ToString(), out BraratecType target) ? target : DependencyProperty.UnsetValue;
    }
}
