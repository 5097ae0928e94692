/*
 * Holds bindable state for one image entry: its path, a reset flag, an angle, tool visibility, and
 * placeholder text run through LanguageExtension.Language.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using Microsoft.UI.Xaml;
using Braratec.Core.Extensions;
namespace Braratec.Views;
public partial class DuibiImage:ObservableObject
{
  [ObservableProperty]  private string imagePath;
    [ObservableProperty] private bool _isReset;
    [ObservableProperty] private double _angle ;
    [ObservableProperty] private string _addText = LanguageExtension.Language("添加对比内容");
    [ObservableProperty] private Visibility _showTools;
}
