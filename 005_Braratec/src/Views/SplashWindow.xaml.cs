/*
 * Shows a full-screen splash window whose root element takes the shared LanguageViewModel from the
 * Ioc container as its DataContext.
 */
using CommunityToolkit.Mvvm.DependencyInjection;
using Microsoft.UI;
using Microsoft.UI.Windowing;
using Microsoft.UI.Xaml;
using Braratec.ViewModels;

namespace Braratec.Views
{
    public sealed partial class SplashWindow : Window
    {

        public SplashWindow()
        {
            InitializeComponent();
            this.AppWindow.SetPresenter(FullScreenPresenter.Create());
            // Only a FrameworkElement has a DataContext, so other content is left unbound.
            if (this.Content is FrameworkElement rootElement)
            {
              
                rootElement.DataContext = Ioc.Default.GetService<LanguageViewModel>();
            }
        }
    }
}
