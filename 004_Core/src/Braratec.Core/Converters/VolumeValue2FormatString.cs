using Microsoft.UI.Xaml.Data;

namespace Braratec.Core.Converters;

/// <summary>
/// 音量（0-100）显示为百分比
/// </summary>
public class VolumeValue2FormatString : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, string language)
    {
        return value is int volume ? volume + "%" : string.Empty;
    }

    public object ConvertBack(object value, Type targetType, object parameter, string language)
    {
        throw new NotSupportedException();
    }
}
