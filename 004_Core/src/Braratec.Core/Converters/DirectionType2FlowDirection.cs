using Braratec.Core.Models;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Data;

namespace Braratec.Core.Converters;

/// <summary>
/// 工具栏在右（Right）→ LeftToRight，在左（Left）→ RightToLeft
/// </summary>
public class DirectionType2FlowDirection : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, string language)
    {
        return value is DirectionType.Left ? FlowDirection.RightToLeft : FlowDirection.LeftToRight;
    }

    public object ConvertBack(object value, Type targetType, object parameter, string language)
    {
        return value is FlowDirection.RightToLeft ? DirectionType.Left : DirectionType.Right;
    }
}
