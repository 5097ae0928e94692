using Microsoft.UI.Xaml.Data;

namespace Braratec.Core.Converters;

/// <summary>
/// 调节值显示为整数，参数为单位后缀（如 %）
/// </summary>
public class AdjustValue2FormatString : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, string language)
    {
        return value is double d ? Math.Round(d) + (parameter as string ?? string.Empty) : string.Empty;
    }

    public object ConvertBack(object value, Type targetType, object parameter, string language)
    {
        throw new NotSupportedException();
    }
}
