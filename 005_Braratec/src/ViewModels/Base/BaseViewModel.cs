/*
 * Gives every derived view model a LanguageViewModel, which it fetches from the shared Ioc
 * container when the view model is constructed.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.DependencyInjection;
using Braratec.Core.Interfaces;

namespace Braratec.ViewModels
{
    public class BaseViewModel : ObservableObject
    {
        public LanguageViewModel LanguageViewModel { get; set; }

        public BaseViewModel()
        {
            LanguageViewModel = Ioc.Default.GetService<LanguageViewModel>();
        }
    }
}
