using Braratec.Core.Models;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Data;

namespace Braratec.Core.Converters;

/// <summary>
/// 白平衡是否等于参数（Cold / Normal / Hot），选中时写回该白平衡
/// </summary>
public class WhiteBalanceType2Bool : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, string language)
    {
        return value is WhiteBalanceType type && Enum.TryParse(parameter?.ToString(), out WhiteBalanceType target) && type == target;
    }

    public object ConvertBack(object value, Type targetType, object parameter, string language)
    {
        return value is true && Enum.TryParse(parameter?.ToString(), out WhiteBalanceType target) ? target : DependencyProperty.UnsetValue;
    }
}
