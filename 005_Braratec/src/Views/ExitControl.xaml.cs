/*
 * Two-button prompt whose caller passes a callback to the constructor. The Sure button reports
 * true and Cancel reports false, with text bound to the shared LanguageViewModel.
 */
using CommunityToolkit.Mvvm.DependencyInjection;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using System;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Media;
using Braratec.ViewModels;

namespace Braratec.Views;
public sealed partial class ExitControl : UserControl
{
    /// <summary>
    /// May be null, and then clicks report nothing; the control never closes itself after a click.
    /// </summary>
    Action<bool> resultAction;
    public ExitControl(Action<bool> resultAction)
    {
        this.InitializeComponent();
        this.DataContext = Ioc.Default.GetService<LanguageViewModel>();
        this.resultAction = resultAction;
    }
    private void Sure_Click(object sender, RoutedEventArgs e)
    {
        resultAction?.Invoke(true);
    }

    private void Cancel_Click(object sender, RoutedEventArgs e)
    {
        resultAction?.Invoke(false);
    }
}
